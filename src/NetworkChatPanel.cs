/*
 * Holds references for the network chat panel's header, content, prefabs, input and minimize
 * controls.
 */
using UnityEngine;
using UnityEngine.UI;

public class NetworkChatPanel : PanelBase
{
    public GameObject _NetworkChatHeader;
    public RectTransform _NetworkChatTitle;
    public GameObject ChatContent;
    public GameObject ChatPrefab;
    public RectTransform NetworkChatSendBtnRect;
    public RectTransform NetworkChatInputFieldRect;
    public GameObject ChatMessagePrefab;
    public Image _NetworkChatBackground;
    public RectTransform NetworkChatMinimizeBtnRect;
    public GameObject MinimizedObj;
    public RectTransform _UIDrag;
    /// <summary>
    /// Both theme methods give the chat background the theme's default panel color. Any theme,
    /// whether applied at setup or later, therefore gives the same result.
    /// </summary>
    public override void IntializeUITheme(UITheme theme)
    {
        _NetworkChatBackground.color = theme._PanelDefaultColor;
    }

    public override void SetUiTheme(UITheme theme)
    {
        _NetworkChatBackground.color = theme._PanelDefaultColor;
    }
}
