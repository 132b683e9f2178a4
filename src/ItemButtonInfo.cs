/*
 * Forwards pointer click, enter and exit events on a list item to three replaceable callbacks, and
 * each is invoked only when set. ActivateBorderOnHover fills those callbacks so the hover border
 * shows on enter and hides on exit or click.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ItemButtonInfo : UIInfoBase, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler 
{
    public Image _Background;
    public Image _Foreground;
    public Image _Mask;
    public Image _HoverBorder;
    public RectTransform _ButtonPosition;
    public RectTransform _BadgePosition;
    public Button _Button;
    public GameObject _Label;
    public Text _LabelText;
    public Transform _ButtonsLayout;
    public Transform _BadgesLayout;
    public RectTransform _IconRect;
    public Action _HoverOn;
    public Action _HoverOff;
    public Action _ItemClicked;

    public void OnPointerClick(PointerEventData eventData)
    {
        _ItemClicked?.Invoke();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        _HoverOn?.Invoke();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        _HoverOff?.Invoke();
    }

    /// <summary>
    /// Overwrites, rather than adds to, any callbacks already assigned, and the border only changes
    /// if _HoverBorder is assigned when the events fire.
    /// </summary>
    public void ActivateBorderOnHover()
    {
        _HoverOn = () =>
        {
            _HoverBorder.gameObject.SetActive(true);
        };
        _HoverOff = () =>
        {
            _HoverBorder.gameObject.SetActive(false);
        };
        _ItemClicked = () =>
        {
            _HoverBorder.gameObject.SetActive(false);
        };
    }
}
