/*
 * Keeps the app's library of volume datasets: built-in entries loaded by Addressables label, files
 * saved on the device, and files uploaded to the cloud, each with its own collection keyed by
 * name. Local save writes the volume's dataset as compressed JSON, and the cloud methods pass
 * AssetFile bytes through the user assets manager and keep _UploadedFiles in step with the server.
 * The three load methods share private fields and run as sequential tasks: read bytes, unzip,
 * parse, then hand the VolumeDataset to DICOMLoader. InitializeFeature must run before use, and
 * DestroyFeature releases the Addressables handles and drops the singleton.
 */
using LanteMex;
using LanteMex.Scheduling.Coroutines;
using LanteMex.Scheduling.Tasks;
using LanteMex.Utilities.Web;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityVolumeRendering;

public class DICOMLibraryManager : IFeature
{
    private static DICOMLibraryManager instance;

    /// <summary>
    /// Lazily creates the single instance; with the private constructor, this getter is the only
    /// way to get one.
    /// </summary>
    public static DICOMLibraryManager Instance
    {
        get
        {
            if (instance == null)
                instance = new DICOMLibraryManager();

            return instance;
        }
    }

    private DICOMLibraryManager() { }

    public List<TextAsset> _DefaultDICOMFiles = new List<TextAsset>();
    /// <summary>
    /// Filled from local storage at start-up and by AddDICOMToLibrary; DeleteDICOMFile removes from
    /// it.
    /// </summary>
    public List<AssetFile> _LocalDICOMFiles  = new List<AssetFile>();
    /// <summary>
    /// Keyed by the cloud file name; because entries are added with Dictionary.Add, a name already
    /// present throws ArgumentException.
    /// </summary>
    public Dictionary<string, FileData> _UploadedFiles = new Dictionary<string,FileData>();

    public Func<Transform> GetDICOMButtonsContainer;

    /// <summary>
    /// Button and thumbnail entries share the dataset name as key; replacing one destroys the old
    /// object first.
    /// </summary>
    public Dictionary<string, GameObject> _LoadedDICOMButtons = new Dictionary<string, GameObject>();
    public Dictionary<string, Texture2D> _LoadedDICOMThumbnails = new Dictionary<string, Texture2D>();
    public Dictionary<string, Texture2D> _DefaultDICOMThumbnails = new Dictionary<string, Texture2D>();

    private bool DEV_MODE = true;

    /// <summary>
    /// Saves an unsaved volume to disk on a background task, keyed by dataset name. A volume counts
    /// as saved when _LoadedDICOMButtons already has its name. If info is null and volume is null,
    /// OnComplete is not invoked at all.
    /// </summary>
    public IEnumerator UpdateValues(VolumeRenderedObject volume, DICOMInformation info = null, Action OnComplete = null)
    {
        if(info == null)
        {
            if(volume != null)
            {
                if(!_LoadedDICOMButtons.ContainsKey(volume._GlobalDataset.DatasetName))
                {
                    LoadingUIManager.Instance.OpenLoadingScreen(false, "", "");
                    // The write runs as a task; the continuation reloads the stored AssetFile and
                    // tells other players only when it is the dataset held by the DICOM info
                    // holder.
                    TaskInvoker.RunAsTask(() => WriteDICOMToDisk(volume),()=> 
                    {
                        AssetFile file = AppManager.Instance._UserAssetsManager.GetLocalAssetFile(volume._GlobalDataset.DatasetName, "dicom_file");
                        if(file._Name == DICOMModuleManager.Instance.DICOMInfoHolder._Volume._GlobalDataset.DatasetName)
                        {
                            DicomNetCoordinator.UpdatePlayerLoadedDicom(file);
                        }
                        OnComplete?.Invoke();
                    });
                }
                else
                {
                    OnComplete?.Invoke();
                }
            }
        }
        else
        {
            OnComplete?.Invoke();
        }
        yield return null;
    }

    /// <summary>
    /// While DEV_MODE is true this returns false for every name, so no entry is treated as
    /// built-in.
    /// </summary>
    public bool IsDefaultDICOMFile(string nameToCheck)
    {
        if(DEV_MODE)
        {
            return false;
        }
        return _DefaultDICOMThumbnails.ContainsKey(nameToCheck);
    }

