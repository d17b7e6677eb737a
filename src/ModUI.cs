/*
 * Builds settings-panel rows at runtime by cloning game prefabs and scene objects, then restyling
 * and rewiring them: category headers, dot dividers, toggles, sliders, dropdowns, keybind rows,
 * text inputs and small icon buttons beside a row. Each row is anchored to the parent's top-right
 * corner at a fixed size, and this class sets no vertical offset. Templates found by scene search
 * are cached in static fields on first use and reused by later calls. Most builders first attach
 * an EscapeGuardDriver to the parent panel, and input rows report focus and blur to EscapeGuard.
 * Option rows get their listeners wired before Initialize, then an OptionLabelOverride keeps the
 * caller's label.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pigeon.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace MycoMenuLib {
    public static class ModUI {
        // Stock settings rows: 300 wide, 40 tall, right-anchored to the panel edge.
        private const float RowWidth = 300f;
        /// <summary>
        /// Also used as the horizontal step per slot in AddRowAction and as the fallback height for
        /// single-line inputs.
        /// </summary>
        private const float RowHeight = 40f;

        /// <summary>
        /// Found by scene search on the first AddDivider call; once the found object is destroyed,
        /// Unity's == null reports true and the search runs again.
        /// </summary>
        private static DotMatrix _dividerTemplate;

        // Reference copies of in-game prefabs. Cloned instances drift out of sync with upstream UI updates,
        // so instead we always borrow live prefabs from the loaded game at runtime.
        private static DropdownOption _sDropdownTemplate;
        private static RebindOption _sRebindTemplate;
        /// <summary>
        /// Unlike the two fields above, this is the ToggleOption prefab's nameText, and it is only
        /// ever instantiated, never shown itself.
        /// </summary>
        private static TextMeshProUGUI _sLabelTemplate;

        /// <summary>
        /// Returns null when no label template exists. A width or height of zero or less falls back
        /// to RowWidth and RowHeight.
        /// </summary>
        public static TextMeshProUGUI AddCategory(RectTransform parent, string label, float width = 0, float height = 0) {
            // Runs before the template check, so the panel gets its guard even when this call
            // returns null.
            EnsureEscapeGuard(parent);
            var template = GetLabelTemplate();
            if (template == null) return null;
            var go = new GameObject($"{label} [Category]", typeof(RectTransform));
            var rt = (RectTransform)go.transform;
            rt.SetParent(parent, false);
            SetRowRect(rt, width > 0 ? width : RowWidth, height > 0 ? height : RowHeight);

            var text = AddRowLabel(rt, label);
            // If the label cannot be made, the empty row object is destroyed so no blank gap is
            // left in the panel.
            if (text == null) {
                UnityEngine.Object.Destroy(go);
                return null;
            }

            text.fontStyle = FontStyles.Bold;
            text.fontSize = 22f;
            return text;
        }

        public static void AddDivider(RectTransform parent) {
            if (_dividerTemplate == null) {
                // Inactive objects are included in the search; with no DotMatrix anywhere the
                // method returns having added nothing.
                _dividerTemplate = UnityEngine.Object.FindObjectsByType<DotMatrix>(FindObjectsInactive.Include).FirstOrDefault();
                if (_dividerTemplate == null) return;
            }

            // Example: a 1200-wide parent gives min(1200 - 300 - 12, 700) = 700, so the container
            // is 700 + 10 + 300 = 1010 wide; an 800-wide parent gives 488 and a 798-wide
            // container.
            float maxWidth = Mathf.Min(parent.rect.width - RowWidth - 12, 700);
            var container = new GameObject("Divider", typeof(RectTransform)).transform as RectTransform;
            container.SetParent(parent, false);
            container.anchorMin = new Vector2(1, 1);
            container.anchorMax = new Vector2(1, 1);
            container.pivot = new Vector2(1, 1);
            container.sizeDelta = new Vector2(maxWidth + 10 + RowWidth, 16);
            container.anchoredPosition = Vector2.zero;

            // The clone is stretched to fill the 16-tall container by zero anchors-to-edge
            // offsets.
            var obj = UnityEngine.Object.Instantiate(_dividerTemplate.gameObject, container, false);
            var rt = (RectTransform)obj.transform;
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;
            var dots = obj.GetComponent<DotMatrix>();
            // A clone without a DotMatrix is left in place unstyled.
            if (dots == null) return;
            dots.size = 2;
            dots.spacing = 12.0f;
            dots.center = false;
            // Not a raycast target, so the divider never takes hover or clicks meant for rows
            // around it.
            dots.raycastTarget = false;
            dots.color = new Color(1, 1, 1, 0.25f);
        }

        /// <summary>
        /// Returns null when control or icon is null or when the control's parent is not a
        /// RectTransform. The button is a child of the control, so it moves and is destroyed with
        /// that row.
        /// </summary>
        public static GameObject AddRowAction(Component control, Sprite icon, int slot, Action onClick) {
            if (control == null || icon == null) return null;
            var controlRect = (RectTransform)control.transform;
            if (controlRect.parent is not RectTransform panel) return null;

            // Icons borrow RowHeight of width each, packed right-to-left from the label's left edge,
            // and are clamped so they never go further left than the panel's left edge.
            float labelLeft = GetLabelLeft(controlRect);
            // Example: panel 1200 wide, control 300 wide gives labelLeft -710 and minX -896; slot
            // 0 lands at -718, slot 1 at -758, and slot 5 would be -918 but is clamped to -896.
            float minX = -(panel.rect.width - controlRect.rect.width) + 4;
            float x = Mathf.Max(labelLeft - 8 - slot * RowHeight, minX);

            var obj = UnityEngine.Object.Instantiate(ModResources.Instance.NormalButton, controlRect, false);
            obj.name = $"RowAction {slot}";
            // Park it inactive while the label gets torn down, so the stock MenuButton awake doesn't auto-localize
            // and replace the nameText fields with its own [LOC]Key text.
            obj.gameObject.SetActive(false);
            var objRect = (RectTransform)obj.transform;
            objRect.anchorMin = new Vector2(0, 0.5f);
            objRect.anchorMax = new Vector2(0, 0.5f);
            objRect.pivot = new Vector2(1, 0.5f);
            // Anchored at the control's left-middle with a right-edge pivot, so x is where the
            // button's right edge sits; the button is 36 wide and 32 tall.
            objRect.sizeDelta = new Vector2(36, RowHeight - 8);
            objRect.anchoredPosition = new Vector2(x, 0);

            // Drop the button's text label; the icon takes its place.
            if (obj.SecondaryGraphic is TextMeshProUGUI leftoverLabel) UnityEngine.Object.Destroy(leftoverLabel.gameObject);

            // Then, plop on its place the image.
            var iconObject = new GameObject("Icon", typeof(RectTransform), typeof(Image));
            var iconRect = (RectTransform)iconObject.transform;
            iconRect.SetParent(obj.transform, false);
            iconRect.anchorMin = new Vector2(0.5f, 0.5f);
            iconRect.anchorMax = new Vector2(0.5f, 0.5f);
            iconRect.sizeDelta = new Vector2(22, 22);
            var iconImage = iconObject.GetComponent<Image>();
            iconImage.sprite = icon;
            // Not a raycast target, so clicks on the icon reach the button beneath it.
            iconImage.raycastTarget = false;

            // Runtime listeners copied with the clone are removed before the caller's action is
            // hooked.
            obj.OnClickUp.RemoveAllListeners();
            obj.OnClickUp.AddListener(() => onClick());

            // Shown only now that the label is gone and the icon is in place.
            obj.gameObject.SetActive(true);
            return obj.gameObject;
        }

        /// <summary>
        /// The passed value becomes the option's default, stored as 1 or 0 within a 0 to 1 range.
        /// </summary>
        public static ToggleOption AddToggle(RectTransform parent, string id, string label, bool value, Action<bool> onChanged, float width = RowWidth, float height = RowHeight) {
            EnsureEscapeGuard(parent);

            var option = UnityEngine.Object.Instantiate(ModResources.Instance.ToggleOption, parent, false);
            option.gameObject.name = $"{id} [Toggle]";
            SetRowRect((RectTransform)option.transform, width, height);

            option.id = id;
            option.nameText.text = label;
            option.valueType = Option.ValueType.Bool;
            option.defaultValue = value ? 1 : 0;
            option.minValue = 0;
            option.maxValue = 1;
            // Anything above 0.5 reads as on, so the stored 0 and 1 map cleanly to false and true.
            if (onChanged != null) option.applyValue.AddListener(v => onChanged(v > 0.5f));
            // Load persisted value without applying it.
            option.Initialize();
            // Added after Initialize, so the keeper starts with the caller's label already in
            // nameText.
            KeepLabel(option, label);
            return option;
        }

        public static Option AddFloatSlider(RectTransform parent, string id, string label, float value, float min, float max, int digits, Action<float> onChanged, float width = RowWidth, float height = RowHeight) {
            // digits controls how many decimals the value text shows; see FormatSliderText.
            return AddSlider(parent, id, label, value, min, max, false, digits, onChanged, width, height);
        }

        public static Option AddIntSlider(RectTransform parent, string id, string label, int value, int min, int max, Action<int> onChanged, float width = RowWidth, float height = RowHeight) {
            // Values are rounded before reaching the caller, and a null callback is skipped by the
            // null-conditional call.
            return AddSlider(parent, id, label, value, min, max, true, 0, v => onChanged?.Invoke(Mathf.RoundToInt(v)), width, height);
        }

        /// <summary>
        /// Logs a warning and returns null when no template is found or options is null or empty.
        /// The index is clamped into range: with 3 options, 7 becomes 2 and -1 becomes 0.
        /// </summary>
        public static DropdownOption AddDropdown(RectTransform parent, string id, string label, string[] options, int index, Action<int> onChanged, float width = RowWidth, float height = RowHeight) {
            EnsureEscapeGuard(parent);
            var template = GetDropdownTemplate();
            if (template == null) {
                Plugin.Logger.LogWarning($"No DropdownOption template found for {id}");
                return null;
            }
            if (options == null || options.Length == 0) {
                Plugin.Logger.LogWarning($"No options to display for {id}");
                return null;
            }

            var option = UnityEngine.Object.Instantiate(template, parent, false);
            option.gameObject.name = $"{id} [Dropdown]";
            // Kept inactive while its fields are set and activated again just before Initialize,
            // so Initialize runs on an active row.
            option.gameObject.SetActive(false);
            SetRowRect((RectTransform)option.transform, width, height);

            option.id = id;
            option.nameText.text = label;
            option.valueType = Option.ValueType.Int;
            option.optionLabels = options;
            // Labels are shown exactly as passed, with no localization lookup.
            option.localizeLabels = false;
            option.isMipBudget = false;
            option.minValue = 0;
            option.maxValue = options.Length - 1;
            option.defaultValue = Mathf.Clamp(index, 0, options.Length - 1);
            option.remapDisplayedValue = false;

            // DropdownOption.GetNextFormattedText keeps stepping past optionLabels.Length until GetStringToggle
            // returns something, so cycling a value whose label reads as empty never comes back. ScrollBar
            // cannot step beyond its snap points, so cap those at our real length.
            var scrollBar = option.GetComponentInChildren<ScrollBar>(true);
            // Example: 4 options give 4 snap points; a single option sets none.
            if (scrollBar != null && options.Length > 1) scrollBar.SetSnapPoints(options.Length, 0);

            // Example: with 3 options a raw value of 2.6 rounds to 3 and is clamped to 2 before
            // the caller sees it.
            if (onChanged != null) option.applyValue.AddListener(v => onChanged(Mathf.Clamp(Mathf.RoundToInt(v), 0, options.Length - 1)));
            option.gameObject.SetActive(true);
            // Load persisted value without applying it
            option.Initialize();
            // Written again after activation and Initialize, so whatever those steps left in
            // nameText is replaced by the caller's label.
            option.nameText.text = label;
            KeepLabel(option, label);
            return option;
        }

        /// <summary>
        /// T is the caller's binding type: factory builds it from a captured key and modifiers,
        /// format turns it into display text, and default(T) counts as unbound. Returns null with a
        /// warning when no usable template exists.
        /// </summary>
        public static RebindOption AddKeybind<T>(RectTransform parent, string id, string label, T current, Func<KeyCode, KeyCode[], T> factory, Func<T, string> format, Action<T> onChanged, float width = RowWidth, float height = RowHeight) {
            EnsureEscapeGuard(parent);
            var template = GetRebindTemplate();
            if (template == null) {
                Plugin.Logger.LogWarning($"No RebindOption template found for {id}");
                return null;
            }

            var row = UnityEngine.Object.Instantiate(template, parent, false);
            row.gameObject.name = $"{id} [{typeof(T).Name}]";
            row.gameObject.SetActive(false);
            SetRowRect((RectTransform)row.transform, width, height);

            // Stock awake validates the cloned binding prefs. A value from another mod will throw InvalidCastException,
            // so -1 means "never written, use ours" and avoid the validator.
            row.bindingIndexKeyboard = -1;
            row.bindingIndexGamepad = -1;

            if (row.actionNameText != null) row.actionNameText.text = label;
            if (row.bindingText != null) {
                // The binding text shrinks from the prefab's font size down to 8 and ellipsizes on
                // one line, so long key combinations stay inside the row.
                row.bindingText.text = format(current);
                row.bindingText.enableAutoSizing = true;
                row.bindingText.fontSizeMax = row.bindingText.fontSize;
                row.bindingText.fontSizeMin = 8;
                row.bindingText.overflowMode = TextOverflowModes.Ellipsis;
                row.bindingText.textWrappingMode = TextWrappingModes.NoWrap;
            }

            // Captured by the click closure and updated after every capture, so each new Begin
            // call sees whether a binding currently exists.
            bool hasValue = !EqualityComparer<T>.Default.Equals(current, default(T));
            var capture = row.gameObject.AddComponent<KeybindCapture>();
            // Added disabled; it is only started through Begin from the button's click handler.
            capture.enabled = false;

            // Stock awake also ran RebindButton.Awake, which replaced OnClickUp with a startRebinding listener.
            // Prefab instances share their DoubleDefaultButton with the settings scene, so unbind that too and hook our own.
            var button = row.GetComponent<DoubleDefaultButton>();
            if (button != null) {
                button.OnClickUp.RemoveAllListeners();
                // Persistent calls are cleared as well, since RemoveAllListeners leaves serialized
                // ones in place.
                ClearPersistentCalls(button.OnClickUp);
                // On completion the callback builds the value, recomputes hasValue, refreshes the
                // text, then notifies the caller. Without a DoubleDefaultButton the row is shown
                // but never starts a capture.
                button.OnClickUp.AddListener(() => capture.Begin(row.bindingText, hasValue, (key, modifiers) => {
                    T value = factory(key, modifiers);
                    hasValue = !EqualityComparer<T>.Default.Equals(value, default);
                    if (row.bindingText != null) row.bindingText.text = format(value);
                    onChanged?.Invoke(value);
                }));
            }
            row.gameObject.SetActive(true);
            return row;
        }

        /// <summary>
        /// Shared by the float and int builders. The current value becomes the default, and the
        /// caller's listener is added before the value-text listener, so it runs first on each
        /// applied value.
        /// </summary>
        private static Option AddSlider(RectTransform parent, string id, string label, float current, float min, float max, bool isInt, int digits, Action<float> onChanged, float width, float height) {
            EnsureEscapeGuard(parent);

            var slider = UnityEngine.Object.Instantiate(ModResources.Instance.SliderOption, parent, false);
            slider.gameObject.name = $"{id} [{(isInt ? "Int" : "Float")}]";
            SetRowRect((RectTransform)slider.transform, width, height);

            slider.id = id;
            slider.nameText.text = label;
            slider.valueType = isInt ? Option.ValueType.Int : Option.ValueType.Float;
            slider.defaultValue = current;
            slider.minValue = min;
            slider.maxValue = max;
            slider.remapDisplayedValue = false;
            slider.roundValueTextToInt = false;
            slider.roundDigits = digits;

            if (isInt) {
                // ScrollBar.Set clamps non-discrete steps to 2 snap points and would silently kill our integer
                // range. Snap to one step per value instead.
                var scrollBar = slider.GetComponentInChildren<ScrollBar>(true);
                // Example: min 1 and max 10 give 10 snap points; min 0.5 and max 3.2 give
                // round(2.7) + 1 = 4; equal bounds give 1 and no snap points are set.
                int steps = Mathf.RoundToInt(max - min) + 1;
                if (scrollBar != null && steps > 1) scrollBar.SetSnapPoints(steps, 0);
            }

            // The mod callback just relays the raw number.
            if (onChanged != null) slider.applyValue.AddListener(v => onChanged(v));

            // Replaces the prefab's own value text with this class's formatting each time a value
            // is applied.
            if (slider.valueText != null) slider.applyValue.AddListener(v => slider.valueText.text = FormatSliderText(v, isInt, digits));

            // Load persisted value without applying it.
            slider.Initialize();
            KeepLabel(slider, label);
            return slider;
        }

        /// <summary>
        /// Invariant culture keeps the decimal point a dot whatever the player's locale. With 2
        /// digits the format is "0.##", so 3.14159 shows as 3.14, 2.5 as 2.5 and 2 as 2.
        /// </summary>
        private static string FormatSliderText(float value, bool isInt, int digits) {
            if (isInt) return Mathf.RoundToInt(value).ToString(System.Globalization.CultureInfo.InvariantCulture);
            string format = digits > 0 ? "0." + new string('#', digits) : "0";
            return value.ToString(format, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Uses default field options and listens to onEndEdit instead of onValueChanged, so the
        /// caller hears only the finished text.
        /// </summary>
        public static ModInputField AddTextInput(RectTransform parent, string id, string label, string value, Action<string> onEndEdit, float width = 0, float height = 0) {
            var input = AddInput(parent, id, label, value, new InputFieldOptions(), null, width, height);
            if (input != null && onEndEdit != null) input.onEndEdit.AddListener(s => onEndEdit(s));
            return input;
        }

        /// <summary>
        /// Same as the full overload with default field options; the null options object is
        /// replaced with defaults there.
        /// </summary>
        public static ModInputField AddInput(RectTransform parent, string id, string label, string value, Action<string> onChanged, float width = 0, float height = 0) {
            return AddInput(parent, id, label, value, null, onChanged, width, height);
        }

        /// <summary>
        /// Returns null, destroying the half-built row, when no text template exists. The row is a
        /// NormalButton clone stripped to its background, then given a ModInputField.
        /// </summary>
        public static ModInputField AddInput(RectTransform parent, string id, string label, string value, InputFieldOptions fieldOptions = null, Action<string> onChanged = null, float width = 0, float height = 0) {
            EnsureEscapeGuard(parent);
            fieldOptions ??= new InputFieldOptions();

            // Example: a 1200-wide panel gives maxWidth 700 and width max(1200 - 700 - 24, 300) =
            // 476; a 600-wide panel gives maxWidth 288 and width max(288, 300) = 300.
            if (width <= 0) {
                float panelWidth = parent.rect.width;
                float maxWidth = Mathf.Max(0, Mathf.Min(panelWidth - RowWidth - 12, 700));
                width = Mathf.Max(panelWidth - maxWidth - 24, RowWidth);
            }
            // Priority is the explicit height, then fieldOptions.Height, then 120 for multiline,
            // then RowHeight.
            if (height <= 0) {
                if (fieldOptions.Height > 0) height = fieldOptions.Height;
                else if (fieldOptions.Multiline) height = 120;
                else height = RowHeight;
            }

            var row = UnityEngine.Object.Instantiate(ModResources.Instance.NormalButton, parent, false);
            row.gameObject.name = $"{id} [Input]";
            // Hide it, the things we need removed, add the necessary components, unhide it. Gets rid of the butt ugly localization.
            row.gameObject.SetActive(false);
            SetRowRect((RectTransform)row.transform, width, height);
            // The label is added while the row is still inactive.
            var nameText = AddRowLabel((RectTransform)row.transform, label);

            var button = row.GetComponent<DefaultButton>();
            // Both graphics are read before DefaultButton is destroyed; Object.Destroy is deferred
            // to the end of the frame, so these references are still usable below.
            var primaryGraphic = button != null ? button.MainGraphic : null;
            var secondaryGraphic = button != null ? button.secondaryGraphic : null;
            // Remove all mouse button graphics
            if (button != null) UnityEngine.Object.Destroy(button);

            var colorButton = row.GetComponent<ColorButtonInstant>();
            if (colorButton != null) UnityEngine.Object.Destroy(colorButton);
            // The button's own text object goes, leaving room for the field text.
            if (secondaryGraphic != null) UnityEngine.Object.Destroy(secondaryGraphic.gameObject);

            // Add the fancy BKG from the settings page menu, kinda cool
            var background = row.transform.Find("BKG");
            var bevel = background != null ? background.GetComponent<BevelRect>() : null;
            if (bevel != null) {
                bevel.SetCorners(0);
                bevel.color = new Color(0.12f, 0.12f, 0.12f, 1f);
            }

            // When BKG has a Graphic it becomes the input's target graphic instead of the button's
            // main graphic.
            if (background != null) primaryGraphic = background.GetComponent<Graphic>() ?? primaryGraphic;

            var outline = row.GetComponent<BevelRectOutline>();
            if (outline != null) {
                outline.SetCorners(0);
                outline.color = Color.white;
            }
            // Gives the row a raycast hit area so pointer clicks on it reach the input field.
            if (primaryGraphic != null) primaryGraphic.raycastTarget = true;

            // Visibility toggle
            bool showReveal = !fieldOptions.ReadOnly && fieldOptions.Type == ModInputType.Password && fieldOptions.ShowRevealButton;
            // The right inset of 78 leaves room for the 60-wide reveal button placed 8 from the
            // edge, plus 10 of padding.
            var viewport = CreateViewport(row.transform, showReveal);

            TextMeshProUGUI placeholderText = null;
            // Created before the input text, so as the earlier sibling it draws beneath it. No
            // placeholder object exists when the placeholder string is null or empty.
            if (!string.IsNullOrEmpty(fieldOptions.Placeholder)) placeholderText = CreateInputText(viewport, fieldOptions, true);
            var inputText = CreateInputText(viewport, fieldOptions, false);
            if (inputText == null) {
                UnityEngine.Object.Destroy(row.gameObject);
                return null;
            }

            var input = row.gameObject.AddComponent<ModInputField>();
            input.textViewport = viewport;
            input.lineType = fieldOptions.Multiline ? TMP_InputField.LineType.MultiLineNewline : TMP_InputField.LineType.SingleLine;
            input.textComponent = inputText;
            input.placeholder = placeholderText;
            input.targetGraphic = primaryGraphic;
            input.transition = Selectable.Transition.None;
            input.richText = fieldOptions.RichText;
            input.caretWidth = 2;
            input.customCaretColor = true;
            // The caret takes the text's color so it matches the typed characters.
            input.caretColor = inputText.color;
            input.selectionColor = new Color(1f, 1f, 1f, 0.25f);
            input.asteriskChar = fieldOptions.MaskCharacter;
            input.deleteWordWithCtrlBackspace = fieldOptions.DeleteWordWithCtrlBackspace;
            input.deleteWordWithCtrlDelete = fieldOptions.DeleteWordWithCtrlDelete;
            input.nameLabel = nameText;
            input.readOnly = fieldOptions.ReadOnly;
            // Password fields start masked; for other types the revealed flag has no effect.
            ApplyInputType(input, fieldOptions, revealed: fieldOptions.Type != ModInputType.Password);
            // Set after ApplyInputType; the reveal handler reapplies both in this same order.
            input.characterLimit = fieldOptions.CharacterLimit;
            // Sets the starting text without firing onValueChanged, and a null value becomes an
            // empty field.
            input.SetTextWithoutNotify(value ?? string.Empty);

            // Make read only a bit different so it doesnt feel identical to interactive fields
            if (fieldOptions.ReadOnly) {
                input.caretWidth = 0;
                input.selectionColor = new Color(1f, 1f, 1f, 0.1f);
                inputText.color = new Color(1f, 1f, 1f, 0.35f);
                if (bevel != null) bevel.color = new Color(0.05f, 0.05f, 0.05f, 1f);
                if (outline != null) outline.color = new Color(1f, 1f, 1f, 0.25f);
            }

            if (onChanged != null) input.onValueChanged.AddListener(s => onChanged(s));
            // Focus and blur are reported to EscapeGuard, which pairs with the EscapeGuardDriver
            // put on the panel above.
            input.onSelect.AddListener(_ => EscapeGuard.OnInputFocused(input));
            input.onDeselect.AddListener(_ => EscapeGuard.OnInputBlurred(input));
            if (showReveal) AddRevealButton((RectTransform)row.transform, input, fieldOptions);
            // Shown only after every component and listener is in place.
            row.gameObject.SetActive(true);
            return input;
        }

        private static RectTransform CreateViewport(Transform row, bool reveal) {
            // RectMask2D clips the text to the viewport, inset 10 on the left and 6 top and
            // bottom.
            var viewport = new GameObject("Viewport", typeof(RectTransform), typeof(RectMask2D)).GetComponent<RectTransform>();
            viewport.SetParent(row, false);
            viewport.anchorMin = Vector2.zero;
            viewport.anchorMax = Vector2.one;
            viewport.offsetMin = new Vector2(10, 6);
            viewport.offsetMax = new Vector2(reveal ? -78 : -10, -6);
            return viewport;
        }

        /// <summary>
        /// Returns null with a warning when no label template exists, which makes AddInput destroy
        /// its row. The text fills the viewport and defaults to size 22.
        /// </summary>
        private static TextMeshProUGUI CreateInputText(RectTransform viewport, InputFieldOptions fieldOptions, bool placeholder) {
            var template = GetLabelTemplate();
            if (template == null) {
                Plugin.Logger.LogWarning("No TMP text template found for input field");
                return null;
            }

            var text = UnityEngine.Object.Instantiate(template, viewport, false);
            text.gameObject.name = placeholder ? "Placeholder" : "Text";
            text.rectTransform.anchorMin = Vector2.zero;
            text.rectTransform.anchorMax = Vector2.one;
            text.rectTransform.offsetMin = Vector2.zero;
            text.rectTransform.offsetMax = Vector2.zero;
            text.alignment = TextAlignmentOptions.MidlineLeft;
            text.textWrappingMode = fieldOptions.Multiline ? TextWrappingModes.Normal : TextWrappingModes.NoWrap;
            // Overflow lets long text run on, and the viewport's mask does the clipping.
            text.overflowMode = TextOverflowModes.Overflow;
            text.raycastTarget = false;
            text.fontSize = fieldOptions.FontSize > 0 ? fieldOptions.FontSize : 22;
            text.richText = fieldOptions.RichText;
            text.text = placeholder ? fieldOptions.Placeholder : string.Empty;
            // The placeholder keeps the template's color at half alpha so it reads as a hint.
            if (placeholder) text.color = new Color(text.color.r, text.color.g, text.color.b, 0.5f);
            return text;
        }

        /// <summary>
        /// A masked password returns early. A revealed password falls through the switch, which has
        /// no Password case, so it becomes Standard with no validation and shows plain text.
        /// </summary>
        private static void ApplyInputType(ModInputField input, InputFieldOptions fieldOptions, bool revealed) {
            if (fieldOptions.Type == ModInputType.Password && !revealed) {
                input.contentType = TMP_InputField.ContentType.Password;
                input.characterValidation = TMP_InputField.CharacterValidation.None;
                input.inputType = TMP_InputField.InputType.Password;
                return;
            }

            switch (fieldOptions.Type) {
                case ModInputType.Integer:
                    input.contentType = TMP_InputField.ContentType.IntegerNumber;
                    input.characterValidation = TMP_InputField.CharacterValidation.Integer;
                    break;
                case ModInputType.Decimal:
                    input.contentType = TMP_InputField.ContentType.DecimalNumber;
                    input.characterValidation = TMP_InputField.CharacterValidation.Decimal;
                    break;
                case ModInputType.Alphanumeric:
                    input.contentType = TMP_InputField.ContentType.Alphanumeric;
                    input.characterValidation = TMP_InputField.CharacterValidation.Alphanumeric;
                    break;
                case ModInputType.Name:
                    input.contentType = TMP_InputField.ContentType.Name;
                    input.characterValidation = TMP_InputField.CharacterValidation.Name;
                    break;
                case ModInputType.Email:
                    input.contentType = TMP_InputField.ContentType.EmailAddress;
                    input.characterValidation = TMP_InputField.CharacterValidation.EmailAddress;
                    break;
                default:
                    input.contentType = TMP_InputField.ContentType.Standard;
                    input.characterValidation = TMP_InputField.CharacterValidation.None;
                    break;
            }
            // Every type except a masked password ends up with the Standard input type.
            input.inputType = TMP_InputField.InputType.Standard;
        }

        /// <summary>
        /// Adds a 60 by 30 button, 8 in from the row's right edge, whose label toggles between SHOW
        /// and HIDE.
        /// </summary>
        private static void AddRevealButton(RectTransform row, ModInputField input, InputFieldOptions fieldOptions) {
            var button = UnityEngine.Object.Instantiate(ModResources.Instance.NormalButton, row, false);
            button.gameObject.name = "Reveal";
            var rect = (RectTransform)button.transform;
            rect.anchorMin = new Vector2(1, 0.5f);
            rect.anchorMax = new Vector2(1, 0.5f);
            rect.pivot = new Vector2(1, 0.5f);
            rect.sizeDelta = new Vector2(60, 30);
            rect.anchoredPosition = new Vector2(-8, 0);

            var label = button.secondaryGraphic as TextMeshProUGUI;
            if (label != null) {
                label.text = "SHOW";
                label.fontSize = 16;
            }

            button.OnClickUp.RemoveAllListeners();
            ClearPersistentCalls(button.OnClickUp);
            // Per-button state captured by the handler; it starts false to match the masked field
            // AddInput creates.
            bool visible = false;
            button.OnClickUp.AddListener(() => {
                visible = !visible;
                // Text and caret position are saved first, then restored after the type change
                // without firing onValueChanged, and ForceLabelUpdate redraws at once so the mask
                // change is visible immediately.
                string value = input.text;
                int caretPosition = input.stringPosition;
                ApplyInputType(input, fieldOptions, visible);
                input.characterLimit = fieldOptions.CharacterLimit;
                input.SetTextWithoutNotify(value);
                input.stringPosition = caretPosition;
                input.ForceLabelUpdate();
                if (label != null) label.text = visible ? "HIDE" : "SHOW";
            });
        }

        /// <summary>
        /// Returns the label's left edge relative to the row's left edge, or -RowWidth when the row
        /// has no RectTransform parent. Example: panel 1200, row 300 gives -10 - (0 + 700) = -710;
        /// a 200-wide row gives -810.
        /// </summary>
        private static float GetLabelLeft(RectTransform row) {
            if (row.parent is not RectTransform panel) return -RowWidth;
            float maxWidth = Mathf.Min(panel.rect.width - RowWidth - 12, 700);
            return -10 - ((RowWidth - row.rect.width) + maxWidth);
        }

        private static TextMeshProUGUI AddRowLabel(RectTransform row, string label) {
            var template = GetLabelTemplate();
            if (template == null) return null;
            var text = UnityEngine.Object.Instantiate(template, row, false);
            text.gameObject.name = "Name";
            text.text = label;
            text.alignment = TextAlignmentOptions.MidlineLeft;
            text.enableAutoSizing = false;
            text.raycastTarget = false;

            // Rows without a RectTransform parent keep the template's label width.
            if (row.parent is not RectTransform) return text;

            // Example: a standard row in a 1200-wide panel gives -10 - (-710) = 700; a zero or
            // negative result keeps the template width.
            float labelWidth = -10 - GetLabelLeft(row);
            if (labelWidth > 0) text.rectTransform.sizeDelta = new Vector2(labelWidth, text.rectTransform.sizeDelta.y);
            return text;
        }

        private static void EnsureEscapeGuard(RectTransform parent) {
            // One driver per panel; a null parent or an existing driver means nothing is added.
            if (parent == null || parent.GetComponent<EscapeGuardDriver>() != null) return;
            parent.gameObject.AddComponent<EscapeGuardDriver>();
        }

        /// <summary>
        /// Adds a hover tooltip to any mod UI control and its label. Non-interactable text gets raycastTarget set so
        /// EventSystem hover reaches it; the controls own graphic is left alone to avoid fighting with stock hover/click
        /// behavior. Control may be an Option, RebindOption, or ModInputField; safe to call with a null description.
        /// </summary>
        public static ConfigHoverInfo SetDescription(Component control, string description) => SetDescription<ConfigHoverInfo>(control, description);

        /// <summary>
        /// The label is chosen by the control's type; any other type, a missing label or a
        /// whitespace description returns null. An existing component on the label is reused, so
        /// repeated calls update its description instead of stacking components.
        /// </summary>
        private static T SetDescription<T>(Component control, string description) where T : ConfigHoverInfo {
            if (control == null || string.IsNullOrWhiteSpace(description)) return null;

            TMP_Text label = control switch {
                Option option => option.nameText,
                RebindOption rebind => rebind.actionNameText,
                ModInputField field => field.nameLabel,
                _ => null
            };
            if (label == null) return null;

            label.raycastTarget = true;
            var info = label.GetComponent<T>();
            if (info == null) {
                info = label.gameObject.AddComponent<T>();
            }
            info.description = description;
            return info;
        }

        // Stock panels copy the slider name over every hover-help target, so keepers re-apply it after the copy lands.
        private static void KeepLabel(Option option, string label) {
            // Each call adds a new keeper component to the option.
            var keeper = option.gameObject.AddComponent<OptionLabelOverride>();
            keeper.Label = option.nameText;
            keeper.DisplayName = label;
        }

        /// <summary>
        /// Every row starts at the parent's top-right corner with a top-right pivot and zero
        /// offset.
        /// </summary>
        private static void SetRowRect(RectTransform rt, float width = RowWidth, float height = RowHeight) {
            rt.anchorMin = new Vector2(1, 1);
            rt.anchorMax = new Vector2(1, 1);
            rt.pivot = new Vector2(1, 1);
            rt.sizeDelta = new Vector2(width, height);
            rt.anchoredPosition = Vector2.zero;
        }

        // Pick the right "friend" for each control so our rows inherit Mycopunk's look, hover, and sound.
        private static DropdownOption GetDropdownTemplate() {
            if (_sDropdownTemplate == null) {
                // Search order: scene objects including inactive ones in settings style, then
                // every loaded DropdownOption in settings style, then any non-null scene dropdown
                // as a last resort.
                _sDropdownTemplate = UnityEngine.Object.FindObjectsByType<DropdownOption>(FindObjectsInactive.Include).FirstOrDefault(IsSettingsStyleDropdown)
                           ?? Resources.FindObjectsOfTypeAll<DropdownOption>().FirstOrDefault(IsSettingsStyleDropdown)
                           ?? UnityEngine.Object.FindObjectsByType<DropdownOption>(FindObjectsInactive.Include).FirstOrDefault(option => option != null);
            }
            return _sDropdownTemplate;
        }

        // The main menu also has a quality dropdown instance, but it is not a standard two-column settings row.
        private static bool IsSettingsStyleDropdown(DropdownOption option) {
            // A name label anchored within the left quarter marks the two-column row layout.
            return option != null && option.valueText != null && option.nameText != null
                && option.nameText.rectTransform.anchorMin.x < 0.25f;
        }

        private static RebindOption GetRebindTemplate() {
            if (_sRebindTemplate == null) {
                // There is no unfiltered fallback here, so with nothing usable this returns null
                // and AddKeybind logs and returns null.
                _sRebindTemplate = UnityEngine.Object.FindObjectsByType<RebindOption>(FindObjectsInactive.Include).FirstOrDefault(IsUsableRebindTemplate)
                           ?? Resources.FindObjectsOfTypeAll<RebindOption>().FirstOrDefault(IsUsableRebindTemplate);
            }
            return _sRebindTemplate;
        }

        private static bool IsUsableRebindTemplate(RebindOption option) {
            // Rows made by AddKeybind set the keyboard index to -1, so they never qualify as
            // templates themselves.
            return option != null && option.inputAction != null && option.bindingIndexKeyboard >= 0;
        }

        // Row labels come from the toggle prefab (same nameText the option components use).
        private static TextMeshProUGUI GetLabelTemplate() {
            // While the ToggleOption prefab is missing, this stays null and the lookup is retried
            // on every call.
            if (_sLabelTemplate == null && ModResources.Instance.ToggleOption != null) _sLabelTemplate = ModResources.Instance.ToggleOption.nameText;
            return _sLabelTemplate;
        }

        private static void ClearPersistentCalls(UnityEventBase evt) {
            // RemoveAllListeners only drops runtime listeners, but cloned prefab buttons also carry
            // serialized persistent calls inherited from the prefab's original onClick.
            object persistentCalls = typeof(UnityEventBase).GetField("m_PersistentCalls", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)?.GetValue(evt);
            object calls = persistentCalls?.GetType().GetField("m_Calls", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)?.GetValue(persistentCalls);
            if (calls is System.Collections.IList list) list.Clear();
        }
    }
}
