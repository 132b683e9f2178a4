/*
 * Runs the Photon multiplayer session: connecting, creating and joining rooms, working out which
 * peer hosts, and sharing UI state between peers. Awake registers a single instance.
 * InitializeFeature resets the static session flags, hooks voice and chat setup onto room join,
 * connects after a delay, and starts a repeating room-list refresh. Local actions reach the
 * network through the static OnModeAction delegate, which ModeAction records in AllSteps by code
 * and sends by RPC. NetValuesTransfer records each received action the same way and replays it
 * through MirrorStep, while SentFromNet and CheckNet keep a replayed action from being sent back
 * out.
 */
using Newtonsoft.Json;
using LanteMex;
using LanteMex.Anatomy;
using ExitGames.Client.Photon.Chat;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using LanteMex.Scheduling.Coroutines;

public class NetworkManager : Photon.MonoBehaviour, IFeature
{
    // Network codes: each is AllStateactions' handler index × 100 (MirrorStep calls ONetList[code / 100]).
    public enum ActionMode { TopographicToggle = 1500, TopographicReset = 1600, TopographicLinesToggle = 1700 }
    /// <summary>
    /// For example, MirrorStep routes CLINICAL (8000) to handler 80 and MICROSCOPIC (7200) to
    /// handler 72.
    /// </summary>
    public enum Mode { MICROSCOPIC = 7200, PARTSRESET = 7500, RESETMICROSCOPIC = 7800, CLINICAL = 8000, CADAVER = 8300 }
    /// <summary>
    /// SendNetAvatarRefresh (7600) is the one code for which NetValuesTransfer leaves SentFromNet
    /// unset.
    /// </summary>
    public enum PacketType { SendNetAvatarRefresh = 7600, SendNetAvatar = 7700 }
    public enum OnModeActions { PrivilegesLock = 6000, LocalMicStatusOwner = 6800, LocalMicStatus = 6900, PrivilegedUnLockClientUI = 10200, MasterClientPrivilegesLock = 10400 }

    /// <summary>
    /// When false, InitializeFeature skips ConnectOnPhoton, so the connection must be started by a
    /// direct call.
    /// </summary>
    public bool AutoJoinPhoton = true;

    #region Storage
    
    //Hold Networked UI actions for all steps
    public Dictionary<int, Dictionary<string, object>> AllSteps = new Dictionary<int, Dictionary<string, object>>();
    #endregion
    // Singleton setup
    static NetworkManager _instance;
    /// <summary>
    /// Private, so instances come from Unity via Awake or from the Instance getter below.
    /// </summary>
    private NetworkManager() { }
    /// <summary>
    /// Returns the instance registered in Awake, or, if none is registered yet, constructs one and
    /// stores it.
    /// </summary>
    public static NetworkManager Instance => _instance ?? (_instance = new NetworkManager());

    private void Awake()
    {
        // A second copy removes only this component, not its GameObject, so the first registered
        // instance stays the singleton.
        if (_instance != null)
        {
            Destroy(this);
            return;
        }

        _instance = this;
    }

    public IEnumerator InitializeFeature(System.Action onComplete = null, System.Action onSuccess = null, System.Action onError = null)
    {

        // Pinning the view ID to 1 lets the RPCs sent from ModeAction reach the matching view on
        // every peer.
        GetComponent<PhotonView>().RequestOwnership();
        GetComponent<PhotonView>().viewID = 1;

        Tester.Log("CONNECT", "white");

        //Reset Data on Begin
        SentFromNet = false;
        // These flags are static and outlive any one instance, so each initialization clears what
        // a previous session left behind.
        ClientWithPrivileges  = false;
        StateCounter = 0;
        AllSteps = new Dictionary<int, Dictionary<string, object>>();
        isTrueMaster = false;
        LockNet = false;
        JoinRoomFromLobby = null;
        CreateRoomFromLobby = null;
        AllDicomClientsChecked = true;
        PlayerToRestore = null;

        // On room join, voice setup runs first and chat setup second, in the order the handlers
        // are added.
        _OnJoinedRoom += SetUpClientVoice;
        _OnJoinedRoom += SetUpChatController;

        // Connection starts 2.2 seconds after initialization begins.
        yield return new WaitForSeconds(2.2f);
        
        //Connect
        if(AutoJoinPhoton)
        ConnectOnPhoton();


        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        // First refresh after 0.5 seconds, then every 2 seconds for as long as this component is
        // active.
        InvokeRepeating("RefreshRoomInfo", 0.5f, 2);

        if (AppManager.Instance._IsVR)
        {
            CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(_AvatarController.InitializeFeature()));
        }