    #region Writing_Dicom
    private void WriteDICOMToDisk(VolumeRenderedObject volume)
    {
        AssetFile assetFile;
        // The dataset JSON is zipped and the metadata JSON stored beside it under the "dicom_file"
        // type; the bool result picks the log line.
        if(AppManager.Instance._UserAssetsManager.AddLocalAssetFile(out assetFile, volume._GlobalDataset.DatasetName, "dicom_file", HelperFunctions.Zip(JsonUtility.ToJson(volume._GlobalDataset)), JsonUtility.ToJson(volume._GlobalMetadata), null))
        {
            Tester.Log("WRITING DICOM", "white");
        }
        else
        {
            Tester.Error("WHAT JUST HAPPENED", "red");
        }
    }
    #endregion

    #region Uploading_To_Cloud
    /// <summary>
    /// isUploadingDFile is set before the request and cleared in each of the three callbacks, so it
    /// stays true until the server answers.
    /// </summary>
    public void UploadDICOMFile(AssetFile assetFile, Action OnComplete, Action<string> OnFileExists, Action<string> OnError)
    {
        TesterLogger.Log("UPLOAD FILE", "white");
        isUploadingDFile = true;
        PostFileForm postForm = new PostFileForm(assetFile.GetFileBytes(), assetFile._Name, assetFile.GetMetaDataBytes(), "dicom_file");
        CoroutineInvoker.Instance.StartCoroutine(AppManager.Instance._UserAssetsManager.AddCloudFile(postForm, 
            (FileData uploadedData)=> {

                // Adding before the network update means a later OverwriteAndUploadDICOMFile or
                // DeleteFileFromServer can find this entry by name.
                _UploadedFiles.Add(uploadedData.name, uploadedData);
                if (assetFile._Name == DICOMModuleManager.Instance.DICOMInfoHolder._Volume._GlobalDataset.DatasetName)
                {
                    DicomNetCoordinator.UpdatePlayerLoadedDicom(assetFile);
                }

                OnComplete?.Invoke();
                isUploadingDFile = false;
            }, 
            (string errorUploading)=> { 
                OnError?.Invoke(errorUploading);
                isUploadingDFile = false;
            }, 
            (string errorExisting, FileData filedata)=> { 
                OnFileExists?.Invoke(errorExisting);
                isUploadingDFile = false;
            }, null));
    }

    /// <summary>
    /// Returns at once unless this client is the true master; unlike UploadDICOMFile it does not
    /// touch isUploadingDFile or update player properties.
    /// </summary>
    public void UploadTempDICOMFile(AssetFile assetFile, Action OnComplete, Action<string> OnFileExists, Action<string> OnError)
    {
        if(!NetworkManager.isTrueMaster)
        {
            return;
        }
        PostFileForm postForm = new PostFileForm(assetFile.GetFileBytes(), assetFile._Name, assetFile.GetMetaDataBytes(), "dicom_file");
        CoroutineInvoker.Instance.StartCoroutine(AppManager.Instance._UserAssetsManager.AddTempCloudFile(postForm,
            (FileData uploadedData) => {

                _UploadedFiles.Add(uploadedData.name, uploadedData);
                OnComplete?.Invoke();
            },
            (string errorUploading) => {
                OnError?.Invoke(errorUploading);
            },
            (string errorExisting) => {
                OnFileExists?.Invoke(errorExisting);
            }, null));
    }


    public void DownloadDICOM(string hash, Action<AssetFile> OnComplete = null, Action<ResultGetFileData> OnFileExists = null, Action<string> OnError = null)
    {
        // OnError is passed for both error slots of DownloadFileFromHash, so either failure
        // reaches the same callback.
        AppManager.Instance._UserAssetsManager.DownloadFileFromHash(hash, OnComplete, OnFileExists, OnError, OnError);
    }

