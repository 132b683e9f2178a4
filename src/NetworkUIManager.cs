using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LanteMex;
using LanteMex.Anatomy;
using LanteMex.Ultrasound;
using LanteMex.Scheduling.Coroutines;
using LanteMex.Tools;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.XR.Interaction.Toolkit;

public class NetworkUIManager : IFeature<NetworkUIManager>
{
    //Base variables to load
    private Text _networkInfoTitle;

    private Button CreateRoomUIBtn;
    private InputField RoomNameInput;
    private InputField PasswordInput;
    private InputField ClientsInput;
    private InputField InputTextUserName;

    public InputField ChatInput;

    private MenuToggleInfo IsPrivate;

    public int RoomsCount;
    public NetworkInfo _NetworkInfo { get; private set; }
    private NetworkPanel _networkPanel;

    private NetworkInfoPanel _networkInfoPanel;
    private NetworkChatPanel _networkChatPanel;

    private Toggle _toggleToClose;
    private Toggle _toggleToOpen;

    private Toggle _anatomyRoomToggle;

    int AllowedMaxClients;
    public List<UIInfoBase> _NetworkColoredElements = new List<UIInfoBase>();
    public List<List<UIInfoBase>> _NetworkRoomsColors = new List<List<UIInfoBase>>();

    public List<RoomUIInfo> ActiveRooms = new List<RoomUIInfo>();
    public List<ClientUI> ActiveUsers;

    Dictionary<string, int> Tiers = new Dictionary<string, int>()
    {
        { "Tier1", 11},
        { "Tier2", 31},
        { "Tier3", 51},
        { "Tier4", 101},
        { "Tier5", 201},
    };

    private NetworkLockUIManager _NetworkLockUIManager;

    //Singleton Init
    private static NetworkUIManager _instance;
    public AppModule SelectedNetModule;