        // Starts empty; OnJoinedRoom publishes this value as the room's CurrentDicom when this
        // peer is the host.
        PhotonNetwork.player.CustomProperties["LoadedDicom"] = "";

        yield return null;

    }


    public IEnumerator DestroyFeature(System.Action onComplete = null, System.Action onSuccess = null, System.Action onError = null)
    {

        yield return null;
    }

    #region Static Members

    void OnEnable()
    {
        // Rebinding on every enable points the static delegate at this live instance's ModeAction.
        OnModeAction = ModeAction;
    }


    /// <summary>
    /// i is the network code, dic the payload; a non-null player sends the action to that one peer
    /// instead of all others.
    /// </summary>
    public delegate void OnModeActionType(int i, Dictionary<string, object> dic, PhotonPlayer player = null);
    public static OnModeActionType OnModeAction;

    /// <summary>
    /// Raised by IncStateCounter; its values fill the "Order" entry that SortStates sorts by.
    /// </summary>
    public static int StateCounter;

    public static int RegionalMergeCounter;

    public string UserName;

    public static string UserID;

    /// <summary>
    /// Set while a received action is being replayed; CheckNet reads it and clears it.
    /// </summary>
    public static bool SentFromNet;


    /// <summary>
    /// Mirrored into the "ClientWithPrivileges" player property in JoinRoom, which PlayerRestore
    /// reads on other peers.
    /// </summary>
    public static bool ClientWithPrivileges;

    public FunctionsIds[] UnlockableClientFunctionsAnatomy;
    public FunctionsIds[] AllowedClientFunctionsAnatomy;
    public FunctionsIds[] DisabledGlobalNetFunctionsAnatomy;
    public ToolsIds[] DisabledGlobalNetTools;

    public DICOMFunctionsIds[] UnlockableClientFunctionsDicom;
    public DICOMFunctionsIds[] AllowedClientFunctionsDicom;
    public DICOMFunctionsIds[] DisabledGlobalNetFunctionsDicom;


    #region Manager Rules

    public System.Action _OnJoinedRoom;

    /// <summary>
    /// True when the local UserID matches the room's RoomHostNameId. This can differ from Photon's
    /// master client, which can move to another peer.
    /// </summary>
    public static bool isTrueMaster;

    /// <summary>
    /// While set, CheckNet refuses every outgoing action.
    /// </summary>
    public static bool LockNet;

    public static RoomInfo JoinRoomFromLobby;

    public static RoomData CreateRoomFromLobby;

    #endregion

    

    #region OtherManager Members

    public VoiceChatManager _VoiceChatManager;
    public ChatController _ChatController;
    public AvatarController _AvatarController;


    #endregion

    
    #endregion


    #region Photon Connection -> Join -> Create

    /// <summary>
    /// Acts only when fully disconnected. Without a saved NetUserName pref it picks a name from
    /// "User0" to "User499"; otherwise it keeps the current playerName.
    /// </summary>
    public void ConnectOnPhoton()
    {

        Tester.Log("CONNECT", "white");
        if (!PhotonNetwork.connected && PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            if (string.IsNullOrEmpty(PlayerPrefs.GetString("NetUserName")))
            PhotonNetwork.playerName = "User" + Random.Range(0, 500).ToString();

            UserName = PhotonNetwork.playerName;
            // The string is the Photon game version, and only peers that connect with the same
            // string see each other's rooms.
            PhotonNetwork.ConnectUsingSettings("LanteMex Organon");
        }


        if (PhotonNetwork.connected)
        {
            Tester.Log("IS CONNECTED", "white");
        }
    }



    void OnConnectedToPhoton()
    {
        // Cached so OnJoinedRoom can compare it with the room's RoomHostNameId.
        UserID = PhotonNetwork.player.UserId;
        Tester.Log("IS CONNECTED WITH: " + UserID, "white");

    }


    void OnDisconnectedFromPhoton()
    {
        if (Application.isEditor)
        {
            Tester.Log("Disconnected From Photon", "white");
        }
        if (AppManager.Instance._AppModule == AppModule.Dicom)
        {
            // Tells the DICOM loader that the player set changed, since this peer has dropped out.
            DICOMLoader.DicomNetPlayersChange();
        }
       
        // Reconnects right away after any disconnect, including ones that follow LeaveRoom.
        ConnectOnPhoton();
    }


    void OnJoinedRoom()
    {
       Tester.Log("JOINED ROOM", "white");
        _OnJoinedRoom?.Invoke();
        Tester.Log(PhotonNetwork.room.MaxPlayers, "white");

        // Reads the host id written by CreateRoom, so the creator is recognised even after
        // rejoining.
        isTrueMaster = (UserID == PhotonNetwork.room.CustomProperties["RoomHostNameId"].ToString());

        if (isTrueMaster)
        {
            // Makes the host Photon's master client again, which ModeActionAll and
            // NetValuesTransfer check.
            PhotonNetwork.SetMasterClient(PhotonNetwork.player);
        }

        if (isTrueMaster && AppManager.Instance._IsVR)
        {
            _AvatarController.SendAvatar(true);
        }

        if (isTrueMaster)
        {
            // The host publishes the DICOM it has loaded as the room's current one.
            UpdateDicomRoomCurrentProperties(PhotonNetwork.player.CustomProperties["LoadedDicom"] as string);
        }

        TesterLogger.Log("CURRENT NET ROOM DICOM: " + PhotonNetwork.room.CustomProperties["CurrentDicom"]);


    }

    void onLeftRoom()
    {
        Tester.Log("LEFT ROOM", "white");
    }


    public void CreateRoom(RoomData info)
    { 
        Tester.Log("CREATE ROOM", "white");

        RoomOptions roomOp = new RoomOptions();

        // Room name is host + name + a random number from 0 to 500. For example, host "Host", name
        // "Lab" and a roll of 42 give "HostLab42".
        string sceneName = info.RoomHost + info.RoomName + Random.Range(0, 501);
        TesterLogger.Log("ROOM: " + info.RoomName + " AND " + info.RoomTitle);

        // Only these keys are shown in the lobby room list. RoomHostNameId lets a joining peer
        // tell whether it is the host.
        string[] roomPropsInLobby = { "RoomHostName", "RoomHostNameId", "RoomTitle", "RoomPassword", "RoomVR", "RoomModule" };
        ExitGames.Client.Photon.Hashtable roomProps = new ExitGames.Client.Photon.Hashtable() { { "RoomHostName", info.RoomHost }, { "RoomHostNameId", PhotonNetwork.player.UserId }, { "RoomTitle", info.RoomTitle }, { "RoomPassword", info.RoomPassword }, {"RoomVR", info.RoomVR },{"RoomModule", info.RoomModule } };
        roomOp = new RoomOptions() { CustomRoomProperties = roomProps, CustomRoomPropertiesForLobby = roomPropsInLobby };

        roomOp.IsOpen = true;
        roomOp.IsVisible = true;
        // Throws on non-numeric text. The byte cast keeps the low 8 bits, so "8" gives 8 but "300"
        // gives 44.
        roomOp.MaxPlayers = (byte)int.Parse(info.RoomMaxClients);
        // Publishing user ids makes PhotonPlayer.UserId readable, which OnPhotonPlayerDisconnected
        // compares with RoomHostNameId.
        roomOp.PublishUserId = true;

        PhotonNetwork.CreateRoom(sceneName, roomOp, TypedLobby.Default);
        PhotonNetwork.GetRoomList();
        // Set before the join completes; OnJoinedRoom recomputes it from the room properties.
        isTrueMaster = true;
    }

    public void LeaveRoom()
    {
        if (PhotonNetwork.inRoom)
        {
            Tester.Log("LEAVE ROOM", "white");
            PhotonNetwork.LeaveRoom(true);
            // Clears this player's LoadedDicom so other peers no longer see a loaded DICOM for it.
            UpdateDicomLoadedProperties("");

            if (ClientWithPrivileges)
            {
                ClientWithPrivileges = false;
            }
            if (AppManager.Instance._IsVR)
            {
                CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(_AvatarController.ClearNetAvatars()));
                AvatarController.AvatarVisible = false;
            }
        }
        
    }


    public void JoinRoom(string RoomName)
    {
        Tester.Log("JOIN ROOM", "white");

        ExitGames.Client.Photon.Hashtable playerCProperties = new ExitGames.Client.Photon.Hashtable();
        playerCProperties = PhotonNetwork.player.CustomProperties;
        // Publishes the privilege flag before joining so peers can read it once this player
        // arrives.
        if (!playerCProperties.ContainsKey("ClientWithPrivileges"))
            playerCProperties.Add("ClientWithPrivileges", ClientWithPrivileges);
        else
            playerCProperties["ClientWithPrivileges"] = ClientWithPrivileges;
        PhotonNetwork.player.SetCustomProperties(playerCProperties,null,false);

        if(AppManager.Instance.LicenseHasModule(AppModule.Dicom))
        {
            if (AppManager.Instance._IsVR)
                PhotonNetwork.player.CustomProperties["HasDicomPro"] = AppManager.Instance._SelectedDICOMLicenseSettings == AppManager.Instance._DICOMLicenseSettingsList[0];
            else
                PhotonNetwork.player.CustomProperties["HasDicomPro"] = true;
            Tester.Log("HAS DICOM PRO: " + PhotonNetwork.player.CustomProperties["HasDicomPro"], "white");
        }

        PhotonNetwork.JoinRoom(RoomName);


        // Drops steps from any previous room so they are not replayed into the new one.
        AllSteps.Clear();
        Tester.Log("IS IN ROOM", "white");

        if (isTrueMaster)
        {
            Tester.Log("AS HOST", "white");
        }
        else
        {
            Tester.Log("AS CLIENT", "white");
        }
    }

    #endregion


    #region Join Room Checks



    void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
    {

        Tester.Log("NEW PLAYER CONNECTED", "white");

        if(AppManager.Instance._AppModule == AppModule.Anatomy)
        {
            // Each module refreshes its own client list; only the DICOM module also reports the
            // player change to its loader.
            CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(ModelUIManager.s_Instance.NetworkUIManager.RefreshClients()));
        }
        if (AppManager.Instance._AppModule == AppModule.Ultrasound)
        {
            CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(LanteMex.Ultrasound.UltrasoundManager.Instance.NetworkUIManager.RefreshClients()));
        }
        if (AppManager.Instance._AppModule == AppModule.Dicom)
        {
            CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(DICOMUIManager.instance.NetworkUIManager.RefreshClients()));
            DICOMLoader.DicomNetPlayersChange();
        }


        // Only the host replays the current state to the newcomer.
        if (!isTrueMaster) { return; }

        PlayerToRestore = newPlayer;
        PlayerRestore();
    }



    /// <summary>
    /// Holds the player who arrived most recently while this peer hosted, set before PlayerRestore
    /// runs.
    /// </summary>
    public static PhotonPlayer PlayerToRestore;

    void OnPhotonPlayerDisconnected(PhotonPlayer newPlayer)
    {
        if (AppManager.Instance._IsVR)
        {
            _AvatarController.RefreshAvatars();
        }

        if (AppManager.Instance._AppModule == AppModule.Anatomy)
        {
            CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(ModelUIManager.s_Instance.NetworkUIManager.RefreshClients()));
        }

        if (AppManager.Instance._AppModule == AppModule.Ultrasound)
        {
            CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(LanteMex.Ultrasound.UltrasoundManager.Instance.NetworkUIManager.RefreshClients()));
        }

        if (AppManager.Instance._AppModule == AppModule.Dicom)
        {
            CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(DICOMUIManager.instance.NetworkUIManager.RefreshClients()));
            DICOMLoader.DicomNetPlayersChange(newPlayer);
        }

        // If the room's host left while this peer's avatar is visible, privileges are dropped and
        // ToggleClientFunctions flips the client UI back to its locked state.
        if (newPlayer.UserId == PhotonNetwork.room.CustomProperties["RoomHostNameId"].ToString())
        {
            if (AvatarController.AvatarVisible)
            {
                ClientWithPrivileges = false;
                ToggleClientFunctions();
                PhotonNetwork.player.CustomProperties["ClientWithPrivileges"] = ClientWithPrivileges;
            }
        }

    }

    /// <summary>
    /// Hands the newcomer over to the active module's restore routine. In VR, for Anatomy and
    /// DICOM, it also re-sends the host avatar.
    /// </summary>
    public void PlayerRestore()
    {
        if (AppManager.Instance._AppModule == AppModule.Anatomy)
        {
            WorkSpaceSceneManager.Instance.RestoreClient();
        }

        if (AppManager.Instance._AppModule == AppModule.Ultrasound)
        {
            LanteMex.Ultrasound.UltrasoundManager.Instance.RestoreClient();

        }

        if (AppManager.Instance._AppModule == AppModule.Dicom)
        {
            CoroutineInvoker.Instance.StartCoroutine(DicomNetCoordinator.DicomRestore());
        }


        if (AppManager.Instance._IsVR)
        {
            if (AppManager.Instance._AppModule == AppModule.Anatomy || AppManager.Instance._AppModule == AppModule.Dicom)
            {
                _AvatarController.SendAvatar(true);

                // Every other peer whose "ClientWithPrivileges" property is true gets code 10100
                // (handler 101), with AvatarEnabled true and a fresh order, sent to that peer
                // alone.
                foreach (PhotonPlayer arc in PhotonNetwork.playerList)
                {
                    if (arc != PhotonNetwork.player && (bool)arc.CustomProperties["ClientWithPrivileges"])
                    {
                        TesterLogger.Log("SEND AVATAR OF: " + arc.NickName);
                        Dictionary<string, object> dict = new Dictionary<string, object> { { "AvatarEnabled", true }, { "Order", IncStateCounter() } };
                        OnModeAction?.Invoke(10100, dict, arc);
                    }

                }

            }
        }
    }

    [ContextMenu("DIC RES")]
    public void ResDicom()
    {
        DICOMLoader.StartDicomRestore();
    }

    void OnRoomListUpdate()
    {
        Tester.Log("rooms updated", "white");
    }


    /// <summary>
    /// Leaves the room before disconnecting so the room sees a departure first.
    /// </summary>
    void OnApplicationQuit()
    {
        if (PhotonNetwork.inRoom)
        {
            PhotonNetwork.LeaveRoom(true);
        }
        if (PhotonNetwork.connected)
        {
            PhotonNetwork.Disconnect();
        }
    }

    void RefreshRoomInfo()
    {
        // The lobby list refreshes only in the Lobby module; the other UI managers refresh
        // whenever their instance and network UI exist.
        if(AppManager.Instance._AppModule == AppModule.Lobby && LobbyUIManager.Instance != null && LobbyUIManager.Instance.NetworkUIManager != null)
            LobbyUIManager.Instance.NetworkUIManager.RunRoomsRefresh();
        if (ModelUIManager.s_Instance && ModelUIManager.s_Instance.NetworkUIManager != null)
        ModelUIManager.s_Instance.NetworkUIManager.RunRoomsRefresh();
        if (LanteMex.Ultrasound.UltrasoundManager.Instance && LanteMex.Ultrasound.UltrasoundManager.Instance.NetworkUIManager != null)
            LanteMex.Ultrasound.UltrasoundManager.Instance.NetworkUIManager.RunRoomsRefresh();
        if (DICOMUIManager.instance && DICOMUIManager.instance.NetworkUIManager != null)
            DICOMUIManager.instance.NetworkUIManager.RunRoomsRefresh();
    }


    #endregion


    #region Privileges

    /// <summary>
    /// Every change here is a flip rather than a set, so a first call locks the client UI and a
    /// second call restores it. Calls must come in pairs to stay in step with ClientWithPrivileges.
    /// </summary>
    public void ToggleClientFunctions()
    {

        if (AppManager.Instance._AppModule == AppModule.Anatomy)
        {

            foreach (FunctionsIds function in UnlockableClientFunctionsAnatomy)
            {

                if (!AppManager.Instance._IsVR)
                {
                    if (ModelUIManager.s_Instance._LeftPanelToggles.ContainsKey(function.ToString()))
                    {
                        Tester.Log((function.ToString()), "white");
                        // An active toggle is switched off before it loses interactivity, so its
                        // panel does not stay open while locked.
                        if (ModelUIManager.s_Instance._LeftPanelToggles[function.ToString()].isOn)
                        {
                            ModelUIManager.s_Instance._LeftPanelToggles[function.ToString()].isOn = false;
                        }
                        if(function == FunctionsIds.Tools)
                        {
                            AnatomyModuleManager.Instance.ModelUIManager._CanvasUIReferencesHolder._ToolsPanel.BlockException = !AnatomyModuleManager.Instance.ModelUIManager._CanvasUIReferencesHolder._ToolsPanel.BlockException;
                            AnatomyModuleManager.Instance.ModelUIManager._CanvasUIReferencesHolder._ToolsPanel.ToggleLockBlocker();
                            foreach (KeyValuePair<ToolsIds, ToolToggleWithOptions> dict in ModelUIManager.s_Instance.ToolsUIManager._ToolsWithSettingsWindow)
                            {
                                // The Share tool is made non-interactable; every other tool with a
                                // settings window is turned off.
                                if (dict.Key == ToolsIds.Share)
                                {
                                    dict.Value._Toggle.interactable = false;
                                }
                                else
                                {
                                    dict.Value._Toggle.isOn = false;
                                }
                            }
                        }
                        ModelUIManager.s_Instance._LeftPanelToggles[function.ToString()].interactable = !ModelUIManager.s_Instance._LeftPanelToggles[function.ToString()].interactable;
                    }
                    if (ModelUIManager.s_Instance._LeftPanelButtons.ContainsKey(function.ToString()))
                    {
                        ModelUIManager.s_Instance._LeftPanelButtons[function.ToString()].interactable = !ModelUIManager.s_Instance._LeftPanelButtons[function.ToString()].interactable;
                    }
                }
                else
                {
                    //tools need to be handled explicity
                    if (function == FunctionsIds.Tools)
                    {
                        AnatomyModuleManager.Instance.ModelUIManager._CanvasUIReferencesHolder._ToolsPanel.BlockException = !AnatomyModuleManager.Instance.ModelUIManager._CanvasUIReferencesHolder._ToolsPanel.BlockException;
                        AnatomyModuleManager.Instance.ModelUIManager._CanvasUIReferencesHolder._ToolsPanel.ToggleLockBlocker();
                        CanvasUIReferencesHolder.s_Instance._ToolsPanel._toolsToggle.isOn = false;
                        ModelUIManager.s_Instance.ToolsUIManager.ToolToggleInterractable(false, ToolsIds.Share);
                    }
                }

                

            }


                // Flips the static interaction and zoom switches once per call, for desktop and VR
                // alike.
                Org_InteractorController._CanInteract = !Org_InteractorController._CanInteract;
                ZoomController._CanZoom = !ZoomController._CanZoom;

            
            if (AppManager.Instance._IsVR)
            {
                Tester.Log("SEND AVATAR TOGGLE: " + !AvatarController.AvatarVisible,"white");
                ToggleAvatar();
                // Flips interactivity on every VR label canvas in the scene.
                var handasks = FindObjectsOfType(typeof(VrLabelController)) as VrLabelController[];
                foreach (VrLabelController handask in handasks)
                {
                    handask.GetComponent<CanvasGroup>().interactable = !handask.GetComponent<CanvasGroup>().interactable;
                }
            }


        }

        if(AppManager.Instance._AppModule == AppModule.Dicom)
        {
            foreach (DICOMFunctionsIds function in UnlockableClientFunctionsDicom)
            {
                if (DICOMUIManager.instance._LeftPanelToggles.ContainsKey(function.ToString()))
                {
                    Tester.Log((function.ToString()), "white");
                    if (DICOMUIManager.instance._LeftPanelToggles[function.ToString()].isOn)
                    {
                        DICOMUIManager.instance._LeftPanelToggles[function.ToString()].isOn = false;
                    }
                    DICOMUIManager.instance._LeftPanelToggles[function.ToString()].interactable = !DICOMUIManager.instance._LeftPanelToggles[function.ToString()].interactable;
                }
                     
            }
            // Lets the DICOM network UI adjust its own controls after the left-panel toggles flip.
            DICOMUIManager.instance.NetworkUIManager.PrepareClientForToggleLock();
            if (AppManager.Instance._IsVR)
            {
                Tester.Log("SEND AVATAR TOGGLE: " + !AvatarController.AvatarVisible, "white");
                ToggleAvatar();
            }
        }

    }

    public void ToggleAvatar()
    {
        // Sends the opposite of the current avatar visibility.
        _AvatarController.SendAvatar(!AvatarController.AvatarVisible);
    }

    #endregion


    #region NetCheck

    /// <summary>
    /// Checks run in order: a peer in a room with no privileges that is not host is refused first.
    /// Next, a pending SentFromNet refuses once and is cleared unless NoChange is true, so the
    /// local action after a replay passes. Then LockNet and a scene load each refuse.
    /// </summary>
    public bool CheckNet(bool NoChange = false)
    {

        if (PhotonNetwork.inRoom && !ClientWithPrivileges  && !isTrueMaster) { return false; }
        if (SentFromNet)
        {
            if (!NoChange) { SentFromNet = false; }
            return false;
        }



        if (LockNet ) { return false; }
        if (WorkSpaceSceneManager.Instance._isLoading)
            return false;

        return true;
    }

    #endregion

    public static int IncStateCounter()
    {
        // Pre-increment: the first call after a reset to 0 returns 1.
        StateCounter++;
        return StateCounter;
    }

    public void ClearStates()
    {
        AllSteps.Clear();
    }

    //SORT
    public void SortStatesEditor()
    {
        // Each stored payload must hold an int "Order" entry, or the cast in the log throws.
        var f = AllSteps.ToList();
        f.ForEach(x => Tester.Log((int)x.Value["Order"],"white"));

        var d = f.OrderBy(o => o.Value["Order"]).ToList();
        d.ForEach(x=> Tester.Log("FUNCTION: " +x.Key + " WITH ORDER: "+ (int)x.Value["Order"],"white"));
    }

    public List<KeyValuePair<int, Dictionary<string, object>>> SortStates()
    {
        var f = AllSteps.ToList();
        f.ForEach(x => Tester.Log((int)x.Value["Order"], "white"));

        // Orders steps by "Order", so they replay in the sequence they were first counted.
        var d = f.OrderBy(o => o.Value["Order"]).ToList();
        d.ForEach(x => Tester.Log((int)x.Value["Order"], "white"));
        return d;
    }

    void ModeActionAll()
    {

        // Proceeds only for the master client inside a room.
        if (!PhotonNetwork.inRoom) { return; }
        if (!PhotonNetwork.isMasterClient) { return; }

        SortStates();
        Tester.Log("MASTER SENDS ALL ACTIONS", "white");


    }

    void ModeAction(int index, Dictionary<string, object> netvalues, PhotonPlayer SinglePlayer = null)
    {

        if (!PhotonNetwork.inRoom) { return; }

        int _key = index;


        // Only the latest payload for each code is kept. Two sends of 1500 leave only the second.
        if (AllSteps.ContainsKey(_key))
        {

            AllSteps.Remove(_key);
            AllSteps.Add(_key, netvalues);
        }
        else
        {
            AllSteps.Add(_key, netvalues);
        }


        Tester.Log("MASTER SENDS ONE ACTION: " + _key, "white");


        if (SinglePlayer != null)
        {
            Tester.Error("SENT SINGLE","red");
            // The sender does not receive its own RPC, so the local AllSteps entry above is its
            // only record.
            GetComponent<PhotonView>().RPC("NetValuesTransfer", SinglePlayer, index, netvalues);
        }
        else
        {
            GetComponent<PhotonView>().RPC("NetValuesTransfer", PhotonTargets.Others, index, netvalues);
        }

       

    }
    
    [PunRPC]
    public void NetValuesTransfer(int key, Dictionary<string, object> nv)
    {
        Tester.Log("SENT: " + key, "white");
        // On the master or a privileged client, the flag stops this peer's handler from sending
        // the replayed action back out. Avatar refresh (7600) is left to pass.
        if (PhotonNetwork.isMasterClient || ClientWithPrivileges)
        {
            if (key != 7600)
                SentFromNet = true;
        }

        if (AllSteps.ContainsKey(key))
        {
            AllSteps[key] = nv;
        }
        else
        {
            AllSteps.Add(key, nv);
        }

        // Records the step before replaying it, so a later restore sees the same state this peer
        // applied.
        MirrorStep(key, nv);

    }


    public void MirrorStep(int key, Dictionary<string, object> value)
    {
        Tester.Log("RESTORE FUNC: "+key, "white");
        // Integer division drops the last two digits, so 7750 would also reach handler 77.
        AllStateactions.ONetList[key / 100](value);
    }
    



    void Update()
    {

    }

    
    // Utility Info
    #region UTILITY
    public static bool AllDicomClientsChecked;
    public int DicomChecksReceived;
    public int DicomChecksNeeded;
    public bool DicomRestorePending;
    #endregion


    #region Modular Actions

    [ContextMenu("CHECK LOBYY ROOM")]
    public void lobbyroom()
    {
        // Editor menu entry that queues the lobby-room join check.
        CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(NetworkUIManager.Instance.CheckForJoinLobbyRoom()));
    }

    #endregion
    #region Chat
    public void SetUpChatController()
    {
        // The chat client uses UDP and reports to the chat controller. It connects with the chat
        // app id from the Photon settings and authenticates with the current player name.
        _ChatController.chatClient = new ChatClient(_ChatController, ExitGames.Client.Photon.ConnectionProtocol.Udp);
        _ChatController.chatClient.ChatRegion = "EU";
        _ChatController.chatClient.Connect(PhotonNetwork.PhotonServerSettings.ChatAppID, "LanteMex_Organon", new ExitGames.Client.Photon.Chat.AuthenticationValues(PhotonNetwork.playerName));
    }
    #endregion

    #region Voice
    public void SetUpClientVoice()
    {
        // Runs on each room join, through the _OnJoinedRoom hook.
        _VoiceChatManager.CreateNewClientVoice();

    }
    #endregion Voice
    #region Check Funcs

    public bool CheckIfRoom()
    {
        return PhotonNetwork.inRoom;
    }

    #endregion

    public static void UpdateDicomLoadedProperties(string UniqueHash)
    {
        ExitGames.Client.Photon.Hashtable playerCProperties = new ExitGames.Client.Photon.Hashtable();
        playerCProperties = PhotonNetwork.player.CustomProperties;
        // Adds or replaces the LoadedDicom entry, then pushes it to the server; LeaveRoom passes
        // "" to clear it.
        if (!playerCProperties.ContainsKey("LoadedDicom"))
            playerCProperties.Add("LoadedDicom", UniqueHash);
        else
            playerCProperties["LoadedDicom"] = UniqueHash;
        PhotonNetwork.player.SetCustomProperties(playerCProperties, null, false);
        TesterLogger.Log("NEW LOADEDDICOM IS: " + UniqueHash);
    }
    public static void UpdateDicomRoomCurrentProperties(string UniqueHash)
    {
        // Only the true host inside a room may change the room's CurrentDicom; other calls do
        // nothing.
        if(PhotonNetwork.inRoom && isTrueMaster)
        {
            ExitGames.Client.Photon.Hashtable roomCProperties = new ExitGames.Client.Photon.Hashtable();
            roomCProperties = PhotonNetwork.room.CustomProperties;
            if (!roomCProperties.ContainsKey("CurrentDicom"))
                roomCProperties.Add("CurrentDicom", UniqueHash);
            else
                roomCProperties["CurrentDicom"] = UniqueHash;
            PhotonNetwork.room.SetCustomProperties(roomCProperties, null, false);
            TesterLogger.Log("NEW ROOM DICOM IS: " + UniqueHash);
        }


    }
}
