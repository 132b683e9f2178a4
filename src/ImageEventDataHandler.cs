/*
 * Records the latest pointer-press data on this element and has DICOMColorManager shift its
 * histogram whenever the element's rect resizes.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ImageEventDataHandler : MonoBehaviour, IPointerDownHandler
{
    public PointerEventData _CurrentEventData;
    public void OnPointerDown(PointerEventData eventData)
    {
        _CurrentEventData = eventData;
    }

    void OnRectTransformDimensionsChange()
    {
        DICOMColorManager.Instance.ShiftHistogram();
    }
}
