/*
 * Checks the rules and error paths under ModUI's jobs: a missing template, key naming and modifier
 * order in keybind capture, Escape clearing versus cancelling, the timed and held Escape guards,
 * Ctrl word removal, input sizing and type mapping, and description reuse and hover anchoring.
 * Each test loads its own panel through Host.Load and reads results from the same public
 * components the jobs use.
 */
using System.Collections.Generic;
using System.Linq;
using MycoMenuLib;
using Pigeon.UI;
using Stubs;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using Xunit;
using static TMPro.TMP_InputField;

// The rules and error paths that the jobs rest on.
public class RuleTests
{
    [Fact]
    public void CategoryNeedsALabelTemplate()
    {
        var panel = Host.Load();
        // Destroying the panel's toggle row removes the template the category label is built from,
        // so AddCategory must return null and add no child.
        Object.Destroy(panel.GetComponentInChildren<ToggleOption>().gameObject);
        var rows = panel.childCount;
        Assert.True(ModUI.AddCategory(panel, "Orphan") == null);
        Assert.Equal(rows, panel.childCount);
    }

    [Fact]
    public void KeybindCaptureMapsKeysAndOrdersModifiers()
    {
        var captured = new List<string>();
        var row = ModUI.AddKeybind(Host.Load(), "map", "Map", "", (key, mods) => string.Join("+", mods.Append(key)), s => s, captured.Add);
        var button = row.GetComponent<DoubleDefaultButton>();
        // Each key gets its own capture, showing how Input System keys map to KeyCode names: a
        // digit becomes Alpha, numpad keys become Keypad, and Enter becomes Return.
        foreach (var key in new[] { Key.Digit5, Key.Numpad3, Key.Enter, Key.NumpadEnter, Key.NumpadDivide })
        {
            button.OnClickUp.Invoke();
            Host.Press(key);
        }
        button.OnClickUp.Invoke();
        // OEM1 adds nothing to the captured list, so the capture started just before stays open
        // for the chord that follows.
        Host.Press(Key.OEM1);
        // Modifiers pressed in mixed order and sides come out as LeftControl, LeftShift, LeftAlt,
        // so right-side keys are reported as left ones in a fixed order.
        Host.Press(Key.RightAlt, Key.LeftShift, Key.RightCtrl, Key.A);
        Assert.Equal(new[] { "Alpha5", "Keypad3", "Return", "KeypadEnter", "KeypadDivide", "LeftControl+LeftShift+LeftAlt+A" }, captured);
    }

    [Fact]
    public void EscapeClearsABoundKeyAndCancelsAnUnboundOne()
    {
        var panel = Host.Load();
        var captured = new List<KeyCode>();
        var bound = ModUI.AddKeybind(panel, "bound", "Bound", KeyCode.F, (key, _) => key, key => key.ToString(), captured.Add);
        var unbound = ModUI.AddKeybind(panel, "unbound", "Unbound", KeyCode.None, (key, _) => key, key => key.ToString(), captured.Add);
        // Escape on the row bound to F clears it to None and reports that once; on the already
        // unbound row it only cancels, so nothing more is reported.
        foreach (var row in new[] { bound, unbound })
        {
            row.GetComponent<DoubleDefaultButton>().OnClickUp.Invoke();
            Host.Press(Key.Escape);
        }
        Assert.Equal(new[] { KeyCode.None }, captured);
        Assert.Equal(("None", "None"), (bound.bindingText.text, unbound.bindingText.text));
    }

    [Fact]
    public void EscapeGuardBlocksBrieflyAfterABlur()
    {
        var panel = Host.Load();
        var menu = panel.GetComponentInParent<Menu>();
        var input = ModUI.AddTextInput(panel, "blur", "Blur", "", null);
        EventSystem.current.SetSelectedGameObject(input.gameObject);
        // Blurring the field starts a guard: after 0.1 s cancel is still blocked, and after 0.2 s
        // in total it goes through.
        EventSystem.current.SetSelectedGameObject(null);
        Engine.Frame(0.1f);
        menu.OnCancel();
        Assert.True(menu.gameObject.activeSelf);
        Engine.Frame(0.1f);
        menu.OnCancel();
        Assert.False(menu.gameObject.activeSelf);
    }

    [Fact]
    public void EscapeGuardLatchesForTheWholeHold()
    {
        var panel = Host.Load();
        var menu = panel.GetComponentInParent<Menu>();
        EventSystem.current.SetSelectedGameObject(ModUI.AddTextInput(panel, "hold", "Hold", "", null).gameObject);
        // Holding Escape across two frames, one of them a full second, keeps the guard latched
        // past any timeout; only after the release and one more frame does cancel close the menu.
        Keyboard.current.Press(Key.Escape);
        Engine.Frame();
        Engine.Frame(1f);
        menu.OnCancel();
        Assert.True(menu.gameObject.activeSelf);
        Keyboard.current.Release(Key.Escape);
        Engine.Frame();
        menu.OnCancel();
        Assert.False(menu.gameObject.activeSelf);
    }

