using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Drags a world-space VR panel with the pointer ray: the panel follows the point the ray hits,
/// keeping the offset it had where the drag began. Disabled while the panel is pinned.
/// </summary>
public class VrUiDrag : MonoBehaviour, IBeginDragHandler, IDragHandler
{
    [SerializeField] private Transform _target;
    private Vector3 _offset;

    private Transform Target => _target != null ? _target : transform;

    public void OnBeginDrag(PointerEventData eventData)
    {
        _offset = Target.position - eventData.pointerCurrentRaycast.worldPosition;
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (eventData.pointerCurrentRaycast.gameObject == null)
        {
            return;
        }
        Target.position = eventData.pointerCurrentRaycast.worldPosition + _offset;
    }
}
