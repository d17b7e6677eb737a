// Stand-in for the Unity engine (UnityEngine, UnityEngine.UI, UnityEngine.Events,
// UnityEngine.EventSystems): a plain object tree with the MonoBehaviour lifecycle, cloning,
// RectTransform sizes, UnityEvents and a frame driver (Stubs.Engine). Nothing is rendered.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine
{
    public enum FindObjectsInactive { Exclude, Include }

    public class Object
    {
        internal static readonly List<Object> All = new();
        internal bool destroyed;
        private string m_Name;

        public Object() => All.Add(this);

        public string name
        {
            get => this is Component c ? c.gameObject.name : m_Name;
            set { if (this is Component c) c.gameObject.name = value; else m_Name = value; }
        }

        // A destroyed object compares equal to null, as in Unity.
        public static bool operator ==(Object a, Object b) => a is { destroyed: false } ? ReferenceEquals(a, b) : b is not { destroyed: false };
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => base.Equals(other);
        public override int GetHashCode() => base.GetHashCode();

        /// <summary>
        /// Destruction happens at once in this stub, unlike Unity, which defers Destroy to the end
        /// of the current frame. Destroying a Transform is skipped without a message, where Unity
        /// logs an error.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject go && go != null) go.DestroyTree();
            else if (obj is Component c && c != null && c is not Transform) c.DestroyComponent();
        }

        public static T[] FindObjectsByType<T>(FindObjectsInactive inactive) where T : Object =>
            All.OfType<T>().Where(o => inactive == FindObjectsInactive.Include || ActiveIn(o)).ToArray();

        private static bool ActiveIn(Object o) => o is GameObject go ? go.activeInHierarchy : o is not Component c || c.gameObject.activeInHierarchy;

        // Clones the whole object tree; references into the tree point at the clones, and each
        // UnityEvent keeps only its persistent calls.
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            // MemberwiseClone copies every field, private unserialized ones included, and lists
            // and arrays stay shared with the original. Unity's Instantiate instead gives
            // unserialized fields fresh values and serialized collections their own copies.
            var map = new Dictionary<Object, Object>();
            var clone = CloneTree(original as GameObject ?? ((Component)(Object)original).gameObject, map);
            foreach (var component in map.Values.OfType<Component>().ToList())
                for (var type = component.GetType(); type != typeof(Object); type = type.BaseType)
                    foreach (var field in type.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    {
                        var value = field.GetValue(component);
                        if (value is Object o && map.TryGetValue(o, out var mapped)) field.SetValue(component, mapped);
                        else if (value is UnityEventBase e) field.SetValue(component, e.CloneFor(map));
                    }
            clone.transform.SetParent(parent, worldPositionStays);
            return (T)map[original];
        }

        private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var go = (GameObject)source.MemberwiseClone();
            All.Add(go);
            map[source] = go;
            go.components = new List<Component>();
            foreach (var component in source.components)
            {
                var copy = (Component)component.MemberwiseClone();
                if (copy is Behaviour b) b.awoken = b.running = false;
                All.Add(copy);
                map[component] = copy;
                go.components.Add(copy);
            }
            go.transform.m_Parent = null;
            go.transform.children = new List<Transform>();
            foreach (var child in source.transform.children)
            {
                var childClone = CloneTree(child.gameObject, map);
                childClone.transform.m_Parent = go.transform;
                go.transform.children.Add(childClone.transform);
            }
            return go;
        }
    }

    public sealed class GameObject : Object
    {
        internal List<Component> components = new();

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            AddComponent(components.Contains(typeof(RectTransform)) ? typeof(RectTransform) : typeof(Transform));
            foreach (var type in components.Where(t => !typeof(Transform).IsAssignableFrom(t)))
                AddComponent(type);
        }

        public Transform transform => (Transform)components[0];
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (activeSelf == value) return;
            activeSelf = value;
            transform.Refresh();
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T GetComponentInChildren<T>(bool includeInactive = false) => transform.FindInChildren<T>(includeInactive);
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.m_GameObject = this;
            components.Add(component);
            (component as Behaviour)?.Refresh();
            return component;
        }

        internal void DestroyTree()
        {
            foreach (var child in transform.children.ToList()) child.gameObject.DestroyTree();
            foreach (var component in components.Skip(1).Reverse().ToList()) component.DestroyComponent();
            transform.m_Parent?.children.Remove(transform);
            transform.destroyed = destroyed = true;
            All.Remove(transform);
            All.Remove(this);
        }
    }

    public class Component : Object
    {
        internal GameObject m_GameObject;
        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject.transform;
        public T GetComponent<T>() => m_GameObject.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => transform.FindInChildren<T>(includeInactive);

        public T GetComponentInParent<T>()
        {
            // Inactive objects are searched too in this stub, unlike Unity, whose
            // GetComponentInParent<T>() skips components on inactive GameObjects by default.
            for (var t = transform; t != null; t = t.parent)
                if (t.gameObject.GetComponent<T>() is { } found) return found;
            return default;
        }

        internal void DestroyComponent()
        {
            if (this is Behaviour { running: true } b)
            {
                b.running = false;
                b.Send("OnDisable");
            }
            if (this is Behaviour { awoken: true } awake) awake.Send("OnDestroy");
            destroyed = true;
            m_GameObject.components.Remove(this);
            All.Remove(this);
        }
    }

    public class Transform : Component
    {
        internal Transform m_Parent;
        internal List<Transform> children = new();
        public Vector3 localPosition;

        public Transform parent => m_Parent;
        /// <summary>
        /// World position is only the sum of local positions in this stub; Unity also applies the
        /// parents' rotation and scale.
        /// </summary>
        public Vector3 position => (m_Parent != null ? m_Parent.position : default) + localPosition;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        /// <summary>
        /// Only a direct child with that exact name matches in this stub, unlike Unity's
        /// Transform.Find, which also takes paths such as "Row/Name".
        /// </summary>
        public Transform Find(string name) => children.FirstOrDefault(c => c.name == name);

        public void SetParent(Transform parent, bool worldPositionStays = true)
        {
            // worldPositionStays is ignored and localPosition is always kept. Unity, when it is
            // true, changes localPosition so that the world position stays the same.
            m_Parent?.children.Remove(this);
            m_Parent = parent;
            parent?.children.Add(this);
            Refresh();
        }

        // Starts or stops the behaviours below after an activation change.
        internal void Refresh()
        {
            foreach (var b in gameObject.components.OfType<Behaviour>().ToList()) b.Refresh();
            foreach (var child in children.ToList()) child.Refresh();
        }

        internal T FindInChildren<T>(bool includeInactive)
        {
            if (!includeInactive && !gameObject.activeInHierarchy) return default;
            if (gameObject.GetComponent<T>() is { } own) return own;
            foreach (var child in children)
                if (child.FindInChildren<T>(includeInactive) is { } found) return found;
            return default;
        }
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin = new(0.5f, 0.5f), anchorMax = new(0.5f, 0.5f), pivot = new(0.5f, 0.5f);
        public Vector2 sizeDelta = new(100, 100), anchoredPosition;

        public Rect rect
        {
            get
            {
                var size = sizeDelta + (parent is RectTransform p ? Vector2.Scale(p.rect.size, anchorMax - anchorMin) : Vector2.zero);
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set
            {
                var delta = value - offsetMin;
                sizeDelta -= delta;
                anchoredPosition += Vector2.Scale(delta, Vector2.one - pivot);
            }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set
            {
                var delta = value - offsetMax;
                sizeDelta += delta;
                anchoredPosition += Vector2.Scale(delta, pivot);
            }
        }
    }

    public class Behaviour : Component
    {
        private static readonly Dictionary<(Type, string), MethodInfo> Methods = new();
        private bool m_Enabled = true;
        internal bool awoken, running;

        public bool enabled
        {
            get => m_Enabled;
            set { m_Enabled = value; Refresh(); }
        }

        // Awake once the object is active, then OnEnable / OnDisable as the behaviour starts or stops.
        internal void Refresh()
        {
            if (destroyed) return;
            if (!awoken && gameObject.activeInHierarchy)
            {
                awoken = true;
                Send("Awake");
            }
            var run = m_Enabled && gameObject.activeInHierarchy && !destroyed;
            if (run == running) return;
            running = run;
            Send(run ? "OnEnable" : "OnDisable");
        }

        // Calls a message method by name, as Unity does, private ones included.
        internal void Send(string message)
        {
            var key = (GetType(), message);
            if (!Methods.TryGetValue(key, out var method))
            {
                for (var type = GetType(); method == null && type != typeof(Behaviour); type = type.BaseType)
                    method = type.GetMethod(message, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                Methods[key] = method;
            }
            try { method?.Invoke(this, null); }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
        }
    }

    public class MonoBehaviour : Behaviour { }
    public class Canvas : Behaviour { public Camera worldCamera; }
    public class Camera : Behaviour { }
    public class Sprite : Object { }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.All.OfType<T>().ToArray();
    }

    public static class Time
    {
        public static float unscaledTime { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public static class Screen
    {
        /// <summary>
        /// The screen size is fixed at 1920 by 1080 in this stub; Unity reports the actual window
        /// or display size.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public static class RectTransformUtility
    {
        // Without a camera the canvas is screen space: world and screen points are the same.
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => worldPoint;

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            // Rotation and scale of the rectangle are not applied, and true is always returned.
            // Unity returns false when the point cannot be projected onto the rectangle's plane.
            localPoint = screenPoint - (Vector2)rect.position;
            return true;
        }
    }

    public static class Mathf
    {
        public static float Min(float a, float b) => Math.Min(a, b);
        public static int Min(int a, int b) => Math.Min(a, b);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static int Max(int a, int b) => Math.Max(a, b);
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
        public static int RoundToInt(float f) => (int)Math.Round(f);
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => default;
        public static Vector2 one => new(1, 1);
        public static Vector2 Scale(Vector2 a, Vector2 b) => new(a.x * b.x, a.y * b.y);
        public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new(a.x - b.x, a.y - b.y);
        public static implicit operator Vector2(Vector3 v) => new(v.x, v.y);
        public static implicit operator Vector3(Vector2 v) => new(v.x, v.y, 0);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public Vector2 size => new(width, height);
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new(1, 1, 1, 1);
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Pause = 19, Escape = 27, Space = 32, Quote = 39,
        Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Semicolon = 59, Equals = 61, LeftBracket = 91, Backslash = 92, RightBracket = 93, BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
        UpArrow, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        Numlock = 300, CapsLock, ScrollLock, RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        RightCommand, LeftCommand, Print = 316, Menu = 319,
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    // A serialized call: a method of a target object, named as in the inspector.
    internal class PersistentCall
    {
        internal Object target;
        internal string methodName;
    }

    internal class PersistentCallGroup
    {
        internal List<PersistentCall> m_Calls = new();
    }

    public abstract class UnityEventBase
    {
        private PersistentCallGroup m_PersistentCalls = new();
        private protected List<Delegate> m_Listeners = new();

        public void RemoveAllListeners() => m_Listeners.Clear();

        internal void AddPersistentCall(Object target, string methodName) =>
            m_PersistentCalls.m_Calls.Add(new PersistentCall { target = target, methodName = methodName });

        // Persistent calls run first, then the listeners added at run time.
        private protected void InvokePersistent(object[] args)
        {
            foreach (var call in m_PersistentCalls.m_Calls.ToList())
            {
                var method = call.target == null ? null : call.target.GetType().GetMethod(call.methodName);
                method?.Invoke(call.target, method.GetParameters().Length == 0 ? null : args);
            }
        }

        internal UnityEventBase CloneFor(Dictionary<Object, Object> map)
        {
            var clone = (UnityEventBase)MemberwiseClone();
            clone.m_Listeners = new List<Delegate>();
            clone.m_PersistentCalls = new PersistentCallGroup();
            foreach (var call in m_PersistentCalls.m_Calls)
                clone.m_PersistentCalls.m_Calls.Add(new PersistentCall
                {
                    target = call.target != null && map.TryGetValue(call.target, out var target) ? target : call.target,
                    methodName = call.methodName,
                });
            return clone;
        }
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => m_Listeners.Add(call);

        public void Invoke()
        {
            InvokePersistent(null);
            foreach (UnityAction call in m_Listeners.ToList()) call();
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => m_Listeners.Add(call);

        public void Invoke(T0 arg0)
        {
            InvokePersistent(new object[] { arg0 });
            foreach (UnityAction<T0> call in m_Listeners.ToList()) call(arg0);
        }
    }
}

namespace UnityEngine.EventSystems
{
    public interface ISelectHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler { void OnDeselect(BaseEventData eventData); }
    public interface IUpdateSelectedHandler { void OnUpdateSelected(BaseEventData eventData); }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public Vector2 position;
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public class UIBehaviour : MonoBehaviour { }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; private set; }
        public GameObject currentSelectedGameObject { get; private set; }

        private void OnEnable() => current = this;

        private void OnDisable()
        {
            if (current == this) current = null;
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            if (selected == currentSelectedGameObject) return;
            var previous = currentSelectedGameObject;
            currentSelectedGameObject = selected;
            var data = new BaseEventData(this);
            if (previous != null) foreach (var h in previous.components.OfType<IDeselectHandler>().ToList()) h.OnDeselect(data);
            if (selected != null) foreach (var h in selected.components.OfType<ISelectHandler>().ToList()) h.OnSelect(data);
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public class MaskableGraphic : Graphic { }
    public class Image : MaskableGraphic { public Sprite sprite; }
    public class RectMask2D : UIBehaviour { }

    public class Selectable : UIBehaviour, ISelectHandler, IDeselectHandler
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }
        public bool interactable = true;
        public Graphic targetGraphic;
        public Transition transition = Transition.ColorTint;
        public virtual void OnSelect(BaseEventData eventData) { }
        public virtual void OnDeselect(BaseEventData eventData) { }
    }
}

namespace Stubs
{
    using UnityEngine;

    // The player loop: one call is one frame.
    public static class Engine
    {
        public static void Frame(float seconds = 1 / 60f)
        {
            Time.unscaledTime += seconds;
            Time.frameCount++;
            var selected = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
            if (selected != null)
                foreach (var handler in selected.components.OfType<IUpdateSelectedHandler>().ToList())
                    handler.OnUpdateSelected(new BaseEventData(EventSystem.current));
            // Start is never sent in this stub, unlike Unity, which calls it once before a
            // behaviour's first Update.
            foreach (var message in new[] { "Update", "LateUpdate" })
                foreach (var behaviour in Object.All.OfType<Behaviour>().ToList())
                    if (behaviour.running) behaviour.Send(message);
        }
    }
}
