/*
 * Themes the regional panel. IntializeUITheme colors the panel, its arrow background and the
 * scrollbar images, and SetUiTheme repeats that before refreshing the elements registered with
 * ModelUIManager.s_Instance.RegionalUIManager.
 */
using LanteMex;
using LanteMex.Anatomy;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RegionalPanel : InactivableGOPanel
{
    public GameObject _RegionalPanel;
    public GameObject _RegionalButtonHolder;
    public RectTransform _RegionalItemPosition;
    public GameObject _RegionalSystemToggleHolder;
    public RectTransform _RegionalCategoryRect;
    public RectTransform _CloseRegionalTogglePosition;
    public RectTransform _CloseRegionalToggleBackground;
    public Image _ArrowBackgroundImage;


    public GameObject _RegionalButtonScrollview;
    public GameObject _RegionalScrollbar;
    public GameObject _RegionalPanelHeader;
    public GameObject _RegionalButtonHolderPrefab;
    public RectTransform _Header;


    public List<Image> _ScrollbarsBackground = new List<Image>();

    public override void IntializeUITheme (UITheme theme)
    {
        _RegionalPanel.GetComponent<Image>().color = theme._PanelDefaultColor;
        // The two platform checks run in order, so on a phone the arrow ends with the button
        // normal color even when the first branch has set the panel color. Outside VR and not on a
        // phone, it keeps the panel color.
        if (!AppManager.Instance._IsVR)
        {
            _ArrowBackgroundImage.color = theme._PanelDefaultColor;
        }

        if (AppManager.Instance._IsPhone)
        {
            _ArrowBackgroundImage.color = theme._ButtonColors.normalColor;

        }


        foreach (Image scrollBar in _ScrollbarsBackground)
        {
            scrollBar.color = theme._SelectionColor;
        }
    }
    public override void SetUiTheme (UITheme theme)
    {
        IntializeUITheme(theme);

        if(ModelUIManager.s_Instance.RegionalUIManager._RegionalColoredElements.Count != 0)
        {
            // Walks backwards so that RemoveAt only shifts entries already visited. With three
            // entries and index 1 null, index 2 is handled first, then index 1 is removed, then
            // index 0 is handled.
            for(int i = ModelUIManager.s_Instance.RegionalUIManager._RegionalColoredElements.Count - 1; i >= 0; i--)
            {
                if(ModelUIManager.s_Instance.RegionalUIManager._RegionalColoredElements[i] != null)
                {
                    ModelUIManager.s_Instance.RegionalUIManager._RegionalColoredElements[i]._OnChangeTheme?.Invoke();
                }
                else
                {
                    ModelUIManager.s_Instance.RegionalUIManager._RegionalColoredElements.RemoveAt(i);
                }
            }

        }
    }
}
