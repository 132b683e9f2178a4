/*
 * Themes the microscopic panel, which derives from InactivableGOPanel. On SetUiTheme it also
 * repaints each button in the microscopic manager's list.
 */
using UnityEngine;
using UnityEngine.UI;
using LanteMex;
using LanteMex.Anatomy;

public class MicroscopicPanel : InactivableGOPanel
{
    public GameObject _MicroButtonHolder;
    public RectTransform _MicroButton;
    public GameObject _MicroScrollbar;

    public RectTransform _CloseMicroTogglePosition;

    public RectTransform _CloseMicroToggleBackground;
    public Image _ArrowBackground;

    public GameObject _CloseMicroToggle;
    public Image _ScrollbarBackground;
    public RectTransform _TitlePosition;

    public override void IntializeUITheme(UITheme theme)
    {
        // The panel color is set on the Image attached to this GameObject; the arrow and scrollbar
        // are colored only outside VR.
        this.gameObject.GetComponent<Image>().color = theme._PanelDefaultColor;
        if (!AppManager.Instance._IsVR)
        {
            _ArrowBackground.color = theme._PanelDefaultColor;
            _ScrollbarBackground.color = theme._SelectionColor;
        }
    }
    public override void SetUiTheme(UITheme theme)
    {
        IntializeUITheme(theme);
        // Each listed button's callback runs; buttons without one are skipped.
        foreach (var microscopicButton in ModelUIManager.s_Instance.MicroscopicUIManager._MicroscopicButtonsList)
        {
            microscopicButton._OnChangeTheme?.Invoke();
        }
    }
}
