/*
 * Themes a label's background, text, optional PC underline and optional VR line, and opens or
 * closes the label differently in VR.
 */
using LanteMex;
using UnityEngine;
using UnityEngine.UI;

/*
This panel provides the user interface for the label functionality.
*/
public class LabelPanel : PanelBase
{
    #region Variables

    public Image _LabelBackground;
    public LineRenderer _VrLineRender;
    public Text _LabelText;
    public Image _PcUnderlineImage;

    public RectTransform _VrHideButtonPosition;
    public RectTransform _VrRessetButtonPosition;
    public UIInfoBase _HideButton;
    public UIInfoBase _ResetButton;

    #endregion

    #region PanelBase Functions
    /// <summary>
    /// In VR the panel is forced open or closed and ChangeGameObject is passed through. Outside VR
    /// the base behavior runs with ChangeGameObject always false.
    /// </summary>
    public override void SetPanelActive(bool value, bool ChangeGameObject = false)
    {
        if (AppManager.Instance._IsVR)
        {
            if (value)
            {
                ForceOpenPanel(ChangeGameObject);
            }
            else
            {
                ForceClosePanel(ChangeGameObject);
            }
        }
        else
        {
            base.SetPanelActive(value, false);
        }
    }
    public override void SetUiTheme(UITheme theme)
    {
        IntializeUITheme(theme);
        // The hide and reset buttons are optional; each one present recolors itself through its
        // theme callback.
        if (_HideButton != null)
        {
            _HideButton._OnChangeTheme?.Invoke();
        }
        if (_ResetButton != null)
        {
            _ResetButton._OnChangeTheme?.Invoke();
        }
    }

    public override void IntializeUITheme(UITheme theme)
    {
        _LabelBackground.color = theme._PanelDefaultColor;
        _LabelText.color = theme._FontColor;
        if (_PcUnderlineImage != null)
        {
            _PcUnderlineImage.color = theme._ButtonColors.pressedColor;
        }
        if (_VrLineRender != null)
        {
            // Reading LineRenderer.material gives this renderer its own material instance, so the
            // color change stays on this line.
            _VrLineRender.material.color = theme._PanelDefaultColor;
        }
    }
    #endregion
}
