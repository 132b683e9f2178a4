/*
 * Builds and runs the scenes panel, where saved scenes are listed as buttons that can be filtered,
 * loaded, deleted, re-categorised and, with asset management, uploaded, deleted remotely and
 * shared. InitializeFeature wires a scenes panel and a module manager into WorkSpaceSceneManager,
 * creates the fixed controls and hooks the left panel Scenes toggle. The scene manager reports new
 * and loaded files through callbacks. Each scene's button is then built from its metadata by
 * CreateSceneButton. Two dictionaries keyed by scene name, one for the button objects and one for
 * their status, are kept in step by CreateSceneButton, DeleteButton and RefreshButtons.
 * DestroyFeature undoes the hooks and drops the singleton, so InitializeFeature must run first and
 * must run again after it.
 */
using System.Collections;
using System.Collections.Generic;
using LanteMex;
using LanteMex.Anatomy;
using LanteMex.Scheduling.Coroutines;
using UnityEngine;
using UnityEngine.UI;
using static UnityEngine.GraphicsBuffer;

/// <summary>
/// This class is responsible for handling the UI of the WorkSpaceScene
/// </summary>
public class WorkSpaceSceneUIManager : IFeature<WorkSpaceSceneUIManager>
{
    /// <summary>
    /// Singleton instance of the WorkSpaceSceneUIManager
    /// </summary>
    private static WorkSpaceSceneUIManager _instance;
    /// <summary>
    /// Created on first access through the private constructor. DestroyFeature sets _instance back
    /// to null, so the next access after it yields a fresh, uninitialised manager.
    /// </summary>
    public static WorkSpaceSceneUIManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new WorkSpaceSceneUIManager();
            }
            return _instance;
        }
    }

    /// <summary>
    /// A private class that holds the scene load buttons and it's functions
    /// </summary>
    private class SceneButton
    {
        /// <summary>
        /// The name of the scene
        /// </summary>
        public string _Name;
        /// <summary>
        /// The ItemButtonInfo containing button info
        /// </summary>
        public ItemButtonInfo _SceneButton;
        /// <summary>
        /// The ItemImageInfo containing mode badge info
        /// </summary>
        public ItemImageInfo _ModeBadge;
        /// <summary>
        /// The MenuButtonInfo containing delete button info, off the localFile
        /// </summary>
        public MenuButtonInfo _LocalDeleteButton;
        /// <summary>
        /// The MenuButtonInfo containing change category button info
        /// </summary>
        public MenuButtonInfo _CategoriesButton;
        /// <summary>
        /// The MenuButtonInfo containing the delete on a remote file info
        /// </summary>
        public MenuButtonInfo _RemoteDeleteButton;
        /// <summary>
        /// The MenuButtonInfo containing upload file info
        /// </summary>
        public MenuButtonInfo _UploadButton;
        /// <summary>
        /// The MenuButtonInfo containing the share file info
        /// </summary>
        public MenuButtonInfo _ShareButton;
    }

    /// <summary>
    /// The current AnatomyScenesPanel
    /// </summary>
    private AnatomyScenesPanel _scenePanel;

    /// <summary>
    /// A collection of Objects containing the scene Buttons
    /// </summary>
    private Dictionary<string, SceneButton> _sceneLoadButtons;

    /// <summary>
    /// Collection of the currently selected categories
    /// </summary>
    private HashSet<string> _selectedCategories;


    /// <summary>
    /// Holds the SceneButtonStatus of each listed scene, keyed by the same scene name as
    /// _sceneLoadButtons. Entries are added through AddButtonToSceneStatusDict, dropped in
    /// DeleteButton, and cleared in RefreshButtons and DestroyFeature. Unlike the other
    /// collections, it is created with the object rather than in InitializeFeature.
    /// </summary>
    private Dictionary<string, SceneButtonStatus> _sceneButtonStatusDict = new Dictionary<string, SceneButtonStatus>();
    /// <summary>
    /// The WorkSpaceSceneManager
    /// </summary>
    private WorkSpaceSceneManager _workSpaceSceneManager;

    /// <summary>
    /// The toggle to close
    /// </summary>
    private Toggle _toggleToClose;

    /// <summary>
    /// All the UIBuildInfos of the UI
    /// </summary>
    public List<UIInfoBase> _UIInfoBases;

    /// <summary>
    /// Read from parameters[2]. It decides whether upload, remote delete and share buttons are
    /// built, whether remote scene names are listed, and whether the session token events are
    /// subscribed.
    /// </summary>
    private bool _hasAssetManagement;

    /// <summary>
    /// Kept so DestroyFeature can remove exactly this delegate from the Scenes toggle; a new lambda
    /// would not match the added one.
    /// </summary>
    private UnityEngine.Events.UnityAction<bool> _openPanelListener;

    /// <summary>
    /// Same reason as _openPanelListener: the instance is stored so it can be removed again later.
    /// </summary>
    private UnityEngine.Events.UnityAction<bool> _questionPanelListener;

    /// <summary>
    /// Private constructor for the WorkSpaceSceneUIManager
    /// </summary>
    WorkSpaceSceneUIManager() { }

    /// <summary>
    /// Initializes the WorkSpaceSceneUIManager
    /// </summary>
    /// <param name="parameters">The AnatomyModuleManager, the AnatomyScenesPanel and whether asset management is available</param>
    public IEnumerator InitializeFeature(
        System.Action<WorkSpaceSceneUIManager> actionOnSelf = null,
        System.Action onComplete = null,
        System.Action onSuccess = null,
        System.Action onError = null,
        params object[] parameters)
    {
        // parameters must hold, in order, an AnatomyModuleManager, an AnatomyScenesPanel and a
        // boxed bool. A wrong type or a shorter array makes the casts or indexing throw before any
        // state is set.
        AnatomyModuleManager  parentModule = (AnatomyModuleManager)parameters[0];
        _scenePanel = (AnatomyScenesPanel)parameters[1];

        _hasAssetManagement = (bool)parameters[2];


        // The collections are created before the first yield, so callbacks registered later never
        // see them as null.
        _workSpaceSceneManager = WorkSpaceSceneManager.Instance;
        _sceneLoadButtons = new Dictionary<string, SceneButton>();
        _selectedCategories = new HashSet<string>();
        _UIInfoBases = new List<UIInfoBase>();
        yield return new WaitForEndOfFrame();

        // The category header button and the menu button below both open the same new category
        // dialogue.
        AppUIManager.Instance.CreateLabelButton(AppManager.Instance._UIData._ItemButtonPrefab,
             _scenePanel._CategoryHeaderHolder, "MM0407", CreateCategoryDialog, 15f,
             _scenePanel._ItemButtonSize, (ItemButtonInfo Toggle) => { _UIInfoBases.Add(Toggle); }, _scenePanel._Themecolour);

        // The icon is enlarged by half again. The colour has zero alpha.
        AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab,
            _scenePanel._CategoryButtonHolder, "I0094", "", ItemStatus.Active, () => { CreateCategoryDialog(); }, null,
            (MenuButtonInfo button) => { _UIInfoBases.Add(button); button._Icon.transform.localScale *= 1.5f; }, new Color32(255,255,255,0));


        // The completion callback rebuilds every scene button. With asset management it also
        // subscribes to the session token events, so remote scenes are searched again when a token
        // is set and dropped when it is removed. DestroyFeature unsubscribes both.
        _workSpaceSceneManager.InitSceneManager(AppManager.Instance._LocalXMLCachePath, AppManager.Instance._RemoteXMLCachePath, CacheFileExtensions.Xml,
            new System.Action(() => 
            {
                RefreshButtons();
                if (_hasAssetManagement){
                    AssetsAPIManager.Instance._SessionAPI.OnNewTokenSet += _workSpaceSceneManager.ReFindAllSceneFilesRemote;
                    AssetsAPIManager.Instance._SessionAPI.OnTokenRemoved += _workSpaceSceneManager.LogoutOfRemoteScenes;
                }
            }));

        // One filter toggle is made for each category that _Categories holds at this point.
        // Categories added later get theirs through CreateNewCategoryToggle.
        foreach (string category in _workSpaceSceneManager._Categories)
        {
            CreateCategoryToggle(category);
        }

        yield return new WaitForEndOfFrame();

        // Every model mode maps to the same transform, the module's model holder.
        _workSpaceSceneManager.InitTransformer(new System.Func<ModelModes, Transform>((modelMode) =>
        {
            return parentModule._ModelHolder.transform;
        }));

        // Scene assets are resolved by path with Unity's Resources.Load, so the paths are relative
        // to a Resources folder.
        _workSpaceSceneManager.InitFileManager(new System.Func<string, Object>((path) => 
        {
            return Resources.Load(path);
        }));

        _workSpaceSceneManager.InitAnimationManager(parentModule.ModelUIManager.SystemsUIManager);
        _workSpaceSceneManager.InitCameraManager(CameraController.s_Instance._CameraRef.transform);
        
        // When the theme manager invokes this, the module's essentials and mother functions are
        // initialised again.
        _workSpaceSceneManager.InitThemeManager(new System.Action(() => 
        {
            parentModule.InitEssentials();
            parentModule.InitMotherFunctions();
        }));

        // Before finding, system buttons are unselected. The organ is then looked up with the
        // system and name the scene manager currently holds.
        _workSpaceSceneManager.InitFindManager(new System.Action(() =>
        {
            parentModule.ModelUIManager.SystemsUIManager.UnSelectSystemButtons();
            _workSpaceSceneManager.FindOrgan(_workSpaceSceneManager._FoundOrganSystem.ToString(), _workSpaceSceneManager._FindName);
        }));

        _workSpaceSceneManager.InitCanvasManager(_scenePanel);

        yield return new WaitForEndOfFrame(); 

        // A newly created file becomes the panel title and gets a button. CreateSceneButton only
        // updates status if a button with that name already exists.
        _workSpaceSceneManager.onNewFileCreated = new System.Action<string>((name) => 
        {
            SetTitle(name);
            CreateSceneButton(name);
        });

        // Writes to the first Text under the title object, while SetTitle writes to its
        // ItemTextInfo label.
        _workSpaceSceneManager.onFileLoaded = new System.Action<string>((name) => 
        {
            _scenePanel._ScenesPanelTitle.GetComponentInChildren<Text>().text = name;
        });

        yield return new WaitForEndOfFrame();

        parentModule.ModelUIManager._LeftPanelToggles[FunctionsIds.Scenes.ToString()].
            onValueChanged.AddListener(_openPanelListener = new UnityEngine.Events.UnityAction<bool>
                (new System.Action<bool>(OpenWorkSpaceScenePanel)));

        GameObject sceneToggle = parentModule.ModelUIManager._LeftPanelToggles[FunctionsIds.Scenes.ToString()].gameObject;

        // A second listener on the same toggle acts only when it turns on. With question creation
        // allowed, it hides the scene panel and shows the question panel. Otherwise it shows an ok
        // dialogue, whose callback sets the toggle on again without firing these listeners.
        parentModule.ModelUIManager._LeftPanelToggles[FunctionsIds.Scenes.ToString()].
            onValueChanged.AddListener(_questionPanelListener = new UnityEngine.Events.UnityAction<bool>
                (status => 
                {
                    if (AppManager.Instance._ExamverseCanCreateQuestion)
                    {
                        if (status)
                        {
                            _scenePanel._ScenePanel.SetActive(!status);
                            _scenePanel._QuestionAnatomyPanel.SetActive(status);
                        }

                    }
                    else
                    {
                        if (status)
                        {
                            DialogueUIManager.Instance.OpenOkDialogue("MM0442",() => 
                            { 
                                sceneToggle.GetComponent<MenuToggleInfo>().SetIsOnWithoutNotify(true);
                            });
                        }
                        
                    }
                }
                ));



        // Both menu toggles join the ToggleGroup on the selected categories holder. This one
        // starts on without notifying anyone. Neither has an action of its own.
        AppUIManager.Instance.CreateMenuToggle(AppManager.Instance._UIData._MenuTogglePrefab,
            _scenePanel._QuestionsToggleRect, "I0120", "MM0273", ItemStatus.Active, null, null, (MenuToggleInfo menutoggleinfo) => {
                _UIInfoBases.Add(menutoggleinfo);
                menutoggleinfo._Toggle.group = _scenePanel._SelectedCatagoriesButtonHolder.GetComponent<ToggleGroup>();
                menutoggleinfo.SetIsOnWithoutNotify(true);
            }, _scenePanel._Themecolour, "I0120");

        AppUIManager.Instance.CreateMenuToggle(AppManager.Instance._UIData._MenuTogglePrefab,
            _scenePanel._CategoryHeaderHolder, "I0098", "MM0269", ItemStatus.Active, null, null, (MenuToggleInfo menutoggleinfo) => {
                _UIInfoBases.Add(menutoggleinfo);
                menutoggleinfo._Toggle.group = _scenePanel._SelectedCatagoriesButtonHolder.GetComponent<ToggleGroup>();
            }, _scenePanel._Themecolour, "I0099");

        // Loading a scene sets this toggle off, which runs both listeners above with false and
        // closes the panel.
        _toggleToClose = parentModule.ModelUIManager._LeftPanelToggles[FunctionsIds.Scenes.ToString()];

        AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab,
            _scenePanel._ControllButtonsHolder, "I0117", "MM0276", ItemStatus.Active, () => { SaveNewScene(); },
            null, (MenuButtonInfo button) => { _UIInfoBases.Add(button); },
            new Color32(75, 225, 135,0));

        // Filters the visible scene buttons by a case-insensitive substring match on their labels.
        // For example, "hea" keeps "Heart" and "HEAD". An empty string shows every button. Buttons
        // are only hidden and are never removed from _sceneLoadButtons.
        AppUIManager.Instance.CreateInputfieldItem(AppManager.Instance._UIData._InputfieldPrefab, _scenePanel._ValueSearchHolder, placeholderid: "MM0295",
            textAction: delegate (string newValue) 
            {
                foreach (SceneButton sceneButton in _sceneLoadButtons.Values)
                {
                    if (sceneButton._SceneButton._LabelText.text.ToUpperInvariant().Contains(newValue.ToUpperInvariant()) 
                    || newValue.Equals(""))
                    {
                        sceneButton._SceneButton.gameObject.SetActive(true);
                    }
                    else
                    {
                        sceneButton._SceneButton.gameObject.SetActive(false);
                    }
                }
            });

        // The panel starts hidden until the Scenes toggle opens it.
        _scenePanel._ScenePanel.SetActive(false);

        yield return null;
    }

    /// <summary>
    /// Lazy iterator over the current buttons. Enumerating it while _sceneLoadButtons changes, for
    /// example during RefreshButtons, makes the dictionary enumerator throw.
    /// </summary>
    public IEnumerable<ItemButtonInfo> GetSceneButtonsItemButtonInfos()
    {
        foreach (SceneButton sceneButtonInfo in _sceneLoadButtons.Values)
        {
            yield return sceneButtonInfo._SceneButton;
        }
    }

    /// <summary>
    /// Toggles the category dialog
    /// </summary>
    private void CreateCategoryDialog()
    {
        // The entered text goes to CreateNewCategoryToggle.
        DialogueUIManager.Instance.OpenUserInputDialogue("MM0394",
            new System.Action<string>(CreateNewCategoryToggle), null,
            null, null, null, null, null, "MM0394", null);
    }

    /// <summary>
    /// Registers the category with the scene manager first, then adds its filter toggle. No
    /// duplicate check is done here.
    /// </summary>
    private void CreateNewCategoryToggle(string category)
    {
        _workSpaceSceneManager.AddCategory(category);
        CreateCategoryToggle(category);
    }

    /// <summary>
    /// Turning a category toggle on adds it to _selectedCategories and turning it off removes it.
    /// Either way RefreshButtons rebuilds all buttons, so the new filter applies at once.
    /// </summary>
    private void CreateCategoryToggle(string category)
    {
        AppUIManager.Instance.CreateLabelToggle(AppManager.Instance._UIData._ItemTogglePrefab,
            _scenePanel._CategoryButtonHolder, category,
            (bool toggle) =>
            {
                if (toggle)
                {
                    _selectedCategories.Add(category);
                }
                else
                {
                    _selectedCategories.Remove(category);
                }
                RefreshButtons();
            }, 20, _scenePanel._CategoryButtonRect,
            (ItemToggleInfo Toggle) => {
                _UIInfoBases.Add(Toggle);
                Toggle._LabelText.text = category;
            });
    }

    /// <summary>
    /// Saves a new scene with the name provided by the user
    /// </summary>
    public void SaveNewScene()
    {
        // Two-step flow. An input dialogue asks for a name, which is passed to SceneExists as the
        // dialogue's check. A category multiselection then opens with nothing preselected.
        // Confirming saves with the chosen categories, and the other action saves without any.
        // Cancelling the name dialogue only logs.
        Tester.Error("Open Dialogue", "red");
        DialogueUIManager.Instance.OpenUserInputDialogue("MM0331", delegate (string userInput) {
            DialogueUIManager.Instance.OpenMultiselectionList(_workSpaceSceneManager._Categories, new List<string>(),
                (List<string> selectedCategories ) => 
                {
                    _workSpaceSceneManager.SaveAsScene(userInput, true, selectedCategories);
                },
                () => 
                {
                    _workSpaceSceneManager.SaveAsScene(userInput, true);
                }
                , null, null, "MM0173", "MM0301");
        },"MM0294","MM0301","MM0294",
        (string userInput) => 
        {
            return _workSpaceSceneManager.SceneExists(userInput);
        }, "MM0365", delegate () {
            Tester.Log("Canceled");
        }, "MM0058");
    }

    public void OpenWorkSpaceScenePanel(bool status)
    {
        // true opens the panel, passing false to OpenPanel; false closes it.
        if (_scenePanel.gameObject != null)
        {
            if (status)
            {
                _scenePanel.OpenPanel(false);
            }
            else
            {
                _scenePanel.ClosePanel();
            }
        }
    }

    /// <summary>
    /// Sets the title of the UI
    /// </summary>
    /// <param name="name">The title of the UI</param>
    private void SetTitle(string name)
    {
        // Writes the ItemTextInfo label, which differs from the Text that onFileLoaded sets.
        _scenePanel._ScenesPanelTitle.GetComponent<ItemTextInfo>()._LabelText.text = name;
    }

    /// <summary>
    /// Returns true at the first category that is selected. An empty list returns false. For
    /// example, with {"Bones"} selected and ["Heart","Bones"] from the file, it returns true on the
    /// second item.
    /// </summary>
    private bool SelectedCategoriesContainAtLeastOneCategory(List<string> categoriesFromXml)
    {
        foreach (string category in categoriesFromXml)
        {
            if (_selectedCategories.Contains(category))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Creates a new button for the scene
    /// </summary>
    /// <param name="sceneName">The name of the scene</param>
    /// <param name="listener">The listener, that will be called when the button is pressed</param>
    private void CreateSceneButton(string sceneName, UnityEngine.Events.UnityAction listener = null)
    {   
        // Only a name without a button gets one built. A name filtered out by category has no
        // entry, so it takes this branch again on a later refresh.
        if (!_sceneLoadButtons.ContainsKey(sceneName))
        {
            // Everything below runs in the metadata callback. Null metadata leaves the scene with
            // no button and no status entry.
            _workSpaceSceneManager.LoadSceneMetadata(sceneName,
                new System.Action<SceneMetadataXML>((sceneMetadataXML) =>
                {
                    if (sceneMetadataXML == null)
                    {
                        return;
                    }

                    string sceneFileName = sceneName;

                    // The category filter applies only while at least one category is selected.
                    // With none selected every scene gets a button.
                    if (_selectedCategories.Count > 0 &&
                        !SelectedCategoriesContainAtLeastOneCategory(sceneMetadataXML._Categories))
                    {
                        return;
                    }

                    SceneButton newSceneButton = new SceneButton();

                    // The button is registered before its UI exists, so a second CreateSceneButton
                    // for this name goes to the status branch.
                    _sceneLoadButtons.Add(sceneFileName, newSceneButton);

                    newSceneButton._Name = sceneName;

                    AppUIManager.Instance.CreateItemButton(AppManager.Instance._UIData._ItemButtonPrefab,
                        _scenePanel._SceneButtonHolder, "", sceneFileName, new UnityEngine.Events.UnityAction(()=> 
                        { 
                            // The title and loading screen are set before LoadScene. The loading
                            // screen is hidden only in LoadScene's completion callback, so it
                            // stays up until that callback runs (or a download fails).
                            SetTitle(Languages.LanguagesController.Instance.ReturnTranslationofId("MM0270"));
                            ModelUIManager.s_Instance.SetLoadingScreenActive(true);
                            AnatomyModuleManager.Instance.ModelUIManager.SystemsUIManager.UnSelectSystemButtons();
                            // Loading ends by hiding the loading screen and turning the Scenes
                            // toggle off, which closes the panel.
                            System.Action load = () => _workSpaceSceneManager.LoadScene(sceneFileName, new System.Action(()=> 
                            {
                                ModelUIManager.s_Instance.SetLoadingScreenActive(false);
                                _toggleToClose.isOn = false;
                            }));
                            // A scene kept only in the cloud is downloaded first.
                            if (_workSpaceSceneManager.IsLocal(sceneFileName))
                            {
                                load();
                            }
                            else
                            {
                                // A successful download updates the button status and then loads.
                                // A failed one only hides the loading screen, so no load runs.
                                _workSpaceSceneManager.DownLoadScene(sceneFileName, () => { _sceneButtonStatusDict[sceneFileName].SetStatus(); load(); },
                                    () => ModelUIManager.s_Instance.SetLoadingScreenActive(false));
                            }
                        }), _scenePanel._SceneButtonSize,
                        (ItemButtonInfo buttonInfo) => 
                        {
                            buttonInfo.ActivateBorderOnHover();
                            buttonInfo._LabelText.text = sceneFileName;
                            newSceneButton._SceneButton = buttonInfo;
                        });
                    // Reads _SceneButton, so the CreateItemButton callback above must already have
                    // stored it.
                    newSceneButton._SceneButton._Foreground.sprite = HelperFunctions.CreateThumbnail(sceneMetadataXML._Thumbnail);

                    // The badge icon follows the model mode: Micro, Action, or any other mode.
                    // RefreshButton uses the same three ids.
                    AppUIManager.Instance.CreateImageItem(AppManager.Instance._UIData._ItemImagePrefab, newSceneButton._SceneButton._BadgesLayout,
                        sceneMetadataXML._ModelMode == ModelModes.Micro ? "I0041" : sceneMetadataXML._ModelMode == ModelModes.Action ? "I0001" : "I0074",
                        newSceneButton._SceneButton._BadgePosition, 
                        (ItemImageInfo badge) => { newSceneButton._ModeBadge = badge; },
                        AppManager.Instance._ThemeManager._CurrentTheme._SelectionColor);


                    // The returned GameObjects are passed to SceneButtonStatus, which receives
                    // every button built for this scene.
                    var deleteLocalGObject = AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, newSceneButton._SceneButton._ButtonsLayout,
                        "I0116", "", ItemStatus.Active, new UnityEngine.Events.UnityAction(() =>
                        {
                            _workSpaceSceneManager.DeleteLocalFile(sceneName, new System.Action(() =>
                            {
                                // DeleteLocalOrRemote decides whether the button goes. When it
                                // returns false, the button stays, showing the scene as remote.
                                _sceneButtonStatusDict[sceneName].SetStatus();
                                DeleteButton(sceneName);
                                ToastMessageUIManager.Instance.ShowToastTranslatedMessage("MM0458", 1);
                            }));
                        }),
                        newSceneButton._SceneButton._ButtonPosition, (MenuButtonInfo delete) => { newSceneButton._LocalDeleteButton = delete; });
                    // Opens the category list with the scene's categories preselected. Confirming
                    // stores the chosen set and the other action writes back the original list.
                    // sceneMetadataXML is the one captured when the button was built, until
                    // RefreshButton rebinds this listener.
                    var categoriesGObject = AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, newSceneButton._SceneButton._ButtonsLayout,
                        "I0097", "", ItemStatus.Active, new UnityEngine.Events.UnityAction(() =>
                        {
                            DialogueUIManager.Instance.OpenMultiselectionList(_workSpaceSceneManager._Categories, sceneMetadataXML._Categories, new System.Action<List<string>>(
                            (chosen) =>
                            {
                            foreach (string category in chosen)
                            {
                                Tester.Log(category);
                            }
                            _workSpaceSceneManager.RefreshCategoriesOfScene(sceneName, chosen);
                            }), new System.Action(() =>
                            {
                            _workSpaceSceneManager.RefreshCategoriesOfScene(sceneName, sceneMetadataXML._Categories);
                            }));
                        }), newSceneButton._SceneButton._ButtonPosition, (MenuButtonInfo categories) => { newSceneButton._CategoriesButton = categories; });

                    // These stay null without asset management, and then the shorter
                    // SceneButtonStatus constructor is used.
                    GameObject deleteRemoteGObject = null;
                    GameObject uploadButtonGObject = null;
                    GameObject shareButtonGObject = null;

                    if (_hasAssetManagement)
                    {
                        uploadButtonGObject = AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, newSceneButton._SceneButton._ButtonsLayout,
                        "I0109", "", ItemStatus.Active, new UnityEngine.Events.UnityAction(() =>
                        {
                            Tester.PrintString("Uploading scene", "white");
                            // After an upload the status is updated only if the scene still has an
                            // entry. A failed upload does nothing.
                            _workSpaceSceneManager.UploadScene(sceneName, () => { if (_sceneButtonStatusDict.ContainsKey(sceneFileName)) { _sceneButtonStatusDict[sceneFileName].SetStatus(); } }, () => { });
                        }), newSceneButton._SceneButton._ButtonPosition, (MenuButtonInfo upload) => { newSceneButton._UploadButton = upload; });

                        deleteRemoteGObject = AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, newSceneButton._SceneButton._ButtonsLayout,
                            "I0132", "", ItemStatus.Active, new UnityEngine.Events.UnityAction(() =>
                            {
                                Tester.PrintString("Delete scene button", "red");
                                // Both outcomes update the status. Only success also tries
                                // DeleteButton, and each outcome shows its own toast.
                                _workSpaceSceneManager.DeleteRemoteFile(sceneName,
                                    () => {
                                        _sceneButtonStatusDict[sceneName].SetStatus();
                                        DeleteButton(sceneName);
                                        ToastMessageUIManager.Instance.ShowToastTranslatedMessage("MM0455", 1);
                                    },
                                    () => {
                                        _sceneButtonStatusDict[sceneName].SetStatus();
                                        ToastMessageUIManager.Instance.ShowToastTranslatedMessage("MM0456", 1); }
                                );
                            }), newSceneButton._SceneButton._ButtonPosition, (MenuButtonInfo remoteDelete) => { newSceneButton._RemoteDeleteButton = remoteDelete; });
                        
                        shareButtonGObject = AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, newSceneButton._SceneButton._BadgesLayout,
                            "I0066", "", ItemStatus.Active, new UnityEngine.Events.UnityAction(() =>
                            {
                                // The hash goes to the system clipboard only when it is non-empty.
                                // The toast is shown in both cases.
                                string shareHash = _workSpaceSceneManager.GetShareHash(sceneName);
                                if (!string.IsNullOrEmpty(shareHash))
                                {
                                    GUIUtility.systemCopyBuffer = shareHash;
                                }
                                ToastMessageUIManager.Instance.ShowToastTranslatedMessage("MM0484", 1);
                            }), newSceneButton._SceneButton._BadgePosition, (MenuButtonInfo share) => { newSceneButton._ShareButton = share; });

                        SceneButtonStatus sceneButtonStatus = new SceneButtonStatus(newSceneButton._SceneButton.gameObject, sceneName, deleteLocalGObject, categoriesGObject, deleteRemoteGObject, uploadButtonGObject, shareButtonGObject, _hasAssetManagement);
                        // AddButtonToSceneStatusDict ignores a name that already has an entry.
                        AddButtonToSceneStatusDict(sceneName, sceneButtonStatus);
                    }
                    else 
                    {
                        SceneButtonStatus sceneButtonStatus = new SceneButtonStatus(newSceneButton._SceneButton.gameObject, sceneName, deleteLocalGObject, categoriesGObject, _hasAssetManagement);
                        AddButtonToSceneStatusDict(sceneName, sceneButtonStatus);
                    }

                    
                }));
        }
        else 
        {
            // The existing button is kept and only its status is updated from the entry added with
            // it.
            _sceneButtonStatusDict[sceneName].SetStatus();
        }
    }


    private void AddButtonToSceneStatusDict(string sceneName, SceneButtonStatus sceneButtonStatus) 
    {
        // The first status stored for a name wins, and later ones are dropped.
        if (!_sceneButtonStatusDict.ContainsKey(sceneName))
        {
            _sceneButtonStatusDict.Add(sceneName,sceneButtonStatus);
        }
    }

    private void RefreshButton(string sceneName, Sprite sprite, ModelModes modelMode)
    {
        // Replaces the thumbnail and mode badge of an existing button. Nothing happens for a name
        // with no button.
        if (_sceneLoadButtons.ContainsKey(sceneName))
        {
            _sceneLoadButtons[sceneName]._SceneButton._Foreground.sprite = sprite;
            if (modelMode == ModelModes.Micro)
            {
                _sceneLoadButtons[sceneName]._ModeBadge._ItemImage.sprite = AppUIManager.Instance.GetWhiteIcon("I0041");    
            }
            else if(modelMode == ModelModes.Action)
            {
                _sceneLoadButtons[sceneName]._ModeBadge._ItemImage.sprite = AppUIManager.Instance.GetWhiteIcon("I0001");
            }
            else
            {
                _sceneLoadButtons[sceneName]._ModeBadge._ItemImage.sprite = AppUIManager.Instance.GetWhiteIcon("I0074");
            }
        }
    } 
     
    private void RefreshButton(string sceneName, SceneMetadataXML sceneMetadataXML)
    {
        // RemoveAllListeners clears only listeners added at runtime, so the old categories handler
        // is swapped for one bound to the given metadata.
        if (_sceneLoadButtons.ContainsKey(sceneName))
        {
            _sceneLoadButtons[sceneName]._CategoriesButton._Button.onClick.RemoveAllListeners();
            _sceneLoadButtons[sceneName]._CategoriesButton._Button.onClick.AddListener(() =>
            {
                DialogueUIManager.Instance.OpenMultiselectionList(_workSpaceSceneManager._Categories, sceneMetadataXML._Categories, new System.Action<List<string>>(
                    (chosen) =>
                    {
                        _workSpaceSceneManager.RefreshCategoriesOfScene(sceneName, chosen);
                    }), new System.Action(() =>
                    {
                        _workSpaceSceneManager.RefreshCategoriesOfScene(sceneName, sceneMetadataXML._Categories);
                    }));
            });
        }
    }

    /// <summary>
    /// Removes the button of the scene once its file is deleted
    /// </summary>
    /// <param name="sceneName">name of the file, without the extension</param>
    private void DeleteButton(string sceneName)
    {
        // The button and both dictionary entries go only when DeleteLocalOrRemote returns true.
        // sceneName must have a button, or the indexer throws.
        if (_workSpaceSceneManager.DeleteLocalOrRemote(sceneName))
        {
            Object.Destroy(_sceneLoadButtons[sceneName]._SceneButton.gameObject);
            _sceneLoadButtons.Remove(sceneName);
            _sceneButtonStatusDict.Remove(sceneName);
        }
    }


    /// <summary>
    /// Rebuilds the list from scratch. Every button GameObject is destroyed and both dictionaries
    /// are emptied. Then buttons are requested for local names and, with asset management, for
    /// remote names.
    /// </summary>
    private void RefreshButtons()
    {
        foreach (KeyValuePair<string, SceneButton> fileNameSceneButton in _sceneLoadButtons)
        {
            if (_sceneButtonStatusDict.ContainsKey(fileNameSceneButton.Key))
            {
                _sceneButtonStatusDict.Remove(fileNameSceneButton.Key);
            }
            Object.Destroy(fileNameSceneButton.Value._SceneButton.gameObject);
        }
        _sceneLoadButtons.Clear();
        _sceneButtonStatusDict.Clear();

        // A name in both lists reaches CreateSceneButton twice. If its button exists by then, the
        // second call only updates its status.
        foreach (string localFileSceneName in _workSpaceSceneManager.GetSceneLocalFileNames())
        {
            CreateSceneButton(localFileSceneName);
        }

        if (_hasAssetManagement)
        {
            foreach (string remoteFileSceneName in _workSpaceSceneManager.GetSceneRemoteFileNames())
            {
                CreateSceneButton(remoteFileSceneName);
            }
        }
    }

    /// <summary>
    /// Reverses InitializeFeature: clears the collections and title, detaches the file callbacks,
    /// the toggle listeners and the token events, and drops the references. With _instance null,
    /// Instance builds a fresh object that needs InitializeFeature again.
    /// </summary>
    public IEnumerator DestroyFeature(System.Action onComplete = null, System.Action onSuccess = null, System.Action onError = null)
    {
        _selectedCategories.Clear();
        _sceneButtonStatusDict.Clear();
        _sceneLoadButtons.Clear();
        _UIInfoBases.Clear();

        _scenePanel._ScenesPanelTitle.GetComponentInChildren<Text>().text = "";

        _workSpaceSceneManager.onNewFileCreated = null;
        _workSpaceSceneManager.onFileLoaded = null;

        // _toggleToClose is the Scenes toggle that both listeners were added to, so the stored
        // delegates match and are removed.
        _toggleToClose.onValueChanged.RemoveListener(_openPanelListener);
        _toggleToClose.onValueChanged.RemoveListener(_questionPanelListener);

        if (_hasAssetManagement)
        {
            AssetsAPIManager.Instance._SessionAPI.OnNewTokenSet -= _workSpaceSceneManager.ReFindAllSceneFilesRemote;
            AssetsAPIManager.Instance._SessionAPI.OnTokenRemoved -= _workSpaceSceneManager.LogoutOfRemoteScenes;
        }

        _workSpaceSceneManager = null;

        _scenePanel = null;

        _instance = null;

        yield return null;
    }
}
