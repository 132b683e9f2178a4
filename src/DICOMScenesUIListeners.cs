/*
 * Builds the DICOM scene and preset panels and connects each button on them to DICOMScenesManager,
 * which does the saving, loading, uploading, downloading and deleting of files. InitializeFeature
 * must run first: it resolves DICOMInfoHolder and DICOMScenesManager, builds the panel controls
 * from its parameters, adds desktop or VR extras, then creates buttons for server-only and local
 * scenes and presets, and finally subscribes to storage updates. A local file gets an item button
 * with delete, upload-toggle and, on desktop, share controls. A file that exists only on the
 * server gets a marked button, tracked in the server-only dictionaries until a local copy replaces
 * it. All button dictionaries are keyed by file name, and those filled with Add throw on a
 * repeated name, so callers remove old entries first.
 */
using Languages;
using LanteMex;
using LanteMex.Utilities.Web;
using LanteMex.Scheduling.Coroutines;
using LanteMex.Scheduling.Tasks;
using Newtonsoft.Json;
using SimpleFileBrowser;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityVolumeRendering;
using VRKeyboard.Utils;
using static LanteMex.AppManager;
using static AnalyticsManager;

/// <summary>
/// Created through Instance rather than by Unity; InitializeFeature sets all panel references.
/// </summary>
public class DICOMScenesUIListeners : IFeature<DICOMScenesUIListeners>
{
    /// <summary>
    /// Built lazily by Instance and set back to null by DestroyFeature, so the next Instance access
    /// after teardown yields a fresh object with empty dictionaries.
    /// </summary>
    private static DICOMScenesUIListeners instance;

    // Public references
    public Dictionary<string, GameObject> _InitializedSceneButtons = new Dictionary<string, GameObject>();
    /// <summary>
    /// Together with _InitializedSceneButtons, filled only for scenes built during initialization
    /// (onInitialization true). SetupExistingSceneButtons then hands both to DICOMScenesManager by
    /// reference as its loaded-scene collections.
    /// </summary>
    public Dictionary<string, Texture2D> _InitializedSceneThumbnails = new Dictionary<string, Texture2D>();
    /// <summary>
    /// Local preset buttons created during initialization, keyed by preset name; handed by
    /// reference to DICOMScenesManager once the local presets are built.
    /// </summary>
    public Dictionary<string, GameObject> _InitializedPresetButtons = new Dictionary<string, GameObject>();

    // Private references
    [SerializeField] private InputField _NewSceneNameInput;
    [SerializeField] private InputField _NewPresetNameInput;
    /// <summary>
    /// Buttons for scenes that exist on the server but not locally, keyed by server file name. An
    /// entry is destroyed and removed when the scene is downloaded, overwritten by an upload, or
    /// deleted from the server.
    /// </summary>
    [SerializeField] private Dictionary<string, GameObject> _ServerOnlySceneButtons = new Dictionary<string, GameObject>();
    /// <summary>
    /// Preset counterpart of _ServerOnlySceneButtons, with the same lifecycle.
    /// </summary>
    [SerializeField] private Dictionary<string, GameObject> _ServerOnlyPresetButtons = new Dictionary<string, GameObject>();

    /// <summary>
    /// Null until InitializeFeature fetches it; the save handlers read its _DICOMInitialized flag
    /// and the volume's renderer.
    /// </summary>
    private DICOMInfoHolder DICOMInfoHolder;
    private DICOMScenesManager DICOMScenesManager;

    /// <summary>
    /// Taken from InitializeFeature's parameters at indices 0 and 2. Nearly every setup method
    /// reads positions from these panels, so they must be set before any button is built.
    /// </summary>
    private DICOMScenesPanel _DICOMScenesPanel;
    private DICOMPresetsPanel _DICOMPresetsPanel;

    // Visuals Public
    public Dictionary<string, UIInfoBase> _SceneColoredButtons = new Dictionary<string, UIInfoBase>();
    /// <summary>
    /// Preset item buttons by name. Written with the indexer, so a repeated name replaces the
    /// entry, unlike _SceneColoredButtons, which uses Add.
    /// </summary>
    public Dictionary<string, UIInfoBase> _PresetColoredButtons = new Dictionary<string, UIInfoBase>();
    /// <summary>
    /// Collects the info components of the controls this class creates; cleared in DestroyFeature.
    /// </summary>
    public List<UIInfoBase> _ScenePresetsColoredElements = new List<UIInfoBase>();

    // Visuals Private
    [SerializeField] private Text _SceneCloudStorageText;
    /// <summary>
    /// Storage display controls; InitializeFeature replaces them with the panels' own widgets
    /// before UpdateStorageVisuals first runs.
    /// </summary>
    [SerializeField] private Slider _SceneCloudStorageFillAmount;
    [SerializeField] private Image _SceneCloudStorageFillImage;

    /// <summary>
    /// Preset-panel copies of the storage widgets, updated with the same values as the scene panel.
    /// </summary>
    [SerializeField] private Text _PresetsCloudStorageText;
    [SerializeField] private Slider _PresetsCloudStorageFillAmount;
    [SerializeField] private Image _PresetsCloudStorageFillImage;

    /// <summary>
    /// Toggles from parameters 1 and 3; the close buttons and SceneLoaded switch them off.
    /// </summary>
    private Toggle _scenesToggleToClose;
    private Toggle _presetsToggleToClose;

    /// <summary>
    /// Assigned only by SetupScenesUI_Desktop, so in VR it stays null and UpdateValues does
    /// nothing.
    /// </summary>
    private System.Action SceneLoaded;

    /// <summary>
    /// Private, so Instance is the only way to obtain an object.
    /// </summary>
    private DICOMScenesUIListeners() { }
    public static DICOMScenesUIListeners Instance
    {
        get
        {
            // Creates the object on first access.
            if (instance == null) { instance = new DICOMScenesUIListeners(); }
            return instance;
        }
    }

    /// <summary>
    /// Coroutine that raises SceneLoaded once and yields a single frame; on desktop this switches
    /// the scenes toggle off.
    /// </summary>
    public IEnumerator UpdateValues()
    {
        this.SceneLoaded?.Invoke();
        yield return null;
    }

    /// <summary>
    /// Setup the UI Button to close the Scenes Window
    /// </summary>
    private void SetupCloseScenesButton()
    {
        // Close button for the scenes window: switches the scenes toggle off and empties the scene
        // name field.
        AppUIManager.Instance.CreateMenuButton(
            AppManager.Instance._UIData._MenuButtonPrefab,
            _DICOMScenesPanel._CloseScenesButtonPosition.parent,
            "I0120",
            "",
            ItemStatus.Active,
            delegate
            {
                // SetupScenesUI calls SetupSaveSceneButton, which captures _NewSceneNameInput,
                // before this button is created.
                _scenesToggleToClose.isOn = false;
                _NewSceneNameInput.text = ""; // Clear the name input field
            },
            _DICOMScenesPanel._CloseScenesButtonPosition,
            delegate (MenuButtonInfo buttonInfo)
            {
            _ScenePresetsColoredElements.Add(buttonInfo);
            }
            );
    }
    /// <summary>
    /// Same as SetupCloseScenesButton, but for the presets window, its toggle and its name field.
    /// </summary>
    private void SetupClosePresetsButton()
    {
        AppUIManager.Instance.CreateMenuButton(
            AppManager.Instance._UIData._MenuButtonPrefab,
            _DICOMPresetsPanel._ClosePresetsButtonPosition.parent,
            "I0120",
            "",
            ItemStatus.Active,
            delegate
            {
                _presetsToggleToClose.isOn = false;
                _NewPresetNameInput.text = "";// Clear the name input field
            },
            _DICOMPresetsPanel._ClosePresetsButtonPosition,
            delegate (MenuButtonInfo buttonInfo)
            {
            _ScenePresetsColoredElements.Add(buttonInfo);
            }
            );
    }

