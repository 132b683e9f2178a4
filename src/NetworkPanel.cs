/*
 * Applies a UITheme to the network panel and to the sub-panels it references. IntializeUITheme
 * sets the first colors, including the header, and passes the theme to the info and chat panels'
 * own IntializeUITheme. SetUiTheme recolors the same backgrounds except the header and passes the
 * theme to the sub-panels' SetUiTheme. It then uses the shared NetworkUIManager on
 * ModelUIManager.s_Instance to refresh registered elements, room backgrounds and connected-user
 * entries.
 */
using LanteMex.Anatomy;
using UnityEngine;
using UnityEngine.UI;

public class NetworkPanel : PanelBase
{
    public Image _PanelBackground;
    public Image _PanelHeader;
    public RectTransform _PanelHeaderTitlePosition;
    public Transform _RoomsObjList;
    public GameObject _Room;
    public RectTransform _CloseButtonPosition;
    public NetworkInfoPanel _NetworkInfoPanel;
    public CreateNetworkRoomPanel _CreateNetworkRoomPanel;
    public ProfileNetworkPanel _ProfileNetworkPanel;
    public NetworkChatPanel _NetworkChatPanel;
    public RectTransform _CreateRoomButtonPosition;
    public RectTransform _ProfileButtonPosition;
    public RectTransform _RoomNameTitleRect;
    public RectTransform _HostNameTitleRect;
    public RectTransform _ModuleTitleRect;
    public RectTransform _ClientsTitleRect;
    public RectTransform _AccessTitleRect;

    public NetworkLockUIManager _NetworkLockUIManager;

    public override void IntializeUITheme(UITheme theme)
    {
        _PanelBackground.color = theme._PanelDefaultColor;
        _PanelHeader.color = theme._HeaderColor;
        _CreateNetworkRoomPanel._CreateRoomBackground.color = theme._PanelDefaultColor;
        _ProfileNetworkPanel._ProfileNetworkPanelBackground.color = theme._PanelDefaultColor;
        // The info panel is optional, so it is themed only when the reference is set; the chat
        // panel has no such check.
        if (_NetworkInfoPanel)
        {
            _NetworkInfoPanel.IntializeUITheme(theme);
        }


        _NetworkChatPanel.IntializeUITheme(theme);
    }
    public override void SetUiTheme (UITheme theme)
    {
        _PanelBackground.color = theme._PanelDefaultColor;

        _CreateNetworkRoomPanel._CreateRoomBackground.color = theme._PanelDefaultColor;
        _ProfileNetworkPanel._ProfileNetworkPanelBackground.color = theme._PanelDefaultColor;

        if (_NetworkInfoPanel)
        {
            _NetworkInfoPanel.SetUiTheme(theme);

        }
        _NetworkChatPanel.SetUiTheme(theme);
        ModelUIManager uiManager = ModelUIManager.s_Instance;
        // Elements registered with the network UI manager recolor themselves through their
        // _OnChangeTheme callback; null entries are skipped but stay in the collection.
        foreach(UIInfoBase element in uiManager.NetworkUIManager._NetworkColoredElements)
        {
            if(element != null)
            {
                element._OnChangeTheme?.Invoke();
            }
        }

        foreach(RoomUIInfo room in uiManager.NetworkUIManager.ActiveRooms)
        {
            room._RoomBackground.color = theme._ButtonColors.normalColor;
        }

        // _NetworkRoomsColors is a nested collection, so the non-null elements of each inner
        // collection are refreshed in turn.
        foreach(var networkRoom in uiManager.NetworkUIManager._NetworkRoomsColors)
        {
            foreach(UIInfoBase element in networkRoom)
            { 
                if(element != null)
                {
                    element._OnChangeTheme?.Invoke();
                }

            }
        }

        // An exception from any ClientUI ends the loop, so users after it keep their old colors,
        // and the failure is reported through Tester.Error instead of propagating.
        try
        {
            foreach (ClientUI clientUI in uiManager.NetworkUIManager.ActiveUsers)
            {
                clientUI.SetUiTheme(theme);
            }
        }
        catch {
            Tester.Error("invalid ClientUI", "red");
        }

        
    }
}
