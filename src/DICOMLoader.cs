/*
 * Loads folders of DICOM slice files into volume-rendered objects, reapplies saved datasets,
 * scenes and presets, and keeps a Photon room in step with the master's model. ImportDICOMSlices
 * finds the slice files, imports the first series and hands the dataset to a callback. The
 * LoadDICOMSlices and LoadSaved* methods then initialize a volume and run UpdateManagers, which
 * enlists every module manager's UpdateValues coroutine. On the network side, the master
 * broadcasts through OnModeAction and then runs DicomSetClientVerification, which sets how many
 * client checks are expected and waits on NetworkManager.AllDicomClientsChecked. Clients report
 * through CheckDicomNet, and DicomNetPlayersChange recounts when players leave. Static loading and
 * uploading flags on DICOMLibraryManager and DICOMScenesManager gate the waits and decide when the
 * loading screen may close.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LanteMex.Scheduling.Coroutines;
using LanteMex;
using LanteMex.Tools;
using UnityEngine;
using Debug = UnityEngine.Debug;
using UnityVolumeRendering;
using UnityEngine;
using Random = UnityEngine.Random;
using Exception = System.Exception;
using Languages;
using static NetworkManager;

public static class DICOMLoader
{
    /// <summary>
    /// Slice-file count from the most recent ImportDICOMSlices scan, overwritten on each call.
    /// </summary>
    private static int _DicomSlices = 1;

    #region Load Local Model

    /// <summary>
    /// Full fresh-load path for a folder: import, create a new volume object, initialize it, set
    /// scale, then reset and refresh all managers. If the import fails, the DICOM view is hidden.
    /// </summary>
    public static void LoadDICOMSlices(string directory)
    {
        DICOMLoader.ImportDICOMSlices(directory, async (VolumeDataset dataset) =>
        {
            VolumeRenderedObject volume = VolumeObjectFactory.CreateObject(dataset);
            // The dataset name is the last path segment, so a folder "C:\scans\Head" is stored as
            // "Head".
            DICOMModuleManager.Instance.DICOMInfoHolder._DatasetName = Path.GetFileName(directory);
            await volume.InitializeDataset(dataset, () =>
            {
                // Dataset scales are divided by 1000 before use. For scaleX=250, scaleY=250,
                // scaleZ=400 the starting scale is (0.25, 0.25, 0.4), and the largest axis, 0.4,
                // becomes the start, current and distance modifier.
                float maxScale = Mathf.Max((dataset.scaleX / 1000), (dataset.scaleY / 1000), (dataset.scaleZ / 1000));
                DICOMModuleManager.Instance.DICOMInfoHolder.SetStartingScale(new Vector3(dataset.scaleX / 1000, dataset.scaleY / 1000, dataset.scaleZ / 1000));

                DICOMModuleManager.Instance.DICOMInfoHolder._StartScaleModifier = DICOMModuleManager.Instance.DICOMInfoHolder._CurrentScaleModifier =  DICOMModuleManager.Instance.DICOMInfoHolder._CurrentDistanceModifier = maxScale;
                // UpdateManagers runs here with no DICOMInformation, so the module is reset before
                // the managers read the new volume.
                CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(UpdateManagers(volume),
                    () =>
                    {
                        if(PhotonNetwork.inRoom && NetworkManager.Instance.CheckNet(false))
                        {
                            var playerCount = PhotonNetwork.room.PlayerCount;
                        }
                    }));
            });
        },() =>
        {
            DICOMModuleManager.Instance.DICOMManipulation.HideDICOM();
        });
    }
    
    
    /// <summary>
    /// Callers cannot await this async void method, so results arrive only through OnComplete or
    /// OnError. Only the top level of the directory is scanned.
    /// </summary>
    public static async void ImportDICOMSlices(string directory = null, Action<VolumeDataset> OnComplete = null, Action OnError = null)
    {
        // Files ending in .dcm, .dicom or .dicm are accepted, with case ignored, so "SLICE01.DCM"
        // matches.
        IEnumerable<string> filesPath = Directory.EnumerateFiles(directory, "*.*", SearchOption.TopDirectoryOnly).Where(p=>p.EndsWith(".dcm",StringComparison.InvariantCultureIgnoreCase) || p.EndsWith(".dicom",StringComparison.InvariantCultureIgnoreCase) || p.EndsWith(".dicm",StringComparison.InvariantCultureIgnoreCase));
        _DicomSlices = filesPath.Count();
        // When no file has a known extension, the method runs a second top-level enumeration with
        // the "*." pattern and counts that set instead.
        if(_DicomSlices == 0)
        {
            filesPath = Directory.EnumerateFiles(directory, "*.", SearchOption.TopDirectoryOnly);
            _DicomSlices = filesPath.Count();
        }
        // At least two slice files are required. A count of 0 or 1 shows a translated message and
        // closes the loading screen, and this early exit does not call OnError.
        if(_DicomSlices < 2 )
        {
            DialogueUIManager.Instance.OpenOkDialogue(LanguagesController.Instance.ReturnTranslationofId("MM0346"));
            LoadingUIManager.Instance.CloseLoadingScreen();

            return; 
        }
        var sliceSequenceImporter = ImporterFactory.CreateImageSequenceImporter(ImageSequenceFormat.DICOM);

        IEnumerable<IImageSequenceSeries> allSeries = await sliceSequenceImporter.LoadSeriesAsync(filesPath);
        
        VolumeDataset dataset = null;
        
        // No series found means nothing can be imported, so the error dialog, screen close and
        // OnError run here.
        if(allSeries.Count() == 0)
        {
            DialogueUIManager.Instance.OpenOkDialogue("MM0492");
            LoadingUIManager.Instance.CloseLoadingScreen();
            OnError?.Invoke();
            return;
        }
        
        // Only the first series is imported; any other series in the folder is ignored. The
        // dataset that goes forward is then read from the importer's LoadedDataset property.
        dataset = await sliceSequenceImporter.ImportSeriesAsync(allSeries.First());
        dataset = sliceSequenceImporter.LoadedDataset;

        // A null dataset takes the same error route as an empty series list.
        if(dataset != null)
        {
            dataset.DatasetName = Path.GetFileName(directory);
            OnComplete?.Invoke(dataset);
        }
        else
        {
            DialogueUIManager.Instance.OpenOkDialogue("MM0491");
            LoadingUIManager.Instance.CloseLoadingScreen();
            OnError?.Invoke();
        }
    }
    
    
    #endregion
    
    
    #region Load Saved Model
    /// <summary>
    /// Re-initializes the existing _Volume object with a saved dataset rather than creating a new
    /// one. A null dataset does nothing.
    /// </summary>
    public static async void LoadSavedDICOM(VolumeDataset volumeDataset)
    {
        if(volumeDataset != null)
        {
            await DICOMModuleManager.Instance.DICOMInfoHolder._Volume.InitializeDataset(volumeDataset, () =>
            {
                // UpdateManagers gets no information here, so the module is reset as on a fresh
                // load. Both coroutines start directly instead of through the sequence queue.
                CoroutineInvoker.Instance.StartCoroutine(UpdateManagers(DICOMModuleManager.Instance.DICOMInfoHolder._Volume));
                CoroutineInvoker.Instance.StartCoroutine(CheckDicomNet()); 
            });

            
        }
    }

    /// <summary>
    /// Like LoadSavedDICOM, but the saved DICOMInformation is passed on, so managers restore their
    /// state instead of resetting, and the saved scene name is copied into the global info.
    /// </summary>
    public static async void LoadSavedScene(VolumeDataset volumeDataset, DICOMInformation information)
    {
        if(volumeDataset != null)
        {
            await DICOMModuleManager.Instance.DICOMInfoHolder._Volume.InitializeDataset(volumeDataset, () =>
            {
                CoroutineInvoker.Instance.StartCoroutine(UpdateManagers(DICOMModuleManager.Instance.DICOMInfoHolder._Volume, information));
                DICOMModuleManager.Instance.DICOMInfoHolder._GlobalInfo._VolumeScene._SceneName = information._VolumeScene._SceneName;
                CoroutineInvoker.Instance.StartCoroutine(CheckDicomNet()); 
            });
        }
    }

    /// <summary>
    /// Master-side wait for clients to confirm they are in step. Nothing happens outside a room.
    /// </summary>
    public static IEnumerator DicomSetClientVerification(PhotonPlayer rplayer = null, bool isRestore = false)
    {
        if(!PhotonNetwork.inRoom)
            yield break;
        
        if(PhotonNetwork.room.PlayerCount > 1)
        {
            Tester.Log("COMMENCE VERIFICATION", "white");

            LoadingUIManager.Instance.OpenLoadingScreen(false, "", "Syncing Clients...");
            // With no player given, every other player must check in, so four players in the room
            // means 3 checks. A specific player means exactly one check.
            NetworkManager.Instance.DicomChecksNeeded = rplayer == null ? PhotonNetwork.room.PlayerCount - 1 : 1;
            // Resetting the flag before waiting is what makes the WaitUntil below block until the
            // counter logic elsewhere sets it again.
            NetworkManager.AllDicomClientsChecked = false;
            
            Tester.Log("CHECKS NEEDED: " + NetworkManager.Instance.DicomChecksNeeded, "white");
            yield return new WaitUntil(() => NetworkManager.AllDicomClientsChecked);
            Tester.Log("ALL CLIENTS CHECKED", "white");
            Tester.Log("CLOSE LOAD", "white");
            
            // In VR, existing Distance tool points are re-sent once the clients have confirmed.
            if(AppManager.Instance._IsVR)
            {
                if(DICOMModuleManager.Instance.DICOMToolsManager.GetTool<LanteMex.Tools.Distance>()._ToolsInstances.Count > 0)
                {
                    Tester.Log("SYNC POINTS", "white");
                    DICOMModuleManager.Instance.DICOMToolsManager.GetTool<LanteMex.Tools.Distance>().SyncNetAllDistancePoints();
                }
            }
            
            LoadingUIManager.Instance.CloseLoadingScreen();
        }
        else
        {
            // A lone player gets a dialog only when this call comes from a restore.
            if(isRestore)
            {
                DialogueUIManager.Instance.OpenOkDialogue("No clients in the room");
            }
        }
            
    }

    public static void StartDicomRestore()
    {
    }
    
    /// <summary>
    /// Coroutine that brings the room back in line with the master's model, either by sending a
    /// preset for the body already loaded or by uploading and announcing a restore scene.
    /// </summary>
    private static IEnumerator DicomRestore()
    {
        // Waits for any file load and then any scene load to finish before sending anything.
        if(DICOMLibraryManager.isLoadingDFile)
        {
            yield return new WaitUntil(() => !DICOMLibraryManager.isLoadingDFile);
        }
        if(DICOMScenesManager.isLoadingDScene)
        {
            yield return new WaitUntil(() => !DICOMScenesManager.isLoadingDScene);
        }

        LoadingUIManager.Instance.OpenLoadingScreen(false, "", "");


        // A restore file whose name equals the current dataset's name means the clients already
        // hold this body, so only the scene hash and then the preset are sent.
        if(!string.IsNullOrEmpty(DICOMScenesManager.Instance._UploadedRestoreFile))
        {
            if(DICOMScenesManager.Instance._UploadedRestoreFile == DICOMModuleManager.Instance.DICOMInfoHolder._Volume._GlobalDataset.DatasetName)
            {
                Tester.Log("BODY SAME, SEND PRESET INSTEAD", "white");

                Dictionary<string, object> _Data = new Dictionary<string, object>()
                {
                    {"UniqueHash", DICOMScenesManager.Instance._UploadedRestoreScene.unique_hash},
                    {"Order", IncStateCounter()}
                };
                OnModeAction?.Invoke(9300, _Data);
                // StartCoroutine runs DicomSetClientVerification up to its first yield at once, so
                // with more than one player the flag is reset before the WaitUntil on the next
                // line is first checked. With one player it is not reset, and the wait depends on
                // its earlier value.
                CoroutineInvoker.Instance.StartCoroutine(DicomSetClientVerification(null, true));
                yield return new WaitUntil(() => NetworkManager.AllDicomClientsChecked);

                yield return new WaitForEndOfFrame();
                //Ready for preset to be sent now
                Tester.Log("NOW SEND PRESET", "white");
                
                var preset = new DICOMVolumePreset();

                // Before the module is initialized there is no live transfer function, so a new
                // one is created. Otherwise the volume's current transfer function is captured.
                if(!DICOMInfoHolder.instance._DICOMInitialized)
                {
                    DICOMInfoHolder.instance._GlobalInfo._VolumePreset._TransferFunction = TransferFunctionDatabase.CreateTransferFunction();
                }
                else
                {
                    DICOMInfoHolder.instance._GlobalInfo._VolumePreset._TransferFunction = DICOMInfoHolder.instance._Volume.transferFunction;
                    
                }
                // Captures the volume's local transform, its parent's local position and the scale
                // modifier into the global preset sent below.
                DICOMInfoHolder.instance._GlobalInfo._VolumePreset._Position = DICOMInfoHolder.instance._VolumeObject.transform.localPosition;
                DICOMInfoHolder.instance._GlobalInfo._VolumePreset._ParentPosition = DICOMInfoHolder.instance.gameObject.transform.localPosition;
                DICOMInfoHolder.instance._GlobalInfo._VolumePreset._Rotation = DICOMInfoHolder.instance._VolumeObject.transform.localRotation;
                DICOMInfoHolder.instance._GlobalInfo._VolumePreset._Scale = DICOMInfoHolder.instance._VolumeObject.transform.localScale;
                DICOMInfoHolder.instance._GlobalInfo._VolumePreset._ScaleModifier = DICOMInfoHolder.instance.GetScaleModifier();
                Tester.Log(DICOMInfoHolder.instance._GlobalInfo._VolumePreset._ScaleModifier, "white");

                // Tool data is saved only in VR; other platforms send an empty string.
                var toolData = LanteMex.AppManager.Instance._IsVR ? DICOMModuleManager.Instance.DICOMToolsManager.SaveToolData() : "";
                Tester.Log(DICOMInfoHolder.instance._GlobalInfo._VolumeScene._SlicingPanelPosition, "white");

                // IsRestorePreset is true here, which sets this broadcast apart from the one
                // LoadSavedPreset sends with false.
                Dictionary<string, object> _PData = new Dictionary<string, object>()
                {
                    {"DicomPreset", DICOMInfoHolder.instance._GlobalInfo._VolumePreset},
                    {"DicomTF1", DICOMInfoHolder.instance._GlobalInfo._VolumePreset.serializedTransferFunction},
                    {"ToolData", toolData},
                    {"VolumeScene", DICOMInfoHolder.instance._GlobalInfo._VolumeScene},
                    {"SliceVisible", DICOMCullingToolsManager.Instance.SliceVisible},
                    {"BoxVisible", DICOMCullingToolsManager.Instance.BoxVisible},
                    {"IsRestorePreset", true},
                    {"Order", IncStateCounter()}
                };
                OnModeAction?.Invoke(9100, _PData);
                // A second verification round confirms the preset before the VR distance points
                // are synced.
                CoroutineInvoker.Instance.StartCoroutine(DicomSetClientVerification(null));
                yield return new WaitUntil(() => NetworkManager.AllDicomClientsChecked);
                yield return new WaitForEndOfFrame();
                if(AppManager.Instance._IsVR)
                {
                    if(DICOMModuleManager.Instance.DICOMToolsManager.GetTool<LanteMex.Tools.Distance>()._ToolsInstances.Count > 0)
                    {

                        Tester.Log("SYNC POINTS", "white");
                        DICOMModuleManager.Instance.DICOMToolsManager.GetTool<LanteMex.Tools.Distance>().SyncNetAllDistancePoints();
                    }
                }
                
                yield break;
            }


        }
        // The upload flag is raised before the upload starts and cleared in both callbacks, so
        // other code that checks isUploadingRScene sees the upload as in progress until it ends.
        DICOMScenesManager.isUploadingRScene = true;
            DICOMScenesManager.Instance.UploadDICOMRestoreScene((string uniquehash) =>
                {
                LoadingUIManager.Instance.CloseLoadingScreen();
                Tester.Log("RESTORE SCENE UPLOADED", "white");
                DICOMScenesManager.isUploadingRScene = false;
                // Success announces the new scene hash with the same 9300 code the matching-body
                // branch uses, then verifies with isRestore set.
                Dictionary<string, object> _Data = new Dictionary<string, object>()
                {
                    {"UniqueHash", uniquehash},
                    {"Order", IncStateCounter()}
                };
                OnModeAction?.Invoke(9300, _Data);
                CoroutineInvoker.Instance.StartCoroutine(DicomSetClientVerification(null, true));
                }, () => {
                LoadingUIManager.Instance.CloseLoadingScreen();
                DICOMScenesManager.isUploadingRScene = false;
                DialogueUIManager.Instance.OpenOkDialogue("Something Went Wrong With Upload...");
                Tester.Log("RESTORE SCENE ERROR", "white");
                // Failure sends code 10000 with LoadScreenEnabled false after the local screen is
                // closed.
                Dictionary<string, object> _Data = new Dictionary<string, object>()
                {
                    {"LoadScreenEnabled", false},
                    {"Order", IncStateCounter()}
                };
                OnModeAction?.Invoke(10000, _Data);
                }
            );

        yield return null;
    }

    /// <summary>
    /// Master-only broadcast of a loaded model file. It returns silently when not in a room, not
    /// the true master, alone in the room, or while a restore is pending.
    /// </summary>
    public static void NetSendDicomModel(AssetFile assetFile, int filetype = 1)
    {
        if(!PhotonNetwork.inRoom)
            return;
        
        if(!NetworkManager.isTrueMaster)
            return;
        
        if(PhotonNetwork.room.PlayerCount < 2)
            return;

        if(NetworkManager.Instance.DicomRestorePending)
        {
            return;
        }

        // The first two callbacks build the same 9000 message, with the hash read from
        // _UploadedFiles under the asset's name. Each one checks DicomRestorePending again,
        // because a restore can start while the upload is in flight.
        DICOMLibraryManager.Instance.UploadDICOMFile(assetFile, () =>
        {
            Tester.Log("FILE NOT UPLOADED", "white");
            if(NetworkManager.Instance.DicomRestorePending)
            {
                return;
            }
            Dictionary<string, object> _Data = new Dictionary<string, object>()
            {
                {"FileType", filetype},
                {"FileName", assetFile._Name},
                {"UniqueHash", DICOMLibraryManager.Instance._UploadedFiles[assetFile._Name].unique_hash},
                {"Order", IncStateCounter()}
            };
            OnModeAction?.Invoke(9000, _Data);
            CoroutineInvoker.Instance.StartCoroutine(DicomSetClientVerification(null));
        }, existingFile =>
        {
            Tester.Log("FILE ALREADY UPLOADED", "white");
            if(NetworkManager.Instance.DicomRestorePending)
            {
                return;
            }
            Dictionary<string, object> _Data = new Dictionary<string, object>()
            {
                {"FileType", filetype},
                {"FileName", assetFile._Name},
                {"UniqueHash", DICOMLibraryManager.Instance._UploadedFiles[assetFile._Name].unique_hash},
                {"Order", IncStateCounter()}
            };
            OnModeAction?.Invoke(9000, _Data);
            CoroutineInvoker.Instance.StartCoroutine(DicomSetClientVerification(null));
        }, error =>
        {
            // The error callback only closes the loading screen and reports; no message is sent to
            // clients.
            LoadingUIManager.Instance.CloseLoadingScreen();
            DialogueUIManager.Instance.OpenOkDialogue("Something Went Wrong With Upload...");
            Tester.Log("UPLOAD SCENE ERROR", "white");
        });
    }
    
    #endregion
    
    #region Load Presets

    
    /// <summary>
    /// Applies a preset locally first, with managers restoring from the information instead of
    /// resetting. Only after that, and only if CheckNet passes, is it broadcast, so offline use
    /// still applies it.
    /// </summary>
    public static void LoadSavedPreset(DICOMInformation information)
    {
        LoadingUIManager.Instance.OpenLoadingScreen(false, "", "");
        CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(UpdateManagers(DICOMModuleManager.Instance.DICOMInfoHolder._Volume, information), 
        () => 
        {
            LoadingUIManager.Instance.CloseLoadingScreen();
        }
        ));

        if(!NetworkManager.Instance.CheckNet(false))
            return;
        
        // IsRestorePreset false marks this as a normal preset change rather than part of a
        // restore.
        Dictionary<string, object> _Data = new Dictionary<string, object>()
        {
            {"DicomPreset", information._VolumePreset},
            {"DicomTF1", information._VolumePreset.serializedTransferFunction},
            {"IsRestorePreset", false},
            {"Order", IncStateCounter()}
        };
        OnModeAction?.Invoke(9100, _Data);
        
    }

    /// <summary>
    /// Receiving-side counterpart of LoadSavedPreset: it closes the loading screen and queues a
    /// listener that waits for pending loads before applying.
    /// </summary>
    public static void LoadNetPreset(DICOMInformation information)
    {
        LoadingUIManager.Instance.CloseLoadingScreen();
        CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(LoadNetPresetListener(information)));
    }

    #endregion
    
    /// <summary>
    /// Handles players joining or leaving. Each check below is independent, so several dialogs can
    /// open for one change.
    /// </summary>
    public static void DicomNetPlayersChange(PhotonPlayer Player = null)
    {
        if(PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            LoadingUIManager.Instance.CloseLoadingScreen();
        }
        
        // While a verification round is still open, the expected count is recomputed from who
        // remains. If three clients were awaited and the room drops to one player, the count
        // becomes 0 and the round completes at once.
        if(NetworkManager.Instance.CheckNet(false) && !NetworkManager.AllDicomClientsChecked)
        {
            NetworkManager.Instance.DicomChecksNeeded = PhotonNetwork.room.PlayerCount - 1;
            Tester.Log("CHECKS NEEDED: " + NetworkManager.Instance.DicomChecksNeeded, "white");
            if(NetworkManager.Instance.DicomChecksNeeded == 0)
            {
                NetworkManager.AllDicomClientsChecked = true;
                DialogueUIManager.Instance.OpenOkDialogue("All clients disconnected");
                LoadingUIManager.Instance.CloseLoadingScreen();
            }
                
        }

        // A file upload in progress with nobody else in the room can no longer reach anyone, so
        // the user is told and the screen closes.
        if(PhotonNetwork.inRoom && DICOMLibraryManager.isUploadingDFile && PhotonNetwork.room.PlayerCount == 1)
        {
            DialogueUIManager.Instance.OpenOkDialogue("All clients disconnected");
            LoadingUIManager.Instance.CloseLoadingScreen();
        }

        if(!NetworkManager.Instance.CheckNet(false))
        {
            if(Player != null)
            {
                // When the network check fails and the departing player's UserId matches the
                // room's "RoomHostNameId" custom property, the host is reported gone.
                if(Player.UserId == PhotonNetwork.room.CustomProperties["RoomHostNameId"].ToString()){
                    
                    DialogueUIManager.Instance.OpenOkDialogue("Tutor Disconnected");
                    LoadingUIManager.Instance.CloseLoadingScreen();
                }
                
            }
            
        }
        
    }
    /// <summary>
    /// Waits for any file load and then any scene load to finish, then queues UpdateManagers with
    /// the received information. The loading screen is closed both right away and when that queued
    /// work ends.
    /// </summary>
    private static IEnumerator LoadNetPresetListener(DICOMInformation information)
    {
        if(DICOMLibraryManager.isLoadingDFile)
        {
            yield return new WaitUntil(() => !DICOMLibraryManager.isLoadingDFile);
        }
        if(DICOMScenesManager.isLoadingDScene)
        {
            yield return new WaitUntil(() => !DICOMScenesManager.isLoadingDScene);
        }

        CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(UpdateManagers(DICOMModuleManager.Instance.DICOMInfoHolder._Volume, information), 
        () => 
        {
            LoadingUIManager.Instance.CloseLoadingScreen();
        }
        ));
        LoadingUIManager.Instance.CloseLoadingScreen();
    }
    private static int MaxNetLoadTime = 180;
    public static string _LoadDirectory = "";
    public static string CurrentNetMssg = "";
    public static bool HashLoad = false;
    /// <summary>
    /// Refreshes every module manager from a volume. A null information means a fresh load, so the
    /// module is reset first; otherwise managers restore from the saved information.
    /// </summary>
    private static IEnumerator UpdateManagers(VolumeRenderedObject volume, DICOMInformation information = null)
    {
        Tester.Log("UPDATE MANAGERS", "white");
        if(information == null)
        {
            //Called on Load Dicom, starting from fresh
            DICOMModuleManager.Instance.ResetModule();
        }

        DICOMModuleManager.Instance.HandleToolLoading?.Invoke();

        // The managers' UpdateValues coroutines are enlisted in this order: info holder, colour,
        // shader, manipulation, tools, culling, and then library.
        CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(DICOMModuleManager.Instance.DICOMInfoHolder.UpdateValues(volume, information)));
        CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(DICOMModuleManager.Instance.DICOMColorManager.UpdateValues(volume, information)));
        CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(DICOMModuleManager.Instance.DICOMShaderManager.UpdateValues(volume, information)));
        CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(DICOMModuleManager.Instance.DICOMManipulation.UpdateValues(volume, information)));
        CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(DICOMModuleManager.Instance.DICOMToolsManager.UpdateValues(volume, information)));
        CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(DICOMModuleManager.Instance.DICOMCullingToolsManager.UpdateValues(volume, information)));
        
        
        // The tools UI listeners, and for fresh loads the library UI, are enlisted only from the
        // library manager's completion callback, so they come after the library update.
        CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(DICOMModuleManager.Instance.DICOMLibraryManager.UpdateValues(volume, information, 
            ()=>
            {
                CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(DICOMModuleManager.Instance.DICOMUIManager.DICOM_ToolsUIListeners.UpdateValues(volume, information)));
                if(information == null)
                {
                    Tester.Log("MAKE LIBRARY UI", "white");
                    CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(DICOMModuleManager.Instance.DICOMUIManager.DICOM_LibraryUIManager.UpdateValues(volume), () => 
                        {
                                LoadingUIManager.Instance.CloseLoadingScreen();
                        }
                    ));
                    
                }
            })));
        
        // The loading screen closes here only when no file or scene upload is running, so an
        // upload keeps it open.
        if(information == null)
        {
            if(!DICOMLibraryManager.isUploadingDFile && !DICOMScenesManager.isUploadingDScene)
            {
                LoadingUIManager.Instance.CloseLoadingScreen();
            }
            
        }
        else
        {
            // Saved-scene loads also refresh the scenes UI, applying the same upload check before
            // closing the screen.
            CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(DICOMModuleManager.Instance.DICOMUIManager.DICOM_ScenesUIListeners.UpdateValues(), () => 
                {
                    if(!DICOMLibraryManager.isUploadingDFile && !DICOMScenesManager.isUploadingDScene)
                    {
                        LoadingUIManager.Instance.CloseLoadingScreen();
                    }
                }
            ));
            if(!DICOMLibraryManager.isUploadingDFile && !DICOMScenesManager.isUploadingDScene)
            {
                LoadingUIManager.Instance.CloseLoadingScreen();
            }
        }

        yield return null;
    }


    /// <summary>
    /// Called after a saved model or scene is initialized. Outside a room it does nothing.
    /// </summary>
    public static IEnumerator CheckDicomNet()
    {
        Tester.Log("CHECK DICOM NET", "white");

        if(!PhotonNetwork.inRoom)
            yield break;

        // Clearing both loading flags releases any coroutine waiting on them, such as DicomRestore
        // and LoadNetPresetListener.
        if(DICOMLibraryManager.isLoadingDFile)
        {
            DICOMLibraryManager.isLoadingDFile = false;
        }
        if(DICOMScenesManager.isLoadingDScene)
        {
            DICOMScenesManager.isLoadingDScene = false;
        }

        // Only non-master clients report. They send their UserId with code 9400 to the master
        // client alone, and a client with privileges also clears LockNet. The master does nothing
        // more.
        if(!NetworkManager.isTrueMaster)
        {
            Tester.Log("CLIENT SENTS CHECK", "white");
            Dictionary<string, object> _Data = new Dictionary<string, object>()
            {
                {"UserLoadedModel", PhotonNetwork.player.UserId},
                {"Order", IncStateCounter()}
            };
            OnModeAction?.Invoke(9400, _Data, PhotonNetwork.masterClient);
            if(NetworkManager.ClientWithPrivileges)
            {
                NetworkManager.LockNet = false;
            }
            yield break;
        }
        yield return null;
    }
    
    
    #region Clear
    /// <summary>
    /// Hides the displayed DICOM through DICOMManipulation; the loadDICOMFromScene argument does
    /// not change what it does.
    /// </summary>
    private static void DespawnAllDatasets(bool loadDICOMFromScene)
    {
        DICOMModuleManager.Instance.DICOMManipulation.HideDICOM();
    }

    #endregion
    

}
