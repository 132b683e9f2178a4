/*
 * Applies a UI theme to a question panel. The panel's own background, header and scroll view
 * images take theme colors, and then each registered colored element is told to recolor itself.
 */
using System.Collections.Generic;
using LanteMex;
using UnityEngine;
using UnityEngine.UI;

public class AnatomyQuestionPanel : PanelBase
{
    public List<UIInfoBase> _ColoredElements = new List<UIInfoBase>();
    public GameObject _Header;
    public Image _PanelHeader;
    public Image _ScrollViewBackground;
    public Image _ScrollViewBackgroundHandle;
    public Image _ScrollViewHandle;
    public RectTransform SubmitRectButton;
    public RectTransform CancelRectButton;
    public RectTransform _TitleRect;
    public RectTransform AddSelectionButtonRect;

    public GameObject _SelectedObjectButtonHolder;
    public GameObject _SelectedObjectItem;

    public GameObject _VRUIDrag;
    /// <summary>
    /// The scroll handle takes the selection color; the panel, its scroll background and the
    /// background handle take the panel default color.
    /// </summary>
    public override void IntializeUITheme(UITheme theme)
    {
        gameObject.GetComponent<Image>().color = theme._PanelDefaultColor;
        _PanelHeader.color = theme._HeaderColor;
        _ScrollViewBackground.color = theme._PanelDefaultColor;
        _ScrollViewBackgroundHandle.color = theme._PanelDefaultColor;
        _ScrollViewHandle.color = theme._SelectionColor;
    }
    public override void SetUiTheme(UITheme theme)
    {
        IntializeUITheme(theme);

        // Walks the list from the end so that RemoveAt on a null entry does not shift entries
        // still to be visited. Null entries are pruned, and live ones get _OnChangeTheme called.
        for (int i = _ColoredElements.Count - 1; i >= 0; i--)
        {
            if (_ColoredElements[i] != null)
            {
                _ColoredElements[i]?._OnChangeTheme();
            }
            else
            {
                _ColoredElements.RemoveAt(i);
            }
        }
    }
}
