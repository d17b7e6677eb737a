/*
 * Exercises each public ModUI entry point once, the way a mod would call it, against a freshly
 * loaded host panel. It checks the rows built, the callbacks fired, and how Escape is shared
 * between the library and the game's Menu and WindowSystem. Every test starts from Host.Load(),
 * drives input through Host.Press, Engine.Frame or a button's OnClickUp event, and asserts on
 * sizes, displayed text and the values gathered by callback lists. FocusedInput is also used by
 * RuleTests to get a selected input whose caret is already placed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using HarmonyLib;
using MycoMenuLib;
using Pigeon;
using Pigeon.UI;
using Stubs;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using Xunit;

// One test a job, through the library as a mod calls it.
public class JobTests
{
    [Fact]
    public void PluginAppliesEscapePatchesAndLogs()
    {
        // Loading the host is expected to apply the library's Harmony patches, so each of the
        // three escape-handling methods must list the library's id among its patch owners.
        var panel = Host.Load();
        foreach (var method in new[] { AccessTools.Method(typeof(Menu), nameof(Menu.OnCancel)), AccessTools.Method(typeof(Menu), nameof(Menu.OnClosePressed)), AccessTools.Method(typeof(WindowSystem), nameof(WindowSystem.TryEscape)) })
            Assert.Contains("MycoMenuLib", Harmony.GetPatchInfo(method).Owners);

        // Console output is captured around the call so the warning for an empty option list can
        // be asserted; the finally restores the real writer even if the call throws.
        var output = new StringWriter();
        var console = Console.Out;
        Console.SetOut(output);
        try { Assert.Null(ModUI.AddDropdown(panel, "j1", "None", Array.Empty<string>(), 0, null)); }
        finally { Console.SetOut(console); }
        Assert.Contains("[Warning:MycoMenuLib] No options to display for j1", output.ToString());
    }

    [Fact]
    public void CategoryIsABoldLabelRow()
    {
        var panel = Host.Load();
        var text = ModUI.AddCategory(panel, "General");
        // The returned text's parent is the row, so name, style and size are checked on both: the
        // row name gains a category suffix, and the text is 700 wide inside a row only 300 wide.
        var row = (RectTransform)text.transform.parent;
        Assert.Equal(("General [Category]", "General", FontStyles.Bold, 22f), (row.name, text.text, text.fontStyle, text.fontSize));
        Assert.Equal((300f, 40f), (row.rect.width, row.rect.height));
        Assert.Equal(700f, text.rectTransform.rect.width);
    }

    [Fact]
    public void DividerIsSizedFromThePanel()
    {
        var panel = Host.Load();
        ModUI.AddDivider(panel);
        // The divider is appended as the panel's last child; the 1010 width is expected to follow
        // the panel, with a 16 high row and a faint dot matrix at quarter alpha.
        var divider = (RectTransform)panel.GetChild(panel.childCount - 1);
        var dots = divider.GetComponentInChildren<DotMatrix>();
        Assert.Equal((1010f, 16f), (divider.rect.width, divider.rect.height));
        Assert.Equal((1010f, 12f, 0.25f), (dots.rectTransform.rect.width, dots.spacing, dots.color.a));
    }

    [Fact]
    public void RowActionSitsLeftOfTheLabelAndCallsBack()
    {
        var panel = Host.Load();
        var toggle = ModUI.AddToggle(panel, "j4", "Row", false, null);
        var clicks = 0;
        // The action goes in slot 1 of the toggle row; an x of -758 puts it left of the label, and
        // invoking OnClickUp simulates a click that must reach the callback exactly once.
        var button = ModUI.AddRowAction(toggle, new Sprite(), 1, () => clicks++);
        Assert.True(button.activeInHierarchy);
        Assert.Equal(-758f, ((RectTransform)button.transform).anchoredPosition.x);
        button.GetComponent<DefaultButton>().OnClickUp.Invoke();
        Assert.Equal(1, clicks);
    }

    [Fact]
    public void ToggleLoadsItsSavedValueAndKeepsItsLabel()
    {
        var panel = Host.Load();
        var changes = new List<bool>();
        // The first toggle under key j5 is set to 0, so a second row made with the same key starts
        // from that saved value, not the default true; only the explicit SetValue reports, so the
        // list holds one false.
        ModUI.AddToggle(panel, "j5", "Enabled", true, changes.Add).SetValue(0);
        var again = ModUI.AddToggle(panel, "j5", "Enabled", true, changes.Add);
        Assert.Equal(0f, again.value);
        Assert.Equal(new[] { false }, changes);
        // Overwriting the label and running one frame checks that the row puts its own name back.
        again.nameText.text = "Copied by the panel";
        Engine.Frame();
        Assert.Equal("Enabled", again.nameText.text);
    }

    [Fact]
    public void FloatSliderShowsAtMostItsDigitsInvariantly()
    {
        var panel = Host.Load();
        var changes = new List<float>();
        var slider = ModUI.AddFloatSlider(panel, "j6", "Speed", 1, 0, 10, 2, changes.Add);
        // German culture uses a comma as the decimal separator, so a culture-sensitive format
        // would show 3,14; the expected 3.14 proves invariant formatting cut to 2 digits, while
        // the callback still gets the unrounded value.
        var culture = System.Globalization.CultureInfo.CurrentCulture;
        System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
        try { slider.SetValue(3.14159f); }
        finally { System.Globalization.CultureInfo.CurrentCulture = culture; }
        Assert.Equal("3.14", slider.valueText.text);
        Assert.Equal(new[] { 3.14159f }, changes);
    }

    [Fact]
    public void IntSliderSnapsOncePerValueAndRounds()
    {
        var panel = Host.Load();
        var changes = new List<int>();
        var slider = ModUI.AddIntSlider(panel, "j7", "Count", 3, 1, 10, changes.Add);
        // 7.6 rounds to 8 for both the text and the callback, and the range 1 to 10 gives 10 snap
        // points, one per whole value.
        slider.SetValue(7.6f);
        Assert.Equal((10, "8", 8), (slider.GetComponentInChildren<ScrollBar>().snapPoints, slider.valueText.text, changes.Single()));
    }

    [Fact]
    public void DropdownClampsItsIndexAndReports()
    {
        var panel = Host.Load();
        var changes = new List<int>();
        // Start index 5 is past the last of three options, so it clamps to 2 and shows Hard;
        // SetValue(9) also clamps to 2, so the reports are 1 then 2.
        var dropdown = ModUI.AddDropdown(panel, "j8", "Mode", new[] { "Easy", "Normal", "Hard" }, 5, changes.Add);
        Assert.Equal(("Mode", "Hard", 3), (dropdown.nameText.text, dropdown.valueText.text, dropdown.GetComponentInChildren<ScrollBar>().snapPoints));
        dropdown.SetValue(1);
        dropdown.SetValue(9);
        Assert.Equal(new[] { 1, 2 }, changes);
    }

    [Fact]
    public void KeybindCapturesTheNextKeyWithModifiers()
    {
        var panel = Host.Load();
        var changes = new List<string>();
        // The format callback puts modifiers before the key, and the display callback shows NONE
        // for an empty binding, which is what the row texts are compared against below.
        var row = ModUI.AddKeybind(panel, "j9", "Dash", "", (key, mods) => string.Join("+", mods.Append(key)), s => s == "" ? "NONE" : s, changes.Add);
        var other = ModUI.AddKeybind(panel, "j9b", "Jump", "", (key, mods) => key.ToString(), s => s == "" ? "NONE" : s, null);
        row.GetComponent<DoubleDefaultButton>().OnClickUp.Invoke();
        Assert.Equal("PRESS A KEY...", row.bindingText.text);
        // Starting a capture on a second row must cancel the first, so the first row's text
        // returns to the display of its unchanged value.
        other.GetComponent<DoubleDefaultButton>().OnClickUp.Invoke();
        Assert.Equal("NONE", row.bindingText.text);
        // Ctrl held with K is captured as one binding, reported once, and the row leaves rebinding
        // mode.
        row.GetComponent<DoubleDefaultButton>().OnClickUp.Invoke();
        Host.Press(Key.LeftCtrl, Key.K);
        Assert.Equal(("LeftControl+K", "NONE"), (row.bindingText.text, other.bindingText.text));
        Assert.Equal(new[] { "LeftControl+K" }, changes);
        Assert.False(row.GetComponent<RebindOption>().rebinding);
    }

    [Fact]
    public void TextInputReportsTypingAndEndOfEditing()
    {
        var panel = Host.Load();
        var ended = new List<string>();
        var changed = new List<string>();
        var input = ModUI.AddTextInput(panel, "j10", "Name", "Spore", ended.Add);
        // AddTextInput reports only when editing ends, while this AddInput callback fires on every
        // text change.
        var typed = ModUI.AddInput(panel, "j10b", "Note", null, new InputFieldOptions { Placeholder = "Say hi" }, changed.Add);
        Assert.Equal(("Name", "Spore", "Say hi"), (input.transform.Find("Name").GetComponent<TextMeshProUGUI>().text, input.textComponent.text, ((TMP_Text)typed.placeholder).text));
        EventSystem.current.SetSelectedGameObject(input.gameObject);
        input.text = "Moss";
        // Moving selection away from the first field ends its edit, so ended gets Moss; the second
        // field is still selected, so it reports only its change.
        EventSystem.current.SetSelectedGameObject(typed.gameObject);
        typed.text = "hi";
        Assert.Equal(new[] { "Moss" }, ended);
        Assert.Equal(new[] { "hi" }, changed);
    }

    [Fact]
    public void PasswordRevealKeepsTextAndCaret()
    {
        var panel = Host.Load();
        var changes = new List<string>();
        var input = ModUI.AddInput(panel, "j11", "Token", "abc", new InputFieldOptions { Type = ModInputType.Password }, changes.Add);
        // Reveal is found as a named child of the input; three bullets mask abc.
        var reveal = input.transform.Find("Reveal").GetComponent<DefaultButton>();
        Assert.Equal("•••", input.textComponent.text);
        // The caret is set to 1 first so the test can see that revealing keeps it and that the
        // button label turns to HIDE; a second press restores the Password content type, and no
        // change is reported because the text never changes.
        input.stringPosition = 1;
        reveal.OnClickUp.Invoke();
        Assert.Equal(("abc", 1, "HIDE"), (input.textComponent.text, input.stringPosition, ((TextMeshProUGUI)reveal.secondaryGraphic).text));
        reveal.OnClickUp.Invoke();
        Assert.Equal(("•••", TMP_InputField.ContentType.Password), (input.textComponent.text, input.contentType));
        Assert.Empty(changes);
    }

    [Fact]
    public void CtrlBackspaceRemovesAWord()
    {
        // Caret 12 is the end of "alpha beta  "; Ctrl+Backspace removes the trailing spaces along
        // with beta, leaving "alpha ".
        var input = FocusedInput("alpha beta  ", 12);
        Host.Press(Key.LeftCtrl, Key.Backspace);
        Assert.Equal("alpha ", input.text);
    }

    [Fact]
    public void DescriptionShowsOnHover()
    {
        var panel = Host.Load();
        var toggle = ModUI.AddToggle(panel, "j13", "Enabled", true, null);
        // The returned info sits on the label's GameObject; entering and leaving it shows and
        // hides the shared HoverInfoDisplay with the description.
        var info = ModUI.SetDescription(toggle, "Turns it on.");
        info.OnPointerEnter(new PointerEventData(EventSystem.current));
        Assert.Equal((true, "Turns it on.", toggle.nameText.gameObject), (HoverInfoDisplay.Instance.shown, HoverInfoDisplay.Instance.text, info.gameObject));
        info.OnPointerExit(new PointerEventData(EventSystem.current));
        Assert.False(HoverInfoDisplay.Instance.shown);
    }

    [Fact]
    public void EscapeOnlyBlursTheFieldOrEndsTheCapture()
    {
        var panel = Host.Load();
        var menu = panel.GetComponentInParent<Menu>();
        // An open window is registered so the test can tell whether Escape reached WindowSystem or
        // was held back.
        var window = new GameObject("Window");
        WindowSystem.OpenWindow(window);
        var input = ModUI.AddTextInput(panel, "j14", "Name", "", null);
        EventSystem.current.SetSelectedGameObject(input.gameObject);
        // With the text field focused, one Escape only removes focus: the cancel and close calls
        // that follow must leave both the window and the menu open, and TryEscape must report
        // false.
        Host.Press(Key.Escape);
        menu.OnCancel();
        menu.OnClosePressed();
        Assert.Equal((false, false, true, true), (input.isFocused, WindowSystem.TryEscape(), window.activeSelf, menu.gameObject.activeSelf));

        var row = ModUI.AddKeybind(panel, "j14b", "Dash", KeyCode.None, (key, _) => key, key => key.ToString(), null);
        // A one-second frame lets the guard left by the blur expire before the keybind capture
        // starts.
        Engine.Frame(1f);
        row.GetComponent<DoubleDefaultButton>().OnClickUp.Invoke();
        // Escape during the capture of an unbound key only cancels it, leaving None, and the menu
        // stays open.
        Host.Press(Key.Escape);
        menu.OnCancel();
        Assert.Equal(("None", true), (row.bindingText.text, menu.gameObject.activeSelf));

        // After another second with nothing focused or capturing, Escape passes through: TryEscape
        // closes the window, then cancel closes the menu.
        Engine.Frame(1f);
        Host.Press(Key.Escape);
        Assert.True(WindowSystem.TryEscape());
        menu.OnCancel();
        Assert.Equal((false, false), (window.activeSelf, menu.gameObject.activeSelf));
    }

    [Fact]
    public void AnotherModsBlockerKeepsMenusOpen()
    {
        var menu = Host.Load().GetComponentInParent<Menu>();
        var window = new GameObject("Window");
        WindowSystem.OpenWindow(window);
        // A blocker from another mod that returns true keeps both the window and the menu open;
        // registering null clears it, after which closing works.
        MenuEscape.RegisterPendingBlocker(() => true);
        menu.OnCancel();
        Assert.Equal((false, true, true), (WindowSystem.TryEscape(), window.activeSelf, menu.gameObject.activeSelf));
        MenuEscape.RegisterPendingBlocker(null);
        menu.OnClosePressed();
        Assert.False(menu.gameObject.activeSelf);
    }

    /// <summary>
    /// Builds an input on a fresh panel with default options and no callback, selects it and places
    /// the caret, so word-removal tests can press keys at once.
    /// </summary>
    internal static ModInputField FocusedInput(string text, int caret)
    {
        var input = ModUI.AddInput(Host.Load(), "word", "Word", text);
        EventSystem.current.SetSelectedGameObject(input.gameObject);
        input.stringPosition = caret;
        return input;
    }
}