    /// <summary>
    /// Setup the UI Button to Save the Scene
    /// </summary>
    private void SetupSaveSceneButton()
    {
        // Setup the inputfield for the new Scene Name
        AppUIManager.Instance.CreateInputfieldItem(
            AppManager.Instance._UIData._InputfieldPrefab,
            _DICOMScenesPanel._NewSceneNameInputfieldPosition.parent,
            "Enter new Scene name...",
            delegate (string textValue)
            {
                textValue.TrimEnd(AppManager.Instance._UIData._InvalidChars);
            },
            _DICOMScenesPanel._NewSceneNameInputfieldPosition,
            delegate (InputFieldInfo valueinfo)
            {
                // Keeps the created InputField. Every later read or clear of the scene name goes
                // through this reference, so it must be assigned before any save click or
                // CreateNewSceneButton call.
                _NewSceneNameInput = valueinfo._InputField;

                // Registers the placeholder label with the language controller under the given
                // text id.
                TranslatedText panellocalizedScenesText = new TranslatedText();
                panellocalizedScenesText._TextId = "MM0330";
                panellocalizedScenesText._LabelText = valueinfo._PlaceHolderText;
                Languages.LanguagesController.Instance._TextsToTranslate.Add(panellocalizedScenesText);

            _ScenePresetsColoredElements.Add(valueinfo);
            }
            );

        // Create the new Save Button for a Scene
        AppUIManager.Instance.CreateMenuButton(
            AppManager.Instance._UIData._MenuButtonPrefab,
            _DICOMScenesPanel._SaveSceneButtonPosition.parent,
            "I0118",
            "MM0296",
            ItemStatus.Active,
            delegate
            {
                // Check if there is any Scene Loaded
                if (DICOMInfoHolder._DICOMInitialized)
                {
                    //Check the Scene name input field
                    if (_NewSceneNameInput.text == "")
                    {
                        // A click ends in one of four outcomes: no DICOM data loaded gives one
                        // message, an empty name gives another, a name not yet saved locally is
                        // saved at once, and an existing name asks to overwrite. Only an exactly
                        // empty string counts as missing; a name made of spaces goes on to the
                        // duplicate check.
                        DialogueUIManager.Instance.OpenOkDialogue("MM0331");
                    }
                    else
                    {
                        // Check if the scene filename already exists in-game
                        if (!DICOMScenesManager.SceneFileAlreadySaved(_NewSceneNameInput.text))
                        {
                            // New name: saves and builds the button directly.
                            ConfirmSaveSceneFile(_NewSceneNameInput.text);
                        }
                        else
                        {
                            // Existing name: the overwrite dialogue's yes handler first removes
                            // the current button and library entry, then calls
                            // ConfirmSaveSceneFile with the same name.
                            SetupSceneOverwriteDialogue(_NewSceneNameInput.text, false);
                        }
                    }
                }
                else
                {
                    // Reached whenever DICOMInfoHolder reports no initialized DICOM data, whatever
                    // the name field holds.
                    DialogueUIManager.Instance.OpenOkDialogue("MM0361");
                }
            },
            _DICOMScenesPanel._SaveSceneButtonPosition,
            delegate (MenuButtonInfo buttonInfo)
            {
           _ScenePresetsColoredElements.Add(buttonInfo);
            }
            );

        // Create the new Button to fetch the scenes
        AppUIManager.Instance.CreateMenuButton(
            AppManager.Instance._UIData._MenuButtonPrefab,
            _DICOMScenesPanel._FetchScenesButtonPosition.parent,
            "I0096",
            "MM0297",
            ItemStatus.Active,
            delegate
            {
                // Only logs; the button is hidden right after creation.
                Tester.Log("FETCHING SCENES", "white");
            },
            _DICOMScenesPanel._FetchScenesButtonPosition,
            delegate (MenuButtonInfo buttonInfo)
            {
            _ScenePresetsColoredElements.Add(buttonInfo);
            // Hidden at creation, so the fetch action cannot be reached from the UI.
            buttonInfo.gameObject.SetActive(false);
            }
            );
    }
    #region Scene UI Management
    /// <summary>
    /// Confirm saving a scene file
    /// </summary>
    /// <param name="sceneName"></param>
    private void ConfirmSaveSceneFile(string sceneName)
    {
        // Saves the current scene under sceneName. The screenshot camera is switched on only
        // around GetScreenShot, so the 256x256 thumbnail is captured before the camera goes off
        // again, and the metadata is complete before SaveSceneFile receives it. The completion
        // callback looks up the new asset by name and type, builds its button as a
        // non-initialization entry (added to the manager's library), closes the loading screen,
        // and resets the name field and the tools string.
        AnalyticsManager.RegisterEntry("Dicom/Scenes/NewScene");
        // Open the layer with the Loading message
        LoadingUIManager.Instance.OpenLoadingScreen();

        // Make sure the screenshot camera is enabled
        DICOMModuleManager.Instance.DICOMManipulation._ScreenshotCamera.gameObject.SetActive(true);

        // Setup the Metadata
        VolumeDatasetMetaData metaData = new VolumeDatasetMetaData();
        // Take screenshot for thumbnail and save the object inside metadata
        metaData.Thumbnail = HelperFunctions.GetScreenShot(DICOMModuleManager.Instance.DICOMManipulation._ScreenshotCamera, 256, 256);
        // Stored so that SetupUploadedScenes shows only server scenes whose VR flag matches the
        // running mode.
        metaData._IsVR = AppManager.Instance._IsVR;
        metaData.FileName = sceneName;

        // Disable the screenshot camera after taking the screenshot
        DICOMModuleManager.Instance.DICOMManipulation._ScreenshotCamera.gameObject.SetActive(false);

        // Save the Scene file
        DICOMScenesManager.SaveSceneFile(sceneName, metaData, () =>
        {
            // Get the Local created asset file
            var newFileAsset = AppManager.Instance._UserAssetsManager.GetLocalAssetFile(sceneName, AppManager.Instance._IsVR ? "dicom_sceneVR" : "dicom_scene");
            // Create a new button
            CreateNewSceneButton(newFileAsset, false, metaData);

            // Close the loading screen
            LoadingUIManager.Instance.CloseLoadingScreen();

            if (AppManager.Instance._IsVR)
            {
                // In VR, the on-screen keyboard is cleared together with the input field.
                KeyboardManager.instance.Clear();
            }

            _NewSceneNameInput.text = ""; //clear new SceneName after Finish Writing

            // Empties the scene tools string once the save has completed.
            DICOMInfoHolder._GlobalInfo._VolumeScene._SceneTools = ""; //clear Tools
        });
    }

    /// <summary>
    /// Saves the current color scheme as a preset. Its thumbnail is not a screenshot but a 64x64
    /// texture of stripes, one per color-scheme node, built below. The rest mirrors
    /// ConfirmSaveSceneFile, using the fixed type string dicom_preset with no VR distinction.
    /// </summary>
    private void ConfirmSavePresetFile(string presetName)
    {
        AnalyticsManager.RegisterEntry("Dicom/Presets/NewPreset");
        // Open the layer with the Loading message
        LoadingUIManager.Instance.OpenLoadingScreen();

        // Setup the Metadata
        VolumeDatasetMetaData metaData = new VolumeDatasetMetaData();

        // Create texture for preset file representations
        Texture2D presetColorTexture = new Texture2D(64, 64, TextureFormat.RGB24, mipChain: true);

        #region Preset file representation stuff
        // sample for the resolution for the created image, in this case 64 pixels
        int textureResX = presetColorTexture.width;
        int textureResY = presetColorTexture.height;

        // create list for the colors of the control points
        Color[] colorValues = new Color[DICOMModuleManager.Instance.DICOMColorManager._ColorSchemeNodes.Count];

        // loop over all control points and add each colorValues values 
        for (int i = 0; i < colorValues.Length; i++)
        {
            // Nodes are read in the collection's enumeration order. SetPixels fills rows from the
            // bottom up, so the first node gives the lowest stripe.
            colorValues[i] = DICOMModuleManager.Instance.DICOMColorManager._ColorSchemeNodes.ElementAt(i).colorPoint.colourValue;
        }

        // create pixel list for the texture
        Color[] colors = new Color[textureResX * textureResY];

        // set the vertical color distribution according to the number of colorValues
        int sampleFrameSize = textureResY / colorValues.Length;

        // loop over all pixels
        for (int resY = 0; resY < textureResY; resY++)
        {
            // set evenly distribution of the colors
            int colorIndex = Mathf.Clamp(resY / sampleFrameSize, 0, colorValues.Length - 1);
            // The clamp on the previous line handles leftover rows. In the 3-node case, row 63
            // gives 63 / 21 = 3, which is clamped to index 2, so the last stripe is one row
            // taller.
            Color sampleColor = colorValues[colorIndex];

            for (int resX = 0; resX < textureResX; resX++)
            {
                // Row-major index matching the layout SetPixels expects: row 2, column 5 gives 2 *
                // 64 + 5 = 133.
                int colorsIndex = resY * textureResX + resX;
                colors[colorsIndex] = sampleColor;
            }
        }

        // set the colors, which are created in the for loop
        presetColorTexture.SetPixels(colors);
        // Apply uploads the pixel data, so the texture shows the new colors when it is turned into
        // a sprite.
        presetColorTexture.Apply();
        #endregion
        // Preset buttons rotate this image by -90 degrees, so the row stripes appear as columns on
        // the button.
        metaData.Thumbnail = presetColorTexture;

        // Save the Preset file
        DICOMScenesManager.SavePresetFile(presetName, metaData, () =>
        {
            // Get the Local Created Asset File
            var newFileAsset = AppManager.Instance._UserAssetsManager.GetLocalAssetFile(presetName, "dicom_preset");
            // Create a new button
            CreateNewPresetButton(newFileAsset, false, metaData);

            // Close the loading screen
            LoadingUIManager.Instance.CloseLoadingScreen();

            if (AppManager.Instance._IsVR)
            {
                KeyboardManager.instance.Clear();
            }

            _NewPresetNameInput.text = ""; // Clear NewPresetName after Finish Writing
        });
    }