    /// <summary>
    /// Streams the file and forwards only the main file bytes to OnCompleteFile; the metadata and
    /// resource bytes stay in locals, and OnError is the only other callback used.
    /// </summary>
    public void DownloadNetDICOM(string hash, Action<byte[]> OnCompleteFile = null, Action<string> OnComplete = null, Action<byte[]> OnThumbnailDownloaded = null, Action<string> OnError = null)
    {
        byte[] FileBytes = null;
        byte[] MetaDataDbytes = null;
        byte[] ResourceBytes = null;
        AppManager.Instance._UserAssetsManager.StreamFileFromHash(hash, (byte[] filebytes, byte[] metabytes, byte[] resourcebytes) =>
        {
            FileBytes = filebytes;
            MetaDataDbytes = metabytes;
            ResourceBytes = resourcebytes;
            OnCompleteFile?.Invoke(FileBytes);
        }, null, null, (string a)=>
        {
            OnError?.Invoke(a);
        });
    }

    public void DownloadThumbnail(FileData fileData, Action<byte[]> OnComplete, Action<string> OnError = null)
    {
        AppManager.Instance._UserAssetsManager.DownloadFileMetaData(fileData, OnComplete, OnError, null, "https://files.example/files/shared_files/");
    }

    /// <summary>
    /// Deletes the cloud copy first, then re-uploads; removing the _UploadedFiles entry in between
    /// is what lets UploadDICOMFile add the same name again without throwing.
    /// </summary>
    public void OverwriteAndUploadDICOMFile(AssetFile assetFile, Action OnComplete, Action<string> OnError)
    {
        CoroutineInvoker.Instance.StartCoroutine(AppManager.Instance._UserAssetsManager.DeleteCloudFile(assetFile._Name, "dicom_file",
            () =>
            {
                // If the deleted file is the one this player has loaded (matched by unique hash
                // against the "LoadedDicom" custom property), the loaded and room properties are
                // cleared.
                if(_UploadedFiles.ContainsKey(assetFile._Name) && _UploadedFiles[assetFile._Name].unique_hash == (string)PhotonNetwork.player.CustomProperties["LoadedDicom"])
                {
                    NetworkManager.UpdateDicomLoadedProperties("");
                    NetworkManager.UpdateDicomRoomCurrentProperties("");
                }
                if(_UploadedFiles.ContainsKey(assetFile._Name))
                {
                    _UploadedFiles.Remove(assetFile._Name);
                }
                UploadDICOMFile(assetFile, () =>
                {
                    OnComplete.Invoke();
                }, (string fileExisting) =>
                {
                }, OnError);
            }, OnError, null));
    }

    /// <summary>
    /// Same cleanup as the overwrite path, without re-uploading; Dictionary.Remove on a missing
    /// name returns false, so an unknown file still completes.
    /// </summary>
    public void DeleteFileFromServer(string fileName, Action onComplete, Action<string> onError)
    {
        CoroutineInvoker.Instance.StartCoroutine(AppManager.Instance._UserAssetsManager.DeleteCloudFile(fileName, "dicom_file",
            () =>
            {
                if(_UploadedFiles.ContainsKey(fileName) && _UploadedFiles[fileName].unique_hash == (string)PhotonNetwork.player.CustomProperties["LoadedDicom"])
                {
                    NetworkManager.UpdateDicomLoadedProperties("");
                    NetworkManager.UpdateDicomRoomCurrentProperties("");
                }
                _UploadedFiles.Remove(fileName);
                onComplete?.Invoke();
            }, onError, null));
    }

    #endregion

    #region Load_DicomFiles
    /// <summary>
    /// All three loaders reset the shared fields and chain steps that read what the previous step
    /// wrote, so only one load should run at a time. A missing path leaves _zippedDICOMbytes null,
    /// which the MemoryStream constructor in Unzip_CR rejects with ArgumentNullException.
    /// </summary>
    public void LoadDICOMFile(string datasetPath, Action OnComplete = null)
    {
        isLoadingDFile = true;
        _zippedDICOMbytes = null;
        _txtDICOMDataset = null;
        _unzippedDICOMDataset = null;
        TaskInvoker.RunAsSequencialTasks(new Action[]
        {
            ()=>ReadBytes_CR(datasetPath),
            ()=> Unzip_CR(_zippedDICOMbytes),
            ()=> ParseJson()
        }, () =>
        {
            DICOMLoader.LoadSavedDICOM(_unzippedDICOMDataset);
            OnComplete?.Invoke();
        });
    }

