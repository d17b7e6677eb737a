// Stand-in for the BepInEx mod loader (BepInEx, BepInEx.Logging): the plugin attribute, the
// plugin base class with its logger, and a log source that writes to standard output.
using System;

namespace BepInEx
{
    using BepInEx.Logging;

    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version) => this.Name = Name;

        public string Name { get; }
    }

    public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Logger = new ManualLogSource(info?.Name ?? GetType().Name);
        }

        protected ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public ManualLogSource(string sourceName) => SourceName = sourceName;
        public string SourceName { get; }
        public void LogWarning(object data) => Log("Warning", data);
        private void Log(string level, object data) => Console.WriteLine($"[{level,-7}:{SourceName,10}] {data}");
    }
}
