using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This class is responsible for the UI of the Create Network room panel! [Session Name, Clients, GM, Modules and more]
/// </summary>
public class CreateNetworkRoomPanel : PanelBase
{
	//=================================================================================
	//
	// FIELDS
	//
	//=================================================================================

	//-PANEL ELEMENTS
	public GameObject _CreateRoomPanelHeader;
	/// <summary>
	/// Holds layout references only. It overrides neither theme method, so the empty PanelBase
	/// versions run and a theme change does not recolour this panel.
	/// </summary>
	public RectTransform _CreateRoomPanelTitlePosition;
    public Image _CreateRoomBackground;
	public RectTransform _CreateRoomSessionButtonPosition;
    public Image _CloseRoomBackground;
	public RectTransform _CloseRoomButtonPosition;
	public RectTransform _RoomNameTitlePosition;
	public RectTransform _RoomNameInputPosition;
	public RectTransform _RoomClientsTitlePosition;
	public RectTransform _RoomClientsInputPosition;
	public RectTransform _IsRoomPrivateTitlePosition;
	public RectTransform _IsRoomPrivateTogglePosition;
	public RectTransform _RoomPasswordTitlePosition;
	public RectTransform _RoomPasswordInputPosition;
	public RectTransform _RoomModuleTitlePosition;
	public RectTransform _RoomModulesSelectHolder;
	public RectTransform _RoomModuleTgglPosition;
}
