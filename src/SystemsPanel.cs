/*
 * Themes the systems panel background and arrow. On SetUiTheme it then refreshes every non-null
 * element registered with ModelUIManager.s_Instance.SystemsUIManager through that element's
 * _OnChangeTheme callback.
 */
using LanteMex;
using LanteMex.Anatomy;
using UnityEngine;
using UnityEngine.UI;

public class SystemsPanel : PanelBase
{

    public GameObject _SystemButtonHolder;
    public GameObject _MuscleLevelButtonsHolder;
    public GameObject _MuscleSystemToggleHolder;
    public GameObject _MusclesDotsHolder;
    public RectTransform _MuscleTogglePosition;
    public RectTransform _AdjustMusclesRect;
    public Image[] _Dots;
    public RectTransform _SystemsToggleRect;
    public RectTransform _SystemPanelArrowPosition;
    public GameObject _SystemPanelArrow;
    public RectTransform _SystemPanelArrowRoot;
    public RectTransform _CloseSystemsPosition;
    public GameObject _SystemsPanel;
    public GameObject _SystemPanelHeader;
    public RectTransform _Header;

    public override void IntializeUITheme(UITheme theme)
    {
        _SystemsPanel.GetComponent<Image>().color = theme._PanelDefaultColor;
        // Order matters: when _IsPhone is set, it overrides the arrow's non-VR panel color with
        // the button normal color, so the phone check must stay second.
        if (!AppManager.Instance._IsVR)
        {
            _SystemPanelArrow.GetComponent<Image>().color = theme._PanelDefaultColor;
        }

        if (AppManager.Instance._IsPhone)
        {
            _SystemPanelArrow.GetComponent<Image>().color = theme._ButtonColors.normalColor;

        }
    }
    public override void SetUiTheme (UITheme theme)
    {
        IntializeUITheme(theme);
        // Null entries are skipped but left in the list, unlike the backward-pruning loops in
        // other panels.
        foreach(UIInfoBase element in ModelUIManager.s_Instance.SystemsUIManager._ColoredElements)
        {
            if(element != null)
            {
                element._OnChangeTheme?.Invoke();

            }
        }
    }
}
