// Stand-in for TextMeshPro (TMPro): text components holding their settings, and an input field
// that keeps its text, caret, selection and focus and raises its events. Nothing is rendered.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public enum FontStyles { Normal = 0, Bold = 1, Italic = 2 }
    public enum TextAlignmentOptions { Left, Center, Right, MidlineLeft }
    public enum TextOverflowModes { Overflow, Ellipsis, Truncate }
    public enum TextWrappingModes { NoWrap, Normal }

    public class TMP_Text : MaskableGraphic
    {
        public string text = string.Empty;
        public FontStyles fontStyle;
        public float fontSize = 36, fontSizeMin, fontSizeMax;
        public TextAlignmentOptions alignment;
        public bool enableAutoSizing, richText = true;
        public TextOverflowModes overflowMode;
        public TextWrappingModes textWrappingMode = TextWrappingModes.Normal;
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Selectable, IUpdateSelectedHandler
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public enum InputType { Standard, AutoCorrect, Password }
        public enum CharacterValidation { None, Digit, Integer, Decimal, Alphanumeric, Name, Regex, EmailAddress, CustomValidator }
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }

        public UnityEvent<string> onValueChanged = new(), onEndEdit = new(), onSelect = new(), onDeselect = new();
        public RectTransform textViewport;
        public TMP_Text textComponent;
        public Graphic placeholder;
        public LineType lineType;
        public bool richText = true, readOnly, customCaretColor;
        public int caretWidth = 1, characterLimit;
        public Color caretColor, selectionColor;
        public char asteriskChar = '*';
        public ContentType contentType;
        public CharacterValidation characterValidation;
        public InputType inputType;
        private string m_Text = string.Empty;

        public bool isFocused { get; private set; }
        public int selectionStringAnchorPosition { get; set; }
        public int selectionStringFocusPosition { get; set; }

        // Moves the caret and drops the selection.
        public int stringPosition
        {
            get => selectionStringAnchorPosition;
            set => selectionStringAnchorPosition = selectionStringFocusPosition = Mathf.Max(0, Mathf.Min(value, m_Text.Length));
        }

        public string text
        {
            get => m_Text;
            set
            {
                var old = m_Text;
                SetTextWithoutNotify(value);
                if (m_Text != old) onValueChanged.Invoke(m_Text);
            }
        }

        public void SetTextWithoutNotify(string value)
        {
            value ??= string.Empty;
            m_Text = characterLimit > 0 && value.Length > characterLimit ? value.Substring(0, characterLimit) : value;
            selectionStringAnchorPosition = Mathf.Min(selectionStringAnchorPosition, m_Text.Length);
            selectionStringFocusPosition = Mathf.Min(selectionStringFocusPosition, m_Text.Length);
            ForceLabelUpdate();
        }

        public void ForceLabelUpdate()
        {
            if (textComponent != null)
                textComponent.text = inputType == InputType.Password ? new string(asteriskChar, m_Text.Length) : m_Text;
        }

        /// <summary>
        /// Focus is set at once in this stub, unlike TextMeshPro, where a selected field becomes
        /// focused only in its next LateUpdate.
        /// </summary>
        public override void OnSelect(BaseEventData eventData)
        {
            isFocused = true;
            onSelect.Invoke(m_Text);
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            onDeselect.Invoke(m_Text);
        }

        public void DeactivateInputField()
        {
            if (!isFocused) return;
            isFocused = false;
            onEndEdit.Invoke(m_Text);
        }

        // Key handling of the field itself: Backspace and Delete remove the selection, else the
        // character before or after the caret. The stand-in's typing is done through `text`.
        public virtual void OnUpdateSelected(BaseEventData eventData)
        {
            var keyboard = UnityEngine.InputSystem.Keyboard.current;
            if (!isFocused || readOnly || keyboard == null) return;
            // Only Backspace and Delete are read in this stub. In TextMeshPro, Escape also ends
            // the edit as cancelled, and Enter ends the edit of a single-line field; neither
            // happens here.
            bool back = keyboard.backspaceKey.wasPressedThisFrame, forward = keyboard.deleteKey.wasPressedThisFrame;
            int start = Mathf.Min(selectionStringAnchorPosition, selectionStringFocusPosition);
            int end = Mathf.Max(selectionStringAnchorPosition, selectionStringFocusPosition);
            if (start == end && back && start > 0) start--;
            else if (start == end && forward && end < m_Text.Length) end++;
            if (!back && !forward || end == start) return;
            text = m_Text.Remove(start, end - start);
            stringPosition = start;
        }
    }
}