    /// <summary>
    /// Same pipeline as LoadDICOMFile minus the disk read: the received bytes are taken as already
    /// compressed.
    /// </summary>
    public void LoadDICOMNetFile(byte[] NetFile, Action OnComplete = null)
    {
        isLoadingDFile = true;
        _zippedDICOMbytes = null;
        _txtDICOMDataset = null;
        _unzippedDICOMDataset = null;
        _zippedDICOMbytes = NetFile;
        TaskInvoker.RunAsSequencialTasks(new Action[]
        {
            ()=> Unzip_CR(_zippedDICOMbytes),
            ()=> ParseJson()
        }, () =>
        {
            DICOMLoader.LoadSavedDICOM(_unzippedDICOMDataset);
            OnComplete?.Invoke();
        });
    }

    /// <summary>
    /// Used for built-in entries; unlike the other loaders it takes no completion callback.
    /// </summary>
    public void LoadDefaultDICOMFile(byte[] zippedBytes)
    {
        isLoadingDFile = true;
        _zippedDICOMbytes = zippedBytes;
        _txtDICOMDataset = null;
        _unzippedDICOMDataset = null;
        TaskInvoker.RunAsSequencialTasks(new Action[]
        {
            ()=> Unzip_CR(_zippedDICOMbytes),
            ()=> ParseJson()
        }, () =>
        {
            DICOMLoader.LoadSavedDICOM(_unzippedDICOMDataset);
        });
    }

    /// <summary>
    /// The GetLocalAssetFile lookup must run before DeleteLocalAssetFile, or the list entry could
    /// not be found. The button and thumbnail are only removed from the dictionaries, not
    /// destroyed.
    /// </summary>
    public void DeleteDICOMFile(string fileName)
    {
        _LocalDICOMFiles.Remove(AppManager.Instance._UserAssetsManager.GetLocalAssetFile(fileName, "dicom_file"));
        AppManager.Instance._UserAssetsManager.DeleteLocalAssetFile(fileName, "dicom_file");
        _LoadedDICOMButtons.Remove(fileName);
        _LoadedDICOMThumbnails.Remove(fileName);
    }

    /// <summary>
    /// Called with no button or thumbnail at start-up, which stores null values that a later call
    /// with real objects replaces.
    /// </summary>
    public void AddDICOMToLibrary(AssetFile localAssetFile, GameObject button = null, Texture2D thumbnail = null)
    {
        AddDICOMButton(localAssetFile._Name, button);

        AddDICOMThumbnail(localAssetFile._Name, thumbnail);

        _LocalDICOMFiles.Add(localAssetFile);
    }

    /// <summary>
    /// Replaces any earlier thumbnail for the name, destroying the old texture so it is not left
    /// alive.
    /// </summary>
    void AddDefaultDICOM(string name, Texture2D thumbnail = null)
    {
        if(_DefaultDICOMThumbnails.ContainsKey(name))
        {
            GameObject.Destroy(_DefaultDICOMThumbnails[name]);
            _DefaultDICOMThumbnails.Remove(name);
        }
        _DefaultDICOMThumbnails.Add(name, thumbnail);
    }

    void AddDICOMButton(string name, GameObject button)
    {
        if (_LoadedDICOMButtons.ContainsKey(name))
        {
            GameObject.Destroy(_LoadedDICOMButtons[name]);
            _LoadedDICOMButtons.Remove(name);
        }
        _LoadedDICOMButtons.Add(name, button);
    }

    void AddDICOMThumbnail(string name, Texture2D thumbnail)
    {
        if (_LoadedDICOMThumbnails.ContainsKey(name))
        {
            GameObject.Destroy(_LoadedDICOMThumbnails[name]);
            _LoadedDICOMThumbnails.Remove(name);
        }
        _LoadedDICOMThumbnails.Add(name, thumbnail);
    }
    #endregion



    #region Dicom_Loading
    private byte[] _zippedDICOMbytes;
    private string _txtDICOMDataset;
    private VolumeDataset _unzippedDICOMDataset;
    public static bool isLoadingDFile;
    public static bool isUploadingDFile = false;

