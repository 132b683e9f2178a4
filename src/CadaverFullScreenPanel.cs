/*
 * Themes a full-screen cadaver panel and opens or closes it through PanelBase.
 */
using System.Collections.Generic;
using LanteMex; 
using UnityEngine;
using UnityEngine.UI;
public class CadaverFullScreenPanel : PanelBase
{
    public GameObject CadaverFullScreenButtonsHolder;
    public GameObject _CadaverFullscreen;
    public RectTransform FullScreenImageHolder;
    public Image CadaverFullScreenImage;
    public GameObject _CadaverFullScreenHeader;
    public RectTransform _CadaverFullScreenHeaderRect;
    public RectTransform _ExitCadaverButtonRect;
    public RectTransform _CadaverButtonRect;

    public List<UIInfoBase> _ColoredElements = new List<UIInfoBase>();

    public override void IntializeUITheme(UITheme theme)
    {
        _CadaverFullscreen.GetComponent<Image>().color = theme._PanelDefaultColor;
    }

    /// <summary>
    /// Recolors the background as IntializeUITheme does, then runs each non-null element's theme
    /// callback. Unlike in AnatomyQuestionPanel, null entries are skipped but kept in the list.
    /// </summary>
    public override void SetUiTheme(UITheme theme)
    {
        _CadaverFullscreen.GetComponent<Image>().color = theme._PanelDefaultColor;
        foreach (UIInfoBase element in _ColoredElements)
        {
            if (element != null)
            {
                element._OnChangeTheme?.Invoke();
            }
        }
    }

    /// <summary>
    /// True opens the panel and false closes it; ChangeGameObject is passed through unchanged.
    /// </summary>
    public override void SetPanelActive(bool value, bool ChangeGameObject = false)
    {
        if (value)
        {
            OpenPanel(ChangeGameObject);
        }
        else
        {
            ClosePanel(ChangeGameObject);
        }
    }
}
