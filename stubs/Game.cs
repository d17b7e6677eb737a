// Stand-in for the game's own assembly (Pigeon, Pigeon.UI, Menu, WindowSystem): the stock
// settings rows, buttons and hover display that the library borrows, the menu and window closes
// that Escape reaches, and Stubs.StockMenu, the loaded game's settings menu.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Pigeon;
using Pigeon.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class Menu : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnCancel() => gameObject.SetActive(false);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnClosePressed() => gameObject.SetActive(false);
}

public static class WindowSystem
{
    private static readonly List<GameObject> Open = new();

    public static void OpenWindow(GameObject window)
    {
        Open.Remove(window);
        Open.Add(window);
        window.SetActive(true);
    }

    // Closes the topmost open window; false when none is open.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool TryEscape()
    {
        Open.RemoveAll(w => w == null || !w.activeSelf);
        if (Open.Count == 0) return false;
        Open[Open.Count - 1].SetActive(false);
        Open.RemoveAt(Open.Count - 1);
        return true;
    }
}

namespace Pigeon
{
    public struct AnchorParams
    {
        public Vector2 Offset, Pivot;
        public bool GamepadOnly;
    }

    public class HoverInfo : MonoBehaviour
    {
        public virtual string GetInfo(HoverInfoDisplay display) => string.Empty;

        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            if (HoverInfoDisplay.Instance != null) HoverInfoDisplay.Instance.Show(this);
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
            if (HoverInfoDisplay.Instance != null) HoverInfoDisplay.Instance.shown = false;
        }

        // Anchors the info under the control.
        public virtual bool HasAnchor(out AnchorParams anchor)
        {
            anchor = new AnchorParams { Pivot = new Vector2(0.5f, 1f), GamepadOnly = true };
            return true;
        }
    }

    public class HoverInfoDisplay : MonoBehaviour
    {
        public static HoverInfoDisplay Instance { get; private set; }
        public string text;
        public bool shown, anchored;
        public AnchorParams anchor;

        public RectTransform RectTransform => (RectTransform)transform;

        private void Awake() => Instance = this;

        private void OnDestroy()
        {
            if (Instance == this) Instance = null;
        }

        internal void Show(HoverInfo info)
        {
            text = info.GetInfo(this);
            anchored = info.HasAnchor(out anchor);
            shown = true;
        }
    }
}

namespace Pigeon.UI
{
    public class Option : MonoBehaviour
    {
        public enum ValueType { Bool, Int, Float }

        private static readonly Dictionary<string, float> Saved = new();
        public string id;
        public TextMeshProUGUI nameText, valueText;
        public ValueType valueType;
        public float defaultValue, minValue, maxValue, value;
        public bool remapDisplayedValue;
        public UnityEvent<float> applyValue = new();

        // Loads the value saved under id, or the default, without applying it.
        public void Initialize()
        {
            value = Saved.TryGetValue(id, out var saved) ? saved : defaultValue;
            ShowValue();
        }

        // The player's change: saved, shown and applied.
        public void SetValue(float newValue)
        {
            value = Saved[id] = newValue;
            ShowValue();
            applyValue.Invoke(newValue);
        }

        protected virtual void ShowValue() { }
    }

    public class ToggleOption : Option { }

    public class SliderOption : Option
    {
        public bool roundValueTextToInt;
        public int roundDigits;
    }

    public class DropdownOption : Option
    {
        public string[] optionLabels = new string[0];
        public bool localizeLabels, isMipBudget;

        protected override void ShowValue()
        {
            if (valueText != null) valueText.text = optionLabels.ElementAtOrDefault(Mathf.RoundToInt(value));
        }
    }

    public class ScrollBar : MonoBehaviour
    {
        public int snapPoints;
        public void SetSnapPoints(int count, int startIndex) => snapPoints = count;
    }

    public class RebindOption : MonoBehaviour
    {
        public InputAction inputAction;
        public int bindingIndexKeyboard, bindingIndexGamepad;
        public TextMeshProUGUI actionNameText, bindingText;
        public bool rebinding;

