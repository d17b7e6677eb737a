// Does the host's part: the game's settings menu is loaded, BepInEx creates the plugin, and one
// mod builds its settings page with every ModUI call. Then the player uses it for a few frames.
using System;
using MycoMenuLib;
using Pigeon.UI;
using Stubs;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

// StockMenu.Load builds a canvas with an event system, the hover display and a Settings menu. It
// returns that menu's Content panel, which holds six stock rows: Toggle, Slider, Dropdown, Rebind,
// Button and Divider.
var panel = StockMenu.Load();
var menu = panel.GetComponentInParent<Menu>();
new GameObject("BepInEx_Manager").AddComponent<Plugin>();
// This count is taken before any mod row exists, so it is 6, and the listing at the end starts
// past the stock rows.
var stockRows = panel.childCount;

ModUI.AddCategory(panel, "Example Mod");
ModUI.AddDivider(panel);
var toggle = ModUI.AddToggle(panel, "example.enabled", "Enabled", true, v => Console.WriteLine($"  onChanged: enabled = {v}"));
var speed = ModUI.AddFloatSlider(panel, "example.speed", "Speed", 1.5f, 0, 10, 2, v => Console.WriteLine($"  onChanged: speed = {v}"));
var count = ModUI.AddIntSlider(panel, "example.count", "Count", 3, 1, 10, v => Console.WriteLine($"  onChanged: count = {v}"));
var mode = ModUI.AddDropdown(panel, "example.mode", "Mode", new[] { "Easy", "Normal", "Hard" }, 1, i => Console.WriteLine($"  onChanged: mode = {i}"));
var bind = ModUI.AddKeybind(panel, "example.bind", "Dash", KeyCode.F, (key, modifiers) => key,
    key => key == KeyCode.None ? "NONE" : key.ToString(), key => Console.WriteLine($"  onChanged: dash = {key}"));
var nick = ModUI.AddTextInput(panel, "example.nick", "Nickname", "", s => Console.WriteLine($"  onEndEdit: nickname = {s}"));
var secret = ModUI.AddInput(panel, "example.token", "Token", "hunter2", new InputFieldOptions { Type = ModInputType.Password });
ModUI.AddRowAction(toggle, new Sprite(), 0, () => Console.WriteLine("  row action clicked"));
ModUI.SetDescription(toggle, "Turns the example mod on and off.");
// This is the first frame, so Time.frameCount becomes 1. The selected object, if any, gets
// OnUpdateSelected, then every running behaviour gets Update and LateUpdate.
Engine.Frame();

Console.WriteLine("The player uses the page:");
toggle.SetValue(0);
speed.SetValue(3.14159f);
count.SetValue(7.4f);
mode.SetValue(2);
var keyboard = Keyboard.current;
bind.GetComponent<DoubleDefaultButton>().OnClickUp.Invoke();
// Press stamps each key with the coming frame, here 2. So wasPressedThisFrame is true only during
// the Engine.Frame that follows, and both keys are released only after it.
keyboard.Press(Key.LeftCtrl);
keyboard.Press(Key.K);
Engine.Frame();
keyboard.Release(Key.K);
keyboard.Release(Key.LeftCtrl);
EventSystem.current.SetSelectedGameObject(nick.gameObject);
nick.text = "Spore";
// Escape is stamped for the frame at 47, so it is seen in that frame while the nickname field is
// still the selected object, and it is still down when OnCancel runs.
keyboard.Press(Key.Escape);
Engine.Frame();
// The stub's OnCancel on its own always deactivates the menu, so the printed state shows whether
// anything kept it open while the field was selected.
menu.OnCancel();
Console.WriteLine($"  Escape in the field: menu open = {menu.gameObject.activeSelf}");
keyboard.Release(Key.Escape);
Console.WriteLine($"  Token before SHOW: {secret.textComponent.text}");
secret.transform.Find("Reveal").GetComponent<DefaultButton>().OnClickUp.Invoke();
// Transform.Find here matches only a direct child with that exact name, so Reveal and RowAction 0
// must sit directly under their rows.
toggle.transform.Find("RowAction 0").GetComponent<DefaultButton>().OnClickUp.Invoke();
toggle.nameText.GetComponent<ConfigHoverInfo>().OnPointerEnter(new PointerEventData(EventSystem.current));
// Instance is the HoverInfoDisplay that StockMenu.Load created; its Awake set it.
Console.WriteLine($"  hover on Enabled: {Pigeon.HoverInfoDisplay.Instance.text}");
// Thirty frames at the default 1/60 s advance Time.unscaledTime by 0.5 s.
for (var i = 0; i < 30; i++) Engine.Frame();

Console.WriteLine("Rows the mod added:");
// Children from index stockRows on are the ones appended after the stock rows.
for (var i = stockRows; i < panel.childCount; i++)
{
    var row = panel.GetChild(i);
    // Each row is labelled by its kind. An Option shows its value text, or the raw value when it
    // has none, as the stock toggle has none. A rebind row shows its binding text, and an input
    // field its Name child and its shown text. Anything else shows the first text among its active
    // children, or nothing.
    var shown = row.GetComponent<Option>() is { } option
        ? $"{option.nameText.text}: {option.valueText?.text ?? option.value.ToString()}"
        : row.GetComponent<RebindOption>() is { } rebind ? $"{rebind.actionNameText.text}: {rebind.bindingText.text}"
        : row.GetComponent<ModInputField>() is { } input ? $"{row.Find("Name").GetComponent<TextMeshProUGUI>().text}: {input.textComponent.text}"
        : row.GetComponentInChildren<TextMeshProUGUI>()?.text ?? "";
    // The format -22 left-aligns the row name in 22 characters.
    Console.WriteLine($"  {row.name,-22} {shown}");
}
Keyboard.current.Press(Key.Escape);
Engine.Frame();
menu.OnCancel();
Console.WriteLine($"Plain Escape: menu open = {menu.gameObject.activeSelf}");
