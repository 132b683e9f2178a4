using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Data container for the ViewportPanel. Holds references to the panel's UI elements and
/// applies the shared UITheme colors.
/// </summary>
public class ViewportPanel : PanelBase
{
    public ViewportUIListeners _ViewportUIListeners;

    #region ButtonReferencies
    public GameObject ViewportButtons;
    public RectTransform FrontButton;
    public RectTransform BackButton;
    public RectTransform LeftButton;
    public RectTransform RightButton;
    public RectTransform TopButton;
    public RectTransform BottomButton;
    public RectTransform CenterButton;

    public List<UIInfoBase> _ViewPortButtonsList = new List<UIInfoBase>();
    #endregion

    public override void IntializeUITheme(UITheme theme)
    {
        // The panel's own GameObject must have an Image component.
        gameObject.GetComponent<Image>().color = theme._PanelDefaultColor;
    }

    /// <summary>
    /// refresh the button colors when we want to set the theme on viewports
    /// </summary>
    /// <param name="theme"></param>
    public override void SetUiTheme(UITheme theme)
    {
        IntializeUITheme(theme);

        // Entries are not null-checked; a null entry throws and leaves the buttons after it with
        // the old theme.
        foreach (var viewportButton in _ViewPortButtonsList)
        {
            viewportButton._OnChangeTheme?.Invoke();
        }
    }
}
