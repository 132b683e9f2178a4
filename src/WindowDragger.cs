using System;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Drags a window (dragObject) with the pointer, kept inside dragArea. While HeaderOveride is set
/// (a minimised window shows only its header) the header is moved instead.
/// </summary>
public class WindowDragger : MonoBehaviour, IPointerDownHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    public RectTransform dragArea;
    public RectTransform dragObject;
    public RectTransform HeaderOveride;

    public Action _OnBeginDragAction;
    public Action _OnDragAction;
    public Action _OnReleaseAction;

    private bool _bringFrontOnPointer;

    private Vector2 _originalLocalPointerPosition;
    private Vector3 _originalPanelLocalPosition;

    /// <summary>
    /// bringFrontOnPointer draws the window above its siblings when pressed. toggleInActivityUI
    /// is taken for the callers; nothing in this code base reads it.
    /// </summary>
    public void Initialize(RectTransform canvasTransform, RectTransform targetTransform, bool bringFrontOnPointer = false, bool toggleInActivityUI = false)
    {
        dragArea = canvasTransform;
        dragObject = targetTransform;
        _bringFrontOnPointer = bringFrontOnPointer;
    }

    public void InitializeOnSelf(RectTransform canvasTransform, bool bringFrontOnPointer = false, bool toggleInActivityUI = false)
    {
        Initialize(canvasTransform, GetComponent<RectTransform>(), bringFrontOnPointer, toggleInActivityUI);
    }

    private RectTransform DragObjectInternal
    {
        get
        {
            if (HeaderOveride != null)
            {
                return HeaderOveride;
            }
            return dragObject != null ? dragObject : transform as RectTransform;
        }
    }

    private RectTransform DragAreaInternal
    {
        get
        {
            // With no area assigned, the outermost RectTransform ancestor is used.
            if (dragArea != null)
            {
                return dragArea;
            }
            RectTransform area = transform as RectTransform;
            while (area.parent != null && area.parent is RectTransform)
            {
                area = area.parent as RectTransform;
            }
            return area;
        }
    }

    public void OnPointerDown(PointerEventData data)
    {
        if (_bringFrontOnPointer)
        {
            DragObjectInternal.SetAsLastSibling();
        }
    }

    public void OnBeginDrag(PointerEventData data)
    {
        _originalPanelLocalPosition = DragObjectInternal.localPosition;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(DragAreaInternal, data.position, data.pressEventCamera, out _originalLocalPointerPosition);
        _OnBeginDragAction?.Invoke();
    }

    /// <summary>
    /// The window follows the pointer's offset from where the drag began, e.g. a pointer moved by
    /// (30, -20) moves a window that started at (100, 50) to (130, 30), then clamped to the area.
    /// </summary>
    public void OnDrag(PointerEventData data)
    {
        if (RectTransformUtility.ScreenPointToLocalPointInRectangle(DragAreaInternal, data.position, data.pressEventCamera, out Vector2 localPointerPosition))
        {
            Vector3 offset = localPointerPosition - _originalLocalPointerPosition;
            DragObjectInternal.localPosition = _originalPanelLocalPosition + offset;
        }
        ClampToArea();
        _OnDragAction?.Invoke();
    }

    public void OnEndDrag(PointerEventData data)
    {
        _OnReleaseAction?.Invoke();
    }

    private void ClampToArea()
    {
        RectTransform target = DragObjectInternal;
        Vector3 pos = target.localPosition;
        Vector3 minPosition = DragAreaInternal.rect.min - target.rect.min;
        Vector3 maxPosition = DragAreaInternal.rect.max - target.rect.max;
        pos.x = Mathf.Clamp(pos.x, minPosition.x, maxPosition.x);
        pos.y = Mathf.Clamp(pos.y, minPosition.y, maxPosition.y);
        target.localPosition = pos;
    }
}
