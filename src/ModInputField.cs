using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

namespace MycoMenuLib;

// What an input field accepts. Text is plain text; the others set the field's content type and
// validation, and Password masks it.
public enum ModInputType
{
    Text,
    Password,
    Integer,
    Decimal,
    Alphanumeric,
    Name,
    Email,
}

// Construction options for a standalone input field.
public class InputFieldOptions
{
    public ModInputType Type;
    public bool Multiline;
    public bool ReadOnly;
    public float Height;

    public int CharacterLimit;
    public bool RichText;
    public string Placeholder;
    public float FontSize;
    public bool ShowRevealButton = true;     // draw the eye toggle on password fields
    public char MaskCharacter = '•';         // shown for password fields while locked
    public bool DeleteWordWithCtrlBackspace = true;
    public bool DeleteWordWithCtrlDelete = true;
}

// The actual input control, built on TMP_InputField. Adds ctrl+backspace/delete
// word removal.
public class ModInputField : TMP_InputField
{
    // Label of the entry this field belongs to.
    internal TMP_Text nameLabel;
    internal bool deleteWordWithCtrlBackspace = true;
    internal bool deleteWordWithCtrlDelete = true;

    public override void OnUpdateSelected(BaseEventData eventData)
    {
        if (!isFocused || readOnly || !interactable)
        {
            base.OnUpdateSelected(eventData);
            return;
        }

        var keyboard = Keyboard.current;
        var controlDown = keyboard != null && keyboard.ctrlKey.isPressed;
        var deleteWord =
            controlDown &&
            deleteWordWithCtrlBackspace &&
            keyboard.backspaceKey.wasPressedThisFrame;
        var deleteForward =
            controlDown &&
            deleteWordWithCtrlDelete &&
            keyboard.deleteKey.wasPressedThisFrame;
        // Read before base runs, which may remove the selection itself. When a selection existed,
        // no extra word is deleted.
        var hadSelection = HasSelection;
        // Base also removes the character next to the caret. When no word character lies beyond it,
        // its word is already gone, and no extra word is deleted either.
        var removed = deleteWord ? stringPosition - 1 : stringPosition;
        var wordGone = IsWordCharAt(removed) && !IsWordCharAt(deleteWord ? removed - 1 : removed + 1);

        // Base handles the key first, and word removal is applied to whatever text it leaves.
        base.OnUpdateSelected(eventData);
        if (deleteWord)
            DeleteAfterBase(hadSelection || wordGone, backwards: true);
        else if (deleteForward)
            DeleteAfterBase(hadSelection || wordGone, backwards: false);
    }

    private void DeleteAfterBase(bool skipWord, bool backwards)
    {
        // A selection that is still present after base is removed as a whole, in place of a word.
        if (HasSelection)
            RemoveSelection();
        else if (!skipWord)
            DeleteWord(backwards);
    }

    private void DeleteWord(bool backwards)
    {
        var value = text;
        var position = stringPosition;
        var end = stringPosition;
        if (backwards)
        {
            // First skip separators, then the word. For "alpha beta  " with the caret at 12,
            // position goes to 10, then 6, leaving "alpha ".
            while (position > 0 && !IsWordChar(value[position - 1]))
                position--;
            while (position > 0 && IsWordChar(value[position - 1]))
                position--;
        }
        else
        {
            while (end < value.Length && !IsWordChar(value[end]))
                end++;
            while (end < value.Length && IsWordChar(value[end]))
                end++;
        }

        // Nothing is removed at the start or end of the text, or when only separators remain in
        // that direction.
        if (end > position)
            Remove(position, end);
    }

    private void RemoveSelection()
    {
        var start = Mathf.Min(
            selectionStringAnchorPosition,
            selectionStringFocusPosition);
        var end = Mathf.Max(
            selectionStringAnchorPosition,
            selectionStringFocusPosition);
        if (end > start)
            Remove(start, end);
    }

    private void Remove(int start, int end)
    {
        // The text is set without notifying, then onValueChanged is raised once, so listeners see
        // a single change with the caret at start.
        var value = text.Remove(start, end - start);
        SetTextWithoutNotify(value);
        stringPosition = start;
        onValueChanged.Invoke(value);
        ForceLabelUpdate();
    }

    private bool HasSelection =>
        selectionStringAnchorPosition != selectionStringFocusPosition;

    /// <summary>
    /// The underscore counts as a word character, so "my_var" is deleted as one word.
    /// </summary>
    private static bool IsWordChar(char value) =>
        char.IsLetterOrDigit(value) || value == '_';

    private bool IsWordCharAt(int index) =>
        index >= 0 && index < text.Length && IsWordChar(text[index]);

}
