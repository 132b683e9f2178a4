/*
 * Themes the search panel only when the anatomy module reports the "Search" generic function as
 * available; otherwise both methods return without changing anything. SetUiTheme adds the search
 * icon and the elements registered with the search UI manager on top of the initial colors.
 */
using LanteMex.Anatomy;
using UnityEngine;
using UnityEngine.UI;

public class SearchPanel : PanelBase
{
    public Transform _ButtonsContent;
    public Transform _DragPanel;
    public RectTransform _PanelTitlePosition;
    public RectTransform _SearchSettingsToggle;
    public RectTransform _SearchUserInputPosition;
    public RectTransform _VerticalScrollBarRectTransform;
    public RectTransform _SearchImagePosition;
    public RectTransform _ScrollViewOfButtonsRectTransform;
    [Header("Settings\n")]
    public GameObject _SearchSettingsPanel;
    public GameObject _SearchSettingsHeaderPanel;
    public RectTransform _SearchSettingsTitlePosition;
    public Transform _PartOnlyOptionPanel;
    public GameObject _OptionLayoutItem;
    public RectTransform _DotPosition;
    public Image _SearchIcon;
    public RectTransform _ToggleButtonPosition;
    public Image _ScrollbarBackground;
    public Image _SearchBackgroundVR;



    public override void IntializeUITheme(UITheme theme)
    { 

        if (!AnatomyModuleManager.Instance.GenericFunctionIsAvailable("Search")) return;

        // The panel's own GameObject must carry an Image, and _SearchSettingsHeaderPanel and
        // _ScrollbarBackground must be assigned; only the VR background is optional.
        this.gameObject.GetComponent<Image>().color = theme._PanelDefaultColor;
        _SearchSettingsHeaderPanel.GetComponent<Image>().color = theme._HeaderColor;
        _ScrollbarBackground.color = theme._SelectionColor;

        if(_SearchBackgroundVR != null)
        {
            _SearchBackgroundVR.color = theme._PanelDefaultColor;
        }
    }

    public override void SetUiTheme (UITheme theme)
    {
        if (!AnatomyModuleManager.Instance.GenericFunctionIsAvailable("Search")) return;

        IntializeUITheme(theme);
        if (_SearchIcon != null)
        {
            _SearchIcon.color = theme._ButtonColors.normalColor;
            
        }

        // Iterates from the end so that removing a null entry with RemoveAt does not shift any
        // entry still to be visited, which leaves the list free of nulls after one pass.
        for (int i = ModelUIManager.s_Instance.SearchUIManager._ColoredElements.Count - 1; i >= 0; i--)
        {
            if(ModelUIManager.s_Instance.SearchUIManager._ColoredElements[i] != null)
            {
                ModelUIManager.s_Instance.SearchUIManager._ColoredElements[i]._OnChangeTheme?.Invoke();

            }
            else
            {
                ModelUIManager.s_Instance.SearchUIManager._ColoredElements.RemoveAt(i);
            }
        }

    }
}
