using System;
using UnityEngine;
using UnityEngine.EventSystems;

/*
This script handles UI interactions of the generic hover scrolling element.
*/
public class HoverScrollingHandler : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    /// <summary>
    /// Both callbacks are optional. A null action makes the matching pointer event do nothing.
    /// </summary>
    public Action HoverEnter = null;
    public Action HoverExit = null;
    public void OnPointerEnter(PointerEventData eventData)
    {
        if(HoverEnter != null) HoverEnter.Invoke();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if(HoverExit != null) HoverExit.Invoke();
    }
}