        // The stock interactive rebinding, started by the row's button.
        public void StartRebinding() => rebinding = true;
    }

    public class DefaultButton : MonoBehaviour
    {
        public Graphic MainGraphic, secondaryGraphic;
        public UnityEvent OnClickUp = new();
        public Graphic SecondaryGraphic => secondaryGraphic;
    }

    public class DoubleDefaultButton : DefaultButton { }
    public class ColorButtonInstant : MonoBehaviour { }

    public class BevelRect : MaskableGraphic
    {
        public float corners = 8;
        public void SetCorners(float radius) => corners = radius;
    }

    public class BevelRectOutline : BevelRect { }

    public class DotMatrix : MaskableGraphic
    {
        public float size, spacing;
        public bool center;
    }
}

namespace Stubs
{
    // The loaded game: a canvas with the hover display and an open settings menu whose panel holds
    // one stock row of each kind. Loading again replaces the previous one, as a scene load does.
    public static class StockMenu
    {
        private static GameObject _scene;

        public static RectTransform Load()
        {
            if (_scene != null) Object.Destroy(_scene);
            _scene = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas));
            var canvas = (RectTransform)_scene.transform;
            canvas.sizeDelta = new Vector2(Screen.width, Screen.height);
            canvas.localPosition = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
            Child(canvas, "EventSystem", typeof(EventSystem));
            Child(canvas, "HoverInfo", typeof(HoverInfoDisplay));
            var panel = Child(Child(canvas, "Settings", typeof(Menu)), "Content");
            panel.sizeDelta = new Vector2(1200, 800);

            var toggle = Row<ToggleOption>(panel, "Toggle");
            toggle.nameText = Text(toggle, "Name", "Toggle");
            var slider = Row<SliderOption>(panel, "Slider");
            slider.nameText = Text(slider, "Name", "Slider");
            slider.valueText = Text(slider, "Value", "0");
            Child(slider.transform, "ScrollBar", typeof(ScrollBar));
            var dropdown = Row<DropdownOption>(panel, "Dropdown");
            dropdown.nameText = Text(dropdown, "Name", "Dropdown");
            dropdown.nameText.rectTransform.anchorMin = Vector2.zero;
            dropdown.nameText.rectTransform.anchorMax = new Vector2(0, 1);
            dropdown.valueText = Text(dropdown, "Value", "");
            Child(dropdown.transform, "ScrollBar", typeof(ScrollBar));

            var rebind = Row<RebindOption>(panel, "Rebind", typeof(DoubleDefaultButton));
            rebind.inputAction = new InputAction("Jump");
            rebind.actionNameText = Text(rebind, "Action", "Jump");
            rebind.bindingText = Text(rebind, "Binding", "Space");
            rebind.GetComponent<DoubleDefaultButton>().OnClickUp.AddPersistentCall(rebind, nameof(RebindOption.StartRebinding));

            var button = Row<DefaultButton>(panel, "Button", typeof(ColorButtonInstant), typeof(BevelRectOutline));
            button.MainGraphic = Child(button.transform, "BKG", typeof(BevelRect)).GetComponent<BevelRect>();
            button.secondaryGraphic = Text(button, "Text", "BUTTON");
            Child(panel, "Divider", typeof(DotMatrix));
            return panel;
        }

        private static RectTransform Child(Transform parent, string name, params System.Type[] components)
        {
            var go = new GameObject(name, new[] { typeof(RectTransform) }.Concat(components).ToArray());
            go.transform.SetParent(parent, false);
            return (RectTransform)go.transform;
        }

        private static T Row<T>(RectTransform panel, string name, params System.Type[] components) where T : Component
        {
            var row = Child(panel, name, new[] { typeof(T) }.Concat(components).ToArray());
            row.sizeDelta = new Vector2(300, 40);
            return row.GetComponent<T>();
        }

        private static TextMeshProUGUI Text(Component row, string name, string text)
        {
            var label = Child(row.transform, name, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
            label.text = text;
            return label;
        }
    }
}