    [Theory]
    [InlineData("alpha", 0, Key.Backspace, "alpha")]
    [InlineData("one, two", 3, Key.Delete, "one")]
    public void CtrlWordRemoval(string text, int caret, Key key, string left)
    {
        var input = JobTests.FocusedInput(text, caret);
        Host.Press(Key.RightCtrl, key);
        Assert.Equal(left, input.text);
    }

    [Fact]
    public void CtrlBackspaceRemovesTheSelectionInstead()
    {
        var input = JobTests.FocusedInput("alpha beta", 0);
        // A selection from 2 to 8 covers "pha be", so Ctrl+Backspace deletes just that range,
        // giving "alta", and ignores the caret.
        input.selectionStringAnchorPosition = 2;
        input.selectionStringFocusPosition = 8;
        Host.Press(Key.LeftCtrl, Key.Backspace);
        Assert.Equal("alta", input.text);
    }

    [Fact]
    public void AddInputSizesItselfFromThePanel()
    {
        var panel = Host.Load();
        // A single-line input is 476 by 40; a multiline one defaults to 120 high unless Height
        // overrides it.
        Rect Size(InputFieldOptions options) => ((RectTransform)ModUI.AddInput(panel, "size", "Size", "", options).transform).rect;
        Assert.Equal((476f, 40f), (Size(null).width, Size(null).height));
        Assert.Equal(120f, Size(new InputFieldOptions { Multiline = true }).height);
        Assert.Equal(60f, Size(new InputFieldOptions { Multiline = true, Height = 60 }).height);
    }

    [Theory]
    [InlineData(ModInputType.Text, ContentType.Standard, CharacterValidation.None)]
    [InlineData(ModInputType.Integer, ContentType.IntegerNumber, CharacterValidation.Integer)]
    [InlineData(ModInputType.Decimal, ContentType.DecimalNumber, CharacterValidation.Decimal)]
    [InlineData(ModInputType.Alphanumeric, ContentType.Alphanumeric, CharacterValidation.Alphanumeric)]
    [InlineData(ModInputType.Name, ContentType.Name, CharacterValidation.Name)]
    [InlineData(ModInputType.Email, ContentType.EmailAddress, CharacterValidation.EmailAddress)]
    public void InputTypeSetsContentTypeAndValidation(ModInputType type, ContentType content, CharacterValidation validation)
    {
        var input = ModUI.AddInput(Host.Load(), "type", "Type", "", new InputFieldOptions { Type = type });
        Assert.Equal((content, validation, InputType.Standard), (input.contentType, input.characterValidation, input.inputType));
    }

    [Fact]
    public void ReadOnlyPasswordIsLimitedAndHasNoReveal()
    {
        // CharacterLimit 3 trims abcdef to abc, which shows as three bullets; the read-only field
        // has zero caret width and gets no Reveal child.
        var input = ModUI.AddInput(Host.Load(), "ro", "Read only", "abcdef", new InputFieldOptions { Type = ModInputType.Password, ReadOnly = true, CharacterLimit = 3 });
        Assert.Equal(("abc", "•••", true, 0), (input.text, input.textComponent.text, input.readOnly, input.caretWidth));
        Assert.Null(input.transform.Find("Reveal"));
    }

    [Fact]
    public void SetDescriptionReusesOneInfoAndIgnoresBlankText()
    {
        var panel = Host.Load();
        var input = ModUI.AddInput(panel, "desc", "Described", "");
        // A second SetDescription on the same row returns the same info with the new text;
        // whitespace-only text returns null and leaves the earlier description in place.
        var info = ModUI.SetDescription(input, "first");
        Assert.Same(info, ModUI.SetDescription(input, "second"));
        Assert.Null(ModUI.SetDescription(input, "  "));
        Assert.Equal(("second", input.transform.Find("Name").gameObject), (info.description, info.gameObject));
    }

    [Fact]
    public void HoverAnchorIsStockCustomOrFollowsThePointer()
    {
        var info = ModUI.SetDescription(ModUI.AddToggle(Host.Load(), "anchor", "Anchor", true, null), "Anchored.");
        // By default the anchor pivots at (0.5, 1) and applies only with a gamepad.
        Assert.True(info.HasAnchor(out var anchor));
        Assert.Equal((new Vector2(0.5f, 1f), true), (anchor.Pivot, anchor.GamepadOnly));

        // Custom anchoring with the mouse uses the given offset as is, pivots at the bottom
        // centre, and applies to all input.
        info.customizeAnchor = info.anchorWithMouse = true;
        info.anchorOffset = new Vector2(5, 6);
        info.HasAnchor(out anchor);
        Assert.Equal((new Vector2(5, 6), new Vector2(0.5f, 0f), false), (anchor.Offset, anchor.Pivot, anchor.GamepadOnly));

        // Following the pointer, entering at (1000, 600) gives offset (45, 66) with a centred
        // pivot.
        info.anchorToPointer = true;
        info.OnPointerEnter(new PointerEventData(EventSystem.current) { position = new Vector2(1000, 600) });
        info.HasAnchor(out anchor);
        Assert.Equal((new Vector2(45, 66), new Vector2(0.5f, 0.5f)), (anchor.Offset, anchor.Pivot));
    }
}
