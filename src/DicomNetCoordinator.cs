/*
 * Keeps every player in a Photon room on the same DICOM file or scene. The room's current hash is
 * compared with each player's loaded hash, and lagging players are sent what they need. On the
 * master, UpdatePlayerLoadedDicom or DicomRestore resolves or uploads a file and publishes its
 * hash. DicomNetCheckSync then rebuilds PlayersToBeSynced, DicomNetPerformSync sends each listed
 * player action 9000 or 9300, and DicomNetFinalizeSyncEnum later sends that player a 9100 preset
 * and drops them from the list. The static fields are shared by all calls. The two loading flags
 * make client downloads run one at a time.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Languages;
using LanteMex;
using LanteMex.Scheduling.Coroutines;
using UnityEngine;
using UnityEngine.UI;
using UnityVolumeRendering;

public class DicomNetCoordinator : MonoBehaviour
{
    /// <summary>
    /// Pending players keyed by UserId. DicomNetCheckSync rebuilds it, DicomNetPerformSync reads
    /// it, and DicomNetFinalizeSyncEnum removes each entry once its preset is sent.
    /// </summary>
    static Dictionary<string, PhotonPlayer> PlayersToBeSynced = new Dictionary<string, PhotonPlayer>();

    /// <summary>
    /// Decides whether DicomNetPerformSync sends 9300 (scene) or 9000 (file). It keeps its value
    /// between calls, so the last file type chosen by UpdatePlayerLoadedDicom or the restore
    /// callback is what a later sync uses.
    /// </summary>
    static bool isScene = false;
    /// <summary>
    /// Set while a host file or scene is downloading and loading. It is cleared on load completion
    /// or download error. Both client coroutines wait until both flags are false, so only one host
    /// load runs at a time.
    /// </summary>
    static bool isLoadingHostsFile = false;
    static bool isLoadingHostsScene = false;

    //User wants to upload DICOM file or SCENE file
    public static void UpdatePlayerLoadedDicom(AssetFile file)
    {
        string UniqueHash = "";

        Tester.Log(DICOMModuleManager.Instance.DICOMInfoHolder._Volume._GlobalDataset.DatasetName);

        // The file type has to be known first, because it picks which uploaded dictionary is
        // searched and which action ID is sent later.
        isScene = CheckFileType(file);

        // Looks the file up by name in the uploaded scenes or uploaded files. A hit reuses the
        // stored server hash and skips the upload.
        if ((isScene && DICOMModuleManager.Instance.DICOMScenesManager._UploadedScenes.ContainsKey(file._Name)) || (!isScene && DICOMModuleManager.Instance.DICOMLibraryManager._UploadedFiles.ContainsKey(file._Name)))
        {
            TesterLogger.Log("HASH FOUND");

            UniqueHash = isScene ? DICOMModuleManager.Instance.DICOMScenesManager._UploadedScenes[file._Name].unique_hash : DICOMModuleManager.Instance.DICOMLibraryManager._UploadedFiles[file._Name].unique_hash;
        }
        else 
        { 
        
            // Only the true master of a room uploads a file the server does not yet have. Any
            // other caller takes the else branch and publishes an empty hash.
            if (PhotonNetwork.inRoom && NetworkManager.isTrueMaster)
            {
                TesterLogger.Log("NO HASH FOUND, UPLOADING FILE");

                // Turns every other player's sync icon red, since none of them can have a file
                // that is only now being uploaded.
                foreach (var player in PhotonNetwork.playerList)
                    if (player != PhotonNetwork.player)
                        ForceClientColor(UnityEngine.Color.red, player);

                // All three upload callbacks close this loading screen. The existing-file callback
                // closes it silently, and only the error callback shows a dialogue with the
                // translated error id.
                LoadingUIManager.Instance.OpenLoadingScreen(false, "", LanguagesController.Instance.ReturnTranslationofId("MM0342"));
                if (isScene)
                {
                    DICOMModuleManager.Instance.DICOMScenesManager.UploadDICOMScene(file,
                        OnComplete: () =>
                            {
                                LoadingUIManager.Instance.CloseLoadingScreen();
                            },
                        (string existingFileError) =>
                        {
                            LoadingUIManager.Instance.CloseLoadingScreen();
                        },
                        OnError: (string uploadingError) =>
                        {
                            LoadingUIManager.Instance.CloseLoadingScreen();
                            DialogueUIManager.Instance.OpenOkDialogue(LanguagesController.Instance.ReturnTranslationofId(uploadingError));
                        }
                    );
                }
                else
                {
                    DICOMModuleManager.Instance.DICOMLibraryManager.UploadDICOMFile(file,
                        OnComplete: () =>
                            {
                                LoadingUIManager.Instance.CloseLoadingScreen();
                            },
                        (string fileExisting) =>
                        {
                            LoadingUIManager.Instance.CloseLoadingScreen();
                        },
                        OnError: (string OnError) =>
                        {
                            LoadingUIManager.Instance.CloseLoadingScreen();
                            DialogueUIManager.Instance.OpenOkDialogue(LanguagesController.Instance.ReturnTranslationofId(OnError));
                        }
                    );
                }
                // Returns with no hash published. The upload callbacks here only close UI, so this
                // call never updates player or room properties after an upload.
                return;
            }

            else
            {
                TesterLogger.Log("NO HASH FOUND BUT NOT REQUIRED");
                // Reset so a later DicomNetPerformSync uses the file action ID rather than a stale
                // scene ID.
                isScene = false;
                UniqueHash = "";
            }

        }

        // The caller's own LoadedDicom is set before the room's CurrentDicom, so the master
        // already matches the room when the check runs.
        NetworkManager.UpdateDicomLoadedProperties(UniqueHash);

        if (PhotonNetwork.inRoom && NetworkManager.isTrueMaster)
            UpdateRoomCurrentDicom(UniqueHash);
    }

    //User wants to sync DICOM
    public static void UpdateRoomCurrentDicom(string UniqueHash)
    {
        //Users don't necessarily sync, but allows users that are late to sync

        NetworkManager.UpdateDicomRoomCurrentProperties(UniqueHash);

        // The check has to run before the perform step, because DicomNetPerformSync iterates the
        // dictionary that DicomNetCheckSync rebuilds.
        DicomNetCheckSync();
        DicomNetPerformSync();
    }


    public static void DicomNetCheckSync()
    {
        TesterLogger.Log("DICOM SYNC CHECK");

        // A new dictionary on every check, so players who left or have since synced do not stay
        // pending.
        PlayersToBeSynced = new Dictionary<string, PhotonPlayer>();

        foreach (PhotonPlayer player in PhotonNetwork.playerList)
        {
            // The local player is skipped, so only remote players are listed or recoloured.
            if (player != PhotonNetwork.player)
            {
                TesterLogger.Log(player.CustomProperties["LoadedDicom"] + " " + PhotonNetwork.room.CustomProperties["CurrentDicom"]);

                // A missing LoadedDicom property casts to null. It counts as a mismatch unless the
                // room's CurrentDicom is also missing.
                if ((string)player.CustomProperties["LoadedDicom"] != (string)PhotonNetwork.room.CustomProperties["CurrentDicom"])
                {
                    PlayersToBeSynced.Add(player.UserId, player);
                    TesterLogger.Log("PLAYER NEEDS SYNC: " + player.NickName);
                    // Needs an ActiveUsers entry for each remote player's UserId; First throws if
                    // none matches.
                    DICOMUIManager.instance.NetworkUIManager.ActiveUsers.First(a => a.UserID == player.UserId)._ClientDicomSyncIcon.color = Color.red;
                }
                else
                {
                    TesterLogger.Log("PLAYER ALREADY HAS IT: " + player.NickName);
                    DICOMUIManager.instance.NetworkUIManager.ActiveUsers.First(a => a.UserID == player.UserId)._ClientDicomSyncIcon.color = Color.green;
                }
            }

        }
    }

    public static void DicomNetPerformSync()
    {
        // For example, after a scene upload in DicomRestore, isScene is true and each pending
        // player gets action 9300.
        int ID = isScene ? 9300 : 9000;

        foreach (var player in PlayersToBeSynced)
        {
            TesterLogger.Log("SEND HASH TO: " + player.Value.NickName);
            // A non-master stops the whole loop on the first player, so nothing is sent.
            if (!NetworkManager.isTrueMaster) break;

            // Each message carries the room's CurrentDicom rather than a parameter, together with
            // its own Order value from NetworkManager.IncStateCounter.
            Dictionary<string, object> P1 = new Dictionary<string, object>()
            { { "UniqueHash", PhotonNetwork.room.CustomProperties["CurrentDicom"] }, { "Order", NetworkManager.IncStateCounter() } };

            NetworkManager.OnModeAction?.Invoke(ID, P1, player.Value);
        }
    }

    public static void DicomNetVerifySync(string userid)
    {
        TesterLogger.Log(DICOMModuleManager.Instance.DICOMInfoHolder._VolumeObject.transform.localPosition);
        // Runs on CoroutineInvoker so that this static code can wait before snapshotting the
        // volume.
        CoroutineInvoker.Instance.StartCoroutine(DicomNetFinalizeSyncEnum(userid));
    }

    static IEnumerator DicomNetFinalizeSyncEnum(string userid)
    {
        // Waits half a second before reading the volume's transfer function and transform.
        yield return new WaitForSeconds(.5f);

        // If DICOM is not initialized, a transfer function from TransferFunctionDatabase is used;
        // otherwise the live volume's is copied into the preset.
        if (!DICOMModuleManager.Instance.DICOMInfoHolder._DICOMInitialized)
        {
            DICOMModuleManager.Instance.DICOMInfoHolder._GlobalInfo._VolumePreset._TransferFunction = TransferFunctionDatabase.CreateTransferFunction();
        }
        else
        {
            DICOMModuleManager.Instance.DICOMInfoHolder._GlobalInfo._VolumePreset._TransferFunction = DICOMModuleManager.Instance.DICOMInfoHolder._Volume.transferFunction;
        }

        // Copies the volume's local position, rotation and scale, the holder's local position and
        // the scale modifier into the preset sent below.
        DICOMModuleManager.Instance.DICOMInfoHolder._GlobalInfo._VolumePreset._Position = DICOMModuleManager.Instance.DICOMInfoHolder._VolumeObject.transform.localPosition;
        DICOMModuleManager.Instance.DICOMInfoHolder._GlobalInfo._VolumePreset._ParentPosition = DICOMModuleManager.Instance.DICOMInfoHolder.gameObject.transform.localPosition;
        DICOMModuleManager.Instance.DICOMInfoHolder._GlobalInfo._VolumePreset._Rotation = DICOMModuleManager.Instance.DICOMInfoHolder._VolumeObject.transform.localRotation;
        DICOMModuleManager.Instance.DICOMInfoHolder._GlobalInfo._VolumePreset._Scale   = DICOMModuleManager.Instance.DICOMInfoHolder._VolumeObject.transform.localScale;
        DICOMModuleManager.Instance.DICOMInfoHolder._GlobalInfo._VolumePreset._ScaleModifier = DICOMModuleManager.Instance.DICOMInfoHolder.GetScaleModifier();


        string toolData = "";
        // Tool data is saved only in VR; otherwise an empty string is sent.
        if (AppManager.Instance._IsVR)
        {
            toolData = DICOMModuleManager.Instance.DICOMToolsManager.SaveToolData();
        }


        TesterLogger.Log(DICOMModuleManager.Instance.DICOMInfoHolder._GlobalInfo._VolumePreset._Position);

        // A non-master still fills the preset above but sends nothing and leaves PlayersToBeSynced
        // unchanged.
        if (!NetworkManager.isTrueMaster) yield break;

        TesterLogger.Log("SEND DICOM SYNC PRESET");

        // First throws if no player in the room has this UserId by the time the wait ends.
        PhotonPlayer player = PhotonNetwork.playerList.First(a => a.UserId == userid);

        // The restore payload: the preset, its serialized transfer function, tool data, the volume
        // scene, slice and box visibility, IsRestorePreset true and a new Order value.
        Dictionary<string, object> P1 = new Dictionary<string, object>()
        { 
            { "DicomPreset", DICOMInfoHolder.instance._GlobalInfo._VolumePreset },
            { "DicomTF1", DICOMInfoHolder.instance._GlobalInfo._VolumePreset.serializedTransferFunction },
            { "ToolData", toolData },
            { "VolumeScene", DICOMInfoHolder.instance._GlobalInfo._VolumeScene },
            { "SliceVisible", DICOMCullingToolsManager.Instance.SliceVisible },
            { "BoxVisible", DICOMCullingToolsManager.Instance.BoxVisible },
            { "IsRestorePreset", true },
            { "Order", NetworkManager.IncStateCounter() } 
        };

        NetworkManager.OnModeAction?.Invoke(9100, P1, player);


        DICOMUIManager.instance.NetworkUIManager.ActiveUsers.First(a => a.UserID == player.UserId)._ClientDicomSyncIcon.color = Color.green;
        // Removing the player here means a later DicomNetPerformSync will not send them the hash
        // again unless a new check lists them.
        PlayersToBeSynced.Remove(player.UserId);
    }





    /// <summary>
    /// Picks one of three cases after the frame ends. If the room already has a current DICOM, it
    /// checks and resends. If nothing is loaded locally, it only checks, which refreshes the icons.
    /// Otherwise the local dataset is uploaded as a new restore scene and published.
    /// </summary>
    public static IEnumerator DicomRestore()
    {
        TesterLogger.Log("DICOM RESTORE");

        yield return new WaitForEndOfFrame();

        if ((string)PhotonNetwork.room.CustomProperties["CurrentDicom"] != "")
        {
            TesterLogger.Log("EXISTING DICOM FOR RESTORE");
            DicomNetCheckSync();
            DicomNetPerformSync();
        }

        //Master
        else if (string.IsNullOrEmpty(DICOMModuleManager.Instance.DICOMInfoHolder._Volume._GlobalDataset?.DatasetName))
        {
            TesterLogger.Log("NO DICOM FOR RESTORE");
            DicomNetCheckSync();
        }

        //Restorer
        else
        {
            // Marks the player being restored red while the restore scene uploads.
            ForceClientColor(Color.red, NetworkManager.PlayerToRestore);

            UploadNewRestoreScene((string uniquehash) => { 
                NetworkManager.UpdateDicomLoadedProperties(uniquehash); 
                // Set after the upload so the sync that follows sends the scene action 9300.
                isScene = true;
                if (PhotonNetwork.inRoom && NetworkManager.isTrueMaster)
                    UpdateRoomCurrentDicom(uniquehash);

            }, OnError: () => { TesterLogger.Log("UPLOAD RESTORE SCENE ERROR"); });

        }
        
    }

    /// <summary>
    /// Returns true only for the "dicom_sceneVR" and "dicom_scene" types; any other type is treated
    /// as a plain DICOM file.
    /// </summary>
    static bool CheckFileType(AssetFile file)
    {

        if (file._FileType == "dicom_sceneVR" || file._FileType == "dicom_scene")
            return true;

        return false;
    }

    /// <summary>
    /// Opens a loading screen and starts the restore scene upload. On success it closes the screen
    /// and passes the new hash to OnComplete. On failure it closes the screen, shows a fixed
    /// message and calls OnError if one was given.
    /// </summary>
    public static void UploadNewRestoreScene(System.Action<string> OnComplete, System.Action OnError = null) 
    {
        TesterLogger.Log("MAKE NEW DICOM SCENE");
        LoadingUIManager.Instance.OpenLoadingScreen(false, "", LanguagesController.Instance.ReturnTranslationofId("MM0342"));

        DICOMScenesManager.Instance.UploadDICOMRestoreScene(
        sceneUniqueHash =>
        {
            LoadingUIManager.Instance.CloseLoadingScreen();
            Tester.Log("RESTORE SCENE UPLOADED");
            OnComplete(sceneUniqueHash);
        },
        () => 
        { 
            LoadingUIManager.Instance.CloseLoadingScreen();            
            DialogueUIManager.Instance.OpenOkDialogue("Something Went Wrong With Upload...");
            Tester.Log("RESTORE SCENE ERROR");
            OnError?.Invoke();
        });
    }


    public static void ForceClientColor(Color clr, PhotonPlayer player)
    {
        // Needs an ActiveUsers entry for the player's UserId; First throws if none matches.
        DICOMUIManager.instance.NetworkUIManager.ActiveUsers.First(a => a.UserID == player.UserId)._ClientDicomSyncIcon.color = clr;
    }


    /// <summary>
    /// Waits for any other host load, then downloads the file by hash and loads it. LoadedDicom is
    /// updated only when loading finishes, so the master's next check sees a match only after that.
    /// </summary>
    public static IEnumerator ClientLoadDicomFile(string UniqueHash)
    {
        if (isLoadingHostsFile || isLoadingHostsScene)
        {
            TesterLogger.Log("WAIT FOR COMPLETE");
            yield return new WaitUntil(() => !isLoadingHostsFile && !isLoadingHostsScene);
            TesterLogger.Log("NOW GO");
        }


        // Opened before the hash check, so an empty hash still opens and then closes the screen.
        LoadingUIManager.Instance.OpenLoadingScreen(false, "", "");

        if (UniqueHash == "")
        {
            LoadingUIManager.Instance.CloseLoadingScreen();
            yield break;
        }

        // Raised before the download starts, so a second coroutine started meanwhile waits. It is
        // cleared on load completion or download error.
        isLoadingHostsFile = true;
        DICOMLibraryManager.Instance.DownloadNetDICOM(UniqueHash,
                (dicomfile) => {

                    LoadingUIManager.Instance.CloseLoadingScreen();
                    LoadingUIManager.Instance.OpenLoadingScreen(false, "", LanguagesController.Instance.ReturnTranslationofId("MM0340"));

                    DICOMLibraryManager.Instance.LoadDICOMNetFile(dicomfile, () =>
                    {
                        NetworkManager.UpdateDicomLoadedProperties(UniqueHash);
                        isLoadingHostsFile = false;
                    });

                },
                null,
                null,
                OnError: (a) => 
                {
                    Tester.Log(a);
                    LoadingUIManager.Instance.CloseLoadingScreen();
                    DialogueUIManager.Instance.OpenOkDialogue("MM0370");
                    isLoadingHostsFile = false;
                }
                
            );
    }


    /// <summary>
    /// Waits for other host loads, then downloads and loads a scene by hash. A client with
    /// privileges sets NetworkManager.LockNet before the download; the flag is not reset here.
    /// </summary>
    public static IEnumerator ClientLoadDicomScene(string UniqueHash)
    {
        if (isLoadingHostsFile || isLoadingHostsScene)
        {
            TesterLogger.Log("WAIT FOR COMPLETE");
            yield return new WaitUntil(() => !isLoadingHostsFile && !isLoadingHostsScene);
            TesterLogger.Log("NOW GO");
        }

        LoadingUIManager.Instance.OpenLoadingScreen(false, "", "Downloading Scene..");
        if (NetworkManager.ClientWithPrivileges)
            NetworkManager.LockNet = true;

        // Raised before the download starts and cleared on load completion or download error,
        // which releases any coroutine waiting on it.
        isLoadingHostsScene = true;
        DICOMScenesManager.Instance.DownloadDICOMNetScenePreset(UniqueHash,
                (dicomscene) =>
                {
                    LoadingUIManager.Instance.CloseLoadingScreen();
                    LoadingUIManager.Instance.OpenLoadingScreen(false, "", LanguagesController.Instance.ReturnTranslationofId("MM0340"));
                    DICOMScenesManager.Instance.LoadSceneNetFile(dicomscene, () => 
                    {
                        NetworkManager.UpdateDicomLoadedProperties(UniqueHash);
                        isLoadingHostsScene = false;
                    });
                },
                (a) => 
                {
                    Tester.Log(a);
                    isLoadingHostsScene = false;
                    LoadingUIManager.Instance.CloseLoadingScreen();
                    DialogueUIManager.Instance.OpenOkDialogue("MM0370");
                }
            );
    }


}