    /// <summary>
    /// Create a new scene button from an asset
    /// </summary>
    /// <param name="sceneAssetFile"></param>
    public void CreateNewSceneButton(AssetFile sceneAssetFile, bool onInitialization = false, VolumeDatasetMetaData metadata = null, bool wasShared = false)
    {
        // Builds the item button for a local scene asset, with delete and upload-toggle controls
        // and, when the scene is already on the server and the app runs on desktop, a share
        // button. metadata must not be null, because its Thumbnail is read directly.
        // onInitialization decides where the button is recorded, and wasShared true skips marking
        // the toggle as uploaded.
        GameObject newSceneButton = null;

        // Setup the new Button to Load a Scene  
        newSceneButton = AppUIManager.Instance.CreateItemButton(
            AppManager.Instance._UIData._ItemButtonPrefab,
            _DICOMScenesPanel._SceneButtonRect.parent,
            "",
            sceneAssetFile._Name,
            delegate
            {
                // Clicking loads the file; when loading completes, DicomNetCoordinator is told
                // which asset the player has loaded.
                AnalyticsManager.RegisterEntry("Dicom/Scenes/LocalLoad");
                // Open the layer with the Loading message
                LoadingUIManager.Instance.OpenLoadingScreen();

                // Load scene from file
                DICOMScenesManager.LoadSceneFile(sceneAssetFile._FilePath, () =>
                {
                    TesterLogger.Log("SCENE HAS COMPLETED LOADING");
                    DicomNetCoordinator.UpdatePlayerLoadedDicom(sceneAssetFile);

                });
                // Logs right after the load is started, not in its completion callback.
                TesterLogger.Log(sceneAssetFile._Name + " " + DICOMModuleManager.Instance.DICOMInfoHolder._Volume._GlobalDataset?.DatasetName);
            },
            _DICOMScenesPanel._SceneButtonRect,
            delegate (ItemButtonInfo buttonInfo)
            {
                buttonInfo.ActivateBorderOnHover();
            // Add throws if the name is already a key. DeleteScenesUIFiles and RemoveSceneButton
            // remove the entry, which lets a later button with the same name be created.
            _SceneColoredButtons.Add(sceneAssetFile._Name, buttonInfo);
            }
            );
        if (metadata.Thumbnail!=null)
        {
        // Without a thumbnail, the prefab's default foreground sprite stays.
        newSceneButton.GetComponent<ItemButtonInfo>()._Foreground.sprite = HelperFunctions.CreateThumbnail(metadata.Thumbnail);
        }     

        // Create the new Button to Delete the Scene
        AppUIManager.Instance.CreateMenuButton(
            AppManager.Instance._UIData._MenuButtonPrefab,
            newSceneButton.GetComponent<ItemButtonInfo>()._ButtonsLayout,
            "I0116",
            "",
            ItemStatus.Active,
            delegate
            {
                // Delete goes through SetupSceneOverwriteDialogue with deleting true. On
                // confirmation the local button is removed and, if the scene is still on the
                // server, a server-only button is shown in its place.
                SetupSceneOverwriteDialogue(sceneAssetFile._Name, true);
            },
            newSceneButton.GetComponent<ItemButtonInfo>()._ButtonPosition,
            delegate (MenuButtonInfo buttonInfo)
            {
           _ScenePresetsColoredElements.Add(buttonInfo);
            });

        // Define share button here so we can delete it when deleting the asset locally
        GameObject shareButton = null;

        #region Uploading Button
        // Upload toggle: switching it on uploads the scene, switching it off deletes it from the
        // server. The value delegate passed here is empty; the real handler is attached in the
        // setup callback. The trailing icon id and the two colors are handed to CreateMenuToggle.
        GameObject uploadSceneButton = AppUIManager.Instance.CreateMenuToggle(
            AppManager.Instance._UIData._MenuTogglePrefab,
            newSceneButton.GetComponent<ItemButtonInfo>()._ButtonsLayout,
            "I0109",
            "",
            ItemStatus.Active,
            delegate (bool status)
            {
            },
            newSceneButton.GetComponent<ItemButtonInfo>()._ButtonPosition,
            //Color GREEN is default
                delegate (MenuToggleInfo toggleInfo)
            {
            toggleInfo._Icon.color = Color.green;

            toggleInfo._Toggle.onValueChanged.AddListener(delegate (bool status)
            {
                // status is the toggle's new state.
                if (status)
                {
                    LoadingUIManager.Instance.OpenLoadingScreen(message: Languages.LanguagesController.Instance.ReturnTranslationofId("MM0342"));

                    // Three outcomes: success, a file of that name already on the server (second
                    // delegate), or any other error (third delegate).
                    DICOMScenesManager.UploadDICOMScene(sceneAssetFile, delegate
                    {
                        if (AppManager.Instance._IsDesktop)
                        {
                            // The share hash is read from _UploadedScenes, so the manager must
                            // have recorded the upload under the asset name before it calls back.
                            shareButton = CreateShareButton(newSceneButton, DICOMScenesManager._UploadedScenes[sceneAssetFile._Name].unique_hash);
                        }
                            LoadingUIManager.Instance.CloseLoadingScreen();
                    },
                    delegate (string errorExistingFile)
                    {
                        LoadingUIManager.Instance.CloseLoadingScreen();

                        // Asks whether to overwrite the server copy. Yes destroys any server-only
                        // button with the same name first, then overwrites and uploads.
                        DialogueUIManager.Instance.OpenYesNoDialogue("MM0303",
                            delegate
                            {
                                LoadingUIManager.Instance.OpenLoadingScreen(message: Languages.LanguagesController.Instance.ReturnTranslationofId("MM0342"));

                                if (_ServerOnlySceneButtons.ContainsKey(sceneAssetFile._Name))
                                {
                                    UnityEngine.Object.Destroy(_ServerOnlySceneButtons[sceneAssetFile._Name]);
                                    _ServerOnlySceneButtons.Remove(sceneAssetFile._Name);
                                }

                                DICOMScenesManager.OverwriteAndUploadDICOMScene(sceneAssetFile, delegate
                                {
                                    if (AppManager.Instance._IsDesktop)
                                    {
                                        shareButton = CreateShareButton(newSceneButton, DICOMScenesManager._UploadedScenes[sceneAssetFile._Name].unique_hash);
                                    }
                                    LoadingUIManager.Instance.CloseLoadingScreen();
                                },
                                delegate (string errorUploading)
                                {
                                    // Puts the toggle back to its previous state without raising
                                    // onValueChanged, so this listener is not entered again.
                                    toggleInfo.SetIsOnWithoutNotify(!status);
                                    LoadingUIManager.Instance.CloseLoadingScreen();
                                    DialogueUIManager.Instance.OpenOkDialogue(Languages.LanguagesController.Instance.ReturnTranslationofId(errorUploading));
                                });
                            },
                            delegate
                            {
                                // Declining the overwrite reverts the toggle in the same silent
                                // way.
                                toggleInfo.SetIsOnWithoutNotify(!status);
                                LoadingUIManager.Instance.CloseLoadingScreen();
                            },
                            null,
                            null,
                            sceneAssetFile._Name,
                            "#name#",
                            sceneAssetFile._Name);
                    },
                    delegate (string errorUploading)
                    {
                        toggleInfo.SetIsOnWithoutNotify(!status);
                        LoadingUIManager.Instance.CloseLoadingScreen();
                        DialogueUIManager.Instance.OpenOkDialogue(Languages.LanguagesController.Instance.ReturnTranslationofId(errorUploading));
                        Tester.Error(errorUploading, "red");
                    });
                }
                else
                {
                    // Switching off asks for confirmation before deleting from the server;
                    // declining turns the toggle back on silently.
                    LoadingUIManager.Instance.CloseLoadingScreen();
                    DialogueUIManager.Instance.OpenYesNoDialogue("MM0302",
                            delegate
                            {

                                LoadingUIManager.Instance.OpenLoadingScreen(message: Languages.LanguagesController.Instance.ReturnTranslationofId("MM0343"));
                                DICOMScenesManager.DeleteSceneFromServer(sceneAssetFile._Name, delegate
                                {
                                    // After a successful delete, any server-only button and this
                                    // scene's share button are destroyed; the local button stays.
                                    if (_ServerOnlySceneButtons.ContainsKey(sceneAssetFile._Name))
                                    {
                                        UnityEngine.Object.Destroy(_ServerOnlySceneButtons[sceneAssetFile._Name]);
                                        _ServerOnlySceneButtons.Remove(sceneAssetFile._Name);
                                    }

                                    if (shareButton != null)
                                    {
                                        UnityEngine.Object.Destroy(shareButton);
                                    }

                                    LoadingUIManager.Instance.CloseLoadingScreen();

                                }, delegate (string error)
                                {
                                    // On failure the toggle flips back to on, because the scene is
                                    // still on the server.
                                    toggleInfo.SetIsOnWithoutNotify(!status);
                                    LoadingUIManager.Instance.CloseLoadingScreen();
                                    DialogueUIManager.Instance.OpenOkDialogue(Languages.LanguagesController.Instance.ReturnTranslationofId("MM0369") + error);
                                }
                            , false);
                            },
                            delegate
                            {
                                toggleInfo.SetIsOnWithoutNotify(!status);
                            },
                            null,
                            null);
                }
            });

            _ScenePresetsColoredElements.Add(toggleInfo);

        },
        null,
        "I0132",
        3f,
        Color.green,
        Color.red
        );
        // Hidden when asset management is unavailable; the toggle is created either way.
        uploadSceneButton.SetActive(AppManager.Instance._HasAssetManagement);
        #endregion

        //Add the new scene to the DIOCMScenesManager library and also its component
        if (!onInitialization)
        {
            // After startup, buttons go into the manager's library. During startup they collect in
            // the local dictionaries, which SetupExistingSceneButtons hands to the manager in one
            // step.
            DICOMScenesManager.AddSceneToLibrary(sceneAssetFile, newSceneButton);
        }
        else
        {
            this._InitializedSceneButtons.Add(sceneAssetFile._Name, newSceneButton);
            // Add throws on a repeated name during initialization.
            this._InitializedSceneThumbnails.Add(sceneAssetFile._Name, metadata.Thumbnail);
        }
        if (!wasShared && DICOMScenesManager._UploadedScenes.ContainsKey(sceneAssetFile._Name))
        {
            // A scene already on the server shows the toggle as on without triggering the upload
            // listener, swaps in the uploaded icon and color, and gets its share button on
            // desktop.
            uploadSceneButton.GetComponent<MenuToggleInfo>()._Toggle.SetIsOnWithoutNotify(true);
            uploadSceneButton.GetComponent<MenuToggleInfo>()._Icon.sprite = AppUIManager.Instance.GetWhiteIcon("I0132");
            uploadSceneButton.GetComponent<MenuToggleInfo>()._Icon.color = Color.red;

            if (AppManager.Instance._IsDesktop)
            {
                shareButton = CreateShareButton(newSceneButton, DICOMScenesManager._UploadedScenes[sceneAssetFile._Name].unique_hash);
            }
        }

        // Runs on every call, including each button built during initialization.
        _NewSceneNameInput.text = ""; //clear new SceneName after Finish Writing
    }

    /// <summary>
    /// Adds a share button at the item's badge position; clicking it shows a toast and copies the
    /// hash. The returned object lets callers destroy the button when the server copy is removed.
    /// </summary>
    public GameObject CreateShareButton(GameObject newButtonButton, string hash)
    {
        Tester.PrintString("Create Share Button:+  " + hash);
        GameObject shareSceneButton = AppUIManager.Instance.CreateMenuButton(
            AppManager.Instance._UIData._MenuButtonPrefab,
            newButtonButton.GetComponent<ItemButtonInfo>()._BadgePosition.parent,
            "I0066",
            "",
            ItemStatus.Active,
            delegate
            {
                ToastMessageUIManager.Instance.ShowToastTranslatedMessage("MM0484");    // show dialog(fade out imm.)
                // systemCopyBuffer writes the hash to the operating system clipboard.
                GUIUtility.systemCopyBuffer = hash;
            },
           newButtonButton.GetComponent<ItemButtonInfo>()._BadgePosition,
                delegate (MenuButtonInfo menubuttoninfo)
            {
            _ScenePresetsColoredElements.Add(menubuttoninfo);
            }
            );

        return shareSceneButton;
    }

