/*
 * Holds the network info window's references, including its client list and client prefab, and
 * themes only the window background.
 */
using UnityEngine;
using UnityEngine.UI;

public class NetworkInfoPanel : PanelBase
{
    public NetworkInfo _NetworkInfo;

    public Image _NetworkInfoBackground;
    public Image _ClientBackground;

    public GameObject _NetworkInfoHeader;
    public RectTransform _NetworkInfoTitle;

    public RectTransform _NetworkInfoLeaveRoomButtonRect;
    public GameObject ClientList;
    public GameObject ClientPrefab;
    public RectTransform NetworkInfoMinimizeBtnRect;
    public RectTransform _UIDrag;

    public override void IntializeUITheme(UITheme theme)
    {
        _NetworkInfoBackground.color = theme._PanelDefaultColor;
    }
    public override void SetUiTheme(UITheme theme)
    {
        // Sets the same background color that IntializeUITheme sets, doing it directly, and
        // notifies no other elements.
        _NetworkInfoBackground.color = theme._PanelDefaultColor;
    }
}
