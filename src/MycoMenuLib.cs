using System;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using Pigeon;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;

namespace MycoMenuLib;

/// <summary>
/// The BepInEx plugin: keeps BepInEx's logger for the library and applies its Escape patches.
/// </summary>
[BepInPlugin("MycoMenuLib", "MycoMenuLib", "1.0.0")]
public class Plugin : BaseUnityPlugin
{
    internal static new ManualLogSource Logger { get; private set; }

    private void Awake()
    {
        Logger = base.Logger;
        new Harmony("MycoMenuLib").PatchAll();
    }
}

/// <summary>
/// Public ownership hooks for UI surfaces hosted by other mods.
/// </summary>
public static class MenuEscape
{
    /// <summary>
    /// Registers a callback that is evaluated when the engine would close a menu/window.
    /// If <paramref name="tryBlock"/> returns <c>true</c>, the engine's close is skipped.
    /// </summary>
    public static void RegisterPendingBlocker(Func<bool> tryBlock) => EscapeGuard.RegisterPendingBlocker(tryBlock);
}

/// <summary>
/// Tracks whether an input field or keybind listener owns Escape, so Escape dismisses it
/// instead of cancelling the surrounding menu and/or closing the parent window.
/// </summary>
internal static class EscapeGuard
{
    // Count of active drivers (one per open menu/window).
    private static int _activeDrivers;

    // The focused input field, deactivated first when Escape is pressed.
    private static TMP_InputField _focusedInput;

    private static bool _inputFocused;

    // Escape ownership is latched for the rest of a key hold once it started
    // while our UI owned Escape.
    private static bool _blockEscapeHold;

    private static Func<bool> _pendingBlocker;

    internal static void RegisterPendingBlocker(Func<bool> tryBlock)
    {
        // Only one blocker is kept. A later registration replaces the earlier one, and null
        // removes it.
        _pendingBlocker = tryBlock;
    }

    /// <summary>
    /// The callback stays registered. It is evaluated again on every patched close attempt.
    /// </summary>
    internal static bool ConsumePendingBlocker =>
        _pendingBlocker != null && _pendingBlocker();

    public static void SetActive(bool active)
    {
        // The count is clamped at zero, so an extra disable cannot leave later enables one short.
        _activeDrivers += active ? 1 : -1;
        if (_activeDrivers < 0)
            _activeDrivers = 0;

        // When the last driver goes away, all focus and latch state is reset and the timers are
        // pushed far into the past, so stale state cannot block Escape later.
        if (_activeDrivers == 0)
        {
            _focusedInput = null;
            _inputFocused = false;
            _blockEscapeHold = false;
            _lastInputFocusTime = _lastCaptureTime = -999f;
        }
    }

    public static void OnInputFocused(TMP_InputField input)
    {
        _focusedInput = input;
        _inputFocused = input != null;
        _lastInputFocusTime = Time.unscaledTime;
    }

    public static void OnInputBlurred(TMP_InputField input)
    {
        if (_focusedInput != input)
            return;
        _focusedInput = null;
        _inputFocused = false;
        _lastInputFocusTime = Time.unscaledTime;
    }

    public static void Tick()
    {
        // Fast path: nothing to do unless an input, a capture or a latched hold is
        // recent. This runs every frame while any driver is alive.
        if (_activeDrivers == 0)
            return;
        // This 0.2s window is wider than the 0.15s windows in ShouldBlock, so ticking continues
        // until those grace periods have expired.
        if (_focusedInput == null &&
            !KeybindCapture.IsCapturing &&
            !_blockEscapeHold &&
            Time.unscaledTime - _lastInputFocusTime > 0.2f &&
            Time.unscaledTime - _lastCaptureTime > 0.2f)
        {
            return;
        }
        if (Keyboard.current is not { } kb)
            return;

        // Refreshed every frame during capture, so blocking lasts 0.15s past the frame where
        // Escape ended the capture. That covers the same press reaching the menu close.
        if (KeybindCapture.IsCapturing)
            _lastCaptureTime = Time.unscaledTime;

        // Escape in a focused field only closes the field. The blur timestamp keeps ShouldBlock
        // true for 0.15s, so the same press does not also close the menu.
        if (_focusedInput != null && kb.escapeKey.wasPressedThisFrame)
        {
            _focusedInput.DeactivateInputField();
            if (EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(null);
            _focusedInput = null;
            _inputFocused = false;
            _lastInputFocusTime = Time.unscaledTime;
        }

        // The latch is released only once Escape is up. It is set only on a fresh press.
        if (_blockEscapeHold)
        {
            if (!kb.escapeKey.isPressed)
                _blockEscapeHold = false;
        }
        else if (kb.escapeKey.wasPressedThisFrame && ShouldBlockCore)
        {
            _blockEscapeHold = true;
        }
    }

    // Whether Escape should be cancelled rather than close the surrounding UI.
    // True while rebinding a key, while an input field is focused or was just
    // blurred, or while a key-hold started there.
    public static bool ShouldBlock
    {
        get
        {
            // Capture and input checks come before the driver check, so they block even when no
            // driver is active.
            if (KeybindCapture.IsCapturing)
                return true;

            if (_inputFocused ||
                Time.unscaledTime - _lastInputFocusTime < 0.15f)
            {
                return true;
            }

            if (_activeDrivers == 0)
                return false;

            // Once true for a held key, stay latched for the full hold. New Escape
            // strokes still pass through when we are not interacting with a mod UI.
            return _blockEscapeHold ||
                Time.unscaledTime - _lastCaptureTime < 0.15f;
        }
    }

    /// <summary>
    /// Same conditions as ShouldBlock without the latch, so the latch can never renew itself.
    /// </summary>
    private static bool ShouldBlockCore =>
        KeybindCapture.IsCapturing ||
        Time.unscaledTime - _lastCaptureTime < 0.15f ||
        _inputFocused ||
        Time.unscaledTime - _lastInputFocusTime < 0.15f;

    /// <summary>
    /// Starting at -999 puts both grace windows in the past at startup.
    /// </summary>
    private static float _lastInputFocusTime = -999f;
    private static float _lastCaptureTime = -999f;
}

/// <summary>
/// Registers itself with <see cref="EscapeGuard"/> while enabled and ticks it once per frame.
/// </summary>
internal class EscapeGuardDriver : MonoBehaviour
{
    // The first driver to update claims the shared tick; the rest stand down.
    private static EscapeGuardDriver _primary;

    private void OnEnable()
    {
        // Every enabled driver counts, and the guard stays active until all of them are disabled.
        EscapeGuard.SetActive(true);
    }

    private void OnDisable()
    {
        EscapeGuard.SetActive(false);
        if (_primary == this)
            _primary = null;
    }

    private void Update()
    {
        // After the primary is disabled, the next driver to update takes over, so Tick runs once
        // per frame however many drivers exist.
        if (_primary == null)
            _primary = this;
        if (_primary == this)
            EscapeGuard.Tick();
    }
}
