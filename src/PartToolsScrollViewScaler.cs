/*
 * Resizes a panel vertically by dragging. The drag start records the panel's size and the
 * pointer's local position, and each drag event adds the pointer's movement to that size, so the
 * height grows as the pointer moves down. Initialize or InitializeOnSelf sets the area and the
 * target. When either is unset, the target falls back to this RectTransform and the area to the
 * topmost RectTransform ancestor.
 */
using UnityEngine;
using UnityEngine.EventSystems;


public class PartToolsScrollViewScaler : MonoBehaviour, IBeginDragHandler, IDragHandler
{
	[Header("RESOURCES")]
	public RectTransform dragArea;
	public RectTransform dragObject;

	[Header("SETTINGS")]
	public bool topOnClick = true;


	private Vector2 originalLocalPointerPosition;
	private Vector3 originalPanelLocalPosition;
	private Vector2 originalDeltaSize;
    Vector3 originalpos;

    public void Initialize(RectTransform canvasTransform, RectTransform targetTransform)
    {
        dragArea = canvasTransform;
        dragObject = targetTransform;
        // Only this method records originalpos; its x is used as the screen x of every pointer
        // conversion.
        originalpos = GetComponent<Transform>().localPosition;
    }
    public void InitializeOnSelf(RectTransform canvasTransform)
    {
        dragArea = canvasTransform;
        dragObject = GetComponent<RectTransform>();
    }

    private RectTransform DragObjectInternal
	{
		get
		{
			if (dragObject == null) return transform as RectTransform;
			return dragObject;
		}
	}

	private RectTransform DragAreaInternal
	{
		get
		{
			if (dragArea == null)
			{
				var tmpObject = transform as RectTransform;
				while (tmpObject.parent != null && tmpObject.parent is RectTransform) tmpObject = tmpObject.parent as RectTransform;
				return tmpObject;
			}
			return dragArea;
		}
	}

	public void OnBeginDrag(PointerEventData data)
	{
		originalPanelLocalPosition = DragObjectInternal.localPosition;
		// Both the start and drag conversions use originalpos.x instead of the pointer's x, so the
		// local x offset stays zero and only vertical movement changes the size.
		RectTransformUtility.ScreenPointToLocalPointInRectangle(DragAreaInternal, new Vector2(originalpos.x, data.position.y), data.pressEventCamera, out originalLocalPointerPosition);
		originalDeltaSize = DragObjectInternal.sizeDelta;

        if (topOnClick)
        {
            dragObject.transform.SetAsLastSibling();
        }
	}

	public void OnDrag(PointerEventData data)
	{
		Vector2 localPointerPosition;
        if (RectTransformUtility.ScreenPointToLocalPointInRectangle(DragAreaInternal, new Vector2(originalpos.x, data.position.y), data.pressEventCamera, out localPointerPosition))
		{
			Vector3 offsetToOriginal = localPointerPosition - originalLocalPointerPosition;
			// y is negated because screen y grows upward: moving the pointer down 50 units from a
			// 300-high start gives a height of 350.
			Vector2 newPos = new Vector3(offsetToOriginal.x, -offsetToOriginal.y);
            newPos += originalDeltaSize;

            // Height stays between 200 and half the drag area's height; with an 800-high area, 500
            // becomes 400.
            newPos.y = Mathf.Clamp(newPos.y, 200, (DragAreaInternal.sizeDelta.y / 2));
			
            DragObjectInternal.sizeDelta = newPos;
		}

		ClampToArea();
	}

	private void ClampToArea()
	{
        var pos = DragObjectInternal.localPosition;
		Vector3 minPosition = DragAreaInternal.rect.min - DragObjectInternal.rect.min;
		Vector3 maxPosition = DragAreaInternal.rect.max - DragObjectInternal.rect.max;
		pos.x = Mathf.Clamp(DragObjectInternal.localPosition.x, minPosition.x, maxPosition.x);
		pos.y = Mathf.Clamp(DragObjectInternal.localPosition.y, minPosition.y, maxPosition.y);
    }
}