    /// <summary>
    /// Create a new scene button for a "downloaded file"
    /// </summary>
    /// <param name="uploadedScene"></param>
    private void CreateUploadedSceneButton(FileData uploadedScene, VolumeDatasetMetaData downloadedMetadata = null, Action OnComplete=null)
    {
        // Builds the marked button for a scene that exists only on the server. Clicking downloads
        // it by unique_hash: success turns it into a local button and loads it, a name clash asks
        // whether to replace the local copy, and other errors are shown. The setup callback either
        // downloads the thumbnail JSON or uses downloadedMetadata, then adds a faded warning
        // overlay. The button goes into _ServerOnlySceneButtons, whose Add throws if the name is
        // already there.
        GameObject newSceneButton = AppUIManager.Instance.CreateItemButton(
            AppManager.Instance._UIData._ItemButtonPrefab,
            _DICOMScenesPanel._SceneButtonRect.parent,
            "",
            uploadedScene.name,
            delegate
            {
                LoadingUIManager.Instance.OpenLoadingScreen(message: Languages.LanguagesController.Instance.ReturnTranslationofId("MM0341"));
                AnalyticsManager.RegisterEntry("Dicom/Scenes/RemoteLoad");

                DICOMScenesManager.DownloadDICOMScenePreset(
                    uploadedScene.unique_hash, 
                    delegate (AssetFile newAssetFile)
                    {
                        // Turns the download into a local button, drops the server-only one and
                        // loads the scene.
                        InitializeDownloadedFile(newAssetFile, uploadedScene);
                    },
                    delegate (ResultGetFileData fileExists)
                    {
                        LoadingUIManager.Instance.CloseLoadingScreen();

                        // The manager found a local file with the same name; yes replaces it using
                        // the hash the clash result reports.
                        DialogueUIManager.Instance.OpenYesNoDialogue("MM0303",
                        delegate
                        {
                            LoadingUIManager.Instance.OpenLoadingScreen(message: Languages.LanguagesController.Instance.ReturnTranslationofId("MM0341"));

                            // This also removes the _SceneColoredButtons entry, which the Add in
                            // CreateNewSceneButton would otherwise throw on.
                            DeleteScenesUIFiles(uploadedScene.name);      // Delete existing UI elements to avoid duplicates

                            // Downloads again using the hash from the clash result rather than
                            // uploadedScene's own hash.
                            DICOMScenesManager.DownloadDICOMScenePreset(fileExists.unique_hash, delegate (AssetFile newAssetFile)
                            {
                                InitializeDownloadedFile(newAssetFile, uploadedScene);
                            }, delegate (ResultGetFileData existingFile)
                            {
                            }, delegate (string error)
                            {
                                LoadingUIManager.Instance.CloseLoadingScreen();
                                DialogueUIManager.Instance.OpenOkDialogue(error);
                            });
                        },
                        delegate
                        {
                            LoadingUIManager.Instance.CloseLoadingScreen();
                        });
                    },
                    delegate (string error)
                    {
                        LoadingUIManager.Instance.CloseLoadingScreen();
                        DialogueUIManager.Instance.OpenOkDialogue(error);
                    });
            },
            _DICOMScenesPanel._SceneButtonRect,
            delegate (ItemButtonInfo buttonInfo)
            {
                buttonInfo.ActivateBorderOnHover();
                _ScenePresetsColoredElements.Add(buttonInfo);

                // When the caller passes no metadata, the thumbnail is fetched separately.
                if (downloadedMetadata == null)
                {
                    DICOMScenesManager.DownloadScenePresetThumbnail(uploadedScene, delegate (byte[] thumbnail)
                    {
                        // The downloaded bytes are UTF-8 JSON of VolumeDatasetMetaData, whose
                        // Thumbnail becomes the button sprite.
                        var metaData = JsonUtility.FromJson<VolumeDatasetMetaData>(Encoding.UTF8.GetString(thumbnail));
                        buttonInfo._Foreground.sprite = HelperFunctions.CreateThumbnail(metaData.Thumbnail);

                        // "cloned image for error simulation"
                        GameObject warningSign = GameObject.Instantiate(buttonInfo._Foreground.gameObject, buttonInfo._Foreground.transform.parent);
                        warningSign.transform.localScale *= 0.4f; // smaller than object to distinguish really loaded Dicom object and this one.
                        // The copy shows icon I0096 in white at 30% opacity over the thumbnail,
                        // marking the scene as present only on the server.
                        warningSign.GetComponent<Image>().sprite = AppUIManager.Instance.GetWhiteIcon("I0096");
                        warningSign.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0.3f);

                        _ScenePresetsColoredElements.Add(buttonInfo);

                        // OnComplete fires only when the thumbnail arrives; the error delegate is
                        // empty, so a failed download never raises it.
                        OnComplete?.Invoke();
                    }, delegate (string error) { });
                }
                else
                {
                    // Texture2D converts to bool through UnityEngine.Object, which gives false for
                    // a null or destroyed texture.
                    if (downloadedMetadata.Thumbnail)
                    {
                        buttonInfo._Foreground.sprite = HelperFunctions.CreateThumbnail(downloadedMetadata.Thumbnail);
                    }

                    // "cloned image for error simulation"
                    GameObject warningSign = GameObject.Instantiate(buttonInfo._Foreground.gameObject, buttonInfo._Foreground.transform.parent);
                    warningSign.transform.localScale *= 0.4f; // smaller than object to distinguish really loaded Dicom object and this one.
                    warningSign.GetComponent<Image>().sprite = AppUIManager.Instance.GetWhiteIcon("I0096");
                    warningSign.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0.3f);

                    _ScenePresetsColoredElements.Add(buttonInfo);

                    // On this path OnComplete fires synchronously, inside the setup callback.
                    OnComplete?.Invoke();
                }
            }
            );

        // Create the new Button to Delete the Scene
        AppUIManager.Instance.CreateMenuButton(
            AppManager.Instance._UIData._MenuButtonPrefab,
            newSceneButton.GetComponent<ItemButtonInfo>()._ButtonsLayout,
            "I0132",
            "",
            ItemStatus.Active,
            delegate
            {
                // Server delete after confirmation; no handler is given for declining, so nothing
                // happens in that case.
                DialogueUIManager.Instance.OpenYesNoDialogue("MM0302",
                    delegate
                    {
                        LoadingUIManager.Instance.OpenLoadingScreen(message: Languages.LanguagesController.Instance.ReturnTranslationofId("MM0343"));
                        DICOMScenesManager.DeleteSceneFromServer(uploadedScene.name, delegate
                        {
                            // Only the server-only button is destroyed; a server-only entry has no
                            // local button.
                            if (_ServerOnlySceneButtons.ContainsKey(uploadedScene.name))
                            {
                                UnityEngine.Object.Destroy(_ServerOnlySceneButtons[uploadedScene.name]);
                                _ServerOnlySceneButtons.Remove(uploadedScene.name);
                            }
                            LoadingUIManager.Instance.CloseLoadingScreen();
                        }, delegate (string error)
                        {
                            LoadingUIManager.Instance.CloseLoadingScreen();
                            DialogueUIManager.Instance.OpenOkDialogue(Languages.LanguagesController.Instance.ReturnTranslationofId("MM0369") + error);
                        }
                        , false);
                    });
            },
            newSceneButton.GetComponent<ItemButtonInfo>()._ButtonPosition,
            delegate (MenuButtonInfo buttonInfo)
            {
            // Red sets this server-delete control apart from the local delete control on local
            // buttons.
            buttonInfo._Icon.color = Color.red;
            _ScenePresetsColoredElements.Add(buttonInfo);
            },
            null,
            null,
            3f
            );
        // The share button's reference is not kept here.
        if (AppManager.Instance._IsDesktop)
        {
            CreateShareButton(newSceneButton, uploadedScene.unique_hash);        
        }

        // Add throws on a repeated name; SetupSceneOverwriteDialogue checks for an existing entry
        // before calling this method.
        _ServerOnlySceneButtons.Add(uploadedScene.name, newSceneButton);
    }

    /// <summary>
    /// Finishes a remote scene download. It parses the metadata from the new asset, builds a
    /// regular local button (added to the manager's library), then destroys the server-only button
    /// stored under the server name. The loading screen is closed and reopened with another message
    /// before LoadSceneFile, which gets no completion callback, and DicomNetCoordinator is updated
    /// right after the load starts.
    /// </summary>
    private void InitializeDownloadedFile(AssetFile newAssetFile, FileData newData)
    {
        VolumeDatasetMetaData theMetadata = JsonUtility.FromJson<VolumeDatasetMetaData>(newAssetFile.GetMetaDataString());

        // Create a new local asset file button
        CreateNewSceneButton(newAssetFile, false, metadata: theMetadata, wasShared: false);

        LoadingUIManager.Instance.CloseLoadingScreen();

        if (_ServerOnlySceneButtons.ContainsKey(newData.name))
        {
            UnityEngine.Object.Destroy(_ServerOnlySceneButtons[newData.name]);
            _ServerOnlySceneButtons.Remove(newData.name);
        }

        LoadingUIManager.Instance.OpenLoadingScreen(message: Languages.LanguagesController.Instance.ReturnTranslationofId("MM0340"));

        // Load the scene from the downloaded file
        DICOMScenesManager.LoadSceneFile(newAssetFile._FilePath, null);

        DicomNetCoordinator.UpdatePlayerLoadedDicom(newAssetFile);
    }


    /// <summary>
    /// Drops every UI record of a local scene by name. Dictionary.Remove ignores missing keys, so
    /// only Destroy is guarded, and an unknown name still reaches RemoveSceneFromLibrary.
    /// </summary>
    public void DeleteScenesUIFiles(string fileName)
    {
        //Destroy & Remove specific scene Button
        if (_InitializedSceneButtons.ContainsKey(fileName))
        {
            UnityEngine.Object.Destroy(_InitializedSceneButtons[fileName]);
        }
        _InitializedSceneButtons.Remove(fileName);
        _InitializedSceneThumbnails.Remove(fileName);
        _SceneColoredButtons.Remove(fileName);



        //Remove specific scene in SceneManager's Lists
        DICOMScenesManager.RemoveSceneFromLibrary(fileName);
    }
    #endregion

    #region Presets UI Management
    /// <summary>
    /// Preset version of DeleteScenesUIFiles; it also skips Destroy when the stored entry is null.
    /// </summary>
    public void DeletePresetsUIFiles(string fileName)
    {
        //Destroy & Remove chosen Preset Button
        if (_InitializedPresetButtons.ContainsKey(fileName) && _InitializedPresetButtons[fileName] != null)
        {
            UnityEngine.Object.Destroy(_InitializedPresetButtons[fileName]);
        }
        _InitializedPresetButtons.Remove(fileName);
        _PresetColoredButtons.Remove(fileName);



        //Remove specific Preset in SceneManager's Lists
        DICOMScenesManager.RemovePresetFromLibrary(fileName);
    }

    /// <summary>
    /// Local preset counterpart of CreateNewSceneButton, with the same delete, upload-toggle and
    /// share controls. Clicking checks that a volume is rendered before applying the preset. The
    /// button uses the preset prefab and is parented to the presets container. metadata must not be
    /// null.
    /// </summary>
    public void CreateNewPresetButton(AssetFile presetAssetFile, bool onInitialization = false, VolumeDatasetMetaData metadata = null, bool wasShared = false)
    {
        GameObject newPresetButton = null;

        { // Setup the new Button with the valid file asset properties
            // Setup the new Button to Load a Scene  
            newPresetButton = AppUIManager.Instance.CreateItemButton(
                AppManager.Instance._UIData._PresetButtonPrefab,
                GetPresetsButtonsContainer(),
                "",
                presetAssetFile._Name,
                delegate
                {
                    AnalyticsManager.RegisterEntry("Dicom/Presets/LocalLoad");
                    // CheckAndLoadPreset refuses to apply the preset when the volume is not
                    // rendered.
                    CheckAndLoadPreset(presetAssetFile);
                },
                _DICOMPresetsPanel._PresetButtonRect,
                delegate (ItemButtonInfo buttonInfo)
                {
                    buttonInfo.ActivateBorderOnHover();
                // Indexer assignment: a repeated name replaces the stored info instead of
                // throwing.
                _PresetColoredButtons[presetAssetFile._Name] = buttonInfo;
                }
                );
            if (metadata.Thumbnail!=null)
            {

                newPresetButton.GetComponent<ItemButtonInfo>()._Foreground.sprite = HelperFunctions.CreateThumbnail(metadata.Thumbnail);
                // Rotates the striped thumbnail -90 degrees about its local z axis, so the row
                // stripes show as columns; the mask sprite comes from PresetThumbnailCompressed.
                newPresetButton.GetComponent<ItemButtonInfo>()._Foreground.rectTransform.Rotate(new Vector3(0, 0, -90), Space.Self); // ROTATION GRAPH THINGIE      
                newPresetButton.GetComponent<ItemButtonInfo>()._Mask.sprite = HelperFunctions.CreateThumbnail(PresetThumbnailCompressed.StringConvertedPNG());
            }             
            // Create the new Button to Delete the Scene
            AppUIManager.Instance.CreateMenuButton(
                AppManager.Instance._UIData._MenuButtonPrefab,
                newPresetButton.GetComponent<ItemButtonInfo>()._ButtonsLayout,
                "I0116",
                "",
                ItemStatus.Active,
                delegate
                {
                    // Delete asks through SetupPresetOverwriteDialogue with deleting true.
                    SetupPresetOverwriteDialogue(presetAssetFile._Name, true);
                },
                newPresetButton.GetComponent<ItemButtonInfo>()._ButtonPosition,
                delegate (MenuButtonInfo buttonInfo)
                {
                _ScenePresetsColoredElements.Add(buttonInfo);
                });

            // Define share button here so we can delete it when deleting the asset locally
            GameObject shareButton = null;

            #region Uploading Button
            // Upload toggle with the same flow as for scenes, using the preset upload, overwrite
            // and delete calls and _UploadedPresets for the share hash.
            GameObject uploadPresetButton = AppUIManager.Instance.CreateMenuToggle(
            AppManager.Instance._UIData._MenuTogglePrefab,
            newPresetButton.GetComponent<ItemButtonInfo>()._ButtonsLayout,
            "I0109",
            "",
            ItemStatus.Active,
            delegate (bool status)
            {
            },
            newPresetButton.GetComponent<ItemButtonInfo>()._ButtonPosition,
            //Color GREEN is default
                delegate (MenuToggleInfo toggleInfo)
            {
            toggleInfo._Icon.color = Color.green;

            toggleInfo._Toggle.onValueChanged.AddListener(delegate (bool status)
            {
                if (status)
                {
                    LoadingUIManager.Instance.OpenLoadingScreen();
                    DICOMScenesManager.UploadDICOMPreset(presetAssetFile, delegate
                    {
                        if (AppManager.Instance._IsDesktop)
                        {
                            shareButton = CreateShareButton(newPresetButton, DICOMScenesManager._UploadedPresets[presetAssetFile._Name].unique_hash);
                        }
                        LoadingUIManager.Instance.CloseLoadingScreen();
                    },
                    delegate (string errorExistingFile)
                    {
                        // Name clash on the server: yes overwrites after removing any server-only
                        // preset button; no reverts the toggle silently.
                        DialogueUIManager.Instance.OpenYesNoDialogue("MM0303",
                            delegate
                            {
                                LoadingUIManager.Instance.OpenLoadingScreen(message: Languages.LanguagesController.Instance.ReturnTranslationofId("MM0342"));

                                if (_ServerOnlyPresetButtons.ContainsKey(presetAssetFile._Name))
                                {
                                    UnityEngine.Object.Destroy(_ServerOnlyPresetButtons[presetAssetFile._Name]);
                                    _ServerOnlyPresetButtons.Remove(presetAssetFile._Name);
                                }

                                DICOMScenesManager.OverwriteAndUploadDICOMPreset(presetAssetFile, delegate
                                {
                                    if (AppManager.Instance._IsDesktop)
                                    {
                                        shareButton = CreateShareButton(newPresetButton, DICOMScenesManager._UploadedPresets[presetAssetFile._Name].unique_hash);
                                    }
                                    LoadingUIManager.Instance.CloseLoadingScreen();
                                },
                                delegate (string errorUploading)
                                {
                                    toggleInfo.SetIsOnWithoutNotify(!status);
                                    LoadingUIManager.Instance.CloseLoadingScreen();
                                    DialogueUIManager.Instance.OpenOkDialogue(errorUploading);
                                });
                            },
                            delegate
                            {
                                toggleInfo.SetIsOnWithoutNotify(!status);
                                LoadingUIManager.Instance.CloseLoadingScreen();
                            },
                            null,
                            null,
                            presetAssetFile._Name,
                            "#name#",
                            presetAssetFile._Name);
                    },
                    delegate (string errorUploading)
                    {
                        toggleInfo.SetIsOnWithoutNotify(!status);
                        LoadingUIManager.Instance.CloseLoadingScreen();
                        DialogueUIManager.Instance.OpenOkDialogue(Languages.LanguagesController.Instance.ReturnTranslationofId(errorUploading));
                    });
                }
                else
                {
                    LoadingUIManager.Instance.CloseLoadingScreen();
                    // Switching off asks before deleting from the server; declining turns the
                    // toggle back on.
                    DialogueUIManager.Instance.OpenYesNoDialogue("MM0302",
                            delegate
                            {
                                LoadingUIManager.Instance.OpenLoadingScreen(message: Languages.LanguagesController.Instance.ReturnTranslationofId("MM0342"));
                                DICOMScenesManager.DeletePresetFromServer(presetAssetFile._Name, delegate
                                {
                                    // After the server delete, the server-only button and the
                                    // share button go; the local preset button stays.
                                    if (_ServerOnlyPresetButtons.ContainsKey(presetAssetFile._Name))
                                    {
                                        UnityEngine.Object.Destroy(_ServerOnlyPresetButtons[presetAssetFile._Name]);
                                        _ServerOnlyPresetButtons.Remove(presetAssetFile._Name);
                                    }

                                    if (shareButton != null)
                                    {
                                        UnityEngine.Object.Destroy(shareButton);
                                    }

                                    LoadingUIManager.Instance.CloseLoadingScreen();

                                }, delegate (string error)
                                {
                                    LoadingUIManager.Instance.CloseLoadingScreen();
                                    DialogueUIManager.Instance.OpenOkDialogue(Languages.LanguagesController.Instance.ReturnTranslationofId("MM0369") + error);
                                });
                            },
                            delegate
                            {
                                toggleInfo.SetIsOnWithoutNotify(!status);
                            }, null, null);
                }
            });
            _ScenePresetsColoredElements.Add(toggleInfo);

        },
        null,
        "I0132",
        3f,
        Color.green,
        Color.red
            ); 
            // Hidden without asset management, as for scenes.
            uploadPresetButton.SetActive(AppManager.Instance._HasAssetManagement);
            #endregion

            //Add the new scene to the DIOCMScenesManager library and also its component
            if (!onInitialization)
            {
                // Same split as for scenes: the library after startup, _InitializedPresetButtons
                // during startup, where Add throws on a repeated name.
                DICOMScenesManager.AddPresetToLibrary(presetAssetFile, newPresetButton);
            }
            else
            {
                _InitializedPresetButtons.Add(presetAssetFile._Name, newPresetButton);
            }
            // A preset already on the server starts with the toggle on, the uploaded icon in red
            // and, on desktop, a share button.
            if (!wasShared && DICOMScenesManager._UploadedPresets.ContainsKey(presetAssetFile._Name))
            {
                uploadPresetButton.GetComponent<MenuToggleInfo>()._Toggle.SetIsOnWithoutNotify(true);
                uploadPresetButton.GetComponent<MenuToggleInfo>()._Icon.sprite = AppUIManager.Instance.GetWhiteIcon("I0132");
                uploadPresetButton.GetComponent<MenuToggleInfo>()._Icon.color = Color.red;

                if (AppManager.Instance._IsDesktop)
                {
                    shareButton = CreateShareButton(newPresetButton, DICOMScenesManager._UploadedPresets[presetAssetFile._Name].unique_hash);
                }
            }
        }

        // Runs on every call, including each button built during initialization.
        _NewPresetNameInput.text = "";//clear new PresetName after Finish Writing
    }
    #endregion



    /// <summary>
    /// Applies a preset only when the volume's MeshRenderer is enabled. Otherwise it closes any
    /// loading screen, such as the one opened by the remote flow, and shows a message. Both local
    /// clicks and finished downloads come through here.
    /// </summary>
    public void CheckAndLoadPreset(AssetFile newPresetAssetFile)
    {
        if (DICOMInfoHolder._Volume.GetComponent<MeshRenderer>().enabled)
        {
            DICOMScenesManager.LoadPresetFile(newPresetAssetFile);
        }
        else
        {
            LoadingUIManager.Instance.CloseLoadingScreen();
            DialogueUIManager.Instance.OpenOkDialogue("MM0359");
        }
    }

    /// <summary>
    /// Create a new preset button for a "downloaded file"
    /// </summary>
    /// <param name="uploadedPreset"></param>
    private IEnumerator CreateUploadedPresetButton(FileData uploadedPreset, Action OnComplete=null)
    {
       // Coroutine that downloads a server preset's metadata and only then builds its button,
       // because the preset thumbnail comes from that metadata. It waits until either callback
       // sets continueInitialization, so callers that yield on it finish one preset at a time.
       // OnComplete fires on success and on error.
       GameObject newPresetButton = null;
        VolumeDatasetMetaData newMetadata = null;

        bool continueInitialization = false;

        // Get the correct image
        this.DICOMScenesManager.DownloadScenePresetThumbnail(uploadedPreset, delegate (byte[] thumbnailBytes)
        {
            // The bytes are UTF-8 JSON of VolumeDatasetMetaData.
            newMetadata = JsonUtility.FromJson<VolumeDatasetMetaData>(Encoding.UTF8.GetString(thumbnailBytes));

            newPresetButton = AppUIManager.Instance.CreateItemButton(
                AppManager.Instance._UIData._PresetButtonPrefab,
                GetPresetsButtonsContainer(),
                "",
                uploadedPreset.name,
                delegate
                {
                    LoadingUIManager.Instance.OpenLoadingScreen(message: Languages.LanguagesController.Instance.ReturnTranslationofId("MM0341"));
                    AnalyticsManager.RegisterEntry("Dicom/Presets/RemoteLoad");

                    DICOMScenesManager.DownloadDICOMScenePreset(uploadedPreset.unique_hash, delegate (AssetFile newFileAsset)
                    {
                        // The single-argument overload is the preset version of
                        // InitializeDownloadedFile.
                        InitializeDownloadedFile(newFileAsset);
                    },
                    delegate (ResultGetFileData fileExists)
                    {
                    LoadingUIManager.Instance.CloseLoadingScreen();

                        DialogueUIManager.Instance.OpenYesNoDialogue("MM0303",
                        delegate
                        {
                            LoadingUIManager.Instance.OpenLoadingScreen(message: Languages.LanguagesController.Instance.ReturnTranslationofId("MM0341"));

                            // Removes the local preset button and library entry before the
                            // replacement download.
                            DeletePresetsUIFiles(uploadedPreset.name);      // Delete existing UI elements to avoid duplicates

                        // Retries with the hash from the clash result.
                        DICOMScenesManager.DownloadDICOMScenePreset(fileExists.unique_hash, delegate (AssetFile newFileAsset)
                        {
                            InitializeDownloadedFile(newFileAsset);
                        }, delegate (ResultGetFileData existingFile)
                        {
                        }, delegate (string error)
                        {
                            LoadingUIManager.Instance.CloseLoadingScreen();
                            DialogueUIManager.Instance.OpenOkDialogue(error);
                        });
                        },
                        delegate
                        {
                        LoadingUIManager.Instance.CloseLoadingScreen();
                        });
                    },
                    delegate (string error)
                    {
                        LoadingUIManager.Instance.CloseLoadingScreen();
                        DialogueUIManager.Instance.OpenOkDialogue(error);
                    });
                },
                _DICOMPresetsPanel._PresetButtonRect,
                delegate (ItemButtonInfo buttonInfo)
                {
                    buttonInfo.ActivateBorderOnHover();
                _ScenePresetsColoredElements.Add(buttonInfo);

                    // newMetadata was set earlier in this same callback, before CreateItemButton,
                    // so it is available here.
                    buttonInfo._Foreground.sprite = HelperFunctions.CreateThumbnail(newMetadata.Thumbnail);
                    // The mask shows icon I0096, the marker for a server-only entry.
                    buttonInfo._Mask.sprite = AppUIManager.Instance.GetWhiteIcon("I0096");
                    buttonInfo._Foreground.rectTransform.Rotate(new Vector3(0, 0, -90), Space.Self); // ROTATION GRAPH THINGIE   

                _PresetColoredButtons[uploadedPreset.name]= buttonInfo;
                }
                );
            // Create the new Button to Delete the Preset
            AppUIManager.Instance.CreateMenuButton(
                AppManager.Instance._UIData._MenuButtonPrefab,
                newPresetButton.GetComponent<ItemButtonInfo>()._ButtonsLayout,
                "I0132",
                "",
                ItemStatus.Active,
                delegate
                {
                    DialogueUIManager.Instance.OpenYesNoDialogue("MM0302",
                        delegate
                        {
                            LoadingUIManager.Instance.OpenLoadingScreen(message: "MM0342");
                            DICOMScenesManager.DeletePresetFromServer(uploadedPreset.name, delegate
                            {
                                if (_ServerOnlyPresetButtons.ContainsKey(uploadedPreset.name))
                                {
                                    UnityEngine.Object.Destroy(_ServerOnlyPresetButtons[uploadedPreset.name]);
                                    _ServerOnlyPresetButtons.Remove(uploadedPreset.name);
                                }
                                LoadingUIManager.Instance.CloseLoadingScreen();
                            }, delegate (string error)
                            {
                                LoadingUIManager.Instance.CloseLoadingScreen();
                                DialogueUIManager.Instance.OpenOkDialogue(Languages.LanguagesController.Instance.ReturnTranslationofId("MM0369") + error);
                            });
                        });
                },
                newPresetButton.GetComponent<ItemButtonInfo>()._ButtonPosition,
                delegate (MenuButtonInfo buttonInfo)
                {
                    buttonInfo._Icon.color = Color.red;
                _ScenePresetsColoredElements.Add(buttonInfo);
                },
                null,
                null,
                3f
                );
            if (AppManager.Instance._IsDesktop)
            {
                CreateShareButton(newPresetButton, uploadedPreset.unique_hash);                        
            }

            // Add throws on a repeated name; SetupPresetOverwriteDialogue checks for an existing
            // entry before starting this coroutine.
            _ServerOnlyPresetButtons.Add(uploadedPreset.name, newPresetButton);

            if(OnComplete != null)
            {
                OnComplete.Invoke();
            }

            // Releases the WaitUntil below.
            continueInitialization = true;
        }, delegate (string error)
        {
            if (OnComplete != null)
            {
                OnComplete.Invoke();
            }
            // The error path also releases the wait, so one failed preset does not stall
            // SetupExistingPresetButtons.
            continueInitialization = true;
        });

        // WaitUntil re-checks the flag each frame and holds the coroutine until one of the
        // download callbacks has run.
        yield return new WaitUntil(() => continueInitialization);
    }

    /// <summary>
    /// Preset version of download completion: builds a local button, closes the loading screen,
    /// destroys the server-only button stored under the asset's name, then applies the preset if a
    /// volume is rendered.
    /// </summary>
    private void InitializeDownloadedFile(AssetFile newFileAsset)
    {
        VolumeDatasetMetaData theMetadata = JsonUtility.FromJson<VolumeDatasetMetaData>(newFileAsset.GetMetaDataString());
        // Create a new local asset file button
        CreateNewPresetButton(newFileAsset, false, theMetadata, wasShared: false);

        LoadingUIManager.Instance.CloseLoadingScreen();

        if (_ServerOnlyPresetButtons.ContainsKey(newFileAsset._Name))
        {
            UnityEngine.Object.Destroy(_ServerOnlyPresetButtons[newFileAsset._Name]);
            _ServerOnlyPresetButtons.Remove(newFileAsset._Name);
        }

        CheckAndLoadPreset(newFileAsset);
    }

    /// <summary>
    /// Remove a specific scene button
    /// </summary>
    /// <param name="sceneName"></param>
    private void RemoveSceneButton(string sceneName)
    {
        // Destroy the button
        UnityEngine.Object.Destroy(_InitializedSceneButtons[sceneName]);
        // The indexer above requires sceneName to be a key in _InitializedSceneButtons; an unknown
        // name throws KeyNotFoundException before anything is removed.
        Tester.Log("REMOVE " + sceneName);

        // Removing the colored entry lets CreateNewSceneButton later Add a button with the same
        // name.
        _SceneColoredButtons.Remove(sceneName);

        _InitializedSceneButtons.Remove(sceneName);

        // Delete info of the Scene in SceneManager
        DICOMScenesManager.RemoveSceneFromLibrary(sceneName);
    }

    /// <summary>
    /// Remove a specific Preset button
    /// </summary>
    /// <param name="presetName"></param>
    private void RemovePresetButton(string presetName)
    {
        // Only the coloring entry and the manager's library entry are removed here; this method
        // destroys no GameObject.
        _PresetColoredButtons.Remove(presetName);

        // Delete info of the Preset in SceneManager
        DICOMScenesManager.RemovePresetFromLibrary(presetName);
    }
    /// <summary>
    /// Setup the UI Button to Save a Preset
    /// </summary>
    private void SetupSavePresetButton()
    {
        // Setup the inputfield for the new Preset Name
        AppUIManager.Instance.CreateInputfieldItem(
            AppManager.Instance._UIData._InputfieldPrefab,
            _DICOMPresetsPanel._NewPresetNameInputfieldPosition.parent,
            "Enter new Preset name...",
            delegate (string textValue)
            {
                textValue.TrimEnd(AppManager.Instance._UIData._InvalidChars);
            },
            _DICOMPresetsPanel._NewPresetNameInputfieldPosition,
            delegate (InputFieldInfo valueinfo)
            {
                // Keeps the preset InputField for the save handler and the clearing code.
                _NewPresetNameInput = valueinfo._InputField;

                TranslatedText panellocalizedScenesText = new TranslatedText();
                panellocalizedScenesText._TextId = "MM0335";
                panellocalizedScenesText._LabelText = valueinfo._PlaceHolderText;
                Languages.LanguagesController.Instance._TextsToTranslate.Add(panellocalizedScenesText);

            _ScenePresetsColoredElements.Add(valueinfo);
            }
            );

        // Create the new Save Button for a Preset
        AppUIManager.Instance.CreateMenuButton(
            AppManager.Instance._UIData._MenuButtonPrefab,
            _DICOMPresetsPanel._SavePresetsButtonPosition.parent,
            "I0118",
            "MM0296",
            ItemStatus.Active,
            delegate
            {
                //Check the Preset name input field
                if (_NewPresetNameInput.text == "")
                {
                    // Preset save: an empty name is rejected, and a new name is saved only when
                    // the volume's renderer is enabled. An existing name goes to the overwrite
                    // dialogue, which is reached without that renderer check.
                    DialogueUIManager.Instance.OpenOkDialogue("MM0332");
                }
                else
                {
                    // Check if the preset filename already exists in-game
                    if (!DICOMScenesManager.PresetFileAlreadySaved(_NewPresetNameInput.text))
                    {
                        if(DICOMInfoHolder._Volume.GetComponent<MeshRenderer>().enabled){
                        ConfirmSavePresetFile(_NewPresetNameInput.text);
                          }
                        else {
                            DialogueUIManager.Instance.OpenOkDialogue("MM0362");
                        }
                    }
                    else
                    {
                        // Yes in this dialogue removes the old preset entry, then saves again
                        // under the same name.
                        SetupPresetOverwriteDialogue(_NewPresetNameInput.text);
                    }
                }
            },
            _DICOMPresetsPanel._SavePresetsButtonPosition,
            delegate (MenuButtonInfo buttonInfo)
            {
            _ScenePresetsColoredElements.Add(buttonInfo);
            }
            );
    }

    /// <summary>
    /// One dialogue for two actions. With deleting true, confirmation deletes the local scene; if
    /// the scene is still on the server and has no server-only button, such a button is built so
    /// the scene stays reachable. With deleting false, confirmation removes the existing button and
    /// saves again under the same name. The message id and the placeholder token change with the
    /// mode, and sceneName is passed as the replacement.
    /// </summary>
    private void SetupSceneOverwriteDialogue(string sceneName, bool deleting = false)
    {
        Action onYesButton = delegate
        {
            // Runs in both modes before re-saving or rebuilding, so the new button's name does not
            // collide with the old one.
            RemoveSceneButton(sceneName);
            if (deleting)
            {
                if (DICOMScenesManager._UploadedScenes.ContainsKey(sceneName) && !_ServerOnlySceneButtons.ContainsKey(sceneName))
                {
                    // Called without metadata, CreateUploadedSceneButton downloads the thumbnail
                    // itself.
                    CreateUploadedSceneButton(DICOMScenesManager._UploadedScenes[sceneName]);
                    return;
                }
            }
            else
            {
                ConfirmSaveSceneFile(sceneName);
            }
        };
        DialogueUIManager.Instance.OpenYesNoDialogue(
            deleting ? "MM0372" : "MM0433",
            onYesButton,
            null,
            null,
            null,
            sceneName,
            deleting ? "#name#" : "#sceneName#",
            sceneName);
    }

    private void SetupPresetOverwriteDialogue(string presetName, bool deleting = false)
    {
        // Same two modes as SetupSceneOverwriteDialogue, for presets.
        Action onYesButton = delegate
        {
            RemovePresetButton(presetName);
            if (deleting)
            {
                if (DICOMScenesManager._UploadedPresets.ContainsKey(presetName) && !_ServerOnlyPresetButtons.ContainsKey(presetName))
                {
                    // CreateUploadedPresetButton is an iterator, so calling it directly would run
                    // none of its body; it is started as a coroutine on CoroutineInvoker.
                    CoroutineInvoker.Instance.StartCoroutine(CreateUploadedPresetButton(DICOMScenesManager._UploadedPresets[presetName]));
                    return;
                }
            }
            else
            {
                ConfirmSavePresetFile(presetName);
            }
        };
        DialogueUIManager.Instance.OpenYesNoDialogue(
            deleting ? "MM0372" : "MM0434",
            onYesButton,
            null,
            null,
            null,
            presetName,
            deleting ? "#name#" : "#presetName#",
            presetName);
    }

    /// <summary>
    /// Builds scene buttons in a chain: server-only scenes first, then local metadata parsing as a
    /// task, then the local buttons. The coroutine itself yields only one frame, so
    /// InitializeFeature moves on to presets without waiting for this chain.
    /// </summary>
    private IEnumerator SetupExistingSceneButtons()
    {
        List<VolumeDatasetMetaData> localMetadata = new List<VolumeDatasetMetaData>();
        SetupUploadedScenes(delegate
        {
            // The first delegate parses each local scene's metadata JSON; the second builds
            // buttons from the results.
            TaskInvoker.RunAsTask(() =>
            {
                // Get all available Scenes
                foreach (var localFile in this.DICOMScenesManager._LocalDICOMScenes)
                {
                    var theMetadata = JsonUtility.FromJson<VolumeDatasetMetaData>(localFile.GetMetaDataString());
                    localMetadata.Add(theMetadata);
                }
            },
            () =>
            {
                // Add these Scene's buttons
                foreach (var theMetadata in localMetadata)
                {
                    // localMetadata was filled in _LocalDICOMScenes order, so IndexOf maps each
                    // metadata back to its scene: the third entry gives index 2 and the third
                    // local scene's name. The asset is then looked up again under the VR or
                    // desktop scene type.
                    var newAssetFile = AppManager.Instance._UserAssetsManager.GetLocalAssetFile(this.DICOMScenesManager._LocalDICOMScenes.ElementAt(localMetadata.IndexOf(theMetadata))._Name, AppManager.Instance._IsVR ? "dicom_sceneVR" : "dicom_scene");
                    CreateNewSceneButton(newAssetFile, true, theMetadata);
                }
                // Assigns the same dictionary objects, not copies, so later changes made through
                // either side are seen by both.
                this.DICOMScenesManager._LoadedSceneButtons = this._InitializedSceneButtons;
                this.DICOMScenesManager._LoadedSceneThumbnails = this._InitializedSceneThumbnails;
            });
        });

        yield return null;
    }

    /// <summary>
    /// Creates server-only scene buttons when asset management is on and the server has scenes. A
    /// scene matching the player's stored restore scene is deleted from the server. For the others,
    /// metadata is downloaded, and a button is built only if the VR flag matches the current mode,
    /// the name is not the restore scene, and no local file with that name exists. onComplete is
    /// raised in every branch.
    /// </summary>
    private void SetupUploadedScenes(Action onComplete)
    {
        if (AppManager.Instance._HasAssetManagement)
        {
            if (this.DICOMScenesManager._UploadedScenes.Count > 0)
            {
                foreach (var uploadedFile in this.DICOMScenesManager._UploadedScenes)
                {
                    // skip file for end user that was restored in past.
                    if (uploadedFile.Key == PlayerRegistry.GetDicomRestoreScene())
                    {
                        // The restore scene is removed from the server; a failure is only logged.
                        this.DICOMScenesManager.DeleteSceneFromServer(uploadedFile.Key, delegate
                        {
                            Tester.Log("DELETING RESTORE SCENE FROM SERVER");
                        }, delegate (string error)
                        {
                            Tester.Error("DELETING RESTORE SCENE FAILED");
                        }, false);

                        // For the restore scene the loop skips ahead when offline or when
                        // JoinRoomFromLobby is set. Otherwise it continues to the download, and
                        // the filter below still excludes that name.
                        if (!NetworkManager.Instance.CheckNet(false) || NetworkManager.JoinRoomFromLobby != null)
                        {
                            continue;
                        }
                    }

                    this.DICOMScenesManager.DownloadScenePresetThumbnail(uploadedFile.Value, delegate (byte[] thumbnailBytes)
                    {
                        var theMetadata = JsonUtility.FromJson<VolumeDatasetMetaData>(Encoding.UTF8.GetString(thumbnailBytes));

                        if((theMetadata._IsVR == AppManager.Instance._IsVR) && uploadedFile.Key != PlayerRegistry.GetDicomRestoreScene() && !this.DICOMScenesManager.SceneFileAlreadySaved(uploadedFile.Key))
                        {
                            CreateUploadedSceneButton(this.DICOMScenesManager._UploadedScenes[uploadedFile.Key], theMetadata);
                        }
                    },
                    delegate (string error) {});
                }
                // Raised right after the downloads are started, not after they finish, so local
                // buttons may be built before server-only ones appear.
                if (onComplete != null)
                {
                    onComplete.Invoke();
                }
            }
            else
            {
                onComplete?.Invoke();
            }
        }
        else
        {
            onComplete?.Invoke();
        }
    }

    /// <summary>
    /// Builds server-only preset buttons one at a time, skipping names saved locally, then the
    /// local preset buttons, then the storage visuals, then the handover of
    /// _InitializedPresetButtons to the manager. Unlike the scene setup, this waits for each server
    /// download.
    /// </summary>
    private IEnumerator SetupExistingPresetButtons()
    {
        if (AppManager.Instance._HasAssetManagement)
        {
            foreach (var uploadedFile in this.DICOMScenesManager._UploadedPresets)
            {
                if (this.DICOMScenesManager.PresetFileAlreadySaved(uploadedFile.Key))
                {
                    continue;
                }

                // Yielding an IEnumerator inside a Unity coroutine runs it nested to completion,
                // including its WaitUntil.
                yield return CreateUploadedPresetButton(uploadedFile.Value);
            }
        }

        GetSavedPresets(delegate
        {
                // The first storage display uses the size the assets manager currently holds;
                // later changes arrive through OnStorageUpdated.
                UpdateStorageVisuals(AppManager.Instance._UserAssetsManager._CloudStorageSize);
            this.DICOMScenesManager._LoadedPresetButtons = this._InitializedPresetButtons;
        });

        yield return null;
    }

    /// <summary>
    /// Builds the local preset buttons synchronously from each file's metadata JSON, then calls
    /// onComplete.
    /// </summary>
    private void GetSavedPresets(Action onComplete)
    {
        // Get all available Presets
        foreach (var localFile in this.DICOMScenesManager._LocalDICOMPresets)
        {
            var theMetadata = JsonUtility.FromJson<VolumeDatasetMetaData>(localFile.GetMetaDataString());

            CreateNewPresetButton(localFile, true, theMetadata);
        }

        if(onComplete != null)
        {
            onComplete();
        }
    }

    private Transform GetScenesButtonsContainer()
    {
        return _DICOMScenesPanel._ScenesButtonsContainer;
    }

    private Transform GetPresetsButtonsContainer()
    {
        return _DICOMPresetsPanel._PresetsButtonsContainer;
    }

    /// <summary>
    /// Shows cloud usage on both panels. Each value is divided by 1024 and labelled MB; the label
    /// uses integer division and the slider uses floats. Example: a current value of 5120 and a
    /// maximum of 102400 give the text 5/100MB, a slider value of 0.05 and a color 5% of the way
    /// from green to red. A current value of 1500 shows as 1 in the label because the division
    /// truncates.
    /// </summary>
    private void UpdateStorageVisuals(long currentStorage)
    {
        this._SceneCloudStorageText.text = (currentStorage / 1024).ToString() + "/" + (AppManager.Instance._UserAssetsManager._CloudStorageSizeMax / 1024).ToString() + "MB";
        this._SceneCloudStorageFillAmount.value = (float)(((float)(currentStorage / 1024f)) / ((float)AppManager.Instance._UserAssetsManager._CloudStorageSizeMax / 1024f));
        // Color.Lerp clamps its factor to 0..1, so storage past the maximum stays fully red.
        this._SceneCloudStorageFillImage.color = Color.Lerp(Color.green, Color.red, this._SceneCloudStorageFillAmount.value);

        this._PresetsCloudStorageText.text = (currentStorage / 1024).ToString() + "/" + (AppManager.Instance._UserAssetsManager._CloudStorageSizeMax / 1024).ToString() + "MB";
        this._PresetsCloudStorageFillAmount.value = (float)(((float)(currentStorage / 1024f)) / ((float)AppManager.Instance._UserAssetsManager._CloudStorageSizeMax / 1024f));
        this._PresetsCloudStorageFillImage.color = Color.Lerp(Color.green, Color.red, this._PresetsCloudStorageFillAmount.value);
    }

    /// <summary>
    /// Desktop scenes window: a close button, a WindowDragger on the window within the DICOM UI
    /// rect, and SceneLoaded switching the scenes toggle off when UpdateValues runs.
    /// </summary>
    private void SetupScenesUI_Desktop()
    {
        SetupCloseScenesButton();
        var _wd = this._DICOMScenesPanel._ScenesWindow.AddComponent<WindowDragger>();
        _wd.InitializeOnSelf(
            DICOMModuleManager.Instance.DICOMUIManager.GetComponent<RectTransform>(),
            toggleInActivityUI: true);

        SceneLoaded = delegate
        {
            if (this._scenesToggleToClose != null)
            {
                this._scenesToggleToClose.isOn = false;
            }
        };
    }

    /// <summary>
    /// Desktop presets window: a close button and a WindowDragger, with no SceneLoaded hook.
    /// </summary>
    private void SetupPresetsUI_Desktop()
    {
        SetupClosePresetsButton();
        var _wd = this._DICOMPresetsPanel._PresetsWindow.AddComponent<WindowDragger>();
        _wd.InitializeOnSelf(
            DICOMModuleManager.Instance.DICOMUIManager.GetComponent<RectTransform>(),
            toggleInActivityUI: true);
    }

    /// <summary>
    /// Reads the scenes panel and its toggle from parameters 0 and 1; the casts throw if the caller
    /// orders the array differently. It then creates the title, the name field and the save and
    /// fetch buttons, hands the container getter to DICOMScenesManager and adds the storage icon.
    /// </summary>
    private void SetupScenesUI (object[] parameters)
    {
        this._DICOMScenesPanel = (DICOMScenesPanel)parameters[0];

        this._scenesToggleToClose = (Toggle)parameters[1];

        AppUIManager.Instance.CreateTextLabel(
                    AppManager.Instance._UIData._LabelPrefab,
                     this._DICOMScenesPanel._WindowTitleRect.parent,
        "DICOM Scenes",
            AppManager.Instance._UIData._HeaderTextSettings,
                    this._DICOMScenesPanel._WindowTitleRect,
                    "MM0428",
                    delegate (ItemTextInfo textInfo)
                    {
            _ScenePresetsColoredElements.Add(textInfo);
                    },
                    true
                    );
        SetupSaveSceneButton();

        //Pass the container for Scene Buttons to the SceneManager
        this.DICOMScenesManager.GetScenesButtonsContainer = GetScenesButtonsContainer;
        // Setup the cloud storage visualization
        AppUIManager.Instance.CreateImageItem(AppManager.Instance._UIData._ItemImagePrefab,
            this._DICOMScenesPanel._CloudStorageImageRect.parent,
            "I0131",
            this._DICOMScenesPanel._CloudStorageImageRect,
            delegate (ItemImageInfo itemimageinfo)
            {
            _ScenePresetsColoredElements.Add(itemimageinfo);
            });
    }

    /// <summary>
    /// Reads the presets panel and its toggle from parameters 2 and 3, then builds the preset
    /// title, name field, save button and storage icon, and hands the preset container getter to
    /// DICOMScenesManager.
    /// </summary>
    private void SetupPresetsUI(object[] parameters)
    {
        this._DICOMPresetsPanel = (DICOMPresetsPanel)parameters[2];

        this._presetsToggleToClose = (Toggle)parameters[3];

        AppUIManager.Instance.CreateTextLabel(
                    AppManager.Instance._UIData._LabelPrefab,
                     this._DICOMPresetsPanel._WindowTitleRect.parent,
        "DICOM Presets",
            AppManager.Instance._UIData._HeaderTextSettings,
                    this._DICOMPresetsPanel._WindowTitleRect,
                    "MM0429",
                    delegate (ItemTextInfo textInfo)
                    {
                _ScenePresetsColoredElements.Add(textInfo);
                    },
                    true
                    );
        SetupSavePresetButton();
        //Pass the container for Scene Buttons to the SceneManager
        this.DICOMScenesManager.GetScenesButtonsContainer = GetScenesButtonsContainer;
        // Setup the cloud storage visualization
        AppUIManager.Instance.CreateImageItem(AppManager.Instance._UIData._ItemImagePrefab,
            this._DICOMPresetsPanel._CloudStorageImageRect.parent,
            "I0131",
            this._DICOMPresetsPanel._CloudStorageImageRect,
            delegate (ItemImageInfo itemimageinfo)
            {
            _ScenePresetsColoredElements.Add(itemimageinfo);
            });

        //Pass the container for Preset Buttons to the SceneManager
        this.DICOMScenesManager.GetPresetsButtonsContainer = GetPresetsButtonsContainer;
    }

    /// <summary>
    /// In VR the close position gets a button that switches the toggle off, opens the DICOM main
    /// menu panel and closes the scenes panel.
    /// </summary>
    private void SetupScenesUI_VR()
    {
        // Setup the button for the VR Main menu panel
        AppUIManager.Instance.CreateMenuButton(
             AppManager.Instance._UIData._MenuButtonPrefab,
            this._DICOMScenesPanel._CloseScenesButtonPosition.parent,
            "I0005",
            "",
            ItemStatus.Active,
            delegate
            {
                _scenesToggleToClose.isOn = false;
                // Open the VR Panel
                DICOMUIManager.instance._DICOMMainMenuPanel.OpenPanel();
                // Close the Scenes Panel
                DICOMUIManager.instance._DICOMScenesPanel.ClosePanel();
            },
            this._DICOMScenesPanel._CloseScenesButtonPosition,
            delegate (MenuButtonInfo buttonInfo)
            {
            _ScenePresetsColoredElements.Add(buttonInfo);
            }
            );
    }

    /// <summary>
    /// VR preset counterpart: returns to the DICOM main menu panel and closes the presets panel.
    /// </summary>
    private void SetupPresetsUI_VR()
    {
        // Setup the button for the VR Main menu panel
        AppUIManager.Instance.CreateMenuButton(
             AppManager.Instance._UIData._MenuButtonPrefab,
            this._DICOMPresetsPanel._ClosePresetsButtonPosition.parent,
            "I0005",
            "",
            ItemStatus.Active,
            delegate
            {
                _presetsToggleToClose.isOn = false;
                // Open the VR Panel
                DICOMUIManager.instance._DICOMMainMenuPanel.OpenPanel();
                // Close the Presets Panel
                DICOMUIManager.instance._DICOMPresetsPanel.ClosePanel();
            },
            this._DICOMPresetsPanel._ClosePresetsButtonPosition,
            delegate (MenuButtonInfo buttonInfo)
            {
            _ScenePresetsColoredElements.Add(buttonInfo);
            }
            );
    }

    /// <summary>
    /// Order matters here. The manager references come first, because SetupScenesUI and
    /// SetupPresetsUI assign getters on DICOMScenesManager. Panel setup runs before the desktop or
    /// VR extras, which read the panels. The storage widgets are assigned before
    /// SetupExistingPresetButtons calls UpdateStorageVisuals. Scenes are set up before presets, and
    /// the storage event is subscribed last.
    /// </summary>
    public IEnumerator InitializeFeature(Action<DICOMScenesUIListeners> actionOnSelf = null, Action onComplete = null, Action onSuccess = null, Action onError = null, params object[] parameters)
    {
        // Get the required features
        this.DICOMInfoHolder = DICOMModuleManager.Instance.DICOMInfoHolder;
        this.DICOMScenesManager = DICOMModuleManager.Instance.DICOMScenesManager;

        // Setup the UI components
        SetupScenesUI(parameters);
        SetupPresetsUI(parameters);

        if (!AppManager.Instance._IsVR)
        {
            SetupScenesUI_Desktop();
            SetupPresetsUI_Desktop();
        }
        else
        {
            SetupScenesUI_VR();
            SetupPresetsUI_VR();
        }
        // Points the storage fields at the panels' widgets.
        _SceneCloudStorageFillImage = _DICOMScenesPanel._CloudStorageFill;
        _SceneCloudStorageFillAmount = _DICOMScenesPanel._CloudStorageImage;
        _SceneCloudStorageText = _DICOMScenesPanel._CurrentCloudStorageText;

        _PresetsCloudStorageFillImage = _DICOMPresetsPanel._CloudStorageFill;
        _PresetsCloudStorageFillAmount = _DICOMPresetsPanel._CloudStorageImage;
        _PresetsCloudStorageText = _DICOMPresetsPanel._CurrentCloudStorageText;

        // Setup the existing scenes
        yield return CoroutineInvoker.Instance.StartCoroutine(SetupExistingSceneButtons());
        yield return CoroutineInvoker.Instance.StartCoroutine(SetupExistingPresetButtons());

        // From here on, each storage change updates both panels.
        AppManager.Instance._UserAssetsManager.OnStorageUpdated += UpdateStorageVisuals;

        yield return null;
    }

    /// <summary>
    /// Clears the coloring collections, drops the singleton so that Instance builds a new object,
    /// and unsubscribes from storage updates. The button dictionaries and the created GameObjects
    /// are left as they are.
    /// </summary>
    public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
    {
        this._ScenePresetsColoredElements.Clear();
        this._SceneColoredButtons.Clear();
        DICOMScenesUIListeners.instance = null;

        AppManager.Instance._UserAssetsManager.OnStorageUpdated -= UpdateStorageVisuals;
        yield return null;
    }
}
