using HarmonyLib;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;

namespace MycoMenuLib;

// Myco routes Escape two ways:
//   - Menu  (settings/pause) -> Menu.OnCancel / Menu.OnClosePressed
//   - Window (Chat, Friends, Inventory, Credits...) -> WindowSystem.TryEscape
//
// MycoMenuLib controls appear inside both, so these prefixes skip the engine's
// close while our UI owns Escape or a registered blocker consumes it.
[HarmonyPatch(typeof(Menu), nameof(Menu.OnCancel))]
internal static class MenuEscapePatch
{
    /// <summary>
    /// Returning false skips Menu.OnCancel. Because &amp;&amp; short-circuits, the registered
    /// blocker is only asked when the guard is not already blocking.
    /// </summary>
    private static bool Prefix() => !EscapeGuard.ShouldBlock &&
        !EscapeGuard.ConsumePendingBlocker;
}

[HarmonyPatch(typeof(Menu), nameof(Menu.OnClosePressed))]
internal static class MenuClosePressedPatch
{
    private static bool Prefix() => !EscapeGuard.ShouldBlock &&
        !EscapeGuard.ConsumePendingBlocker;
}

/// <summary>
/// Same rule as the menu prefixes, so Escape behaves the same whether our control sits in a menu or
/// a window.
/// </summary>
[HarmonyPatch(typeof(WindowSystem), nameof(WindowSystem.TryEscape))]
internal static class WindowEscapePatch
{
    private static bool Prefix() => !EscapeGuard.ShouldBlock &&
        !EscapeGuard.ConsumePendingBlocker;
}
