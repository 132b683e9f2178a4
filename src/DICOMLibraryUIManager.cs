/*
 * Builds and keeps up the DICOM library panel's list of dataset buttons: built-in default datasets
 * loaded through Addressables, local dataset files, and files that exist only on the server. It is
 * a lazily created singleton, and InitializeFeature must run before anything else: SetupUI takes
 * the panel and close toggle from its parameters, SetupExistingDICOMButtons fills the list, and
 * then desktop or VR close controls are added. Button state lives in dictionaries keyed by dataset
 * name, which are handed to DICOMLibraryManager and kept in step as files are loaded, uploaded,
 * downloaded or deleted. Most actions open a loading screen, call the library manager with success
 * and error callbacks, and close the screen in each callback. DestroyFeature releases the
 * Addressables handle, clears the collections, unsubscribes from storage updates and drops the
 * singleton.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Languages;
using LanteMex;
using LanteMex.Scheduling.Coroutines;
using LanteMex.Utilities.Web;
using SimpleFileBrowser;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.AddressableAssets.ResourceLocators;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;
using UnityVolumeRendering;

/// <summary>
/// Lifecycle runs through InitializeFeature and DestroyFeature. The constructor is private, so the
/// only way to get an object is Instance.
/// </summary>
public class DICOMLibraryUIManager : IFeature<DICOMLibraryUIManager>
{
    /// <summary>
    /// Dataset name to its list button. SetupExistingDICOMButtons assigns this same dictionary
    /// object to DICOMLibraryManager._LoadedDICOMButtons, so both names refer to one collection.
    /// </summary>
    public Dictionary<string, GameObject> _InitializedDICOMButtons = new Dictionary<string, GameObject>();
    /// <summary>
    /// Dataset name to its thumbnail. Values may be null, because CreateDICOMLibraryButton stores
    /// whatever thumbnail it was given.
    /// </summary>
    public Dictionary<string, Texture2D> _InitializedDICOMThumbnails = new Dictionary<string, Texture2D>();

    /// <summary>
    /// Dataset name to the button's UI info. It is written through the indexer, so rebuilding a
    /// button with the same name replaces the entry. DeleteUIFiles removes entries.
    /// </summary>
    public Dictionary<string, UIInfoBase> _ColoredDICOMButtons = new Dictionary<string, UIInfoBase>();
    /// <summary>
    /// Buttons for files that are uploaded but have no local copy. An entry is destroyed and
    /// removed once the file is downloaded, overwritten by an upload, or deleted from the server.
    /// </summary>
    private Dictionary<string, GameObject> _ServerOnlyButtons = new Dictionary<string, GameObject>();


    /// <summary>
    /// Every label, button and toggle this manager creates is appended here. Entries are only
    /// removed by Clear in DestroyFeature.
    /// </summary>
    public List<UIInfoBase> _DICOMLibraryColoredElements = new List<UIInfoBase>();

    /// <summary>
    /// Set back to null in DestroyFeature, so the next Instance access builds a new, uninitialized
    /// manager.
    /// </summary>
    private static DICOMLibraryUIManager instance;
    /// <summary>
    /// Passed in as parameters[1]. Setting its isOn to false is how the close buttons, _DICOMLoaded
    /// and CloseLibraryPanel close the library.
    /// </summary>
    private Toggle _libraryToggleToClose;
    private Text _CloudStorageText;
    private Slider _CloudStorageFillAmount;
    private Image _CloudStorageFillImage;
    private DICOMLibraryPanel _DICOMLibraryPanel;
    private DICOMLibraryManager DICOMLibraryManager;
    /// <summary>
    /// Assigned only in SetupUI_Desktop. On VR it stays null, so the ?.Invoke in UpdateValues does
    /// nothing there.
    /// </summary>
    private Action _DICOMLoaded;
    public Action CloseLibraryPanel;

    /// <summary>
    /// Handle of the most recently loaded default dataset. DestroyFeature releases it if it is
    /// valid.
    /// </summary>
    private AsyncOperationHandle<TextAsset> _dicomTextHandle;


    public static DICOMLibraryUIManager Instance
    {
        get
        {
            // Created on first access and reused until DestroyFeature clears the field.
            if (instance == null)
            {
                instance = new DICOMLibraryUIManager();
            }

            return instance;
        }
    }


    private DICOMLibraryUIManager()
    {
    }

    /// <summary>
    /// Called with a volume that has just been loaded. It adds a library button only if no button
    /// exists yet under the volume's dataset name. It looks up the local file as type "dicom_file"
    /// and passes onInitialization false, so the new button goes through AddDICOMToLibrary.
    /// Afterwards it fires _DICOMLoaded, which closes the library on desktop.
    /// </summary>
    public IEnumerator UpdateValues(VolumeRenderedObject volume)
    {
        if (!_InitializedDICOMButtons.ContainsKey(volume._GlobalDataset.DatasetName))
        {
            AssetFile file = AppManager.Instance._UserAssetsManager.GetLocalAssetFile(volume._GlobalDataset.DatasetName, "dicom_file");
            CreateDICOMLibraryButton(file, false, volume._GlobalMetadata.Thumbnail);
        }

        _DICOMLoaded?.Invoke();
        yield return null;
    }

    /// <summary>
    /// The button label and every dictionary key use the file name up to its first dot, for example
    /// "Assets/DICOM/Head.bytes" becomes "Head". A click loads the asset through
    /// LoadAddressablesRemote and passes its raw bytes to LoadDefaultDICOMFile.
    /// </summary>
    private void CreateDefaultDICOMButton(string addressablesPath, Texture2D thumbnail)
    {
        string defaultPath = addressablesPath;
        Tester.Log(defaultPath);

        GameObject newDICOMButton = AppUIManager.Instance.CreateItemButton(AppManager.Instance._UIData._ItemButtonPrefab, _DICOMLibraryPanel._DICOMButtonsContainer, "", Path.GetFileName(defaultPath).Split('.')[0],
            () =>
            {
                LoadingUIManager.Instance.OpenLoadingScreen();
                CoroutineInvoker.Instance.StartCoroutine(LoadAddressablesRemote.LoadAsset<TextAsset>(defaultPath, (handle) =>
                {
                    // The room check runs only after the asset has finished loading. Inside a
                    // Photon room, default models are refused, the loading screen is closed and
                    // the rest is skipped.
                    if (PhotonNetwork.inRoom)
                    {
                        LoadingUIManager.Instance.CloseLoadingScreen();
                        DialogueUIManager.Instance.OpenOkDialogue("Can't Use Default Models in Room");
                        return;
                    }

                    // Kept so DestroyFeature can release it through Addressables.
                    _dicomTextHandle = handle;
                    DICOMLibraryManager.LoadDefaultDICOMFile(_dicomTextHandle.Result.bytes);
                }));
            },
            _DICOMLibraryPanel._DICOMButtonRect,
            (buttonInfo) =>
            {
                buttonInfo.ActivateBorderOnHover();
                _DICOMLibraryColoredElements.Add(buttonInfo);
                _ColoredDICOMButtons[Path.GetFileName(defaultPath).Split('.')[0]] = buttonInfo;
            });
        // With a null thumbnail the prefab's foreground sprite stays as it is. Unlike local files,
        // there is no screenshot fallback here.
        if (thumbnail != null)
        {
            newDICOMButton.GetComponent<ItemButtonInfo>()._Foreground.sprite = HelperFunctions.CreateThumbnail(thumbnail);
        }

        // Uses the indexer, so a second default dataset with the same name overwrites the entry
        // instead of throwing.
        _InitializedDICOMButtons[Path.GetFileName(defaultPath).Split('.')[0]] = newDICOMButton;
        _InitializedDICOMThumbnails[Path.GetFileName(defaultPath).Split('.')[0]] = thumbnail;
    }


    /// <summary>
    /// Builds the button for a local dataset file, with a delete button, an upload toggle and, on
    /// desktop, a share button once the file is uploaded. onInitialization true stores the button
    /// directly with Dictionary.Add, which throws on a duplicate name. Otherwise
    /// DICOMLibraryManager.AddDICOMToLibrary registers it. wasShared true skips marking the toggle
    /// as already uploaded.
    /// </summary>
    public void CreateDICOMLibraryButton(AssetFile assetFile, bool onInitialization = false, Texture2D thumbnail = null, bool wasShared = false)
    {
        GameObject newDICOMButton = AppUIManager.Instance.CreateItemButton(AppManager.Instance._UIData._ItemButtonPrefab, _DICOMLibraryPanel._DICOMButtonsContainer, "", assetFile._Name,
            () =>
            {
                AnalyticsManager.RegisterEntry("Dicom/File/LocalLoad");
                LoadingUIManager.Instance.OpenLoadingScreen(false, "", LanguagesController.Instance.ReturnTranslationofId("MM0337"));
                // After loading, the network coordinator is told only when the volume that is now
                // loaded carries this file's name.
                DICOMLibraryManager.LoadDICOMFile(assetFile._FilePath, () =>
                {
                    if (assetFile._Name == DICOMModuleManager.Instance.DICOMInfoHolder._Volume._GlobalDataset.DatasetName)
                    {
                        DicomNetCoordinator.UpdatePlayerLoadedDicom(assetFile);
                    }
                });
            },
            _DICOMLibraryPanel._DICOMButtonRect,
            (buttonInfo) =>
            {
                buttonInfo.ActivateBorderOnHover();
                _DICOMLibraryColoredElements.Add(buttonInfo);
                _ColoredDICOMButtons[assetFile._Name] = buttonInfo;
            });
        if (thumbnail != null)
        {
            newDICOMButton.GetComponent<ItemButtonInfo>()._Foreground.sprite = HelperFunctions.CreateThumbnail(thumbnail);
        }
        else
        {
            // With no thumbnail, the current screenshot texture from DICOMManipulation is used as
            // the button image.
            newDICOMButton.GetComponent<ItemButtonInfo>()._Foreground.sprite =
                HelperFunctions.CreateThumbnail(DICOMModuleManager.Instance.DICOMManipulation.GetTextureFromScreenshot());
        }

        // This row button routes to ConfirmDICOMDeletion with the file name, so nothing is deleted
        // without a yes in the dialogue.
        AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, newDICOMButton.GetComponent<ItemButtonInfo>()._ButtonsLayout, "I0116", "", ItemStatus.Active, () => { ConfirmDICOMDeletion(assetFile._Name); }, newDICOMButton.GetComponent<ItemButtonInfo>()._ButtonPosition, (buttonInfo) => { _DICOMLibraryColoredElements.Add(buttonInfo); }, pixelsPerUnitMod: 3);

        // Captured by the closures below. A later server delete destroys whichever share button
        // was created most recently.
        GameObject shareButton = null;
        // The callback passed here is empty. The real handling is attached to onValueChanged in
        // the init callback: on uploads the file, off deletes it from the server.
        GameObject toggle = AppUIManager.Instance.CreateMenuToggle(AppManager.Instance._UIData._MenuTogglePrefab, newDICOMButton.GetComponent<ItemButtonInfo>()._ButtonsLayout,
            "I0109", "", ItemStatus.Active, (status) => { },
            newDICOMButton.GetComponent<ItemButtonInfo>()._ButtonPosition,
            (toggleInfo) =>
            {
                toggleInfo._Icon.color = Color.green;
                toggleInfo._Toggle.onValueChanged.AddListener((status) =>
                {
                    // Upload has three outcomes. On success it creates a share button from the
                    // unique_hash stored in _UploadedFiles under this name. If the file already
                    // exists, it asks whether to overwrite. On error it reverts the toggle.
                    if (status)
                    {
                        LoadingUIManager.Instance.OpenLoadingScreen(false, "", LanguagesController.Instance.ReturnTranslationofId("MM0338"));
                        DICOMLibraryManager.UploadDICOMFile(assetFile, () =>
                        {
                            if (AppManager.Instance._IsDesktop)
                            {
                                shareButton = CreateShareButton(newDICOMButton, DICOMLibraryManager._UploadedFiles[assetFile._Name].unique_hash);
                            }

                            LoadingUIManager.Instance.CloseLoadingScreen();
                        }, (existingFileError) =>
                        {
                            LoadingUIManager.Instance.CloseLoadingScreen();
                            // On yes, any server-only button with the same name is removed first,
                            // so the list never shows both the local and the server entry once the
                            // overwrite finishes.
                            DialogueUIManager.Instance.OpenYesNoDialogue("MM0373", () =>
                                {
                                    LoadingUIManager.Instance.OpenLoadingScreen(false, "", LanguagesController.Instance.ReturnTranslationofId("MM0342"));
                                    if (_ServerOnlyButtons.ContainsKey(assetFile._Name))
                                    {
                                        GameObject.Destroy(_ServerOnlyButtons[assetFile._Name]);
                                        _ServerOnlyButtons.Remove(assetFile._Name);
                                    }

                                    DICOMLibraryManager.OverwriteAndUploadDICOMFile(assetFile, () =>
                                    {
                                        if (AppManager.Instance._IsDesktop)
                                        {
                                            shareButton = CreateShareButton(newDICOMButton, DICOMLibraryManager._UploadedFiles[assetFile._Name].unique_hash);
                                        }

                                        LoadingUIManager.Instance.CloseLoadingScreen();
                                    }, (errorUploading) =>
                                    {
                                        // SetIsOnWithoutNotify puts the toggle back without firing
                                        // this listener again. Firing it with the opposite status
                                        // would start the server-delete branch.
                                        toggleInfo.SetIsOnWithoutNotify(!status);
                                        LoadingUIManager.Instance.CloseLoadingScreen();
                                        DialogueUIManager.Instance.OpenOkDialogue(LanguagesController.Instance.ReturnTranslationofId(errorUploading));
                                    });
                                }, () =>
                                {
                                    toggleInfo.SetIsOnWithoutNotify(!status);
                                    LoadingUIManager.Instance.CloseLoadingScreen();
                                }, null, null, assetFile._Name, "#name#", assetFile._Name);
                        }, (errorUploading) =>
                        {
                            toggleInfo.SetIsOnWithoutNotify(!status);
                            LoadingUIManager.Instance.CloseLoadingScreen();
                            DialogueUIManager.Instance.OpenOkDialogue(LanguagesController.Instance.ReturnTranslationofId(errorUploading));
                        });
                    }
                    else
                    {
                        // Switching off asks for confirmation. Answering no only flips the toggle
                        // back, also without notifying.
                        LoadingUIManager.Instance.CloseLoadingScreen();
                        DialogueUIManager.Instance.OpenYesNoDialogue("MM0302", () =>
                        {
                            LoadingUIManager.Instance.OpenLoadingScreen(false, "", LanguagesController.Instance.ReturnTranslationofId("MM0343"));
                            DICOMLibraryManager.DeleteFileFromServer(assetFile._Name, () =>
                            {
                                if (_ServerOnlyButtons.ContainsKey(assetFile._Name))
                                {
                                    GameObject.Destroy(_ServerOnlyButtons[assetFile._Name]);
                                    _ServerOnlyButtons.Remove(assetFile._Name);
                                }

                                // The share button exists only on desktop and only after a
                                // successful upload, so it may be null here.
                                if (shareButton != null)
                                {
                                    GameObject.Destroy(shareButton);
                                }

                                LoadingUIManager.Instance.CloseLoadingScreen();
                            }, (error) =>
                            {
                                toggleInfo.SetIsOnWithoutNotify(!status);
                                LoadingUIManager.Instance.CloseLoadingScreen();
                                DialogueUIManager.Instance.OpenOkDialogue(LanguagesController.Instance.ReturnTranslationofId("MM0369") + error);
                            });
                        }, () => { toggleInfo.SetIsOnWithoutNotify(!status); }, null);
                    }
                });
                _DICOMLibraryColoredElements.Add(toggleInfo);
            },
            pixelsPerUnitMod: 3, secondarySpriteId: "I0132"
            , trueStatusIconColor: Color.green, falseStatusIconColor: Color.red
        );
        // Without asset management the upload toggle is hidden, but it is still built and wired.
        toggle.SetActive(AppManager.Instance._HasAssetManagement);

        if (!onInitialization)
        {
            DICOMLibraryManager.AddDICOMToLibrary(assetFile, newDICOMButton, thumbnail);
        }
        else
        {
            _InitializedDICOMButtons.Add(assetFile._Name, newDICOMButton);
            _InitializedDICOMThumbnails.Add(assetFile._Name, thumbnail);
        }

        // A file already in _UploadedFiles starts with the toggle on, set without notify so no
        // upload runs, and with the secondary icon drawn in red.
        if (!wasShared && DICOMLibraryManager._UploadedFiles.ContainsKey(assetFile._Name))
        {
            toggle.GetComponent<MenuToggleInfo>()._Toggle.SetIsOnWithoutNotify(true);
            toggle.GetComponent<MenuToggleInfo>()._Icon.sprite = AppUIManager.Instance.GetWhiteIcon("I0132");
            toggle.GetComponent<MenuToggleInfo>()._Icon.color = Color.red;
            if (AppManager.Instance._IsDesktop)
            {
                shareButton = CreateShareButton(newDICOMButton, DICOMLibraryManager._UploadedFiles[assetFile._Name].unique_hash);
            }
        }
    }

    /// <summary>
    /// Builds a button for a file that exists only on the server. The downloaded "thumbnail" bytes
    /// are UTF-8 JSON of VolumeDatasetMetaData, whose Thumbnail becomes the button image. The
    /// coroutine waits until a callback sets continueInitialization, so SetupExistingDICOMButtons
    /// creates these buttons one at a time.
    /// </summary>
    private IEnumerator CreateUploadedDICOMButton(FileData uploadedFile, Action OnComplete = null)
    {
        FileData newData = uploadedFile;
        GameObject newDICOMButton = null;
        UnityVolumeRendering.VolumeDatasetMetaData newMetadata = null;
        bool continueInitialization = false;

        DICOMLibraryManager.DownloadThumbnail(uploadedFile,
            (thumbnail) =>
            {
                newMetadata = JsonUtility.FromJson<VolumeDatasetMetaData>(System.Text.Encoding.UTF8.GetString(thumbnail));
                newDICOMButton = AppUIManager.Instance.CreateItemButton(
                    AppManager.Instance._UIData._ItemButtonPrefab, _DICOMLibraryPanel._DICOMButtonsContainer, "", newData.name,
                    () =>
                    {
                        LoadingUIManager.Instance.OpenLoadingScreen(false, "", LanguagesController.Instance.ReturnTranslationofId("MM0341"));
                        AnalyticsManager.RegisterEntry("Dicom/File/RemoteLoad");
                        // A click downloads the file by its hash. If a local file with a clashing
                        // name exists, fileExists describes it and the user is asked whether to
                        // replace it.
                        DICOMLibraryManager.DownloadDICOM(newData.unique_hash,
                            (newAssetFile) => { InitializeDownloadedFile(newAssetFile, newData); },
                            (fileExists) =>
                            {
                                LoadingUIManager.Instance.CloseLoadingScreen();
                                DialogueUIManager.Instance.OpenYesNoDialogue(
                                    "MM0374", () =>
                                    {
                                        LoadingUIManager.Instance.OpenLoadingScreen(false, "", LanguagesController.Instance.ReturnTranslationofId("MM0341"));
                                        // On yes, the local button and local file under the
                                        // clashing name are removed before the download runs
                                        // again.
                                        DeleteUIFiles(fileExists.name);

                                        // Of the two error callbacks, one only closes the loading
                                        // screen and the other also shows the error text.
                                        DICOMLibraryManager.DownloadDICOM(fileExists.unique_hash, (newAssetFile) => { InitializeDownloadedFile(newAssetFile, newData); }, (error) => { LoadingUIManager.Instance.CloseLoadingScreen(); },
                                            (error) =>
                                            {
                                                LoadingUIManager.Instance.CloseLoadingScreen();
                                                DialogueUIManager.Instance.OpenOkDialogue(error);
                                            });
                                    }, () =>
                                    {
                                        LoadingUIManager.Instance.CloseLoadingScreen();
                                    },
                                    null, null, newData.name, "#name#", newData.name);
                            },
                            (error) =>
                            {
                                LoadingUIManager.Instance.CloseLoadingScreen();
                                DialogueUIManager.Instance.OpenOkDialogue(error);
                            }
                        );
                    }, _DICOMLibraryPanel._DICOMButtonRect, (buttonInfo) =>
                    {
                        buttonInfo.ActivateBorderOnHover();
                        _DICOMLibraryColoredElements.Add(buttonInfo);
                        // newMetadata was assigned above, before CreateItemButton runs this
                        // callback.
                        buttonInfo._Foreground.sprite = HelperFunctions.CreateThumbnail(newMetadata.Thumbnail);

                        // Copies the foreground image as an overlay at 0.4 of its scale, using a
                        // white icon at 0.3 alpha, to mark the entry as not yet downloaded.
                        GameObject downloadIcon = GameObject.Instantiate(buttonInfo._Foreground.gameObject, buttonInfo._Foreground.transform.parent);
                        downloadIcon.transform.localScale *= 0.4f;
                        downloadIcon.GetComponent<Image>().sprite = AppUIManager.Instance.GetWhiteIcon("I0096");
                        downloadIcon.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0.3f);

                        _ColoredDICOMButtons[newData.name] = buttonInfo;
                    });

                if (AppManager.Instance._IsDesktop)
                {
                    CreateShareButton(newDICOMButton, newData.unique_hash);
                }

                // Server-delete button. After confirmation and a successful delete, the button for
                // this name is destroyed and removed from _ServerOnlyButtons.
                AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, newDICOMButton.GetComponent<ItemButtonInfo>()._ButtonsLayout, "I0132", "", ItemStatus.Active,
                    () =>
                    {
                        DialogueUIManager.Instance.OpenYesNoDialogue("MM0302",
                            () =>
                            {
                                LoadingUIManager.Instance.OpenLoadingScreen(false, "", LanguagesController.Instance.ReturnTranslationofId("MM0343"));
                                DICOMLibraryManager.DeleteFileFromServer(newData.name, () =>
                                {
                                    if (_ServerOnlyButtons.ContainsKey(newData.name))
                                    {
                                        GameObject.Destroy(_ServerOnlyButtons[newData.name]);
                                        _ServerOnlyButtons.Remove(newData.name);
                                    }

                                    LoadingUIManager.Instance.CloseLoadingScreen();
                                }, (error) =>
                                {
                                    LoadingUIManager.Instance.CloseLoadingScreen();
                                    DialogueUIManager.Instance.OpenOkDialogue(LanguagesController.Instance.ReturnTranslationofId("MM0369") + error);
                                });
                            });
                    },
                    newDICOMButton.GetComponent<ItemButtonInfo>()._ButtonPosition, (buttonInfo) =>
                    {
                        buttonInfo._Icon.color = Color.red;
                        _DICOMLibraryColoredElements.Add(buttonInfo);
                    }, pixelsPerUnitMod: 3);

                // Add throws on a duplicate name. ConfirmDICOMDeletion checks ContainsKey before
                // starting this coroutine, and SetupExistingDICOMButtons iterates the unique keys
                // of a dictionary.
                _ServerOnlyButtons.Add(newData.name, newDICOMButton);
                continueInitialization = true;
                OnComplete?.Invoke();
            },
            (error) =>
            {
                // If the thumbnail fails, no button is made, but the wait above is still released.
                OnComplete?.Invoke();
                continueInitialization = true;
            });
        yield return new WaitUntil(() => continueInitialization);
    }

    /// <summary>
    /// Steps after a download, in order: create the local button (registered through
    /// AddDICOMToLibrary), remove the server-only button, then load the dataset. The loading screen
    /// is closed and then reopened with another message between these steps.
    /// </summary>
    private void InitializeDownloadedFile(AssetFile newAssetFile, FileData newData)
    {
        VolumeDatasetMetaData newMetadata = JsonUtility.FromJson<VolumeDatasetMetaData>(newAssetFile.GetMetaDataString());
        CreateDICOMLibraryButton(newAssetFile,false, newMetadata.Thumbnail);
        LoadingUIManager.Instance.CloseLoadingScreen();
        if (_ServerOnlyButtons.ContainsKey(newData.name))
        {
            GameObject.Destroy(_ServerOnlyButtons[newData.name]);
            _ServerOnlyButtons.Remove(newData.name);
        }

        LoadingUIManager.Instance.OpenLoadingScreen(false, "", LanguagesController.Instance.ReturnTranslationofId("MM0340"));
        DICOMLibraryManager.LoadDICOMFile(newAssetFile._FilePath, () =>
        {
            if (newAssetFile._Name == DICOMModuleManager.Instance.DICOMInfoHolder._Volume._GlobalDataset.DatasetName)
            {
                DicomNetCoordinator.UpdatePlayerLoadedDicom(newAssetFile);
            }
        });
    }

    /// <summary>
    /// After deleting the local copy, a file that is still uploaded and has no server-only button
    /// gets one again, so it stays reachable from the list.
    /// </summary>
    private void ConfirmDICOMDeletion(string fileToDelete)
    {
        // The dialogue text replaces "#name#" with the file name.
        string translatedMessage = LanguagesController.Instance.ReturnTranslationofId("MM0372").Replace("#name#", fileToDelete);
        System.Action onConfirmed = () =>
        {
            DeleteUIFiles(fileToDelete);
            if (DICOMLibraryManager._UploadedFiles.ContainsKey(fileToDelete) && !_ServerOnlyButtons.ContainsKey(fileToDelete))
            {
                CoroutineInvoker.Instance.StartCoroutine(CreateUploadedDICOMButton(DICOMLibraryManager._UploadedFiles[fileToDelete]));
            }
        };
        DialogueUIManager.Instance.OpenYesNoDialogue(translatedMessage, onConfirmed, null, null, null, fileToDelete);
    }

    /// <summary>
    /// Destroys the button only if it exists. Remove on a missing key is a no-op, and the file is
    /// handed to DICOMLibraryManager.DeleteDICOMFile either way.
    /// </summary>
    public void DeleteUIFiles(string fileToDelete)
    {
        if (_InitializedDICOMButtons.ContainsKey(fileToDelete))
        {
            GameObject.Destroy(_InitializedDICOMButtons[fileToDelete]);
        }

        _InitializedDICOMButtons.Remove(fileToDelete);
        _ColoredDICOMButtons.Remove(fileToDelete);
        DICOMLibraryManager.DeleteDICOMFile(fileToDelete);
    }

    /// <summary>
    /// Fills the list in a fixed order. First the default datasets, then (with asset management)
    /// server-only files with no local copy, awaited one by one. Then local files with
    /// onInitialization true, then the storage bar. Last, the dictionaries are shared with
    /// DICOMLibraryManager.
    /// </summary>
    private IEnumerator SetupExistingDICOMButtons()
    {
        foreach (TextAsset textAsset in DICOMLibraryManager._DefaultDICOMFiles)
        {
            VolumeDatasetMetaData newMetadata = JsonUtility.FromJson<VolumeDatasetMetaData>(textAsset.text);
            string pathToDefaultDICOM;
            // VR standalone loads from the Downscale folder, so a default named X resolves to
            // "Assets/DICOM/Downscale/X.bytes" instead of "Assets/DICOM/X.bytes".
            if (AppManager.Instance._IsVRStandAlone)
            {
                pathToDefaultDICOM = "Assets/DICOM/Downscale/" + textAsset.name + ".bytes";
            }
            else
            {
                pathToDefaultDICOM = "Assets/DICOM/" + textAsset.name + ".bytes";
            }

            CreateDefaultDICOMButton(pathToDefaultDICOM, newMetadata.Thumbnail);
        }


        if (AppManager.Instance._HasAssetManagement)
        {
            foreach (KeyValuePair<string, FileData> uploadedFile in DICOMLibraryManager._UploadedFiles)
            {
                // Uploaded files that also exist locally are skipped here. Their local buttons
                // show the toggle as uploaded through the _UploadedFiles check in
                // CreateDICOMLibraryButton.
                if (AppManager.Instance._UserAssetsManager.LocalAssetFileExists(uploadedFile.Key, "dicom_file"))
                {
                    continue;
                }

                yield return CreateUploadedDICOMButton(uploadedFile.Value);
            }
        }

        foreach (AssetFile localFile in DICOMLibraryManager._LocalDICOMFiles)
        {
            VolumeDatasetMetaData newMetadata = JsonUtility.FromJson<VolumeDatasetMetaData>(localFile.GetMetaDataString());
            CreateDICOMLibraryButton(localFile, true, newMetadata.Thumbnail);
        }

        UpdateStorageVisuals(AppManager.Instance._UserAssetsManager._CloudStorageSize);

        // Reference assignment, so later changes to these dictionaries are seen by
        // DICOMLibraryManager too.
        DICOMLibraryManager._LoadedDICOMButtons = _InitializedDICOMButtons;
        DICOMLibraryManager._LoadedDICOMThumbnails = _InitializedDICOMThumbnails;
        yield return null;
    }

    /// <summary>
    /// Subscribed to OnStorageUpdated in SetupUI. For example, currentStorage 5120 with a maximum
    /// of 10240 shows "5/10MB", sets the slider to 0.5 and colors the fill halfway between green
    /// and red.
    /// </summary>
    private void UpdateStorageVisuals(long currentStorage)
    {
        // Integer division truncates the text, so 1500 shows as 1. The slider line below divides
        // as floats, which gives about 1.46 for the same value.
        _CloudStorageText.text = (currentStorage / 1024L).ToString() + "/" + (AppManager.Instance._UserAssetsManager._CloudStorageSizeMax / 1024L).ToString() + "MB";
        _CloudStorageFillAmount.value = (float)(currentStorage / 1024f / (AppManager.Instance._UserAssetsManager._CloudStorageSizeMax / 1024.0f));

        // The color goes from green at 0 to red at 1, following the slider value.
        _CloudStorageFillImage.color = Color.Lerp(Color.green, Color.red, _CloudStorageFillAmount.value);
    }


    /// <summary>
    /// Adds the button that opens the file browser. SetupUI skips it on VR standalone.
    /// </summary>
    private void SetupButtons()
    {
        AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, _DICOMLibraryPanel._OpenBrowserButtonPosition.parent, "I0118", "MM0295", ItemStatus.Active,
            () => { _DICOMLibraryPanel._Filebrowser.gameObject.SetActive(true); }
            , _DICOMLibraryPanel._OpenBrowserButtonPosition, (buttonInfo) => { _DICOMLibraryColoredElements.Add(buttonInfo); });
    }

    /// <summary>
    /// Copies the hash to the system clipboard and shows a toast. It returns the button so the
    /// caller can destroy it after a server delete.
    /// </summary>
    public GameObject CreateShareButton(GameObject newDicomButton, string hash)
    {
        Tester.PrintString("Create Share Button:+  " + hash);
        return AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, newDicomButton.GetComponent<ItemButtonInfo>()._BadgePosition.parent, "I0066", "", ItemStatus.Active,
            () =>
            {
                ToastMessageUIManager.Instance.ShowToastTranslatedMessage("MM0484");
                GUIUtility.systemCopyBuffer = hash;
            }
            , newDicomButton.GetComponent<ItemButtonInfo>()._BadgePosition, (menubuttoninfo) => { _DICOMLibraryColoredElements.Add(menubuttoninfo); });
    }

    /// <summary>
    /// Only the first selected path, FileBrowser.Result[0], is used. A name matching a default
    /// dataset is refused. A name that already exists locally goes to the overwrite dialogue, and
    /// any other name is loaded directly.
    /// </summary>
    private void SetupBrowseDICOMButtons()
    {
        _DICOMLibraryPanel._FileBrowserSettings._SubmitButton.onClick.AddListener(() =>
        {
            AnalyticsManager.RegisterEntry("Dicom/Import");
            if (DICOMLibraryManager.IsDefaultDICOMFile(Path.GetFileName(FileBrowser.Result[0])))
            {
                DialogueUIManager.Instance.OpenOkDialogue("MM0360");
                return;
            }
            if(LanteMex.AppManager.Instance._UserAssetsManager.LocalAssetFileExists(Path.GetFileName(FileBrowser.Result[0]), "dicom_file") == true)
            {
                SetupConfirmOverwritingDialogue();
            }
            else
            {
                ConfirmLoadDICOMSlices();
            }        
            // The refusal above returns early, so in that case the browser stays open.
            _DICOMLibraryPanel._Filebrowser.SetActive(false);
        });

        _DICOMLibraryPanel._FileBrowserSettings._CancelButton.onClick.AddListener(() => { _DICOMLibraryPanel._Filebrowser.SetActive(false); });
    }

    /// <summary>
    /// Opens the loading screen and hands the selected folder or file path to DICOMLoader.
    /// </summary>
    private void ConfirmLoadDICOMSlices()
    {
        LoadingUIManager.Instance.OpenLoadingScreen();
        DICOMLoader.LoadDICOMSlices(FileBrowser.Result[0]);
    }

    /// <summary>
    /// On yes, the existing local button and file are removed before loading, so the new import
    /// takes over that name. The indexer expects a registered button under the file name; a missing
    /// key throws KeyNotFoundException before the file is deleted.
    /// </summary>
    private void SetupConfirmOverwritingDialogue()
    {
        _DICOMLibraryPanel._Filebrowser.SetActive(false);
        DialogueUIManager.Instance.OpenYesNoDialogue("MM0373",
            () =>
            {
                GameObject.Destroy(_InitializedDICOMButtons[Path.GetFileName(FileBrowser.Result[0])]);
                _InitializedDICOMButtons.Remove(Path.GetFileName(FileBrowser.Result[0]));
                DICOMLibraryManager.DeleteDICOMFile(Path.GetFileName(FileBrowser.Result[0]));
                ConfirmLoadDICOMSlices();
            },
            null, null, null, Path.GetFileName(FileBrowser.Result[0]), "#name#", Path.GetFileName(FileBrowser.Result[0]));
    }

    /// <summary>
    /// Given to DICOMLibraryManager as a delegate in SetupUI.
    /// </summary>
    private Transform GetDICOMButtonsContainer()
    {
        return _DICOMLibraryPanel._DICOMButtonsContainer.transform;
    }

    /// <summary>
    /// Makes both the library window and the file browser draggable, each moving the DICOMUIManager
    /// rect. It also adds a close button and assigns _DICOMLoaded and CloseLibraryPanel, all of
    /// which turn the library toggle off.
    /// </summary>
    private void SetupUI_Desktop()
    {
        _DICOMLibraryPanel._LibraryWindowBackground.gameObject.AddComponent<WindowDragger>().InitializeOnSelf(DICOMModuleManager.Instance.DICOMUIManager.GetComponent<RectTransform>());
        _DICOMLibraryPanel._FileBrowserSettings.gameObject.AddComponent<WindowDragger>().InitializeOnSelf(DICOMModuleManager.Instance.DICOMUIManager.GetComponent<RectTransform>());

        AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, _DICOMLibraryPanel._CloseLibraryButtonPosition.parent, "I0120", "", ItemStatus.Active,
            () =>
            {
                _libraryToggleToClose.isOn = false;
            }, _DICOMLibraryPanel._CloseLibraryButtonPosition, (buttonInfo) => { _DICOMLibraryColoredElements.Add(buttonInfo); });

        _DICOMLoaded = () =>
        {
            // Guards against the close toggle being missing before it is turned off.
            if (_libraryToggleToClose != null)
            {
                _libraryToggleToClose.isOn = false;
            }
        };

        CloseLibraryPanel = () =>
        {
            _DICOMLibraryPanel.SetPanelActive(false, false);
            _libraryToggleToClose.isOn = false;
        };
    }

    /// <summary>
    /// parameters[0] must be the DICOMLibraryPanel and parameters[1] the close Toggle. SetupUI must
    /// run before the button setup, because button creation reads the panel and DICOMLibraryManager
    /// fields it assigns.
    /// </summary>
    public IEnumerator InitializeFeature(Action<DICOMLibraryUIManager> actionOnSelf = null, Action onComplete = null, Action onSuccess = null, Action onError = null, params object[] parameters)
    {
        SetupUI(parameters);
        yield return CoroutineInvoker.Instance.StartCoroutine(SetupExistingDICOMButtons());

        if (!AppManager.Instance._IsVR)
        {
            SetupUI_Desktop();
        }
        else
        {
            SetupUI_VR();
        }
    }

    /// <summary>
    /// The VR close button turns the toggle off, opens the DICOM main menu and closes the library
    /// panel through DICOMUIManager.instance.
    /// </summary>
    private void SetupUI_VR()
    {
        AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, _DICOMLibraryPanel._CloseLibraryButtonPosition.parent, "I0005", "", ItemStatus.Active, () =>
        {
            _libraryToggleToClose.isOn = false;
            DICOMUIManager.instance._DICOMMainMenuPanel.OpenPanel(false);
            DICOMUIManager.instance._DICOMLibraryPanel.ClosePanel(false);
        }, _DICOMLibraryPanel._CloseLibraryButtonPosition, (buttonInfo) => { _DICOMLibraryColoredElements.Add(buttonInfo); });
    }

    /// <summary>
    /// The casts throw InvalidCastException if the parameters are in the wrong order or of the
    /// wrong type. The storage subscription added at the end is removed again in DestroyFeature.
    /// </summary>
    private void SetupUI(object[] parameters)
    {
        DICOMLibraryManager = DICOMModuleManager.Instance.DICOMLibraryManager;

        _DICOMLibraryPanel = (DICOMLibraryPanel)parameters[0];
        _libraryToggleToClose = (Toggle)parameters[1];

        AppUIManager.Instance.CreateTextLabel(AppManager.Instance._UIData._LabelPrefab, _DICOMLibraryPanel._WindowTitleRect.parent, "DICOM Library", AppManager.Instance._UIData._HeaderTextSettings, _DICOMLibraryPanel._WindowTitleRect, "MM0423", (textInfo) => { _DICOMLibraryColoredElements.Add(textInfo); });

        // VR standalone gets neither the browse button nor the file browser submit and cancel
        // handlers.
        if (!AppManager.Instance._IsVRStandAlone)
        {
            SetupButtons();
            SetupBrowseDICOMButtons();
        }

        DICOMLibraryManager.GetDICOMButtonsContainer = GetDICOMButtonsContainer;

        AppUIManager.Instance.CreateImageItem(AppManager.Instance._UIData._ItemImagePrefab, _DICOMLibraryPanel._CloudStorageImageRect.parent, "I0131"
            , _DICOMLibraryPanel._CloudStorageImageRect, (itemimageinfo) => { _DICOMLibraryColoredElements.Add(itemimageinfo); });

        _CloudStorageFillImage = _DICOMLibraryPanel._CloudStorageFill;
        _CloudStorageFillAmount = _DICOMLibraryPanel._CloudStorageImage;
        _CloudStorageText = _DICOMLibraryPanel._CurrentCloudStorageText;

        AppManager.Instance._UserAssetsManager.OnStorageUpdated += UpdateStorageVisuals;
    }

    /// <summary>
    /// Clears the bookkeeping collections and the singleton, so a later InitializeFeature starts
    /// from empty dictionaries. The button GameObjects themselves are not destroyed here.
    /// </summary>
    public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
    {
        if (_dicomTextHandle.IsValid())
        {
            Addressables.Release(_dicomTextHandle);
        }

        _DICOMLibraryColoredElements.Clear();
        _ColoredDICOMButtons.Clear();
        _InitializedDICOMButtons.Clear();
        instance = null;
        AppManager.Instance._UserAssetsManager.OnStorageUpdated -= UpdateStorageVisuals;
        yield return null;
    }
}
