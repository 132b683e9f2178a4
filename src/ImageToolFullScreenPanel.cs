/*
 * Full-screen panel with an image view and a video view. It recolors its own Image from a UITheme
 * and opens or closes through the base panel's methods. SetUiTheme also fires each registered
 * element's change callback, skipping null entries but leaving them in the list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class ImageToolFullScreenPanel : PanelBase
{
    [HideInInspector]
    public List<UIInfoBase> _ColoredElements = new List<UIInfoBase>();
    [HideInInspector]
    public Text _ImageFullScreenHeader;

    public RectTransform _ImageToolHeaderRect = null;
    public RectTransform _ExitButtonRect = null;
    public Image _ImageToDisplay = null;
    public GameObject _ImageHolder = null;
    public GameObject _VideoHolder = null;
    public VideoPlayer _VideoPlayer = null;

     public override void IntializeUITheme(UITheme theme)
    {
        // Needs an Image on the same GameObject; without one, GetComponent yields null and this
        // assignment throws.
        GetComponent<Image>().color = theme._PanelDefaultColor;
    }

    public override void SetUiTheme(UITheme theme)
    {
        GetComponent<Image>().color = theme._PanelDefaultColor;

        foreach (UIInfoBase info in _ColoredElements)
        {
            if(info != null)
            {
               info._OnChangeTheme?.Invoke(); 
            }
        }
    }

    public override void SetPanelActive(bool value, bool ChangeGameObject = false)
    {
        if(value)
        {
            OpenPanel(ChangeGameObject);
        }
        else
        {
            ClosePanel(ChangeGameObject);
        }
    }
}