    #region Coroutines
    /// <summary>
    /// Without a file at the path the method does nothing, leaving the field as LoadDICOMFile reset
    /// it.
    /// </summary>
    private void ReadBytes_CR(string path)
    {
        if (File.Exists(path))
        {
            _zippedDICOMbytes = File.ReadAllBytes(path);
        }
    }

    /// <summary>
    /// Expects GZip-compressed UTF-8 text, which it reads whole into _txtDICOMDataset for
    /// ParseJson.
    /// </summary>
    private void Unzip_CR(byte[] compressed)
    {
        using (MemoryStream streamCompressed = new MemoryStream(compressed))
        {
            using (GZipStream streamDecompressed = new GZipStream(streamCompressed, CompressionMode.Decompress))
            {
                using (StreamReader reader = new StreamReader(streamDecompressed, Encoding.UTF8))
                {
                    string result = reader.ReadToEnd();
                    _txtDICOMDataset = result;
                }
            }
        }
    }

    /// <summary>
    /// Reads the text Unzip_CR left; the parsed dataset is what the loaders' completion step passes
    /// to DICOMLoader.
    /// </summary>
    private void ParseJson()
    {
        _unzippedDICOMDataset = JsonConvert.DeserializeObject<VolumeDataset>(_txtDICOMDataset);
    }
    #endregion
    #endregion



    #region Initializations

    /// <summary>
    /// Kept so DestroyFeature can release the loaded assets.
    /// </summary>
    private List<AsyncOperationHandle<TextAsset>> _dicomTextHandles = new List<AsyncOperationHandle<TextAsset>>();
    /// <summary>
    /// Seeds _UploadedFiles from the cloud listing; a repeated name, or running this twice without
    /// DestroyFeature, makes Dictionary.Add throw. The callback parameters are not used.
    /// </summary>
    public IEnumerator InitializeFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
    {
        foreach (FileData file in AppManager.Instance._UserAssetsManager.EnumarateCloudFilesByType("dicom_file"))
        {
            _UploadedFiles.Add(file.name, file);
        }
        yield return CoroutineInvoker.Instance.StartCoroutine(InitializeDICOMFiles());
    }
    public IEnumerator InitializeDICOMFiles(Action onComplete = null, Action onSuccess = null, Action onError = null)
    {
        _zippedDICOMbytes = null;

        // Built-in entries are registered before local files, so both collections are filled when
        // the loop below ends.
        yield return InitializeDefaultDICOMFiles();

        foreach (AssetFile assetFile in AppManager.Instance._UserAssetsManager.EnumarateLocalFilesByType("dicom_file"))
        {
            AddDICOMToLibrary(assetFile);
        }
        yield return null;
    }
    private IEnumerator InitializeDefaultDICOMFiles()
    {
        yield return LoadAddressablesRemote.LoadAssetsByLabels<TextAsset>(new List<string> {"DefaultDICOMThumbnails"}, (handles)=> 
        {
            // One label was requested, so index 0 holds its handles.
            _dicomTextHandles = handles[0];
            foreach (AsyncOperationHandle<TextAsset> handle in _dicomTextHandles)
            {
                _DefaultDICOMFiles.Add(handle.Result);
            }
        }, null);

        foreach (TextAsset textA in _DefaultDICOMFiles)
        {
            // The name is cut at the first dot, so "sample.scan.txt" becomes "sample";
            // IsDefaultDICOMFile checks names in this form.
            AddDefaultDICOM(textA.name.Split('.')[0]);
        }
        yield return null;
    }
    #endregion

    #region Destructions
    /// <summary>
    /// Releases each Addressables handle, then empties the collections. Setting instance to null
    /// makes the next Instance access build a new manager, so _UploadedFiles and
    /// _LoadedDICOMThumbnails, which are not cleared here, stay with the old object.
    /// </summary>
    public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
    {
        foreach (AsyncOperationHandle<TextAsset> handle in _dicomTextHandles)
        {
            Addressables.Release(handle);
        }
        _dicomTextHandles.Clear();

        _DefaultDICOMThumbnails.Clear();
        _DefaultDICOMFiles.Clear();
        _LoadedDICOMButtons.Clear();

        _LocalDICOMFiles.Clear();
        instance = null;

        yield return null;
    }
    #endregion
}
