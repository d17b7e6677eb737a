using MycoMenuLib;
using Stubs;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

// The engine's state is static, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The host's part, as the example does it: the game's menu loaded, the plugin created by BepInEx.
internal static class Host
{
    private static bool _pluginLoaded;

    public static RectTransform Load()
    {
        foreach (var key in Keyboard.current.allKeys) Keyboard.current.Release(key.keyCode);
        MenuEscape.RegisterPendingBlocker(null);
        var panel = StockMenu.Load();
        if (!_pluginLoaded) new GameObject("BepInEx_Manager").AddComponent<Plugin>();
        _pluginLoaded = true;
        Engine.Frame(1f);
        return panel;
    }

    // Presses the keys together for one frame, then lets them go.
    public static void Press(params Key[] keys)
    {
        foreach (var key in keys) Keyboard.current.Press(key);
        Engine.Frame();
        foreach (var key in keys) Keyboard.current.Release(key);
    }
}
