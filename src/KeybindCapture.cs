/*
 * Listens for one key press after Begin and reports it to a callback together with the modifiers
 * held at that moment. Only one instance captures at a time: Begin cancels whichever instance the
 * static reference holds, and the static IsCapturing lets the Escape guard tell when a capture is
 * running. Update does work only while the component is enabled, which Begin switches on and
 * StopCapture switches off. Cancel restores the saved label text, while a finished capture leaves
 * the label as it is.
 */
using System.Collections.Generic;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

namespace MycoMenuLib;

// Click-to-rebind: clicking a bind button makes it listen for the next key. Escape
// clears the binding when clearing is allowed, otherwise it cancels.
internal class KeybindCapture : MonoBehaviour
{
    /// <summary>
    /// The capturing instance; StopCapture clears it only while it still points at that instance.
    /// </summary>
    private static KeybindCapture _sActive;
    private TMP_Text _display;
    private Action<KeyCode, KeyCode[]> _onCaptured;
    private string _originalText;
    private bool _capturing;
    private bool _canClear;

    internal static bool IsCapturing => _sActive != null && _sActive._capturing;

    internal void Begin(TMP_Text display, bool canClear, Action<KeyCode, KeyCode[]> onCaptured)
    {
        // Already listening; ignore repeated presses.
        if (_capturing)
            return;

        // Restores the label of a capture running on another button. On this instance _capturing
        // is already false here, so Cancel returns at once.
        _sActive?.Cancel();
        _sActive = this;
        _display = display;
        _onCaptured = onCaptured;
        _canClear = canClear;
        // Saved so Cancel can put the label back.
        _originalText = display != null ? display.text : null;
        if (display != null)
            display.text = "PRESS A KEY...";
        _capturing = true;
        enabled = true;
    }

    private void Update()
    {
        if (!_capturing)
            return;
        // With no keyboard the capture waits rather than cancelling.
        if (Keyboard.current is not { } kb)
            return;

        if (kb.escapeKey.wasPressedThisFrame)
        {
            // Clearing reports KeyCode.None with no modifiers. Without it, Escape restores the old
            // label and the callback is never called.
            if (_canClear)
            {
                StopCapture();
                _onCaptured?.Invoke(KeyCode.None, Array.Empty<KeyCode>());
                return;
            }
            Cancel();
            return;
        }

        foreach (var key in kb.allKeys)
        {
            // A modifier on its own never ends the capture, because modifiers are read from held
            // state when the main key arrives. When several keys go down in one frame, the first
            // mapped key in allKeys order wins.
            if (!key.wasPressedThisFrame || IsModifier(key.keyCode))
                continue;

            var mapped = ToKeyCode(key.keyCode);
            if (mapped == KeyCode.None)
                continue;

            var modifiers = GetModifiers(kb);
            // The capture is stopped before the callback runs, so IsCapturing is already false
            // inside it and a Begin called from there isn't ignored.
            StopCapture();
            _onCaptured?.Invoke(mapped, modifiers);
            return;
        }
    }

    /// <summary>
    /// StopCapture disabling the component reaches Cancel here, but _capturing is false by then, so
    /// the label is left alone.
    /// </summary>
    private void OnDisable() => Cancel();
    private void OnDestroy() => Cancel();

    private void Cancel()
    {
        if (!_capturing)
            return;
        StopCapture();
        if (_display != null)
            _display.text = _originalText;
    }

    private void StopCapture()
    {
        _capturing = false;
        if (_sActive == this)
            _sActive = null;
        enabled = false;
    }

    private static bool IsModifier(Key key) =>
        key is Key.LeftCtrl or Key.RightCtrl or Key.LeftShift or Key.RightShift or
            Key.LeftAlt or Key.RightAlt or Key.LeftMeta or Key.RightMeta;

    /// <summary>
    /// Both sides collapse to the left KeyCode, in Ctrl, Shift, Alt order, and Meta is not
    /// reported; RightCtrl+Shift+K gives [LeftControl, LeftShift].
    /// </summary>
    private static KeyCode[] GetModifiers(Keyboard keyboard)
    {
        var modifiers = new List<KeyCode>(3);
        if (keyboard.leftCtrlKey.isPressed || keyboard.rightCtrlKey.isPressed)
            modifiers.Add(KeyCode.LeftControl);
        if (keyboard.leftShiftKey.isPressed || keyboard.rightShiftKey.isPressed)
            modifiers.Add(KeyCode.LeftShift);
        if (keyboard.leftAltKey.isPressed || keyboard.rightAltKey.isPressed)
            modifiers.Add(KeyCode.LeftAlt);
        return modifiers.ToArray();
    }

    // Converts an input system key to a KeyCode. Done by name because the mapping
    // isn't 1:1 for several keys (Digit1 vs Alpha1, NumpadDivide vs KeypadDivide...).
    private static KeyCode ToKeyCode(Key key)
    {
        var name = key.ToString();
        // Digit5 becomes Alpha0 + 5, which is Alpha5. Numpad3 becomes Keypad0 + 3, which
        // is Keypad3.
        if (name.StartsWith("Digit") && int.TryParse(name.Substring(5), out var digit))
            return KeyCode.Alpha0 + digit;
        if (name.StartsWith("Numpad") && int.TryParse(name.Substring(6), out var numpad))
            return KeyCode.Keypad0 + numpad;
        // The other numpad keys carry the Keypad name in KeyCode: NumpadDivide becomes KeypadDivide.
        if (name.StartsWith("Numpad"))
            name = "Keypad" + name.Substring(6);

        // These keys have different names in the two enums, so they are mapped here before the
        // name lookup.
        switch (key)
        {
            case Key.Enter:
                return KeyCode.Return;
            case Key.LeftCtrl:
                return KeyCode.LeftControl;
            case Key.RightCtrl:
                return KeyCode.RightControl;
            case Key.LeftMeta:
                return KeyCode.LeftCommand;
            case Key.RightMeta:
                return KeyCode.RightCommand;
            case Key.PrintScreen:
                return KeyCode.Print;
            case Key.ContextMenu:
                return KeyCode.Menu;
        }

        // A case-insensitive name match, such as A to KeyCode.A; a name with no KeyCode gives
        // None, which Update skips.
        return Enum.TryParse(name, true, out KeyCode keyCode) ? keyCode : KeyCode.None;
    }
}
