/*
 * Keeps the user's DICOM volume scenes and presets in step across three places: the local asset
 * store, the cloud file service and the UI button and thumbnail dictionaries. To save a scene, the
 * live volume, transform and camera state is copied into the shared DICOMInfoHolder info, zipped
 * as JSON on a worker thread and written as a local asset file. Uploading caches the returned
 * FileData in _UploadedScenes by file name, and deletes, overwrites and network sync later read
 * its unique hash from there. Loading runs the reverse path: read or receive bytes, gunzip, parse
 * into the shared fields, then hand the result to DICOMLoader. InitializeFeature must run before
 * saving, since it caches DICOMInfoHolder and fills the lists; DestroyFeature clears them and
 * drops the singleton.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using Object = UnityEngine.Object;

using Image = UnityEngine.UI.Image;

using Debug = UnityEngine.Debug;

using EventTrigger = UnityEngine.EventSystems.EventTrigger;
using PointerEventData = UnityEngine.EventSystems.PointerEventData;
using EventSystem = UnityEngine.EventSystems.EventSystem;

using SimpleFileBrowser;

using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

using System.Threading.Tasks;
using System.Xml.Serialization;
using System.Collections.Concurrent;
using UnityEngine.Serialization;

using UnityEngine.Networking;
using UnityEngine.Android;

using UnityVolumeRendering;
using System.Security.Cryptography;
using System.Text;
using UnityEngine.Rendering;
using LanteMex;
using LanteMex.Scheduling.Coroutines;
using LanteMex.Scheduling.Tasks;
using LanteMex.Utilities.Web;

public class DICOMScenesManager : IFeature
{
    /// <summary>
    /// The singleton is created on first access to Instance. The constructor is private, so
    /// Instance is the only way to get one. DestroyFeature sets this field back to null, so the
    /// next access builds a fresh manager with empty lists.
    /// </summary>
    private static DICOMScenesManager instance;
    public static DICOMScenesManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new DICOMScenesManager();
            }
            return instance;
        }
    }

    //FIEL LISTS
    public List<AssetFile> _LocalDICOMScenes = new List<AssetFile>(); // A list of all the local scenes
    /// <summary>
    /// AddSceneToLibrary and AddPresetToLibrary append to these lists without checking for
    /// duplicates. The button and thumbnail dictionaries below keep one entry per name.
    /// </summary>
    public List<AssetFile> _LocalDICOMPresets = new List<AssetFile>(); // A list of all the local dicom presets

    //BUTTON LISTS
    public Dictionary<string, GameObject> _LoadedSceneButtons = new Dictionary<string, GameObject>();
    /// <summary>
    /// Thumbnails are keyed by scene name. Replacing or removing one destroys the old Texture2D
    /// through GameObject.Destroy, so a texture placed here is owned by this dictionary.
    /// </summary>
    public Dictionary<string, Texture2D> _LoadedSceneThumbnails = new Dictionary<string, Texture2D>();
    public Dictionary<string, GameObject> _LoadedPresetButtons = new Dictionary<string, GameObject>();

    //SCENE UPLOAD
    public string _UploadedRestoreFile; // CONTAINS DATASET ORIGIN PATH FOR BIG DATASETS
    /// <summary>
    /// InitializePresetFiles picks this random name and stores it in PlayerRegistry. The same
    /// restore scene name is reused on later runs, so UploadResScene can delete the previous server
    /// copy by name before uploading a new one.
    /// </summary>
    public string _UploadedRestoreSceneName; // CONTAINS THE RESTORE SCENE NAME

    /// <summary>
    /// Holds server records keyed by file name. Their unique_hash is what network sync sends and
    /// what DeleteSceneFromServer compares with the player's LoadedDicom property. Dictionary.Add
    /// in the upload callbacks throws ArgumentException if the name is already a key, so the
    /// overwrite methods remove the entry before uploading again.
    /// </summary>
    public Dictionary<string, FileData> _UploadedScenes = new Dictionary<string, FileData>();
    public Dictionary<string, FileData> _UploadedPresets = new Dictionary<string, FileData>();
    /// <summary>
    /// Holds the server record of the last restore upload. UploadResScene resets it to an empty
    /// FileData once the old copy is deleted, then moves the new record here from _UploadedScenes
    /// when the upload succeeds.
    /// </summary>
    public FileData _UploadedRestoreScene = new FileData();

    //SCENE CONTAINERS
    public Func<Transform> GetScenesButtonsContainer;
    public Func<Transform> GetPresetsButtonsContainer;

    //PLAYER SYNC BYTES
    private byte[] _zippedSceneBytes;
    /// <summary>
    /// These are the intermediate buffers of UnpackLocalSceneFile. Each of its three steps reads
    /// the field the step before it wrote, and all three are reset at the start of every unpack.
    /// </summary>
    private string _txtSceneData;
    private DICOMVolumeScene _unzippedSceneData;

    //PROCESSING FLAGS
    public static bool isLoadingDScene = false;
    /// <summary>
    /// isUploadingDScene is set when UploadDICOMScene or UploadTempDICOMScene starts and is cleared
    /// in each of their success, error and file-exists callbacks. isLoadingDScene is set by both
    /// load methods.
    /// </summary>
    public static bool isUploadingRScene = false;
    public static bool isUploadingDScene = false;

    //REFERENCES
    DICOMInfoHolder DICOMInfoHolder;

    private DICOMScenesManager(){}

    //ADD AND REMOVE FILE METHODS
    public void AddSceneToLibrary(AssetFile localAssetFile, GameObject button, Texture2D thumbnail = null)
    {
        // The button and thumbnail are stored under the file name, replacing and destroying any
        // earlier entry of that name. The AssetFile is still appended to _LocalDICOMScenes even
        // when that name is already listed. InitializeSceneFiles passes a null button and leaves
        // the thumbnail at its default null.
        AddSceneButton(localAssetFile._Name, button);
        AddSceneThumbnail(localAssetFile._Name, thumbnail);

        _LocalDICOMScenes.Add(localAssetFile);
    }
    private void AddSceneButton(string name, GameObject button)
    {
        // Update button before add
        if (_LoadedSceneButtons.ContainsKey(name))
        {
            // The old GameObject is destroyed before its key is removed. Once the entry is gone,
            // nothing here refers to the object any more.
            GameObject.Destroy(_LoadedSceneButtons[name]);
            _LoadedSceneButtons.Remove(name);
        }
        _LoadedSceneButtons.Add(name, button);
    }
    private void AddSceneThumbnail(string name, Texture2D thumbnail)
    {
        // Update button before add
        if (_LoadedSceneThumbnails.ContainsKey(name))
        {
            GameObject.Destroy(_LoadedSceneThumbnails[name]);
            _LoadedSceneThumbnails.Remove(name);
        }
        _LoadedSceneThumbnails.Add(name, thumbnail);
    }

    /// <summary>
    /// Uses the same replace-by-name rule as scene buttons. Presets have no thumbnail entry.
    /// </summary>
    public void AddPresetToLibrary(AssetFile localAssetFile, GameObject button)
    {
        // Update button before add
        if (_LoadedPresetButtons.ContainsKey(localAssetFile._Name))
        {
            GameObject.Destroy(_LoadedPresetButtons[localAssetFile._Name]);
            _LoadedPresetButtons.Remove(localAssetFile._Name);
        }

        _LocalDICOMPresets.Add(localAssetFile);
        _LoadedPresetButtons.Add(localAssetFile._Name, button);
    }

    public void RemoveSceneFromLibrary(string name)
    {
        // The list entry and the disk file are both looked up by name under the current mode's
        // scene type. A scene saved under the other mode's type is left untouched. The button and
        // thumbnail are destroyed afterwards.
        _LocalDICOMScenes.Remove(AppManager.Instance._UserAssetsManager.GetLocalAssetFile(name, AppManager.Instance._IsVR ? "dicom_sceneVR" : "dicom_scene"));
        AppManager.Instance._UserAssetsManager.DeleteLocalAssetFile(name, AppManager.Instance._IsVR ? "dicom_sceneVR" : "dicom_scene");

        RemoveSceneButton(name);
        RemoveSceneThumbnail(name);
    }
    private void RemoveSceneButton(string name)
    {
        if (_LoadedSceneButtons.ContainsKey(name))
        {
            var gameObj = _LoadedSceneButtons[name];
            GameObject.Destroy(gameObj);

            _LoadedSceneButtons.Remove(name);
        }
    }
    private void RemoveSceneThumbnail(string name)
    {
        if (_LoadedSceneThumbnails.ContainsKey(name))
        {
            var thumbnail = _LoadedSceneThumbnails[name];
            GameObject.Destroy(thumbnail);

            _LoadedSceneThumbnails.Remove(name);
        }
    }

    public void RemovePresetFromLibrary(string name)
    {
        if (_LoadedPresetButtons.ContainsKey(name))
        {
            GameObject.Destroy(_LoadedPresetButtons[name]);
            _LoadedPresetButtons.Remove(name);
        }
        _LocalDICOMPresets.Remove(AppManager.Instance._UserAssetsManager.GetLocalAssetFile(name, "dicom_preset"));
        AppManager.Instance._UserAssetsManager.DeleteLocalAssetFile(name, "dicom_preset");
    }

    //HANDLE FILE UPLOAD
    public void UploadDICOMScene(AssetFile fileToUpload,
        Action OnComplete, Action<string> OnFileExists, Action<string> OnError)
    {
        Tester.Log("UPLOAD SCENE", "white");
        isUploadingDScene = true;
        // The form carries the file bytes, name, metadata bytes and the asset's own type, so the
        // cloud record keeps the same type as the local file.
        PostFileForm postFileForm = new PostFileForm(fileToUpload.GetFileBytes(), fileToUpload._Name, fileToUpload.GetMetaDataBytes(), fileToUpload._FileType);

        CoroutineInvoker.Instance.StartCoroutine(AppManager.Instance._UserAssetsManager.AddCloudFile(
            postFileForm,
            (FileData uploadedData) =>
            {
                // Caches the server record. If the uploaded name matches the scene currently open,
                // or no scene name is set, the player's loaded-DICOM info is updated to this file.
                // For example, after a network load leaves _SceneName as "", any successful upload
                // triggers the update.
                _UploadedScenes.Add(fileToUpload._Name, uploadedData);

                TesterLogger.Log(fileToUpload._Name + " AND " + DICOMModuleManager.Instance.DICOMInfoHolder._GlobalInfo._VolumeScene._SceneName , "white");

                if (DICOMModuleManager.Instance.DICOMInfoHolder._GlobalInfo._VolumeScene._SceneName
                    == fileToUpload._Name || DICOMModuleManager.Instance.DICOMInfoHolder._GlobalInfo._VolumeScene._SceneName == "") {
                    DicomNetCoordinator.UpdatePlayerLoadedDicom(fileToUpload);
                }

                // OnComplete runs before the flag is cleared, so a callback that reads
                // isUploadingDScene still sees true.
                OnComplete?.Invoke();
                isUploadingDScene = false;
            },
            OnError: (string errorUpload) =>
            {
                Tester.Error(errorUpload, "red");
                OnError?.Invoke(errorUpload);
                isUploadingDScene = false;
            },
            (string erronExistingFile, FileData filedata) =>
            {
                // Only the message is forwarded. The FileData argument is dropped, and nothing is
                // added to _UploadedScenes for this name.
                OnFileExists?.Invoke(erronExistingFile);
                isUploadingDScene = false;
            },
            null)
        );
    }
    public void UploadTempDICOMScene(AssetFile fileToUpload,
        Action OnComplete, Action<string> OnFileExists, Action<string> OnError)
    {
        Tester.Log("UPLOAD RESTORE SCENE", "white");
        isUploadingDScene = true;
        // The type is always a restore type chosen by VR mode, whatever the AssetFile's own
        // _FileType is.
        PostFileForm postFileForm = new PostFileForm(fileToUpload.GetFileBytes(), fileToUpload._Name, fileToUpload.GetMetaDataBytes(), AppManager.Instance._IsVR ? "dicom_restore_sceneVR" : "dicom_restore_scene");

        CoroutineInvoker.Instance.StartCoroutine(AppManager.Instance._UserAssetsManager.AddTempCloudFile(
            postFileForm,
            (FileData uploadedData) =>
            {
                // Restore uploads are also cached in _UploadedScenes, under the restore name.
                // UploadResScene reads the entry from there and then removes it.
                _UploadedScenes.Add(fileToUpload._Name, uploadedData);

                OnComplete?.Invoke();
                isUploadingDScene = false;
            },
            OnError: (string errorUpload) =>
            {
                Tester.Error(errorUpload, "red");
                OnError?.Invoke(errorUpload);
                isUploadingDScene = false;
            },
            (string erronExistingFile) =>
            {
                // Without a handler of its own, an existing file is reported as an error.
                (OnFileExists ?? OnError)?.Invoke(erronExistingFile);
                isUploadingDScene = false;
            },
            null)
        );
    }
    public void UploadDICOMRestoreScene(Action<string> OnComplete, Action OnError)
    {
        // Wraps the coroutine in a Feature and hands it to the invoker's sequence queue.
        // OnComplete receives the unique hash of the new restore upload, while OnError gets no
        // arguments.
        CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(UploadResScene(OnComplete, OnError)));
    }
    IEnumerator UploadResScene(Action<string> OnComplete, Action OnError)
    {
        Tester.Log("START UPLOADING RESTORE SCENE", "white");

        // DeletePrev stays true until either delete callback clears it. The WaitUntil below
        // therefore holds the coroutine until the server answers, whether or not the delete
        // succeeded.
        bool DeletePrev = true;

        DeleteSceneFromServer(_UploadedRestoreSceneName, () =>
        {
            Tester.Log("DELETED RESTORE SCENE FROM SERVER: " + _UploadedRestoreSceneName, "white");
            _UploadedRestoreScene = new FileData();

            DeletePrev = false;
        }, (string error) =>
        {

            Tester.Error("DELETING RESTORE SCENE FAILED: " + error, "red");

            DeletePrev = false;
        }, true);

        yield return new WaitUntil(() => !DeletePrev);

        Tester.Log("START SCENE SAVE", "white");


        // The screenshot camera is switched on only long enough to capture the thumbnail into the
        // metadata, then switched off again.
        DICOMModuleManager.Instance.DICOMManipulation._ScreenshotCamera.gameObject.SetActive(true);

        VolumeDatasetMetaData metadata = new VolumeDatasetMetaData();
        metadata.Thumbnail = HelperFunctions.GetScreenShot(DICOMModuleManager.Instance.DICOMManipulation._ScreenshotCamera);
        metadata._IsVR = AppManager.Instance._IsVR;

        metadata.FileName = _UploadedRestoreSceneName;

        DICOMModuleManager.Instance.DICOMManipulation._ScreenshotCamera.gameObject.SetActive(false);

       

        // A leftover local restore file of the same name is removed first, so the save below
        // writes a fresh file.
        if (AppManager.Instance._UserAssetsManager.LocalAssetFileExists(_UploadedRestoreSceneName, AppManager.Instance._IsVR ? "dicom_restore_sceneVR" : "dicom_restore_scene"))
        {
            Tester.Log("PREEXISTING LOCAL RESSCENE FOUND AND DELETING", "white");
            AppManager.Instance._UserAssetsManager.DeleteLocalAssetFile(_UploadedRestoreSceneName, AppManager.Instance._IsVR ? "dicom_restore_sceneVR" : "dicom_restore_scene");
        }

            // isRestore is true, so the local file gets the restore type that GetLocalAssetFile
            // looks up inside the completion callback.
            SaveSceneFile(_UploadedRestoreSceneName, metadata, () =>
        {
            Tester.Log("SCENE SAVED", "white");


            AssetFile resFile = AppManager.Instance._UserAssetsManager.GetLocalAssetFile(_UploadedRestoreSceneName, AppManager.Instance._IsVR ? "dicom_restore_sceneVR" : "dicom_restore_scene");

            // With null here, UploadTempDICOMScene sends an existing-file response to the error
            // callback below. That callback refreshes the files, deletes the local copy and calls
            // OnError.
            Action<string> existingFileError = null;

            // Upload dicom restore scene 
            UploadTempDICOMScene(resFile, 
                () =>
            {
                // The hash is read before the entry is removed. From then on the record lives in
                // _UploadedRestoreScene, not _UploadedScenes.
                OnComplete?.Invoke(_UploadedScenes[_UploadedRestoreSceneName].unique_hash);
                _UploadedRestoreScene = _UploadedScenes[_UploadedRestoreSceneName];
                // Clean restore scene entry
                _UploadedScenes.Remove(_UploadedRestoreSceneName);

                // Remembers the dataset name of the volume just saved. The local restore file is
                // deleted only after RefreshFiles calls back.
                _UploadedRestoreFile = DICOMModuleManager.Instance.DICOMInfoHolder._Volume._GlobalDataset.DatasetName;

                // Refresh files
                AppManager.Instance._UserAssetsManager.RefreshFiles(() =>
                {
                    // Clean local file
                    AppManager.Instance._UserAssetsManager.DeleteLocalAssetFile(_UploadedRestoreSceneName, AppManager.Instance._IsVR ? "dicom_restore_sceneVR" : "dicom_restore_scene");
                });


            }, existingFileError, (string error) =>
            {
                // Delete restore scene
                // Revert
                AppManager.Instance._UserAssetsManager.RefreshFiles(() =>
                {
                    // Clean local file
                    AppManager.Instance._UserAssetsManager.DeleteLocalAssetFile(_UploadedRestoreSceneName, AppManager.Instance._IsVR ? "dicom_restore_sceneVR" : "dicom_restore_scene");
                });

                // Failure runs the same cleanup: refresh, then delete the local restore file.
                // OnError then fires without the message, which is only logged.
                OnError?.Invoke();

                Tester.Log(error, "white");
            });

            // This runs right after the upload starts, not after it ends. It clears the tool data
            // that SaveSceneToDisk put into the shared scene info.
            DICOMInfoHolder._GlobalInfo._VolumeScene._SceneTools = "";

        }, true);

        // The coroutine ends one frame after starting the save. The save and upload continue
        // through callbacks, so the sequence feature can finish before the upload does.
        yield return null;
    }


    /// <summary>
    /// Follows the same flow as UploadDICOMScene but for presets, with no uploading flag and no
    /// player update. On success the record is cached in _UploadedPresets under the preset name.
    /// </summary>
    public void UploadDICOMPreset(AssetFile presetAssetFile, Action OnComplete, Action<string> OnFileExists, Action<string> OnError)
    {
        PostFileForm postFileForm = new PostFileForm(presetAssetFile.GetFileBytes(), presetAssetFile._Name, presetAssetFile.GetMetaDataBytes(), presetAssetFile._FileType);

        CoroutineInvoker.Instance.StartCoroutine(AppManager.Instance._UserAssetsManager.AddCloudFile(
            postFileForm,
            (FileData uploadedData) =>
            {
                _UploadedPresets.Add(presetAssetFile._Name, uploadedData);

                OnComplete?.Invoke();
            },
            OnError: (string existingFileError) =>
            {
                OnError?.Invoke(existingFileError);
            },
            (string uploadingError, FileData filedata) =>
            {
                OnFileExists?.Invoke(uploadingError);
            },
            null)
        );
    }
    /// <summary>
    /// This temp variant keeps the preset's own type. Its file-exists callback receives only the
    /// message.
    /// </summary>
    public void UploadTempDICOMPreset(AssetFile presetAssetFile, Action OnComplete, Action<string> OnFileExists, Action<string> OnError)
    {
        PostFileForm postFileForm = new PostFileForm(presetAssetFile.GetFileBytes(), presetAssetFile._Name, presetAssetFile.GetMetaDataBytes(), presetAssetFile._FileType);

        CoroutineInvoker.Instance.StartCoroutine(AppManager.Instance._UserAssetsManager.AddTempCloudFile(
            postFileForm,
            (FileData uploadedData) =>
            {
                _UploadedPresets.Add(presetAssetFile._Name, uploadedData);

                OnComplete?.Invoke();
            },
            OnError: (string existingFileError) =>
            {
                OnError?.Invoke(existingFileError);
            },
            (string uploadingError) =>
            {
                OnFileExists?.Invoke(uploadingError);
            },
            null)
        );
    }

    /// <summary>
    /// Deletes the server copy of the same name and type first, then drops the cached record so the
    /// Dictionary.Add in UploadDICOMScene does not hit an existing key, then uploads again. If the
    /// second upload reports an existing file, the empty handler swallows it, so neither OnComplete
    /// nor OnError fires. A failed delete goes straight to OnError.
    /// </summary>
    public void OverwriteAndUploadDICOMScene(AssetFile uploadedAssetFile, Action OnComplete, Action<string> OnError)
    {
        CoroutineInvoker.Instance.StartCoroutine(AppManager.Instance._UserAssetsManager.DeleteCloudFile(
            uploadedAssetFile._Name,
            fileType: uploadedAssetFile._FileType,
            () =>
            {
                if (_UploadedScenes.ContainsKey(uploadedAssetFile._Name))
                {
                    _UploadedScenes.Remove(uploadedAssetFile._Name);
                }
                AssetFile uploadedFile = uploadedAssetFile;
                Action OnFinished = OnComplete;
                Action<string> OnFileExists = (string existingFileError) => { };
                UploadDICOMScene(uploadedFile, OnFinished, OnFileExists,
                    (string uploadingError) =>
                    {
                    OnError?.Invoke(uploadingError);
                    });
            },
            OnError: OnError,
            null)
        );
    }
    /// <summary>
    /// Works like the scene overwrite, except the cache key is reduced with Path.GetFileName before
    /// removal.
    /// </summary>
    public void OverwriteAndUploadDICOMPreset(AssetFile uploadedAssetFile, Action OnComplete, Action<string> OnError)
    {
        CoroutineInvoker.Instance.StartCoroutine(AppManager.Instance._UserAssetsManager.DeleteCloudFile(
            uploadedAssetFile._Name,
            fileType: uploadedAssetFile._FileType,
            () =>
            {
                if (_UploadedPresets.ContainsKey(Path.GetFileName(uploadedAssetFile._Name)))
                {
                    _UploadedPresets.Remove(Path.GetFileName(uploadedAssetFile._Name));
                }

                AssetFile uploadedFile = uploadedAssetFile;
                Action OnFinished = OnComplete;
                Action<string> OnFileExists = (string existingFileError) => { };
                UploadDICOMPreset(uploadedFile, OnFinished, OnFileExists,
                    (string uploadingError) =>
                    {
                        OnError?.Invoke(uploadingError);
                    });
            },
            OnError: OnError,
            null)
        );
    }

    public void DownloadDICOMScenePreset(string hash, Action<AssetFile> OnComplete = null, Action<ResultGetFileData> OnFileExists = null, Action<string> OnError = null)
    {
        // A thin wrapper that passes the same OnError for both error callbacks of
        // DownloadFileFromHash.
        AppManager.Instance._UserAssetsManager.DownloadFileFromHash(hash, OnComplete, OnFileExists, OnError, OnError);
    }
    public void DownloadDICOMNetScenePreset(string hash, Action<byte[]> OnCompleteFile = null, Action<string> OnError = null)
    {
        byte[] FileBytes = null;
        byte[] MetaDataDbytes = null;
        byte[] ResourceBytes = null;

        // Streams the file by hash and passes only its file bytes to OnCompleteFile. That is the
        // same byte[] form LoadSceneNetFile accepts.
        AppManager.Instance._UserAssetsManager.StreamFileFromHash(hash, (byte[] filebytes, byte[] metabytes, byte[] resourcebytes) =>
        {
            FileBytes = filebytes;
            MetaDataDbytes = metabytes;
            ResourceBytes = resourcebytes;
            OnCompleteFile?.Invoke(FileBytes);

        } ,null,null,(string error) =>
        {
            OnError?.Invoke(error);
        }
        );
    }

    public void DownloadScenePresetThumbnail(FileData fileData, Action<byte[]> OnComplete, Action<string> OnError)
    {
        // Fetches the record's metadata, where saved scenes carry their Thumbnail, from the
        // shared-files address given as the last argument.
        AppManager.Instance._UserAssetsManager.DownloadFileMetaData(fileData, OnComplete, OnError, null,"https://files.example/files/shared_files/");
    }

    public void DeleteSceneFromServer(string fileName, Action OnComplete, Action<string> OnError, bool isRestore = false)
    {

        // The type comes from two flags. For example, isRestore true with _IsVR false gives
        // "dicom_restore_scene", and isRestore false with _IsVR true gives "dicom_sceneVR".
        CoroutineInvoker.Instance.StartCoroutine(AppManager.Instance._UserAssetsManager.DeleteCloudFile(
        fileName,
        fileType: isRestore ? AppManager.Instance._IsVR ? "dicom_restore_sceneVR" : "dicom_restore_scene" : AppManager.Instance._IsVR ? "dicom_sceneVR" : "dicom_scene",
        () =>
        {
            // If the deleted scene is the one this player has loaded (its cached unique_hash
            // equals the LoadedDicom custom property), both loaded and room properties are reset
            // to "". The Remove that follows is harmless for an uncached name, because
            // Dictionary.Remove returns false for a missing key.
            if (_UploadedScenes.ContainsKey(fileName) && _UploadedScenes[fileName].unique_hash == (string)PhotonNetwork.player.CustomProperties["LoadedDicom"])
            {
                NetworkManager.UpdateDicomLoadedProperties("");
                NetworkManager.UpdateDicomRoomCurrentProperties("");
            }
            _UploadedScenes.Remove(fileName);

            OnComplete?.Invoke();
        },
        OnError: OnError,
        null)
        );
    }
    /// <summary>
    /// Presets use the fixed "dicom_preset" type in both VR and desktop mode.
    /// </summary>
    public void DeletePresetFromServer(string fileName, Action OnComplete, Action<string> OnError)
    {
        CoroutineInvoker.Instance.StartCoroutine(AppManager.Instance._UserAssetsManager.DeleteCloudFile(
        fileName,
        fileType: "dicom_preset",
        () =>
        {
            _UploadedPresets.Remove(fileName);

            OnComplete?.Invoke();
        },
        OnError: OnError,
        null)
        );
    }


    //HANDLE FILE CHECK
    public bool SceneFileAlreadySaved(string fileToCheck)
    {
        // Checks only the local store, under the current mode's scene type. The cloud cache is not
        // consulted.
        return AppManager.Instance._UserAssetsManager.LocalAssetFileExists(fileToCheck, AppManager.Instance._IsVR ? "dicom_sceneVR" : "dicom_scene");
    }

    public bool PresetFileAlreadySaved(string fileToCheck)
    {
        return AppManager.Instance._UserAssetsManager.LocalAssetFileExists(fileToCheck, "dicom_preset");
    }


    // HANDLE FILE SAVES
    public void SaveSceneFile(string nameToSave, VolumeDatasetMetaData metadata, Action onComplete, bool isRestore = false)
    {
        // The public save entry points delegate to async void savers, so onComplete is the only
        // signal that the file has been written.
        SaveSceneToDisk(nameToSave, metadata, onComplete, isRestore);
    }
    public void SavePresetFile(string nameToSave, VolumeDatasetMetaData metadata, Action onComplete)
    {
        SavePresetToDisk(nameToSave, metadata, onComplete);
    }

    //HANDLE FILE LOADS
    public void LoadSceneFile(string scenePath, Action OnComplete = null)
    {
        // The flag is set before unpacking starts. OnComplete fires after
        // DICOMLoader.LoadSavedScene has been called.
        isLoadingDScene = true;
        UnpackLocalSceneFile(scenePath, null,
            onComplete: () =>
            {
                OnComplete?.Invoke();
            }
        );
    }

    public void LoadSceneNetFile(byte[] SceneFile, Action OnComplete = null)
    {
        isLoadingDScene = true;
        // Passing "" as the path makes the unpack use the received bytes instead of reading a
        // file. Path.GetFileName("") returns "", so the loaded scene name ends up empty.
        UnpackLocalSceneFile("", SceneFile,
            onComplete: () =>
            {
                OnComplete?.Invoke();
            }
        );
    }

    public IEnumerator NetSendDicomSceneFile(AssetFile assetFile)
    {
        // Sends only when in a room, this client is the true master, at least one other player is
        // present and no DICOM restore is pending. Otherwise the coroutine ends without uploading.
        if (!PhotonNetwork.inRoom)
            yield break;
        if (!NetworkManager.isTrueMaster)
        yield break;

        if (PhotonNetwork.room.PlayerCount < 2)
            yield break;
        if (NetworkManager.Instance.DicomRestorePending)
            yield break;

        // There is no yield after this call, so the coroutine finishes at once. Sync continues
        // inside the upload callbacks.
        UploadDICOMScene(
fileToUpload: assetFile,
        OnComplete: () =>
        {
            // The pending-restore check is repeated because the flag can change while the upload
            // is in flight.
            if (NetworkManager.Instance.DicomRestorePending)
                return;

            // The payload for mode action 9300 carries the name, the cached unique hash and the
            // next state counter value. Client verification starts after it is sent.
            Dictionary<string, object> dataRES = new Dictionary<string, object>()
                {
                    { "FileName", assetFile._Name},
                    { "UniqueHash", _UploadedScenes[assetFile._Name].unique_hash},
                    { "Order", NetworkManager.IncStateCounter()},
                };
            NetworkManager.OnModeAction?.Invoke(9300, dataRES, null);

            CoroutineInvoker.Instance.StartCoroutine(DICOMLoader.DicomSetClientVerification());

        },

         OnFileExists: (string fileExistingError) =>
         {
             // An existing server copy still syncs: the same payload, built from the cached
             // record, is sent just as on success.
             Tester.Log("SCENE ALREADY UPLOADED", "white");
             if (NetworkManager.Instance.DicomRestorePending)
                 return;

             Dictionary<string, object> dataRES = new Dictionary<string, object>()
                {
                    { "FileName", assetFile._Name},
                    { "UniqueHash", _UploadedScenes[assetFile._Name].unique_hash},
                    { "Order", NetworkManager.IncStateCounter()},
                };
             NetworkManager.OnModeAction?.Invoke(9300, dataRES, null);

             CoroutineInvoker.Instance.StartCoroutine(DICOMLoader.DicomSetClientVerification());
             
         },

        OnError: (string uploadingError) =>
        {
            // Sync errors are only logged. Nothing is sent and no verification starts.
            Tester.Log("DICOM SCENE SYNC ERROR " + uploadingError, "white");
        }
    );
    }




    //HANDLE FILE SAVES
    private async void SaveSceneToDisk(string nameToSave, VolumeDatasetMetaData metadata, Action onComplete, bool isRestore = false)
    {
        // Copies the live transfer function, volume pose and scale, parent position, scale
        // modifier and main camera pose into the shared preset. These reads touch Unity objects,
        // so they happen here on the calling thread before Task.Run.
        DICOMInfoHolder._GlobalInfo._VolumePreset._TransferFunction = DICOMInfoHolder._Volume.transferFunction;
        DICOMInfoHolder._GlobalInfo._VolumePreset._Position = DICOMInfoHolder._VolumeObject.transform.localPosition;
        DICOMInfoHolder._GlobalInfo._VolumePreset._ParentPosition = DICOMInfoHolder.gameObject.transform.localPosition;
        DICOMInfoHolder._GlobalInfo._VolumePreset._Rotation = DICOMInfoHolder._VolumeObject.transform.localRotation;
        DICOMInfoHolder._GlobalInfo._VolumePreset._Scale = DICOMInfoHolder._VolumeObject.transform.localScale;
        DICOMInfoHolder._GlobalInfo._VolumePreset._ScaleModifier = DICOMInfoHolder.GetScaleModifier();
        DICOMInfoHolder._GlobalInfo._VolumePreset._CameraPositionPC = Camera.main.transform.localPosition;
        DICOMInfoHolder._GlobalInfo._VolumePreset._CameraRotationPC = Camera.main.transform.localRotation;
        if (AppManager.Instance._IsVR)
        {
            // In VR only, tool data is serialized into the scene. UploadResScene clears it again
            // after saving a restore scene.
            DICOMInfoHolder._GlobalInfo._VolumeScene._SceneTools = DICOMModuleManager.Instance.DICOMToolsManager.SaveToolData();
            Tester.Log("TOOL DATA: " + DICOMInfoHolder._GlobalInfo._VolumeScene._SceneTools, "white");
        }
        // The scene name goes into the shared info. UploadDICOMScene later compares uploaded names
        // against this value.
        DICOMInfoHolder._GlobalInfo._VolumeScene._SceneName = nameToSave;

        Tester.Log("DATASET SIZE " + DICOMInfoHolder._GlobalInfo._VolumeScene._VolumeDataset.Data.Length, "green");
        // Zipping and writing run on the thread pool. The type is chosen as in
        // DeleteSceneFromServer, and the stored bytes are the zipped JSON that Unzip_CR later
        // reads back.
        await Task.Run(() =>
        {
            AppManager.Instance._UserAssetsManager.AddLocalAssetFile(out AssetFile localFile, nameToSave, isRestore ? AppManager.Instance._IsVR ? "dicom_restore_sceneVR" : "dicom_restore_scene" : AppManager.Instance._IsVR ? "dicom_sceneVR" : "dicom_scene", HelperFunctions.Zip(JsonUtility.ToJson(DICOMInfoHolder._GlobalInfo._VolumeScene))

                , JsonUtility.ToJson(metadata)
                );
        });

        // Runs only after the awaited write, so callers can rely on the file being on disk.
        onComplete?.Invoke();
    }

    private async void SavePresetToDisk(string nameToSave, VolumeDatasetMetaData metadata, Action onComplete)
    {
        // When DICOM data is not initialized, a new transfer function from
        // TransferFunctionDatabase is stored instead of the volume's.
        if (!DICOMInfoHolder._DICOMInitialized)
        {
            DICOMInfoHolder._GlobalInfo._VolumePreset._TransferFunction = TransferFunctionDatabase.CreateTransferFunction();
        }
        else
        {
            DICOMInfoHolder._GlobalInfo._VolumePreset._TransferFunction = DICOMInfoHolder._Volume.transferFunction;
        }
        DICOMInfoHolder._GlobalInfo._VolumePreset._Position = DICOMInfoHolder._VolumeObject.transform.localPosition;
        DICOMInfoHolder._GlobalInfo._VolumePreset._ParentPosition = DICOMInfoHolder.gameObject.transform.localPosition;
        DICOMInfoHolder._GlobalInfo._VolumePreset._Rotation = DICOMInfoHolder._VolumeObject.transform.localRotation;
        DICOMInfoHolder._GlobalInfo._VolumePreset._Scale = DICOMInfoHolder._VolumeObject.transform.localScale;
        DICOMInfoHolder._GlobalInfo._VolumePreset._ScaleModifier = DICOMInfoHolder.GetScaleModifier();
        DICOMInfoHolder._GlobalInfo._VolumePreset._CameraPositionPC = Camera.main.transform.localPosition;
        DICOMInfoHolder._GlobalInfo._VolumePreset._CameraRotationPC = Camera.main.transform.localRotation;

        await Task.Run(() =>
        {
            // Preset JSON is stored without zipping, which is why UnpackLocalPresetFile parses the
            // file string directly.
            AppManager.Instance._UserAssetsManager.AddLocalAssetFile(out AssetFile localFile, nameToSave, "dicom_preset", JsonUtility.ToJson(DICOMInfoHolder._GlobalInfo._VolumePreset), JsonUtility.ToJson(metadata));
        });

        onComplete?.Invoke();
    }

    private void UnpackLocalSceneFile(string scenePath, byte[] NetScene = null, Action onComplete = null)
    {
        DICOMInformation localInfo = new DICOMInformation();

        // Reset so that a buffer left from an earlier load cannot be picked up if a step leaves
        // its field unset.
        _zippedSceneBytes = null;
        _txtSceneData = null;
        _unzippedSceneData = null;


        TaskInvoker.RunAsSequencialTasks(new Action[]
        {
            () => {

                // Received bytes take priority over the path, and the file read is skipped.
                if (NetScene != null)
                {
                    _zippedSceneBytes = NetScene;
                    return;
                }

                // A missing file leaves _zippedSceneBytes null, and the MemoryStream in Unzip_CR
                // then throws ArgumentNullException.
                ReadBytes_CR(scenePath);
            },
            () => {
                Unzip_CR(_zippedSceneBytes);
            },
            () => {
                ParseJson();

            }
        }, () =>
        {
            localInfo._VolumeScene = _unzippedSceneData;

            Tester.Log(localInfo._VolumeScene._SceneTools, "white");
            // The name comes from the path's last segment, so "scenes/scan1" becomes "scan1". For
            // network loads scenePath is "", GetFileName returns "", and the name is empty on
            // either branch.
            if (scenePath != null && Path.GetFileName(scenePath) != null)
            {
                localInfo._VolumeScene._SceneName = Path.GetFileName(scenePath);
                TesterLogger.Log(Path.GetFileName(scenePath), "white");
            }
            else
            {
                localInfo._VolumeScene._SceneName = "";
            }

            // The parsed dataset is passed to the loader together with the info that wraps it.
            DICOMLoader.LoadSavedScene(localInfo._VolumeScene._VolumeDataset, localInfo);

            onComplete?.Invoke();
        });
    }

    public void LoadPresetFile(AssetFile presetAssetFile)
    {
        DICOMInformation localInfo = new DICOMInformation();
        // Parsing runs as a task. LoadSavedPreset runs in the completion callback, reading the
        // localInfo the task filled.
        TaskInvoker.RunAsTask(()=> {
            UnpackLocalPresetFile(presetAssetFile, localInfo);
        }, ()=> {
            DICOMLoader.LoadSavedPreset(localInfo);
        });
    }

    private void UnpackLocalPresetFile(AssetFile presetAssetFile, DICOMInformation localInfo)
    {
        // The preset comes straight from the plain JSON string of the asset file.
        localInfo._VolumePreset = JsonUtility.FromJson<DICOMVolumePreset>(presetAssetFile.GetFileString());
    }
    [Obsolete]
    public void DeleteFile(string pathToDelete)
    {
        File.Delete(pathToDelete);
    }

    IEnumerator InitializeSceneFiles()
    {
#pragma warning disable 618

        foreach (FileData fileData in AppManager.Instance._UserAssetsManager.EnumarateCloudFilesByType(AppManager.Instance._IsVR ? "dicom_sceneVR" : "dicom_scene"))
        {
            _UploadedScenes.Add(fileData.name, fileData);
        }
        // Load Local Scenes
        foreach (AssetFile localAssetFile in AppManager.Instance._UserAssetsManager.EnumarateLocalFilesByType(AppManager.Instance._IsVR ? "dicom_sceneVR" : "dicom_scene"))

        {
            // Local scenes enter the library with a null button and thumbnail.
            AddSceneToLibrary(localAssetFile, null);
        }
        //INITIALIZATION END
        yield return null;
    }
    IEnumerator InitializePresetFiles()
    {
        Tester.Log("DICOM RESTORE REG: " + PlayerRegistry.GetDicomRestoreScene(), "white");

        // On first run the registry is empty, so an 8-character random name is generated. '/' and
        // '.' are replaced so it stays a single file name with no path separator or extension dot,
        // then it is stored.
        if (PlayerRegistry.GetDicomRestoreScene() == "")
        {
            _UploadedRestoreSceneName = Cryptor.GetRandomString(8);
            _UploadedRestoreSceneName = _UploadedRestoreSceneName.Replace('/', 'a');
            _UploadedRestoreSceneName = _UploadedRestoreSceneName.Replace('.', 'b');
            PlayerRegistry.SetDicomRestoreScene(_UploadedRestoreSceneName);
            Tester.Log("DICOM RESTORE REG: " + PlayerRegistry.GetDicomRestoreScene(), "white");
        }
        // Read back from the registry so both branches continue with the stored value.
        _UploadedRestoreSceneName = PlayerRegistry.GetDicomRestoreScene();
#pragma warning restore 618

        foreach (FileData fileData in AppManager.Instance._UserAssetsManager.EnumarateCloudFilesByType("dicom_preset"))
        {
            _UploadedPresets.Add(fileData.name, fileData);
        }

        foreach (AssetFile localAssetFile in AppManager.Instance._UserAssetsManager.EnumarateLocalFilesByType("dicom_preset"))
        {
            AddPresetToLibrary(localAssetFile, null);
        }
        //INITIALIZATION END
        yield return null;
    }

    void ReadBytes_CR(string path)
    {
        // Reads only when the file exists. Otherwise the buffer keeps its reset value of null.
        if (File.Exists(path))
            _zippedSceneBytes = File.ReadAllBytes(path);
    }
    void Unzip_CR(byte[] compressed)
    {
        // Decompresses the whole GZip stream and decodes it as UTF-8 text into _txtSceneData.
        using (MemoryStream memoryStream = new MemoryStream(compressed))
        {
            using (System.IO.Compression.GZipStream gZipStream = new System.IO.Compression.GZipStream(memoryStream, System.IO.Compression.CompressionMode.Decompress))
            {
                using (StreamReader reader = new StreamReader(gZipStream, System.Text.Encoding.UTF8))
                {
                    _txtSceneData = reader.ReadToEnd();
                }
            }
        }
    }
    void ParseJson()
    {
        _unzippedSceneData = new DICOMVolumeScene();
        // FromJsonOverwrite fills a freshly made object, so fields absent from the JSON keep their
        // defaults.
        JsonUtility.FromJsonOverwrite(_txtSceneData, _unzippedSceneData);
    }

    #region IFEATURE

    public IEnumerator InitializeFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
    {
        // The savers read this cached reference, so it must be set before any save.
        DICOMInfoHolder = DICOMModuleManager.Instance.DICOMInfoHolder;

        // Fresh dictionaries discard records from an earlier initialization, since the init loops
        // add with Dictionary.Add.
        _UploadedScenes = new Dictionary<string, FileData>();
        _UploadedPresets = new Dictionary<string, FileData>();

        // Scene init runs first, then preset init. Preset init also settles the restore scene name
        // that DestroyFeature reads.
        yield return CoroutineInvoker.Instance.StartCoroutine(InitializeSceneFiles());
        yield return CoroutineInvoker.Instance.StartCoroutine(InitializePresetFiles());
        
    }

    public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
    {
        // The restore copy is deleted from the server only if it is still cached under its name.
        // The delete runs in the background, and its outcome is only logged.
        if (_UploadedScenes.ContainsKey(_UploadedRestoreSceneName))
        {
            DeleteSceneFromServer(_UploadedRestoreSceneName, () => { Tester.Log("DELETING RESTORE SCENE FROM SERVER", "white"); }, (string error) => { Tester.Log("DELETING FAILED", "white"); }, true);
        }
        _LocalDICOMScenes.Clear();
        _LocalDICOMPresets.Clear();

        // Only the references are cleared. The button GameObjects are not destroyed here.
        _LoadedSceneButtons.Clear();
        _LoadedPresetButtons.Clear();

        // Dropping the singleton makes the next Instance access build a new manager.
        instance = null;
        yield return null;
    }

    #endregion

}
