/*
 * Resizes a RectTransform by dragging. OnBeginDrag records the pointer in the drag area's local
 * space and the target's starting sizeDelta. OnDrag adds the pointer's offset, with y inverted, to
 * that starting size, clamps it to the minimums and reports the result through an optional
 * callback. Initialize or InitializeOnSelf set the target and area; otherwise the component falls
 * back to its own transform and its outermost RectTransform ancestor.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Control for scaling windows in the VR workspace.
/// </summary>
public class WindowScaler : MonoBehaviour, IDragHandler, IBeginDragHandler
{
    [Header("SETTINGS")]
    public bool topOnClick = true;

    [Header("RESOURCES")]
    public RectTransform dragArea;
    public RectTransform dragObject;

    /// <summary>
    /// Snapshot taken at drag start; OnDrag measures from it, not from the previous frame.
    /// </summary>
    Vector2 originalLocalPointerPosition;
    Vector3 originalPanelLocalPosition;
    Vector2 originalDeltaSize;

    /// <summary>
    /// Minimums stay 0 unless Initialize or SetMinLimits sets them.
    /// </summary>
    private float _minHeight;
    private float _minWidth;

    Action<Vector2> onDrag;

    public void Initialize(RectTransform canvasTransform, RectTransform targetTransform, float minWidth, float minHeight, Action<Vector2> onDragCallback = null)
    {
        dragArea = canvasTransform;
        dragObject = targetTransform;
        _minWidth = minWidth;
        _minHeight = minHeight;
        onDrag = onDragCallback;
    }

    /// <summary>
    /// Leaves the minimum sizes and drag callback unchanged.
    /// </summary>
    public void InitializeOnSelf(RectTransform canvasTransform)
    {
        dragArea = canvasTransform;
        dragObject = GetComponent<RectTransform>();
    }

    RectTransform DragObjectInternal
    {
        get
        {
            if (dragObject == null)
                return transform as RectTransform;
            else
                return dragObject;
        }
    }
    RectTransform DragAreaInternal
    {
        get
        {
            // Climbs to the outermost RectTransform parent, so the whole hierarchy's root rect
            // becomes the drag area.
            if (dragArea == null)
            {
                RectTransform temp = transform as RectTransform;
                while (temp.parent != null && temp.parent is RectTransform)
                {
                    temp = temp.parent as RectTransform;
                }
                return temp;
            }
            else
                return dragArea;
        }
    }

    public void OnBeginDrag(PointerEventData data)
    {
        originalPanelLocalPosition = DragObjectInternal.localPosition;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(DragAreaInternal, data.position, data.pressEventCamera, out originalLocalPointerPosition);
        originalDeltaSize = DragObjectInternal.sizeDelta;

        if (topOnClick)
        {
            // Moves the target last among its siblings so it draws on top of them.
            DragObjectInternal.SetAsLastSibling();
        }
    }

    public void OnDrag(PointerEventData data)
    {
        Vector2 localPointerPosition;
        if (RectTransformUtility.ScreenPointToLocalPointInRectangle(DragAreaInternal, data.position, data.pressEventCamera, out localPointerPosition))
        {
            // Compares the local pointer against the area's rect, and ignores
            // points right of the area or below its bottom.
            if (localPointerPosition.x > DragAreaInternal.rect.xMax || localPointerPosition.y < DragAreaInternal.rect.yMin)
            {
                return;
            }
            // For a start pointer (100, 50) and start size (300, 200), a pointer at (140, 20)
            // gives offset (40, -30), flipped to (40, 30), and a new size of (340, 230); dragging
            // down grows the height.
            Vector3 offsetToOriginal = localPointerPosition - originalLocalPointerPosition;
            Vector2 offsetToOriginal2 = new Vector2(offsetToOriginal.x, -offsetToOriginal.y);

            Vector2 newSize = new Vector2(offsetToOriginal2.x, offsetToOriginal2.y) + originalDeltaSize;

            // picheight holds the width (x) and pictop the height (y).
            float picheight = newSize.x;
            float pictop = newSize.y;

            if (picheight < _minWidth)
            {
                picheight = _minWidth;
            }
            if (pictop < _minHeight)
            {
                pictop = _minHeight;
            }

            DragObjectInternal.sizeDelta = new Vector2(picheight, pictop);
        }
        // Runs even when the pointer conversion fails, reporting the unchanged size, but is
        // skipped by the early return above.
        onDrag?.Invoke(DragObjectInternal.sizeDelta);
    }


    public void SetMinLimits(float minWidth, float minHeight)
    {
        _minWidth = minWidth;
        _minHeight = minHeight;
    }

    /// <summary>
    /// Keeps the target's rect inside the area's rect by clamping its local position between the
    /// two rects' min and max differences.
    /// </summary>
    void ClampToArea()
    {
        Vector3 pos = DragObjectInternal.localPosition;

        Vector3 minPosition = DragAreaInternal.rect.min - DragObjectInternal.rect.min;
        Vector3 maxPosition = DragAreaInternal.rect.max - DragObjectInternal.rect.max;

        pos.x = Mathf.Clamp(DragObjectInternal.localPosition.x, minPosition.x, maxPosition.x);
        pos.y = Mathf.Clamp(DragObjectInternal.localPosition.y, minPosition.y, maxPosition.y);

        DragObjectInternal.localPosition = pos;
    }
}
