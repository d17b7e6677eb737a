// Stand-in for Unity's Input System (UnityEngine.InputSystem, UnityEngine.InputSystem.UI): a
// keyboard whose keys are pressed and released by hand; a press counts in the next frame.
using System;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.InputSystem
{
    public enum Key
    {
        None, Space, Enter, Tab, Backquote, Quote, Semicolon, Comma, Period, Slash, Backslash,
        LeftBracket, RightBracket, Minus,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
        LeftShift, RightShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl, LeftMeta, RightMeta, ContextMenu,
        Escape, LeftArrow, RightArrow, UpArrow, DownArrow, Backspace, PageDown, PageUp, Home, End,
        Insert, Delete, CapsLock, NumLock, PrintScreen, ScrollLock, Pause,
        NumpadEnter, NumpadDivide, NumpadMultiply, NumpadPlus, NumpadMinus, NumpadPeriod, NumpadEquals,
        Numpad0, Numpad1, Numpad2, Numpad3, Numpad4, Numpad5, Numpad6, Numpad7, Numpad8, Numpad9,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, OEM1, OEM2, OEM3, OEM4, OEM5,
    }

    public class KeyControl
    {
        internal bool down;
        internal int pressFrame = -1;
        internal KeyControl[] either;
        public Key keyCode { get; internal set; }
        public bool isPressed => either?.Any(k => k.isPressed) ?? down;
        public bool wasPressedThisFrame => either?.Any(k => k.wasPressedThisFrame) ?? pressFrame == Time.frameCount;
    }

    public class Keyboard
    {
        /// <summary>
        /// Keyboard.current is always this one instance in this stub, unlike the Input System,
        /// where it is null while no keyboard is present.
        /// </summary>
        public static Keyboard current { get; } = new();

        public KeyControl[] allKeys { get; } = Enum.GetValues(typeof(Key)).Cast<Key>().Skip(1).Select(k => new KeyControl { keyCode = k }).ToArray();
        public KeyControl this[Key key] => allKeys[(int)key - 1];
        public KeyControl escapeKey => this[Key.Escape];
        public KeyControl backspaceKey => this[Key.Backspace];
        public KeyControl deleteKey => this[Key.Delete];
        public KeyControl leftCtrlKey => this[Key.LeftCtrl];
        public KeyControl rightCtrlKey => this[Key.RightCtrl];
        public KeyControl leftShiftKey => this[Key.LeftShift];
        public KeyControl rightShiftKey => this[Key.RightShift];
        public KeyControl leftAltKey => this[Key.LeftAlt];
        public KeyControl rightAltKey => this[Key.RightAlt];
        public KeyControl ctrlKey => new() { either = new[] { leftCtrlKey, rightCtrlKey } };

        public void Press(Key key)
        {
            if (this[key].down) return;
            this[key].down = true;
            this[key].pressFrame = Time.frameCount + 1;
        }

        public void Release(Key key) => this[key].down = false;
    }

    public class InputAction
    {
        public InputAction(string name) => this.name = name;
        public string name { get; }
    }
}

namespace UnityEngine.InputSystem.UI
{
    public class InputSystemUIInputModule : UIBehaviour { }
}