    public static NetworkUIManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new NetworkUIManager();
            }

            return _instance;
        }
    }

    private NetworkUIManager()
    {
    }

    public IEnumerator InitializeFeature(Action<NetworkUIManager> actionOnSelf = null, Action onComplete = null, Action onSuccess = null, Action onError = null, params object[] parameters)
    {
        RoomsCount = 0;
        if (AppManager.Instance._LoginManager.NetworkTier != null)
        {
            AllowedMaxClients = Tiers[AppManager.Instance._LoginManager.NetworkTier];
        }
        else
        {
            AllowedMaxClients = 11;
        }

        Tester.Log(AppManager.Instance._LoginManager.NetworkTier, "white");
        Tester.Log("ALLOWED MAX: " + AllowedMaxClients.ToString(), "white");

        _networkPanel = (NetworkPanel)parameters[0];
        _toggleToClose = (Toggle)parameters[1];
        _networkInfoPanel = (NetworkInfoPanel)parameters[2];
        _toggleToOpen = (Toggle)parameters[3];
        _NetworkInfo = _networkInfoPanel._NetworkInfo;
        _NetworkLockUIManager = _networkPanel._NetworkLockUIManager;
        _networkChatPanel = (NetworkChatPanel)parameters[4];

        NetworkManager.Instance._OnJoinedRoom += OpenNetworkInfoUI;
        NetworkManager.Instance._OnJoinedRoom += OpenNetworkChatUI;

        if (!AppManager.Instance._IsVR)
        {
            if (AppManager.Instance._IsPhone)
            {
                _networkPanel._NetworkChatPanel._NetworkChatHeader.AddComponent<WindowDragger>().Initialize(_networkPanel.transform.parent.GetComponent<RectTransform>(), _networkPanel._NetworkChatPanel.GetComponent<RectTransform>(), true, true);
                _networkInfoPanel._NetworkInfoHeader.AddComponent<WindowDragger>().Initialize(_networkPanel.transform.parent.GetComponent<RectTransform>(), _networkInfoPanel.GetComponent<RectTransform>(), true, true);
            }
            else
            {
                _networkPanel.gameObject.AddComponent<WindowDragger>().Initialize(ModelUIManager.s_Instance._Canvas.GetComponent<RectTransform>(), _networkPanel.GetComponent<RectTransform>(), true, false);
                _networkInfoPanel._NetworkInfoHeader.AddComponent<WindowDragger>().Initialize(ModelUIManager.s_Instance._Canvas.GetComponent<RectTransform>(), _networkInfoPanel.GetComponent<RectTransform>(), true, true);
                _networkPanel._CreateNetworkRoomPanel._CreateRoomPanelHeader.AddComponent<WindowDragger>().Initialize(ModelUIManager.s_Instance._Canvas.GetComponent<RectTransform>(), _networkPanel._CreateNetworkRoomPanel.GetComponent<RectTransform>(), true, false);
                _networkPanel._ProfileNetworkPanel._ProfilePanelHeader.AddComponent<WindowDragger>().Initialize(ModelUIManager.s_Instance._Canvas.GetComponent<RectTransform>(), _networkPanel.GetComponent<RectTransform>(), true, false);
                _networkPanel._NetworkChatPanel._NetworkChatHeader.AddComponent<WindowDragger>().Initialize(ModelUIManager.s_Instance._Canvas.GetComponent<RectTransform>(), _networkPanel._NetworkChatPanel.GetComponent<RectTransform>(), true, true);
            }
        }

        yield return InitializeNetworkUI();
    }

    public IEnumerator InitializeFeatureLobby(Action<NetworkUIManager> actionOnSelf = null, Action onComplete = null, Action onSuccess = null, Action onError = null, object[] parameters = null)
    {
        RoomsCount = 0;
        if (AppManager.Instance._LoginManager.NetworkTier != null)
        {
            AllowedMaxClients = Tiers[AppManager.Instance._LoginManager.NetworkTier];
        }
        else
        {
            AllowedMaxClients = 11;
        }

        _networkPanel = (NetworkPanel)parameters[0];
        _networkInfoPanel = (NetworkInfoPanel)parameters[1];

        SelectedNetModule = AppModule.Anatomy;

        CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(InitializeNetworkUI(), () =>
        {
            CoroutineInvoker.Instance.RunFeature(new Feature(RefreshRooms()));
        }));

        yield return null;
    }

    public IEnumerator InitializeFeatureUltrasound(Action<NetworkUIManager> actionOnSelf = null, Action onComplete = null, Action onSuccess = null, Action onError = null, object[] parameters = null)
    {
        RoomsCount = 0;
        if (AppManager.Instance._LoginManager.NetworkTier != null)
        {
            AllowedMaxClients = Tiers[AppManager.Instance._LoginManager.NetworkTier];
        }
        else
        {
            AllowedMaxClients = 11;
        }

        _networkPanel = (NetworkPanel)parameters[0];
        _toggleToClose = (Toggle)parameters[1];
        _networkInfoPanel = (NetworkInfoPanel)parameters[2];
        _toggleToOpen = (Toggle)parameters[3];
        _NetworkInfo = _networkInfoPanel._NetworkInfo;
        _NetworkLockUIManager = _networkPanel._NetworkLockUIManager;
        _networkChatPanel = (NetworkChatPanel)parameters[4];

        NetworkManager.Instance._OnJoinedRoom += OpenNetworkInfoUI;
        NetworkManager.Instance._OnJoinedRoom += OpenNetworkChatUI;

        CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(InitializeNetworkUI()));
        yield return null;
    }

    public IEnumerator InitializeFeatureDicom(Action<NetworkUIManager> actionOnSelf = null, Action onComplete = null, Action onSuccess = null, Action onError = null, object[] parameters = null)
    {
        RoomsCount = 0;
        if (AppManager.Instance._LoginManager.NetworkTier != null)
        {
            AllowedMaxClients = Tiers[AppManager.Instance._LoginManager.NetworkTier];
        }
        else
        {
            AllowedMaxClients = 11;
        }

        _networkPanel = (NetworkPanel)parameters[0];
        _toggleToClose = (Toggle)parameters[1];
        _networkInfoPanel = (NetworkInfoPanel)parameters[2];
        _toggleToOpen = (Toggle)parameters[3];
        _NetworkInfo = _networkInfoPanel._NetworkInfo;
        _NetworkLockUIManager = _networkPanel._NetworkLockUIManager;
        _networkChatPanel = (NetworkChatPanel)parameters[4];

        NetworkManager.Instance._OnJoinedRoom += OpenNetworkInfoUI;
        NetworkManager.Instance._OnJoinedRoom += OpenNetworkChatUI;

        if (!AppManager.Instance._IsVR)
        {
            _networkPanel.gameObject.AddComponent<WindowDragger>().Initialize(DICOMModuleManager.Instance.DICOMUIManager.GetComponent<RectTransform>(), _networkPanel.GetComponent<RectTransform>(), true, false);
            _networkInfoPanel._NetworkInfoHeader.AddComponent<WindowDragger>().Initialize(DICOMModuleManager.Instance.DICOMUIManager.GetComponent<RectTransform>(), _networkInfoPanel.GetComponent<RectTransform>(), true, false);
            _networkPanel._CreateNetworkRoomPanel._CreateRoomPanelHeader.AddComponent<WindowDragger>().Initialize(DICOMModuleManager.Instance.DICOMUIManager.GetComponent<RectTransform>(), _networkPanel._CreateNetworkRoomPanel.GetComponent<RectTransform>(), true, false);
            _networkPanel._ProfileNetworkPanel._ProfilePanelHeader.AddComponent<WindowDragger>().Initialize(DICOMModuleManager.Instance.DICOMUIManager.GetComponent<RectTransform>(), _networkPanel.GetComponent<RectTransform>(), true, false);
            _networkPanel._NetworkChatPanel._NetworkChatHeader.AddComponent<WindowDragger>().Initialize(DICOMModuleManager.Instance.DICOMUIManager.GetComponent<RectTransform>(), _networkPanel._NetworkChatPanel.GetComponent<RectTransform>(), true, false);
        }

        CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(InitializeNetworkUI()));
        yield return null;
    }

    IEnumerator InitializeNetworkUI(Action<NetworkUIManager> actionOnSelf = null, Action onComplete = null, Action onSuccess = null, Action onError = null, object[] parameters = null)
    {
        AppUIManager.Instance.CreateTextLabel(AppManager.Instance._UIData._LabelPrefab, _networkPanel._PanelHeaderTitlePosition.parent, "Network Rooms ", AppManager.Instance._UIData._HeaderTextSettings, _networkPanel._PanelHeaderTitlePosition, "MM0093",
            (textInfo) => { _NetworkColoredElements.Add(textInfo); }); //Network Rooms
        AppUIManager.Instance.CreateTextLabel(AppManager.Instance._UIData._LabelPrefab, _networkPanel._RoomNameTitleRect.parent, "Room Name", AppManager.Instance._UIData._HeaderTextSettings, _networkPanel._RoomNameTitleRect, "MM0101",
            (textInfo) => { _NetworkColoredElements.Add(textInfo); }); //Room Name

        AppUIManager.Instance.CreateTextLabel(AppManager.Instance._UIData._LabelPrefab, _networkPanel._HostNameTitleRect.parent, "Host Name", AppManager.Instance._UIData._HeaderTextSettings, _networkPanel._HostNameTitleRect, "MM0099",
            (textInfo) => { _NetworkColoredElements.Add(textInfo); }); //Host Name
        AppUIManager.Instance.CreateTextLabel(AppManager.Instance._UIData._LabelPrefab, _networkPanel._HostNameTitleRect.parent, "Module", AppManager.Instance._UIData._HeaderTextSettings, _networkPanel._HostNameTitleRect, "", (textInfo) => { _NetworkColoredElements.Add(textInfo); });

        AppUIManager.Instance.CreateTextLabel(AppManager.Instance._UIData._LabelPrefab, _networkPanel._ClientsTitleRect.parent, "Clients", AppManager.Instance._UIData._HeaderTextSettings, _networkPanel._ClientsTitleRect, "MM0103",
            (textInfo) => { _NetworkColoredElements.Add(textInfo); }); //Clients
        AppUIManager.Instance.CreateTextLabel(AppManager.Instance._UIData._LabelPrefab, _networkPanel._AccessTitleRect.parent, "Access", AppManager.Instance._UIData._HeaderTextSettings, _networkPanel._AccessTitleRect, "MM0104",
            (textInfo) => { _NetworkColoredElements.Add(textInfo); }); //Access

        AppUIManager.Instance.CreateLabelButton(AppManager.Instance._UIData._ItemButtonPrefab, _networkPanel._CreateRoomButtonPosition.parent, "+",
            () =>
            {
                if (AppManager.Instance._SelectedLicenseSettings._MissingGenericFunctions.Contains("CreateRoom"))
                {
                    DialogueUIManager.Instance.OpenOkDialogue("MM0524");
                    return;
                }

                if (AppManager.Instance._AppModule == AppModule.Dicom && !AppManager.Instance.DICOMProductHasFunction("CreateRoom"))
                {
                    DialogueUIManager.Instance.OpenOkDialogue("MM0524");
                    return;
                }

                _networkPanel._CreateNetworkRoomPanel.OpenPanel();
                CreateRoomUIBtn.interactable = false;
            }, 25, _networkPanel._CreateRoomButtonPosition, (buttoninfo) =>
            {
                CreateRoomUIBtn = buttoninfo._Button;
                _NetworkColoredElements.Add(buttoninfo);
            });

        AppUIManager.Instance
            .CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, _networkPanel._CloseButtonPosition.parent, AppManager.Instance._IsVR ? "I0005" : "I0120", "", ItemStatus.Active, () =>
                {
                    if (_toggleToClose)
                    {
                        _toggleToClose.isOn = false;
                    }

                    _networkPanel.SetPanelActive(false);
                },
                _networkPanel._CloseButtonPosition, (buttonInfo) => { _NetworkColoredElements.Add(buttonInfo); });

        AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, _networkPanel._CreateNetworkRoomPanel._CloseRoomButtonPosition.parent, "I0005", "", ItemStatus.Active, () =>
            {
                _networkPanel._CreateNetworkRoomPanel.ClosePanel();

                CreateRoomUIBtn.interactable = !AppManager.Instance._SelectedLicenseSettings._MissingGenericFunctions.Contains("CreateRoom");

                if (AppManager.Instance._AppModule == AppModule.Dicom)
                {
                    CreateRoomUIBtn.interactable = AppManager.Instance.DICOMProductHasFunction("CreateRoom");
                }
            },
            _networkPanel._CreateNetworkRoomPanel._CloseRoomButtonPosition, (buttonInfo) => { _NetworkColoredElements.Add(buttonInfo); });

        AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, _networkPanel._ProfileButtonPosition.parent, "I0000", "", ItemStatus.Active, () =>
            {
                _networkPanel._ProfileNetworkPanel.OpenPanel();
            },
            _networkPanel._ProfileButtonPosition, (buttonInfo) => { _NetworkColoredElements.Add(buttonInfo); });

        AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, _networkPanel._ProfileNetworkPanel._CloseProfileButtonPosition.parent, "I0005", "", ItemStatus.Active, () =>
            {
                _networkPanel._ProfileNetworkPanel.ClosePanel();
                if (!string.IsNullOrEmpty(InputTextUserName.text))
                {
                    PlayerPrefs.SetString("NetUserName", InputTextUserName.text);
                }
            },
            _networkPanel._ProfileNetworkPanel._CloseProfileButtonPosition, (buttonInfo) => { _NetworkColoredElements.Add(buttonInfo); });

        AppUIManager.Instance.CreateTextLabel(AppManager.Instance._UIData._LabelPrefab, _networkPanel._CreateNetworkRoomPanel._RoomNameTitlePosition.parent, "Room Name", AppManager.Instance._UIData._HeaderTextSettings,
            _networkPanel._CreateNetworkRoomPanel._RoomNameTitlePosition, "MM0101", (textInfo) => { _NetworkColoredElements.Add(textInfo); });
        AppUIManager.Instance.CreateInputfieldItem(AppManager.Instance._UIData._InputfieldPrefab, _networkPanel._CreateNetworkRoomPanel._RoomNameInputPosition.parent, "Type Room name",
            (textValue) =>
            {
                textValue.TrimEnd(AppManager.Instance._UIData._InvalidChars);
            }, _networkPanel._CreateNetworkRoomPanel._RoomNameInputPosition, (valueinfo) =>
            {
                RoomNameInput = valueinfo._InputField;
                TranslatedText txt = new TranslatedText();
                txt._TextId = "MM0102";
                txt._LabelText = valueinfo._PlaceHolderText; //Type room name
                Languages.LanguagesController.Instance._TextsToTranslate.Add(txt);

                _NetworkColoredElements.Add(valueinfo);
            }, "");

        if (AppManager.Instance._AppModule == AppModule.Lobby)
        {
            AppUIManager.Instance.CreateTextLabel(AppManager.Instance._UIData._LabelPrefab, _networkPanel._CreateNetworkRoomPanel._RoomModuleTitlePosition.parent, "Room Module", AppManager.Instance._UIData._HeaderTextSettings,
                _networkPanel._CreateNetworkRoomPanel._RoomModuleTitlePosition, "", (textInfo) => { _NetworkColoredElements.Add(textInfo); });

            AppUIManager.Instance.CreateLabelToggle(AppManager.Instance._UIData._ItemTogglePrefab, _networkPanel._CreateNetworkRoomPanel._RoomModulesSelectHolder, "Anatomy", (status) => { SelectedNetModule = AppModule.Anatomy; }, 25, _networkPanel._CreateNetworkRoomPanel._RoomModuleTgglPosition,
                (toggleinfo) =>
                {
                    _NetworkColoredElements.Add(toggleinfo);
                    toggleinfo._Toggle.group = _networkPanel._CreateNetworkRoomPanel._RoomModulesSelectHolder.GetComponent<ToggleGroup>();
                    toggleinfo._Toggle.isOn = true;
                    _anatomyRoomToggle = toggleinfo._Toggle;
                });

            if (AppManager.Instance._IsVR)
            {
                AppUIManager.Instance.CreateLabelToggle(AppManager.Instance._UIData._ItemTogglePrefab, _networkPanel._CreateNetworkRoomPanel._RoomModulesSelectHolder, "Ultrasound", (status) =>
                {
                    if (AppManager.Instance.LicenseHasModule(AppModule.Ultrasound))
                    {
                        SelectedNetModule = AppModule.Ultrasound;
                    }
                    else
                    {
                        _anatomyRoomToggle.isOn = true;
                        DialogueUIManager.Instance.OpenOkDialogue("MM0524");
                    }
                }, 25, _networkPanel._CreateNetworkRoomPanel._RoomModuleTgglPosition,
                    (toggleinfo) =>
                    {
                        _NetworkColoredElements.Add(toggleinfo);
                        toggleinfo._Toggle.group = _networkPanel._CreateNetworkRoomPanel._RoomModulesSelectHolder.GetComponent<ToggleGroup>();
                        toggleinfo._Toggle.isOn = false;
                    });

                AppUIManager.Instance.CreateLabelToggle(AppManager.Instance._UIData._ItemTogglePrefab, _networkPanel._CreateNetworkRoomPanel._RoomModulesSelectHolder, "Dicom", (status) =>
                {
                    if (AppManager.Instance.LicenseHasModule(AppModule.Dicom) && AppManager.Instance.DICOMProductHasFunction("CreateRoom"))
                    {
                        SelectedNetModule = AppModule.Dicom;
                    }
                    else
                    {
                        _anatomyRoomToggle.isOn = true;
                        DialogueUIManager.Instance.OpenOkDialogue("MM0524");
                    }
                }, 25, _networkPanel._CreateNetworkRoomPanel._RoomModuleTgglPosition,
                    (toggleinfo) =>
                    {
                        _NetworkColoredElements.Add(toggleinfo);
                        toggleinfo._Toggle.group = _networkPanel._CreateNetworkRoomPanel._RoomModulesSelectHolder.GetComponent<ToggleGroup>();
                        toggleinfo._Toggle.isOn = false;
                    });
            }
        }
        else
        {
            SelectedNetModule = AppManager.Instance._AppModule;
        }

        AppUIManager.Instance.CreateTextLabel(AppManager.Instance._UIData._LabelPrefab, _networkPanel._CreateNetworkRoomPanel._RoomClientsTitlePosition.parent, "Clients", AppManager.Instance._UIData._HeaderTextSettings,
            _networkPanel._CreateNetworkRoomPanel._RoomClientsTitlePosition, "MM0103", (textInfo) => { _NetworkColoredElements.Add(textInfo); });
        AppUIManager.Instance.CreateInputfieldItem(AppManager.Instance._UIData._InputfieldPrefab, _networkPanel._CreateNetworkRoomPanel._RoomClientsInputPosition.parent, "10",
            (textValue) =>
            {
                textValue.TrimEnd(AppManager.Instance._UIData._InvalidChars);
            }, _networkPanel._CreateNetworkRoomPanel._RoomClientsInputPosition, (valueinfo) =>
            {
                ClientsInput = valueinfo._InputField;
                ClientsInput.contentType = InputField.ContentType.IntegerNumber;

                _NetworkColoredElements.Add(valueinfo);
            }, "");

        AppUIManager.Instance.CreateTextLabel(AppManager.Instance._UIData._LabelPrefab, _networkPanel._CreateNetworkRoomPanel._IsRoomPrivateTitlePosition.parent, "Private", AppManager.Instance._UIData._HeaderTextSettings,
            _networkPanel._CreateNetworkRoomPanel._IsRoomPrivateTitlePosition, "MM0105", (textInfo) => { _NetworkColoredElements.Add(textInfo); });
        AppUIManager.Instance.CreateMenuToggle(AppManager.Instance._UIData._MenuTogglePrefab, _networkPanel._CreateNetworkRoomPanel._IsRoomPrivateTogglePosition.parent, "I0037", "MM0105", ItemStatus.Active, (status) =>
            {
                PasswordInput.interactable = status;
                PasswordInput.text = "";
            },
            _networkPanel._CreateNetworkRoomPanel._IsRoomPrivateTogglePosition, (toggleinfo) =>
            {
                IsPrivate = toggleinfo;
                _NetworkColoredElements.Add(toggleinfo);
            });

        AppUIManager.Instance.CreateTextLabel(AppManager.Instance._UIData._LabelPrefab, _networkPanel._CreateNetworkRoomPanel._RoomPasswordTitlePosition.parent, "Password", AppManager.Instance._UIData._HeaderTextSettings,
            _networkPanel._CreateNetworkRoomPanel._RoomPasswordTitlePosition, "MM0107", (textInfo) => { _NetworkColoredElements.Add(textInfo); });
        AppUIManager.Instance.CreateInputfieldItem(AppManager.Instance._UIData._InputfieldPrefab, _networkPanel._CreateNetworkRoomPanel._RoomPasswordInputPosition.parent, "Enter password",
            (textValue) =>
            {
                textValue.TrimEnd(AppManager.Instance._UIData._InvalidChars);
            }, _networkPanel._CreateNetworkRoomPanel._RoomPasswordInputPosition, (valueinfo) =>
            {
                PasswordInput = valueinfo._InputField;
                TranslatedText txt = new TranslatedText();
                txt._TextId = "LS02";
                txt._LabelText = valueinfo._PlaceHolderText; //Password
                Languages.LanguagesController.Instance._TextsToTranslate.Add(txt);

                PasswordInput.interactable = false;
                _NetworkColoredElements.Add(valueinfo);
            }, "");

        AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, _networkPanel._CreateNetworkRoomPanel._CreateRoomSessionButtonPosition.parent, "I0094", "MM0108", ItemStatus.Active, () =>
            {
                ConfigureMicPermissions();
                bool created = CreateRoom();
                _networkPanel._CreateNetworkRoomPanel.ClosePanel();
                if (!created)
                {
                    CreateRoomUIBtn.interactable = true;
                    return;
                }
                _networkPanel.ClosePanel();
                if (_toggleToOpen)
                {
                    _toggleToOpen.isOn = true;
                }
            },
            _networkPanel._CreateNetworkRoomPanel._CreateRoomSessionButtonPosition, (buttonInfo) => { _NetworkColoredElements.Add(buttonInfo); });

        AppUIManager.Instance.CreateTextLabel(AppManager.Instance._UIData._LabelPrefab, _networkInfoPanel._NetworkInfoTitle.parent, "Network Room Name ", AppManager.Instance._UIData._HeaderTextSettings, _networkInfoPanel._NetworkInfoTitle, "",
            (textinfo) =>
            {
                _networkInfoTitle = textinfo._LabelText;
                _NetworkColoredElements.Add(textinfo);
            });
        AppUIManager.Instance.CreateTextLabel(AppManager.Instance._UIData._LabelPrefab, _networkPanel._CreateNetworkRoomPanel._CreateRoomPanelTitlePosition.parent, "Create Room", AppManager.Instance._UIData._HeaderTextSettings,
            _networkPanel._CreateNetworkRoomPanel._CreateRoomPanelTitlePosition, "MM0169", (textInfo) => { _NetworkColoredElements.Add(textInfo); });

        if (AppManager.Instance._IsVR)
        {
            AppUIManager.Instance.CreatePartToolButton(_networkInfoPanel._NetworkInfoLeaveRoomButtonRect.parent, () =>
            {
                DialogueUIManager.Instance.OpenYesNoDialogue("Exit to Lobby?", () =>
                {
                    if (AppManager.Instance._AppModule == AppModule.Anatomy)
                    {
                        AppManager.Instance.CloseAnatomy();
                    }

                    if (AppManager.Instance._AppModule == AppModule.Ultrasound)
                    {
                        AppManager.Instance.CloseUltrasound();
                    }

                    if (AppManager.Instance._AppModule == AppModule.Dicom)
                    {
                        AppManager.Instance.CloseDICOM();
                    }

                    if (PhotonNetwork.inRoom)
                    {
                        NetworkManager.Instance.LeaveRoom();
                    }
                });
            }, "I0015", "MM0097", _networkInfoPanel._NetworkInfoLeaveRoomButtonRect, "", null, false, (buttonInfo) => { _NetworkColoredElements.Add(buttonInfo); });

            _networkInfoPanel._UIDrag.transform.SetAsLastSibling();
        }

        AppUIManager.Instance.CreateLabelToggle(AppManager.Instance._UIData._ItemTogglePrefab, _networkInfoPanel.NetworkInfoMinimizeBtnRect.parent, "-", (status) =>
        {
            _networkInfoPanel._NetworkInfoHeader.GetComponent<CanvasGroup>().ignoreParentGroups = status;
            _networkInfoPanel.SetPanelActive(!status);

            if (_networkInfoPanel._NetworkInfoHeader.TryGetComponent(out WindowDragger drag))
            {
                if (status)
                {
                    drag.HeaderOveride = _networkInfoPanel._NetworkInfoHeader.GetComponent<RectTransform>();
                }
                else
                {
                    drag.HeaderOveride = null;
                }
            }
        }, 25, _networkInfoPanel.NetworkInfoMinimizeBtnRect, (toggleinfo) => { _NetworkColoredElements.Add(toggleinfo); });

        //Network Profile Panel
        AppUIManager.Instance.CreateTextLabel(AppManager.Instance._UIData._LabelPrefab, _networkPanel._ProfileNetworkPanel._ProfilePanelTitle.parent, "My Profile", AppManager.Instance._UIData._HeaderTextSettings, _networkPanel._ProfileNetworkPanel._ProfilePanelTitle, "MM0132",
            (textInfo) => { _NetworkColoredElements.Add(textInfo); });

        AppUIManager.Instance.CreateTextLabel(AppManager.Instance._UIData._LabelPrefab, _networkPanel._ProfileNetworkPanel._UserNameTitlePosition.parent, "User Name", AppManager.Instance._UIData._HeaderTextSettings, _networkPanel._ProfileNetworkPanel._UserNameTitlePosition, "MM0100", (textInfo) => { _NetworkColoredElements.Add(textInfo); }).transform.SetSiblingIndex(0);
        AppUIManager.Instance.CreateInputfieldItem(AppManager.Instance._UIData._InputfieldPrefab, _networkPanel._ProfileNetworkPanel._UserNameInputPosition.parent, "Enter Name",
            (textValue) =>
            {
                textValue.TrimEnd(AppManager.Instance._UIData._InvalidChars);
            }, _networkPanel._ProfileNetworkPanel._UserNameInputPosition, (valueinfo) =>
            {
                InputTextUserName = valueinfo._InputField;
                TranslatedText txt = new TranslatedText();
                txt._TextId = "MM0058";
                txt._LabelText = valueinfo._PlaceHolderText; //Enter name
                Languages.LanguagesController.Instance._TextsToTranslate.Add(txt);

                _NetworkColoredElements.Add(valueinfo);
            }, "");

        if (AppManager.Instance._IsVR)
        {
            var avatarTitle = AppUIManager.Instance.CreateTextLabel(AppManager.Instance._UIData._LabelPrefab, _networkPanel._ProfileNetworkPanel._AvatarTitlePosition.parent, "MM0470", AppManager.Instance._UIData._HeaderTextSettings, _networkPanel._ProfileNetworkPanel._AvatarTitlePosition, "MM0470",
                (textInfo) => { _NetworkColoredElements.Add(textInfo); });
            avatarTitle.transform.SetSiblingIndex(0);
            avatarTitle.GetComponent<LayoutElement>().minHeight = 50;
        }

        if (AppManager.Instance._AppModule != AppModule.Lobby)
        {
            AppUIManager.Instance.CreateInputfieldItem(AppManager.Instance._UIData._InputfieldPrefab, _networkChatPanel.NetworkChatInputFieldRect.parent, "Enter Message",
                (textValue) =>
                {
                    textValue.TrimEnd(AppManager.Instance._UIData._InvalidChars);
                }, _networkChatPanel.NetworkChatInputFieldRect, (valueinfo) =>
                {
                    ChatInput = valueinfo._InputField;
                    TranslatedText txt = new TranslatedText();
                    txt._TextId = "MM0109";
                    txt._LabelText = valueinfo._PlaceHolderText;
                    Languages.LanguagesController.Instance._TextsToTranslate.Add(txt);

                    _NetworkColoredElements.Add(valueinfo);
                }, "");

            AppUIManager.Instance.CreateLabelButton(AppManager.Instance._UIData._ItemButtonPrefab, _networkChatPanel.NetworkChatSendBtnRect.parent, "MM0137", () => { NetworkManager.Instance._ChatController.SendTextMessage(); }, 25, _networkChatPanel.NetworkChatSendBtnRect,
                (buttoninfo) => { _NetworkColoredElements.Add(buttoninfo); });

            AppUIManager.Instance.CreateTextLabel(AppManager.Instance._UIData._LabelPrefab, _networkChatPanel._NetworkChatTitle.parent, "", AppManager.Instance._UIData._HeaderTextSettings, _networkChatPanel._NetworkChatTitle, "MM0136", (textinfo) => { _NetworkColoredElements.Add(textinfo); });

            if (AppManager.Instance._IsVR)
            {
                _networkChatPanel._UIDrag.transform.SetAsLastSibling();
            }

            AppUIManager.Instance.CreateLabelToggle(AppManager.Instance._UIData._ItemTogglePrefab, _networkChatPanel.NetworkChatMinimizeBtnRect.parent, "-", (status) =>
            {
                _networkChatPanel._NetworkChatHeader.GetComponent<CanvasGroup>().ignoreParentGroups = status;
                _networkChatPanel.SetPanelActive(!status);
                if (!_networkChatPanel._NetworkChatHeader.GetComponent<WindowDragger>()) return;
                
                if (status)
                {
                    _networkChatPanel._NetworkChatHeader.GetComponent<WindowDragger>().HeaderOveride = _networkChatPanel._NetworkChatHeader.GetComponent<RectTransform>();
                }
                else
                {
                    _networkChatPanel._NetworkChatHeader.GetComponent<WindowDragger>().HeaderOveride = null;
                }
            }, 25, _networkChatPanel.NetworkChatMinimizeBtnRect, (toggleinfo) => { _NetworkColoredElements.Add(toggleinfo); });
        }

        if (AppManager.Instance._IsVR)
        {
            GenerateAvatarIcons();
        }
        else
        {
            _networkPanel._ProfileNetworkPanel.AvatarHolder.transform.parent.gameObject.SetActive(false);
        }

        yield return null;
    }

    public void GenerateAvatarIcons()
    {
        foreach (Sprite icon in _networkPanel._ProfileNetworkPanel.AvatarIcons)
        {
            AppUIManager.Instance.CreateMenuToggle(AppManager.Instance._UIData._MenuTogglePrefab, _networkPanel._ProfileNetworkPanel.AvatarHolder.transform, "", "", ItemStatus.Active, (status) =>
            {
                Tester.Log("SELECT AVATAR: " + icon.name, "white");
                AvatarController.ActiveAvatarID = icon.name;
                PlayerPrefs.SetString("NetUserAvatar", AvatarController.ActiveAvatarID);
            }, null, (toggleinfo) =>
            {
                toggleinfo._Icon.sprite = icon;
                toggleinfo._Toggle.group = _networkPanel._ProfileNetworkPanel.AvatarHolder.GetComponent<ToggleGroup>();
                _NetworkColoredElements.Add(toggleinfo);
            });
        }
    }

    public void RunRoomsRefresh()
    {
        CoroutineInvoker.Instance.StartCoroutine(RefreshRooms());
    }

    private IEnumerator RefreshRooms()
    {
        RoomInfo[] rooms = PhotonNetwork.GetRoomList();
        if ((RoomsCount == rooms.Length) || PhotonNetwork.inRoom)
        {
            yield break;
        }

        Tester.Log("REFRESH ROOMS", "white");
        RoomsCount = rooms.Length;

        if (_networkPanel && _networkPanel._RoomsObjList.childCount > 0)
        {
            foreach (Transform child in _networkPanel._RoomsObjList)
            {
                UnityEngine.Object.Destroy(child.gameObject);
            }
        }

        _NetworkRoomsColors.Clear();
        ActiveRooms.Clear();

        yield return new WaitForEndOfFrame();

        if (PhotonNetwork.insideLobby)
        {
            foreach (RoomInfo room in PhotonNetwork.GetRoomList())
            {
                if (room.CustomProperties["RoomTitle"] != null)
                {
                    Tester.Log(AppManager.Instance._IsVR.ToString(), "white");

                    if (((string)room.CustomProperties["RoomVR"] == AppManager.Instance._IsVR.ToString()) && (room.CustomProperties["RoomModule"] != null && AppManager.Instance.ProductHasModule((AppModule)int.Parse((string)room.CustomProperties["RoomModule"]))))
                    {
                        Tester.Log("NAME: " + room.Name, "white");
                        GameObject tempRoomSlot = UnityEngine.Object.Instantiate(_networkPanel._Room, _networkPanel._RoomsObjList);
                        var currentRoomInfo = tempRoomSlot.GetComponent<RoomUIInfo>();

                        RoomData newData = new RoomData();
                        newData.RoomName = room.Name;

                        if (!string.IsNullOrEmpty(room.CustomProperties["RoomTitle"].ToString()))
                        {
                            Tester.Log(room.CustomProperties["RoomTitle"].ToString(), "white");
                            newData.RoomTitle = room.CustomProperties["RoomTitle"].ToString();
                        }

                        if (!string.IsNullOrEmpty(room.CustomProperties["RoomHostName"].ToString()))
                        {
                            newData.RoomHost = room.CustomProperties["RoomHostName"].ToString();
                        }

                        newData.RoomPassword = room.CustomProperties["RoomPassword"].ToString();
                        newData.RoomMaxClients = room.MaxPlayers.ToString();
                        newData.RoomClients = room.PlayerCount.ToString();

                        Tester.Log(room.CustomProperties["RoomModule"].ToString(), "white");

                        newData.RoomModule = room.CustomProperties["RoomModule"].ToString();

                        currentRoomInfo.info = new RoomData();
                        currentRoomInfo.info = newData;

                        currentRoomInfo._JoinRoom = () =>
                        {
                            ConfigureMicPermissions();
                            _networkPanel.ClosePanel();
                            JoinRoom(room);
                        };

                        _NetworkRoomsColors.Add(currentRoomInfo.UpdateInfo());

                        ActiveRooms.Add(currentRoomInfo);

                        tempRoomSlot.SetActive(true);
                    }
                }
            }
        }
    }

    private static void ConfigureMicPermissions()
    {
#if PLATFORM_ANDROID
        if (!UnityEngine.Android.Permission.HasUserAuthorizedPermission(UnityEngine.Android.Permission.Microphone))
        {
            UnityEngine.Android.Permission.RequestUserPermission(UnityEngine.Android.Permission.Microphone);
        }
#elif PLATFORM_IOS
        CoroutineInvoker.Instance.StartCoroutine(Instance.IOSMicPermissions());
#endif
    }

    IEnumerator IOSMicPermissions()
    {
        yield return Application.RequestUserAuthorization(UserAuthorization.Microphone);
    }

    public bool CreateRoom()
    {
        RoomData newRoom = new RoomData();
        newRoom.RoomTitle = RoomNameInput.text;
        if (!string.IsNullOrEmpty(PlayerPrefs.GetString("NetUserName")))
        {
            PhotonNetwork.playerName = PlayerPrefs.GetString("NetUserName");
        }

        newRoom.RoomHost = PhotonNetwork.playerName;

        if (!string.IsNullOrEmpty(ClientsInput.text))
        {
            if (int.Parse(ClientsInput.text) > AllowedMaxClients)
            {
                newRoom.RoomMaxClients = AllowedMaxClients.ToString();
            }
            else
            {
                newRoom.RoomMaxClients = ClientsInput.text;
            }
        }
        else
        {
            newRoom.RoomMaxClients = "11";
        }

        newRoom.RoomAccess = IsPrivate._Toggle.isOn ? "Private" : "Public";

        newRoom.RoomPassword = PasswordInput.text;
        newRoom.RoomVR = AppManager.Instance._IsVR.ToString();

        if (IsPrivate._Toggle.isOn && string.IsNullOrEmpty(newRoom.RoomPassword)) return false;
        if (!IsPrivate._Toggle.isOn && !string.IsNullOrEmpty(newRoom.RoomPassword)) return false;

        if (string.IsNullOrEmpty(newRoom.RoomTitle))
        {
            newRoom.RoomTitle = UnityEngine.Random.Range(0, 501).ToString();
        }

        newRoom.RoomModule = ((int)SelectedNetModule).ToString();

        if (AppManager.Instance._AppModule == AppModule.Lobby)
        {
            NetworkManager.CreateRoomFromLobby = newRoom;
            OpenModule(SelectedNetModule);
        }
        else
        {
            LockGlobalNetElements();
            Tester.Log(newRoom.RoomMaxClients, "white");
            NetworkManager.Instance.CreateRoom(newRoom);
        }
        return true;
    }

    public void JoinRoom(RoomInfo room)
    {
        if (!string.IsNullOrEmpty(PlayerPrefs.GetString("NetUserName")))
        {
            PhotonNetwork.playerName = PlayerPrefs.GetString("NetUserName");
        }

        NetworkManager.isTrueMaster = room.CustomProperties["RoomHostName"].ToString() == PhotonNetwork.playerName;

        if (AppManager.Instance._AppModule == AppModule.Lobby)
        {
            NetworkManager.JoinRoomFromLobby = room;
            OpenModule((AppModule)int.Parse((string)room.CustomProperties["RoomModule"]));
        }
        else
        {
            LockGlobalNetElements();

            if (!NetworkManager.isTrueMaster)
            {
                PrepareClientJoin();
            }

            NetworkManager.Instance.JoinRoom(room.Name);
        }
    }

    public void OpenModule(AppModule mod)
    {
        switch (mod)
        {
            case AppModule.Anatomy:
                LobbyManager.Instance.OpenAnatomy();
                break;
            case AppModule.Ultrasound:
                LobbyManager.Instance.OpenUltrasound();
                break;
            case AppModule.Quiz:
                LobbyManager.Instance.OpenQuiz();
                break;
            case AppModule.Dicom:
                LobbyManager.Instance.OpenDICOM();
                break;
        }
    }

    public void PrepareClientJoin()
    {
        if (AppManager.Instance._AppModule == AppModule.Anatomy)
        {
            PrepareClientForAnatomy();
        }

        if (AppManager.Instance._AppModule == AppModule.Ultrasound)
        {
            PrepareClientForUltrasound();
        }

        if (AppManager.Instance._AppModule == AppModule.Dicom)
        {
            PrepareClientForDicom();
        }
    }

    void PrepareClientForAnatomy()
    {
        foreach (KeyValuePair<string, Toggle> toggle in ModelUIManager.s_Instance._LeftPanelToggles)
        {
            Enum.TryParse(toggle.Key, out FunctionsIds id);

            if (!NetworkManager.Instance.AllowedClientFunctionsAnatomy.Contains(id))
            {
                toggle.Value.interactable = false;
            }
        }

        foreach (KeyValuePair<string, Button> button in ModelUIManager.s_Instance._LeftPanelButtons)
        {
            Enum.TryParse(button.Key, out FunctionsIds id);

            if (!NetworkManager.Instance.AllowedClientFunctionsAnatomy.Contains(id))
            {
                button.Value.interactable = false;
            }
        }

        foreach (PanelBase panelLockActive in _NetworkLockUIManager.PanelsLockActive)
        {
            if (panelLockActive._IsActive)
            {
                panelLockActive.SetPanelActive(false);
            }

            panelLockActive.ActiveException = true;
        }

        foreach (PanelBase panelLockInteract in _NetworkLockUIManager.PanelsLockInteract)
        {
            panelLockInteract.BlockException = true;
        }

        if (!AppManager.Instance._IsVR)
        {
            Org_InteractorController._CanInteract = false;
            ZoomController._CanZoom = false;
        }
    }

    void PrepareClientForUltrasound()
    {
        foreach (PanelBase panelLockActive in _NetworkLockUIManager.PanelsLockActive)
        {
            if (panelLockActive._IsActive)
            {
                panelLockActive.SetPanelActive(false);
            }

            panelLockActive.ActiveException = true;
        }

        foreach (PanelBase panelLockInteract in _NetworkLockUIManager.PanelsLockInteract)
        {
            if (panelLockInteract.GetComponent<CanvasGroup>().interactable)
            {
                panelLockInteract.GetComponent<CanvasGroup>().interactable = false;
            }

            panelLockInteract.BlockException = true;
        }

        UltrasoundManager.Probe.CanMove = false;
    }

    void PrepareClientForDicom()
    {
        foreach (KeyValuePair<string, Toggle> toggle in DICOMUIManager.instance._LeftPanelToggles)
        {
            Enum.TryParse(toggle.Key, out DICOMFunctionsIds id);

            if (!NetworkManager.Instance.AllowedClientFunctionsDicom.Contains(id))
            {
                toggle.Value.interactable = false;
            }
        }

        foreach (KeyValuePair<string, Button> button in DICOMUIManager.instance._LeftPanelButtons)
        {
            Enum.TryParse(button.Key, out FunctionsIds id);

            if (!NetworkManager.Instance.AllowedClientFunctionsAnatomy.Contains(id))
            {
                button.Value.interactable = false;
            }
        }

        foreach (PanelBase panelLockActive in _NetworkLockUIManager.PanelsLockActive)
        {
            if (panelLockActive._IsActive)
            {
                panelLockActive.SetPanelActive(false);
            }

            panelLockActive.ActiveException = true;
        }

        foreach (PanelBase panelLockInteract in _NetworkLockUIManager.PanelsLockInteract)
        {
            if (panelLockInteract.GetComponent<CanvasGroup>().interactable)
            {
                panelLockInteract.GetComponent<CanvasGroup>().interactable = false;
            }

            panelLockInteract.BlockException = true;
        }

        if (!AppManager.Instance._IsVR)
        {
            ZoomController._CanZoom = false;
        }

        if (AppManager.Instance._IsVR)
        {
            Tester.Log("DIS DICOM INT", "white");
            DICOMInfoHolder.instance._VolumeObject.GetComponent<XRGrabInteractable>().enabled = false;
        }
    }

    public void PrepareClientForToggleLock()
    {
        foreach (PanelBase panelBase in _NetworkLockUIManager.PanelsUnlockable)
        {
            if (_NetworkLockUIManager.PanelsLockActive.Contains(panelBase))
            {
                panelBase.ActiveException = !panelBase.ActiveException;
            }

            if (_NetworkLockUIManager.PanelsLockInteract.Contains(panelBase))
            {
                panelBase.BlockException = !panelBase.BlockException;
            }

            panelBase.SetPanelActive(false);
        }

        if (AppManager.Instance._IsVR && AppManager.Instance._AppModule == AppModule.Dicom)
        {
            Tester.Log("DIS DICOM INT", "white");
            DICOMInfoHolder.instance._VolumeObject.GetComponent<XRGrabInteractable>().enabled = !DICOMInfoHolder.instance._VolumeObject.GetComponent<XRGrabInteractable>().enabled;
            if (DICOMModuleManager.Instance.DICOMToolsManager.GetTool<Distance>()._ToolsInstances.Count > 0)
            {
                foreach (DistanceMeasurement measure in DICOMInfoHolder.instance._DistanceHolder.GetComponentsInChildren<DistanceMeasurement>())
                {
                    measure.GetComponent<XRGrabInteractable>().enabled = !measure.GetComponent<XRGrabInteractable>().enabled;
                }
            }

            DICOMUIManager.instance.DICOM_ToolsUIListeners.ResetAllToolsUIVR(); //when locking
            if (DICOMUIManager.instance._DICOMToolsPanel._ToolsToggle.isOn)
            {
                DICOMUIManager.instance._DICOMToolsPanel._ToolsToggle.SetIsOnWithoutNotify(false);
            }
        }
    }

    public void SetClientLeave()
    {
        Tester.Log("SET CLIENT LEAVE", "white");
        foreach (Toggle toggle in ModelUIManager.s_Instance._LeftPanelToggles.Values)
        {
            toggle.interactable = true;
        }

        foreach (Button button in ModelUIManager.s_Instance._LeftPanelButtons.Values)
        {
            button.interactable = true;
        }

        foreach (PanelBase panelLockActive in _NetworkLockUIManager.PanelsLockActive)
        {
            panelLockActive.ActiveException = false;
        }

        foreach (PanelBase panelLockInteract in _NetworkLockUIManager.PanelsLockInteract)
        {
            panelLockInteract.BlockException = false;
        }

        CanvasUIReferencesHolder.s_Instance._PartToolsPanel.PartScrollViewHolder.SetActive(false);

        if (!AppManager.Instance._IsVR)
        {
            Org_InteractorController._CanInteract = true;
            ZoomController._CanZoom = true;
        }
    }

    public void LockGlobalNetElements()
    {
        if (AppManager.Instance._AppModule == AppModule.Anatomy)
        {
            Tester.Log("LOCK GLOBAL", "white");

            foreach (KeyValuePair<string, Toggle> toggle in ModelUIManager.s_Instance._LeftPanelToggles)
            {
                Enum.TryParse(toggle.Key, out FunctionsIds id);

                if (NetworkManager.Instance.DisabledGlobalNetFunctionsAnatomy.Contains(id))
                {
                    toggle.Value.interactable = false;
                }
            }

            if (NetworkManager.Instance.DisabledGlobalNetFunctionsAnatomy.Contains(FunctionsIds.Multiselect))
            {
                ModelUIManager.s_Instance.ToolsUIManager._ModelSpecificToggleWithOptions[FunctionsIds.Multiselect.ToString()]._MenuToggleInfo.gameObject.SetActive(false);
            }
        }

        if (AppManager.Instance._AppModule == AppModule.Ultrasound)
        {
            UltrasoundManager.Instance._ultrasounduimanager.NetTgglInfo._Toggle.interactable = false;
        }

        if (AppManager.Instance._AppModule == AppModule.Dicom)
        {
            foreach (KeyValuePair<string, Toggle> toggle in DICOMUIManager.instance._LeftPanelToggles)
            {
                Enum.TryParse(toggle.Key, out DICOMFunctionsIds id);

                if (NetworkManager.Instance.DisabledGlobalNetFunctionsDicom.Contains(id))
                {
                    toggle.Value.interactable = false;
                }
            }
        }
    }

    public void LeaveRoom()
    {
        PhotonNetwork.LeaveRoom();
        SetClientLeave();
    }

    public void ResetNetworkUI()
    {
        CreateRoomUIBtn.interactable = !AppManager.Instance._SelectedLicenseSettings._MissingGenericFunctions.Contains("CreateRoom");

        if (AppManager.Instance._AppModule == AppModule.Dicom)
        {
            CreateRoomUIBtn.interactable = AppManager.Instance.DICOMProductHasFunction("CreateRoom");
        }

        _networkPanel._CreateNetworkRoomPanel.ClosePanel();
        _networkInfoPanel.ClosePanel();

        NetworkManager.Instance._ChatController.ClearAllMessages();
        _networkChatPanel.ClosePanel();
        _networkPanel.ClosePanel();
    }

    public void OpenNetworkInfoUI()
    {
        _networkInfoPanel.OpenPanel();
        Tester.Log(PhotonNetwork.room.CustomProperties["RoomTitle"].ToString(), "white");
        _networkInfoTitle.text = PhotonNetwork.room.CustomProperties["RoomTitle"].ToString();
        CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(RefreshClients()));
    }

    public void OpenNetworkChatUI()
    {
        _networkChatPanel.SetPanelActive(true);
    }

    public IEnumerator RefreshClients()
    {
        ActiveUsers = new List<ClientUI>();

        if (_networkInfoPanel.ClientList.transform.childCount > 0)
        {
            foreach (Transform child in _networkInfoPanel.ClientList.transform)
            {
                UnityEngine.Object.Destroy(child.gameObject);
            }
        }

        yield return new WaitForEndOfFrame();

        foreach (PhotonPlayer client in PhotonNetwork.playerList)
        {
            string newClientName = client.UserId == NetworkManager.UserID ? client.NickName + " (You)" : client.NickName;
            GameObject tempClientSlot = UnityEngine.Object.Instantiate(_networkInfoPanel.ClientPrefab, _networkInfoPanel.ClientList.transform);
            var clientUI = tempClientSlot.GetComponent<ClientUI>();

            ActiveUsers.Add(clientUI);

            var tempLabelData = new LabelData(AppManager.Instance._UIData._HeaderTextSettings._FontStyle, AppManager.Instance._UIData._HeaderTextSettings._FontSize, TextAnchor.MiddleLeft);

            AppUIManager.Instance.CreateTextLabel(AppManager.Instance._UIData._LabelPrefab, clientUI._ClientNamePosition.parent, $"{newClientName}", tempLabelData, clientUI._ClientNamePosition, "");

            if (client.UserId == PhotonNetwork.room.CustomProperties["RoomHostNameId"].ToString())
            {
                // MasterClient
                clientUI._ClientMasterIcon.gameObject.SetActive(true);
            }
            else
            {
                clientUI._ClientUserIcon.gameObject.SetActive(true);
            }

            if (NetworkManager.isTrueMaster && client.UserId != PhotonNetwork.player.UserId)
            {
                AppUIManager.Instance.CreateMenuToggle(AppManager.Instance._UIData._MenuTogglePrefab, clientUI._ClientDicomSyncIconPosition, "I0013", "", ItemStatus.Active,
                    (status) => { }, clientUI._ClientDicomSyncIconPosition, (toggleinfo) =>
                    {
                        toggleinfo.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);
                        toggleinfo.GetComponent<Image>().enabled = false;
                        toggleinfo._Toggle.interactable = false;
                        toggleinfo._Toggle.isOn = false;

                        if (AppManager.Instance._AppModule == AppModule.Dicom)
                        {
                            clientUI._ClientDicomSyncIcon = toggleinfo._Icon;

                            TesterLogger.Log(client.CustomProperties["LoadedDicom"]?.ToString() + " " + PhotonNetwork.room.CustomProperties["CurrentDicom"]?.ToString(), "white");
                            clientUI._ClientDicomSyncIcon.color = (string)client.CustomProperties["LoadedDicom"] != (string)PhotonNetwork.room.CustomProperties["CurrentDicom"] ? Color.red : Color.green;
                            clientUI._ClientDicomSyncIconPosition.gameObject.SetActive(true);
                        }
                    });
            }

            clientUI.SetUiTheme(AppManager.Instance._ThemeManager._CurrentTheme);
            clientUI.UserID = client.UserId;

            tempClientSlot.SetActive(true);

            if (NetworkManager.isTrueMaster)
            {
                AppUIManager.Instance.CreateMenuToggle(AppManager.Instance._UIData._MenuTogglePrefab, clientUI._ClientVoiceTogglePosition.parent, "I0091", "", ItemStatus.Active, (status) =>
                {
                    if (client != PhotonNetwork.player)
                    {
                        Dictionary<string, object> rpcOptionsOwner = new Dictionary<string, object>()
                        {
                            { "Status", status },
                            { "Order", NetworkManager.IncStateCounter() }
                        };
                        NetworkManager.OnModeAction?.Invoke((int)NetworkManager.OnModeActions.LocalMicStatusOwner, rpcOptionsOwner, client);
                        ChangeUserNameColor(client.UserId, status);

                        Dictionary<string, object> rpcOptions = new Dictionary<string, object>()
                        {
                            { "UserID", client.UserId },
                            { "Status", status },
                            { "Order", NetworkManager.IncStateCounter() }
                        };
                        NetworkManager.OnModeAction?.Invoke((int)NetworkManager.OnModeActions.LocalMicStatus, rpcOptions);
                    }
                    else
                    {
                        NetworkManager.Instance._VoiceChatManager.ToggleMic(status);
                        ChangeUserNameColor(client.UserId, status);

                        if (!NetworkManager.Instance.CheckNet()) return;

                        Dictionary<string, object> rpcOptions = new Dictionary<string, object>()
                        {
                            { "UserID", client.UserId },
                            { "Status", status },
                            { "Order", NetworkManager.IncStateCounter() }
                        };
                        NetworkManager.OnModeAction?.Invoke((int)NetworkManager.OnModeActions.LocalMicStatus, rpcOptions);
                    }
                }, clientUI._ClientVoiceTogglePosition, (toggleinfo) => { toggleinfo._Toggle.SetIsOnWithoutNotify((bool)client.CustomProperties["MicIsOn"]); });

                if (client == PhotonNetwork.player)
                {
                    AppUIManager.Instance.CreateMenuToggle(AppManager.Instance._UIData._MenuTogglePrefab, clientUI._ClientFunctionsTogglePosition.parent, "I0082", "", ItemStatus.Active, (status) =>
                    {
                        Dictionary<string, object> rpcOptions = new Dictionary<string, object>()
                        {
                            { "Order", NetworkManager.IncStateCounter() }
                        };
                        NetworkManager.OnModeAction?.Invoke((int)NetworkManager.OnModeActions.MasterClientPrivilegesLock, rpcOptions, client);
                    }, clientUI._ClientFunctionsTogglePosition, (toggleinfo) => { toggleinfo._Toggle.SetIsOnWithoutNotify(true); });
                }

                ChangeUserNameColor(client.UserId, (bool)client.CustomProperties["MicIsOn"]);

                if (client != PhotonNetwork.player && (AppManager.Instance._AppModule == AppModule.Anatomy || AppManager.Instance._AppModule == AppModule.Dicom))
                {
                    AppUIManager.Instance.CreateMenuToggle(AppManager.Instance._UIData._MenuTogglePrefab, clientUI._ClientFunctionsTogglePosition.parent, "I0077", "", ItemStatus.Active, (status) =>
                    {
                        Dictionary<string, object> rpcOptions = new Dictionary<string, object>()
                        {
                            { "Order", NetworkManager.IncStateCounter() }
                        };
                        NetworkManager.OnModeAction?.Invoke((int)NetworkManager.OnModeActions.PrivilegesLock, rpcOptions, client);
                        NetworkManager.OnModeAction?.Invoke((int)NetworkManager.OnModeActions.PrivilegedUnLockClientUI, rpcOptions, client); //to be able to edit, for host

                        if (AppManager.Instance._AppModule == AppModule.Dicom)
                        {
                            DICOMUIManager.instance.DICOM_ToolsUIListeners.ResetAllToolsUIVR();
                        }
                    }, clientUI._ClientFunctionsTogglePosition, (toggleinfo) => { toggleinfo._Toggle.SetIsOnWithoutNotify((bool)client.CustomProperties["ClientWithPrivileges"]); });
                }
            }
            else
            {
                ChangeUserNameColor(client.UserId, (bool)client.CustomProperties["MicIsOn"]);
            }
        }
    }

    public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
    {
        _instance = null;
        CoroutineInvoker.Instance.CancelInvoke();

        yield return null;
    }

    public IEnumerator CheckForJoinLobbyRoom()
    {
        yield return new WaitForEndOfFrame();

        if (NetworkManager.JoinRoomFromLobby != null)
        {
            JoinRoom(NetworkManager.JoinRoomFromLobby);
            NetworkManager.JoinRoomFromLobby = null;
        }

        yield return null;
    }

    public IEnumerator CheckForCreateLobbyRoom()
    {
        yield return new WaitForEndOfFrame();

        if (NetworkManager.CreateRoomFromLobby != null)
        {
            LockGlobalNetElements();
            NetworkManager.Instance.CreateRoom(NetworkManager.CreateRoomFromLobby);
            NetworkManager.CreateRoomFromLobby = null;
        }

        yield return null;
    }

    public void ChangeUserNameColor(string UserName, bool status)
    {
        ClientUI userToUpdate = ActiveUsers.First(s => s.UserID == UserName);

        Tester.Log(userToUpdate.GetComponentInChildren<ItemTextInfo>()._LabelText.text, "white");

        if (!status)
        {
            userToUpdate.GetComponentInChildren<ItemTextInfo>()._LabelText.color = AppManager.Instance._ThemeManager._CurrentTheme._FontColor;
        }
        else
        {
            userToUpdate.GetComponentInChildren<ItemTextInfo>()._LabelText.color = AppManager.Instance._ThemeManager._CurrentTheme._SelectionColor;
        }
    }

    public void CreateChatMessage(string msg)
    {
        var tempChatMessage = UnityEngine.Object.Instantiate(_networkChatPanel.ChatMessagePrefab, _networkChatPanel.ChatContent.transform);
        ChatMessageInfo chatMessageInfo = tempChatMessage.GetComponent<ChatMessageInfo>();
        chatMessageInfo.ChatMessageText.text = msg;
        NetworkManager.Instance._ChatController.AllMessages.Add(chatMessageInfo.gameObject);
    }
}
