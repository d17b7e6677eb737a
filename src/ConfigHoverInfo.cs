/*
 * A hover tooltip for a setting that shows its description and can move the tooltip relative to
 * the control. Pointer enter and exit store or clear the pointer's screen position, which
 * HasAnchor reads. With the custom anchor off, HasAnchor uses the base anchor. With pointer
 * tracking off or no pointer seen, it adjusts the base anchor. Otherwise it offsets the tooltip by
 * the pointer's distance from this object, with both points converted into the display's parent
 * space.
 */
using Pigeon;
using UnityEngine;
using UnityEngine.EventSystems;

namespace MycoMenuLib;

// Shown when hovering a setting.
public class ConfigHoverInfo : HoverInfo
{
    public string description;

    public bool customizeAnchor;       // false => Myco's default anchor
    public Vector2 anchorOffset = Vector2.zero;

    // Track the pointer over the tooltip-bearing row/control.
    public bool anchorToPointer;
    /// <summary>
    /// HasAnchor sets the base-anchored placement's GamepadOnly to the inverse of this flag.
    /// </summary>
    public bool anchorWithMouse;
    public Vector2 anchorPivot = new(0.5f, 0f);

    /// <summary>
    /// Null until the pointer enters and again after it leaves; a null value makes HasAnchor fall
    /// back to the base-anchored placement.
    /// </summary>
    private Vector2? _pointerPosition;

    public override string GetInfo(HoverInfoDisplay display)
    {
        return description ?? string.Empty;
    }

    public override void OnPointerEnter(PointerEventData eventData)
    {
        _pointerPosition = eventData.position;
        base.OnPointerEnter(eventData);
    }

    public override void OnPointerExit(PointerEventData eventData)
    {
        _pointerPosition = null;
        base.OnPointerExit(eventData);
    }

    public override bool HasAnchor(out AnchorParams anchor)
    {
        if (!customizeAnchor)
            return base.HasAnchor(out anchor);

        if (!anchorToPointer ||
            !_pointerPosition.HasValue)
        {
            if (!base.HasAnchor(out anchor))
                return false;

            anchor.Offset = anchorOffset;
            anchor.Pivot = anchorPivot;
            anchor.GamepadOnly = !anchorWithMouse;
            return true;
        }

        var sourceCanvas = GetComponentInParent<Canvas>();
        var sourceCamera = sourceCanvas != null ? sourceCanvas.worldCamera : null;
        // A null camera is passed for canvases without a world camera, as screen-space overlay
        // canvases use.
        var sourceScreenPosition = RectTransformUtility.WorldToScreenPoint(sourceCamera, transform.position);
        var pointerPosition = ToParentPosition(_pointerPosition.Value, sourceCanvas);
        var sourcePosition = ToParentPosition(sourceScreenPosition, sourceCanvas);

        // Pointer at (120,40) and control at (100,30) in parent space, with anchorOffset (0,10),
        // gives offset (30,20).
        anchor.Offset = pointerPosition - sourcePosition + anchorOffset;
        anchor.Pivot = new Vector2(0.5f, 0.5f); // target is tooltip center
        anchor.GamepadOnly = false;
        return true;
    }

    private static Vector2 ToParentPosition(Vector2 screenPosition, Canvas canvas)
    {
        var display = HoverInfoDisplay.Instance;
        var canvasRect = display != null
            ? display.RectTransform.parent as RectTransform
            : null;
        // Without a display parent RectTransform, the point is shifted to a centre origin instead:
        // on a 1920x1080 screen, (960,540) becomes (0,0).
        if (canvasRect == null)
        {
            return screenPosition -
                new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
        }

        var cam = canvas != null ? canvas.worldCamera : null;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(
            canvasRect,
            screenPosition,
            cam,
            out var localPoint);
        return localPoint;
    }

}
