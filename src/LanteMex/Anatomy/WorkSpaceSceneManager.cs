/*
 * Keeps the lists of saved anatomy scenes on disk and in the cloud account. It captures the live
 * workspace into a SceneXML, with a metadata thumbnail and screen-note images, and rebuilds the
 * workspace from one by switching model mode, respawning parts and reapplying tool states.
 * InitializeFeature picks the VR or non-VR file type and fills _LocalFiles, _sceneNames and
 * _RemoteFiles; the save, load, delete, upload and download calls then read and update these
 * collections through the user assets manager. In a Photon room the true master pushes a loaded
 * scene to the other players through SceneSyncSender, and receivers collect the batches in
 * ReceivedParts until SceneLoadListener restores the rebuilt scene. _isLoading keeps LoadScene
 * from starting a second load until the mode's completion path clears it.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using LanteMex.Scheduling.Coroutines;
using LanteMex.Scheduling.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;
using LanteMex.Tools;
using LanteMex.Utilities.Files;
using LanteMex.Utilities.Web;
using Newtonsoft.Json;

namespace LanteMex.Anatomy
{
    /// <summary>
    /// Follows the IFeature lifecycle. InitializeFeature must run before the other calls, because
    /// it sets the file type and folder and fills the file dictionaries. DestroyFeature clears the
    /// file collections and drops the singleton.
    /// </summary>
    public class WorkSpaceSceneManager : MonoBehaviour, IFeature
    {
        /// <summary>
        /// Fallback category. SaveAsScene, SaveSceneMetadata and RefreshCategoriesOfScene replace a
        /// null category list with a one-item list of this value, and _CategoriesWithDefault puts
        /// it first.
        /// </summary>
        private const string DEFAULT_CATEGORY = "none";

        /// <summary>
        /// Set to the user path plus "/Scenes/" in InitializeFeature and replaced by
        /// InitSceneManager. SceneExists joins it to a file name with plain concatenation, so it
        /// has to end in a slash.
        /// </summary>
        private string _scenesDirectory;

        private static WorkSpaceSceneManager _instance;
        /// <summary>
        /// Creates the instance through the private constructor on first access. DestroyFeature
        /// sets _instance back to null, so the next access builds a fresh object.
        /// </summary>
        public static WorkSpaceSceneManager Instance
        {
            get
            {
                if (_instance is null)
                {
                    _instance = new WorkSpaceSceneManager();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Returns the category store's _List, or a new empty list while the store has not been
        /// created yet (before InitializeFeature).
        /// </summary>
        public List<string> _Categories
        {
            get
            {
                if (_categories != null)
                {
                    return _categories._List;
                }
                else
                {
                    return new List<string>();
                }
            }
        }

        /// <summary>
        /// Like _Categories, but as a new list with DEFAULT_CATEGORY first. For example, stored
        /// [Bones, Heart] gives [none, Bones, Heart]. Before the store exists the result is empty
        /// and does not contain the default.
        /// </summary>
        public List<string> _CategoriesWithDefault
        {
            get
            {
                if (_categories != null)
                {
                    return _categories._List.Prepend(DEFAULT_CATEGORY).ToList();
                }
                else
                {
                    return new List<string>();
                }
            }
        }

        /// <summary>
        /// Name of the scene treated as open. SaveCurrentScene overwrites this name whenever
        /// _isCurrentSceneNew is false.
        /// </summary>
        private string _currentLoadedScene;
        /// <summary>
        /// True after InitializeFeature and NewScene. While it is true, SaveCurrentScene raises
        /// SaveNewSceneAction instead of overwriting a file.
        /// </summary>
        private bool _isCurrentSceneNew;
        /// <summary>
        /// Local scene names in the order they were found or added. Load, save, download and delete
        /// update it together with _LocalFiles.
        /// </summary>
        private List<string> _sceneNames = new List<string>();
        /// <summary>
        /// Local asset files keyed by scene name. Several paths use Add, so a name that is already
        /// present throws.
        /// </summary>
        private Dictionary<string, AssetFile> _LocalFiles = new Dictionary<string, AssetFile>();
        /// <summary>
        /// Cloud entries keyed by name. LogoutOfRemoteScenes empties it and
        /// ReFindAllSceneFilesRemote rebuilds it.
        /// </summary>
        private Dictionary<string, FileData> _RemoteFiles = new Dictionary<string, FileData>();

        /// <summary>
        /// Raised by SaveAsScene after the first save under a name, with the final name (including
        /// any tick suffix).
        /// </summary>
        public System.Action<string> onNewFileCreated;
        /// <summary>
        /// Raised by LoadScene when given a non-empty name, and by NewScene with "New Scene".
        /// </summary>
        public System.Action<string> onFileLoaded;
        /// <summary>
        /// Raised on an overwrite save, with a thumbnail sprite built from the fresh screenshot and
        /// the current model mode.
        /// </summary>
        public System.Action<string, Sprite, ModelModes> onFileSaved;
        /// <summary>
        /// Raised by RefreshCategoriesOfScene with the same metadata object it has just written to
        /// the file.
        /// </summary>
        public System.Action<string, SceneMetadataXML> OnMetaDataModified;
        /// <summary>
        /// Raised by SaveCurrentScene when the open scene has never been saved and so has no name
        /// yet.
        /// </summary>
        public System.Action SaveNewSceneAction;
        public System.Action<string> onNewCategoryCreated;

        //used for scene restore
        public System.Action<float> OnExplosionUpdated;
        /// <summary>
        /// LoadScene raises the two dissolve events only when the matching saved dissolve state has
        /// _IsActive set.
        /// </summary>
        public System.Action<DissolveSceneState> OnDissolveLoaded;
        public System.Action<DissolveSceneStateVR> OnDissolveLoadedVR;
        /// <summary>
        /// Raised near the end of ResetTools, after the model, caches and feature maps have been
        /// cleared.
        /// </summary>
        public System.Action ResetToolsUI;
        public System.Action UpdateArtifactsOnLoadScene;
        /// <summary>
        /// Raised by LoadScene outside a room, and inside a room only on the true master.
        /// </summary>
        public System.Action<List<ToolsUISceneElement>> OnSceneLoadedNotifyUI;

        /// <summary>
        /// Created on the first VR save and reused afterwards; it is switched active just for each
        /// snapshot.
        /// </summary>
        private Camera _snapshotCameraVR;

        /// <summary>
        /// Private; Instance is the only caller.
        /// </summary>
        private WorkSpaceSceneManager()
        {
        }

        /// <summary>
        /// Name of the scene being saved. SaveSceneData passes it to GetAllNotesData, so
        /// SaveAsScene sets it before building the scene data.
        /// </summary>
        private string _CurrentSceneName;

        /// <summary>
        /// Asset type tag chosen by platform. Every local and cloud lookup is filtered by it, so VR
        /// and non-VR scenes form separate lists.
        /// </summary>
        private string _currentFileType;

        /// <summary>
        /// True when LoadScene received a SceneXML object from its caller. When set, screen-note
        /// images are not reloaded from the local file.
        /// </summary>
        private bool _isRestoreScene;

        private SimpleXmlList<string> _categories;

        /// <summary>
        /// Categories of the open scene, reused by SaveCurrentScene when it overwrites.
        /// </summary>
        private List<string> _currentCategories;

        /// <summary>
        /// The three raw parts of one local scene, gathered by GetSceneDataBytes for upload.
        /// resourcesdata is zipped, and it is null when the file has no resources.
        /// </summary>
        private struct SceneDataBytes
        {
            public byte[] fileData;
            public byte[] fileMetaData;

            public byte[] resourcesdata;
        }


        /// <summary>
        /// Resets the per-session state, then reads the file lists for the chosen type. It yields
        /// once so it fits the feature coroutine runner.
        /// </summary>
        public IEnumerator InitializeFeature(System.Action onComplete = null,
            System.Action onSuccess = null,
            System.Action onError = null)
        {
            _currentFileType = AppManager.Instance._IsVR ? "anatomy_sceneVR" : "anatomy_scene";

            // InitSceneManager may replace this folder later.
            _scenesDirectory = AppManager.Instance._UserPath + "/Scenes/";

            _currentLoadedScene = "New Scene";
            _currentCategories = new List<string>() { DEFAULT_CATEGORY };
            _isCurrentSceneNew = true;
            _categories = new SimpleXmlList<string>("Categories");
            _isRestoreScene = false;

            // Has to come after _currentFileType is set, because the enumerations filter by it.
            LoadSceneData();

            yield return null;
        }

        /// <summary>
        /// Fills the dictionaries from the assets manager. Add is used, so a second call without
        /// DestroyFeature throws on the first repeated name. Only local names go into _sceneNames;
        /// remote names are read later from the _RemoteFiles keys.
        /// </summary>
        private void LoadSceneData()
        {
            foreach (AssetFile assetFile in AppManager.Instance._UserAssetsManager
                .EnumarateLocalFilesByType(_currentFileType))
            {
                _LocalFiles.Add(assetFile._Name, assetFile);
                _sceneNames.Add(assetFile._Name);
            }

            foreach (FileData fileData in AppManager.Instance._UserAssetsManager
                .EnumarateCloudFilesByType(_currentFileType))
            {
                Tester.PrintString(fileData.name, "white");
                _RemoteFiles.Add(fileData.name, fileData);
            }
        }

        // The set-up WorkSpaceSceneUIManager hands the scene manager: the scene folders, the remote
        // session's refresh, and the module's hooks (this manager reaches the module through its
        // singletons, so the hooks are only kept).
        public string _FoundOrganSystem;
        public string _FindName;

        private Func<ModelModes, Transform> _modelTransformer;
        private Func<string, UnityEngine.Object> _fileLoader;
        private SystemsUIManager _animationUI;
        private Transform _cameraTransform;
        private Action _onThemeInit;
        private Action _onFind;
        private AnatomyScenesPanel _canvas;

        // The file lists are read in InitializeFeature; the local folder is where SceneExists looks.
        public void InitSceneManager(string localPath, string remotePath, CacheFileExtensions extension, Action onReady)
        {
            // The trailing slash lets SceneExists build a path by concatenation. onReady runs
            // synchronously, right after.
            _scenesDirectory = localPath + "/";
            onReady?.Invoke();
        }

        /// <summary>
        /// Asks the assets manager to refresh, then rebuilds _RemoteFiles in the callback. The
        /// indexer keeps the last entry for a repeated name instead of throwing. _LocalFiles and
        /// _sceneNames are untouched.
        /// </summary>
        public void ReFindAllSceneFilesRemote()
        {
            AppManager.Instance._UserAssetsManager.RefreshFiles(() =>
            {
                _RemoteFiles.Clear();
                foreach (FileData fileData in AppManager.Instance._UserAssetsManager.EnumarateCloudFilesByType(_currentFileType))
                {
                    _RemoteFiles[fileData.name] = fileData;
                }
            });
        }

        /// <summary>
        /// Only cloud entries are dropped; local files stay listed.
        /// </summary>
        public void LogoutOfRemoteScenes()
        {
            _RemoteFiles.Clear();
        }

        public void InitTransformer(Func<ModelModes, Transform> transformer) { _modelTransformer = transformer; }
        public void InitFileManager(Func<string, UnityEngine.Object> loader) { _fileLoader = loader; }
        public void InitAnimationManager(SystemsUIManager systemsUI) { _animationUI = systemsUI; }
        public void InitCameraManager(Transform cameraTransform) { _cameraTransform = cameraTransform; }
        public void InitThemeManager(Action onThemeInit) { _onThemeInit = onThemeInit; }
        public void InitFindManager(Action onFind) { _onFind = onFind; }
        public void InitCanvasManager(AnatomyScenesPanel canvas) { _canvas = canvas; }

        // Shows the parts whose name matches; with a system id, only that system's parts.
        public void FindOrgan(string systemId, string name)
        {
            // Search fills found keyed by part id. With an empty or null systemId every hit is
            // kept. Otherwise ids missing from _PartInfos are dropped along with parts of other
            // systems.
            SearchManager.Instance.Search(name, out Dictionary<string, SearchItem> found);
            List<string> ids = found.Keys.Where(id => string.IsNullOrEmpty(systemId)
                || (AnatomyDataManager.Instance._PartInfos.TryGetValue(id, out PartInfo info) && info._SystemId == systemId)).ToList();
            SearchManager.Instance.DisplayParts(ids, null, null);
        }

        /// <summary>
        /// The null-conditional makes this a no-op before InitializeFeature has created the store.
        /// </summary>
        public void AddCategory(string category)
        {
            _categories?.AddElement(category);
        }

        /// <summary>
        /// Returns the field itself, so a caller that edits the list changes this manager's name
        /// list.
        /// </summary>
        public List<string> GetSceneLocalFileNames()
        {
            return _sceneNames;
        }

        /// <summary>
        /// Returns a new list copied from the keys, so callers can change it freely.
        /// </summary>
        public List<string> GetSceneRemoteFileNames()
        {
            return _RemoteFiles.Keys.ToList();
        }

        /// <summary>
        /// An unsaved scene has no name, so the choice of a name is left to whoever handles
        /// SaveNewSceneAction. A saved scene is overwritten in place with newScene false and the
        /// categories it was loaded or saved with.
        /// </summary>
        public void SaveCurrentScene()
        {
            if (_isCurrentSceneNew)
            {
                SaveNewSceneAction?.Invoke();
            }
            else
            {
                SaveAsScene(_currentLoadedScene, false, _currentCategories);
            }
        }

        /// <summary>
        /// Rewrites only the categories in a local file's metadata. It throws KeyNotFoundException
        /// when sceneName is not in _LocalFiles. Null categories become [none].
        /// </summary>
        public void RefreshCategoriesOfScene(string sceneName, List<string> categories)
        {
            var metaData = _LocalFiles[sceneName].GetMetaDataXML<SceneMetadataXML>();

            if (categories == null)
            {
                categories = new List<string>() { DEFAULT_CATEGORY };
            }

            metaData._Categories = categories;
            _LocalFiles[sceneName].ModifyMetaDataXML(metaData);

            OnMetaDataModified?.Invoke(sceneName, metaData);
        }

        /// <summary>
        /// Captures the scene, metadata and screen-note images, then either creates a new local
        /// asset file or overwrites an existing one, and updates the in-memory lists and events.
        /// </summary>
        public void SaveAsScene(string filename, bool newScene = true, List<string> categories = null)
        {
            if (string.IsNullOrEmpty(filename))
                filename = "New Scene";

            // "New Scene" (also reached from a null or empty name) gets "_" plus the current tick
            // count appended, so repeated saves of unnamed scenes get distinct names. Such a save
            // is forced to be new, because that name cannot be in _LocalFiles yet.
            if (filename == "New Scene")
            {
                //for when user selects new scnee and tries to save it before it goes through delete firsr prompt
                filename = filename + "_" + DateTime.Now.Ticks.ToString();
                newScene = true;
            }

            if (categories == null)
            {
                categories = new List<string>() { DEFAULT_CATEGORY };
            }

            Texture2D sceneThumbnail;

            var oldFileName = filename;
            Tester.PrintString(filename, "white");
            // Has to be set before SaveSceneData, which reads it when it collects the screen
            // notes.
            _CurrentSceneName = filename;

            SceneXML sceneData = SaveSceneData();

            // The screenshot is taken here, so the thumbnail shows the view at the moment of
            // saving.
            SceneMetadataXML sceneMetaData = SaveSceneMetadata(filename, out sceneThumbnail, categories);
            SceneImageData sceneImageData = null;
            if (SaveImageData(filename) != null)
            {
                sceneImageData = SaveImageData(filename);
            }

            // The file is written first, then read back as an AssetFile for the dictionary. Add
            // throws if the name is already in _LocalFiles.
            if (newScene)
            {
                AppManager.Instance._UserAssetsManager
                    .AddLocalXMLAssetFile<SceneXML, SceneMetadataXML, SceneImageData>(oldFileName, _currentFileType,
                        sceneData, sceneMetaData, sceneImageData);
                _LocalFiles.Add(oldFileName, AppManager.Instance._UserAssetsManager
                    .GetLocalAssetFile(oldFileName, _currentFileType));
            }
            else
            {
                // The overwrite happens only for a name already known locally. An unknown name
                // with newScene false writes nothing, yet the method still goes on to raise
                // onFileSaved.
                if (_LocalFiles.ContainsKey(filename))
                {
                    AppManager.Instance._UserAssetsManager
                        .ModifyLocalXMLAssetFile<SceneXML, SceneMetadataXML, SceneImageData>(filename,
                            _currentFileType, sceneData, sceneMetaData, sceneImageData);
                }
            }

            // After any save the open scene counts as saved, so the next SaveCurrentScene
            // overwrites it.
            _isCurrentSceneNew = false;

            // Only a new save changes the open scene's name and categories; an overwrite keeps
            // them.
            if (newScene)
            {
                _sceneNames.Add(oldFileName);
                onNewFileCreated?.Invoke(oldFileName);
                _currentLoadedScene = oldFileName;
                _currentCategories = categories;
            }
            else
            {
                onFileSaved?.Invoke(oldFileName, HelperFunctions.CreateThumbnail(sceneThumbnail),
                    AnatomyModuleManager.Instance.ModelMode);
            }
        }

        /// <summary>
        /// Builds a standalone VR thumbnail camera that leaves layers 5 and 14 out of its culling
        /// mask. A new root object starts at the origin, so the camera ends at (0, 0, 2), turned
        /// 180° about Y to look back toward the origin. It clears to the theme background colour.
        /// </summary>
        private Camera GetNewSnapshotCameraVR()
        {
            Camera cam = new GameObject("SceneSnapshotCameraVR").AddComponent<Camera>();
            cam.cullingMask &= ~(1 << 5);
            cam.cullingMask &= ~(1 << 14);
            cam.transform.localRotation = Quaternion.Euler(new Vector3(0, 180, 0));
            cam.transform.localPosition = new Vector3(cam.transform.localPosition.x, cam.transform.localPosition.y,
                cam.transform.localPosition.z + 2f);
            cam.clearFlags = CameraClearFlags.SolidColor;
            cam.backgroundColor = ThemeManager.Instance._CurrentTheme._CameraBackground;
            return cam;
        }

        /// <summary>
        /// Takes a 256×256 RGB24 screenshot from the main camera, or in VR from the shared snapshot
        /// camera. It stores the screenshot as Base64 PNG text in the metadata and hands the
        /// texture back through texture2D for the onFileSaved thumbnail.
        /// </summary>
        private SceneMetadataXML SaveSceneMetadata(string sceneName, out Texture2D texture2D,
            List<string> categories)
        {
            if (categories == null)
            {
                categories = new List<string>() { DEFAULT_CATEGORY };
            }

            Camera snapCam = Camera.main;
            if (AppManager.Instance._IsVR)
            {
                if (_snapshotCameraVR != null)
                {
                    _snapshotCameraVR.gameObject.SetActive(true);
                }
                else
                {
                    _snapshotCameraVR = GetNewSnapshotCameraVR();
                }

                snapCam = _snapshotCameraVR;

                // The camera is reused across saves, so its background is set again each time to
                // follow the current theme.
                snapCam.backgroundColor = ThemeManager.Instance._CurrentTheme._CameraBackground;
            }

            texture2D = HelperFunctions.GetScreenShot(snapCam, 256, 256, TextureFormat.RGB24, false);
            string sceneThumbnail = Convert.ToBase64String(texture2D.EncodeToPNG());

            if (AppManager.Instance._IsVR)
            {
                // Switched off again after capture; SaveSceneMetadata turns it on only for the
                // screenshot.
                _snapshotCameraVR.gameObject.SetActive(false);
            }

            return new SceneMetadataXML()
            {
                _SceneName = sceneName,
                _ModelMode = AnatomyModuleManager.Instance.ModelMode,
                _Thumbnail = sceneThumbnail,
                _Categories = categories,
                _IsVR = AppManager.Instance._IsVR
            };
        }

        /// <summary>
        /// Wraps the screen-note manager's _ImageNoteData list under the scene name;
        /// LoadSceneImagesTool reads this resource back. The Tester.Log call writes the image
        /// count.
        /// </summary>
        private SceneImageData SaveImageData(string sceneName)
        {
            Tester.Log(AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager._ScreenNoteManager
                ._ImageNoteData.Count, "white");
            var imageData = new SceneImageData()
            {
                _SceneName = sceneName,
                _SceneImageByteArray = AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager
                    ._ScreenNoteManager._ImageNoteData,
            };
            return imageData;
        }

        /// <summary>
        /// Snapshot of the whole workspace. Each of the three modes (Model, Action, Micro) keeps
        /// its own holder transform and camera position. The active mode's values come from the
        /// live model holder and camera, and the other two from what their managers cached, so a
        /// later load in any mode finds its own view.
        /// </summary>
        public SceneXML SaveSceneData()
        {
            ModelHolderNonVRTransformValues modelHolderTransformValues = new ModelHolderNonVRTransformValues(
                AnatomyModuleManager.Instance._ModelHolder.transform.position,
                AnatomyModuleManager.Instance._ModelHolder.transform.rotation,
                AnatomyModuleManager.Instance._ModelHolder.transform.localScale);

            // VR has no controller camera, so zero is stored and LoadScene skips setting the
            // camera in VR.
            Vector3 cameraPosition = AppManager.Instance._IsVR
                ? Vector3.zero
                : CameraController.s_Instance._CameraRef.transform.position;

            ModelHolderNonVRTransformValues modelHolderTransformValuesModel;
            ModelHolderNonVRTransformValues modelHolderTransformValuesAction;
            ModelHolderNonVRTransformValues modelHolderTransformValuesMicro;

            Vector3 cameraPosModel;
            Vector3 cameraPosAction;
            Vector3 cameraPosMicro;

            if (AnatomyModuleManager.Instance.ModelMode == ModelModes.Model)
            {
                //model mode
                modelHolderTransformValuesModel = modelHolderTransformValues;
                cameraPosModel = cameraPosition;

                modelHolderTransformValuesAction = AnatomyModuleManager.Instance.ActionsManager
                    ._ModelHolderPcTransformValues;
                cameraPosAction = AnatomyModuleManager.Instance.ActionsManager._PcCameraPosition;

                modelHolderTransformValuesMicro = AnatomyModuleManager.Instance.MicroscopicManager
                    ._ModelHolderPcTransformValues;
                cameraPosMicro = AnatomyModuleManager.Instance.MicroscopicManager._PcCameraPosition;
            }
            else if (AnatomyModuleManager.Instance.ModelMode == ModelModes.Action)
            {
                modelHolderTransformValuesModel = AnatomyModuleManager.Instance.AnatomyDataManager
                    ._ModelHolderPcTransformValues;
                cameraPosModel = AnatomyModuleManager.Instance.AnatomyDataManager._PcCameraPosition;

                modelHolderTransformValuesAction = modelHolderTransformValues;
                cameraPosAction = cameraPosition;

                modelHolderTransformValuesMicro = AnatomyModuleManager.Instance.MicroscopicManager
                    ._ModelHolderPcTransformValues;
                cameraPosMicro = AnatomyModuleManager.Instance.MicroscopicManager._PcCameraPosition;
            }
            else if (AnatomyModuleManager.Instance.ModelMode == ModelModes.Micro)
            {
                modelHolderTransformValuesModel = AnatomyModuleManager.Instance.AnatomyDataManager
                    ._ModelHolderPcTransformValues;
                cameraPosModel = AnatomyModuleManager.Instance.AnatomyDataManager._PcCameraPosition;

                modelHolderTransformValuesAction = AnatomyModuleManager.Instance.ActionsManager
                    ._ModelHolderPcTransformValues;
                cameraPosAction = AnatomyModuleManager.Instance.ActionsManager._PcCameraPosition;

                modelHolderTransformValuesMicro = modelHolderTransformValues;
                cameraPosMicro = cameraPosition;
            }
            else
            {
                // A mode outside the three known ones copies the live values into all three slots.
                modelHolderTransformValuesModel = modelHolderTransformValues;
                cameraPosModel = cameraPosition;
                modelHolderTransformValuesAction = modelHolderTransformValues;
                cameraPosAction = cameraPosition;
                modelHolderTransformValuesMicro = modelHolderTransformValues;
                cameraPosMicro = cameraPosition;
            }

            List<PartStateData> sceneData = new List<PartStateData>();
            // In Model mode only spawned parts that are not hidden are saved. In the other modes
            // every cached part id is saved through GetPartState, hidden or not.
            if (AnatomyModuleManager.Instance.ModelMode == ModelModes.Model)
            {
                foreach (PartState partData in AnatomyModuleManager.Instance.AnatomyDataManager._SpawnedParts.Values
                             .Where(x => !x._PartStateData._IsHidden))
                {
                    sceneData.Add(partData._PartStateData);
                }
            }
            else
            {
                foreach (string partId in AnatomyDataManager.Instance._CachedParts)
                {
                    sceneData.Add(AnatomyDataManager.Instance.GetPartState(partId)._PartStateData);
                }
            }


            string actionId = AnatomyModuleManager.Instance.ActionsManager._CachedActionId;

            string microId = AnatomyModuleManager.Instance.MicroscopicManager.CachedMicroscopicId;

            // Both dissolve states are always created, but only the one for the current platform
            // is filled; the other stays as newly constructed.
            DissolveSceneState DissSceneState = new DissolveSceneState();
            DissolveSceneStateVR DissSceneStateVR = new DissolveSceneStateVR();
            if (!AppManager.Instance._IsVR)
            {
                DissSceneState._IsActive = AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager
                    ._DissolveManager._IsActive;
                DissSceneState._IsVisible = AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager
                    ._DissolveManager._IsVisible;
                // Non-VR stores the plane's local position as _StartPos and its local Euler angles
                // as _EndPos, together with one filter per system function, and only when dissolve
                // is active.
                if (AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager._DissolveManager._IsActive)
                {
                    DissSceneState._StartPos = AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager
                        ._DissolveManager.gameObject.transform.localPosition;
                    DissSceneState._EndPos = AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager
                        ._DissolveManager.gameObject.transform.localEulerAngles;
                    foreach (var systemElement in AppManager.Instance._UIData._SystemFunctions)
                    {
                        // The indexer throws if a system function id has no entry in
                        // _IsSystemSlicableByDissolve.
                        DissSceneState._Filters.Add(new FunctionDissolvedData(
                            systemElement._FunctionID,
                            AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager
                                ._IsSystemSlicableByDissolve[systemElement._FunctionID]));
                    }
                }
            }
            else
            {
                // VR stores the world position and Euler rotation, and its filters are recorded
                // whether or not dissolve is active.
                DissSceneStateVR._IsActive =
                    AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager._DissolveManager._IsActive;
                DissSceneStateVR._IsVisible =
                    AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager._DissolveManager._IsVisible;

                DissSceneStateVR._PlanePosition =
                    AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager._DissolveManager.transform
                        .position;
                DissSceneStateVR._PlaneRotation =
                    AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager._DissolveManager.transform
                        .rotation.eulerAngles;

                foreach (var systemElement in AppManager.Instance._UIData._SystemFunctions)
                {
                    DissSceneStateVR._Filters.Add(new FunctionDissolvedData(
                        systemElement._FunctionID,
                        AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager
                            ._IsSystemSlicableByDissolve[systemElement._FunctionID]));
                }
            }

            return new SceneXML()
            {
                _ToolsUISceneElements =
                    AnatomyModuleManager.Instance.ModelUIManager.ToolsUIManager.GetToolsForScene(),
                _MuscleLevel = AnatomyModuleManager.Instance.SystemsManager.MuscleLevel,
                _Gender = AnatomyModuleManager.Instance.SystemsManager.SystemGender,
                _Dissolve = DissSceneState,
                _DissolveVR = DissSceneStateVR,
                _ExplosionLevel = AnatomyModuleManager.Instance._ToolsManager.GetTool<Explode>()._currentExplodeValue,
                _IsVR = AppManager.Instance._IsVR,
                _ModelMode = AnatomyModuleManager.Instance.ModelMode,
                _ModelHolderValues = modelHolderTransformValuesModel,
                _ModelCameraPosition = cameraPosModel,
                _PartStateData = sceneData,
                _ActionHolderValues = modelHolderTransformValuesAction,
                _ActionCameraPosition = cameraPosAction,
                _ActionId = actionId,
                _MicroHolderValues = modelHolderTransformValuesMicro,
                _MicroCameraPosition = cameraPosMicro,
                _MicroId = microId,
                _ToolArtifacts = Spawner.s_Instance.GetToolArtifacts(),
                _ToolArtifactGroups = Spawner.s_Instance.GetToolArtifactsGroups(),
                _LineData = AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager.paintTool.GetLines(),
                _FeatureMapInfos = FeatureMappingManager.Instance.GetFeatureMapInfo(),
                _ScreenNoteData = AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager
                    ._ScreenNoteManager.GetAllNotesData(_CurrentSceneName)
            };
        }

        /// <summary>
        /// Adds only to _LocalFiles, not to _sceneNames, and does nothing when the name is already
        /// present.
        /// </summary>
        public void AddSceneToLocalFiles(string sceneName)
        {
            if (!_LocalFiles.ContainsKey(sceneName))
            {
                _LocalFiles.Add(sceneName,
                    AppManager.Instance._UserAssetsManager.GetLocalAssetFile(sceneName, _currentFileType));
            }
        }

        /// <summary>
        /// Set at the start of LoadScene. It is cleared by the mode's completion callback, straight
        /// away for an unknown mode, or on the empty-name early return. If a spawn callback never
        /// runs, later loads are ignored.
        /// </summary>
        public bool _isLoading = false;

        /// <summary>
        /// Rebuilds the workspace from a scene. A non-empty sceneName reads the SceneXML from the
        /// local file, replacing any scene argument. An empty name with a scene object restores
        /// that object, and an empty name with no object returns. The order is: reset tools, switch
        /// mode, spawn or cache per mode, then apply lines, holder transform, camera, explosion,
        /// dissolve and network notification.
        /// </summary>
        public void LoadScene(string sceneName, System.Action onComplete, SceneXML scene = null)
        {
            if (_isLoading)
            {
                return;
            }

            _isLoading = true;
            // Decided only by whether a scene object was passed, even when a name is also given.
            _isRestoreScene = scene != null;
            _currentLoadedScene = sceneName;
            _isCurrentSceneNew = false;

            // onFileLoaded fires before the file is read, and it is skipped for an empty name.
            if (_currentLoadedScene != "")
            {
                onFileLoaded?.Invoke(sceneName);
            }


            if (sceneName != "")
            {
                // Throws KeyNotFoundException when the name is not a local file.
                scene = _LocalFiles[sceneName].GetFileXML<SceneXML>();
            }
            else if (_isRestoreScene)
            {
                Tester.PrintString("is Restore Scene", "white");
            }
            else
            {
                Tester.PrintString("SceneName was empty", "white");
                _isLoading = false;
                return;
            }

            // Screen-note images live in the local file's resources, so a restore from an object
            // skips them.
            if (!_isRestoreScene)
            {
                LoadSceneImagesTool(sceneName);
            }

            // Clears spawned parts, mode caches and feature maps before the scene's content is
            // created, so nothing from the old scene stays.
            ResetTools();

            Tester.Log(
                "Scene " + scene._ModelMode.ToString() + " app " + AnatomyModuleManager.Instance.ModelMode.ToString(),
                "white");
            // The mode is switched only when it differs. The handler is null-conditional, so
            // without a handler the branches below run on whatever mode is current.
            if (scene._ModelMode == ModelModes.Action)
            {
                if (AnatomyModuleManager.Instance.ModelMode != ModelModes.Action)
                {
                    AnatomyModuleManager.Instance.SetModelModeAndNotifyUI?.Invoke(ModelModes.Action);
                }
            }
            else if (scene._ModelMode == ModelModes.Micro)
            {
                if (AnatomyModuleManager.Instance.ModelMode != ModelModes.Micro)
                {
                    AnatomyModuleManager.Instance.SetModelModeAndNotifyUI?.Invoke(ModelModes.Micro);
                }
            }
            else if (scene._ModelMode == ModelModes.Model)
            {
                if (AnatomyModuleManager.Instance.ModelMode != ModelModes.Model)
                {
                    AnatomyModuleManager.Instance.SetModelModeAndNotifyUI?.Invoke(ModelModes.Model);
                }
            }


            ModelHolderNonVRTransformValues modelHolderPosition;
            Vector3 cameraPosition;

            // Each branch spawns the active mode's content and only caches the other two modes, so
            // switching modes later can restore them from the caches.
            if (AnatomyModuleManager.Instance.ModelMode == ModelModes.Model)
            {
                Tester.Log(
                    "Scene " + scene._ModelMode.ToString() + " app " +
                    AnatomyModuleManager.Instance.ModelMode.ToString(), "white");
                AnatomyModuleManager.Instance.AnatomyDataManager.CachePartsFromScene(scene);
                // Artifacts, gender, feature maps, notes and muscle level are applied only after
                // the parts have spawned. onComplete and clearing _isLoading come last.
                AnatomyModuleManager.Instance.RegionalManager.SpawnCachedParts(() =>
                {
                    Spawner.s_Instance.LoadArtifactsFromScene(scene);
                    AnatomyModuleManager.Instance.SystemsManager.EditChangeGender(scene._Gender);
                    AnatomyModuleManager.Instance.FeatureMappingManager.SpawnFeatureMapsFromScene(scene
                        ._FeatureMapInfos);
                    AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager._ScreenNoteManager
                        .CreateNotesFromScene(scene._ScreenNoteData);
                    AnatomyModuleManager.Instance.SystemsManager.SetMuscleLevel(scene._MuscleLevel);
                    UpdateArtifactsOnLoadScene?.Invoke();
                    onComplete?.Invoke();
                    _isLoading = false;
                });

                AnatomyModuleManager.Instance.ActionsManager.CacheActionFromScene(scene);

                AnatomyModuleManager.Instance.MicroscopicManager.CacheMicroFromScene(scene);

                modelHolderPosition = scene._ModelHolderValues;

                cameraPosition = scene._ModelCameraPosition;
            }
            else if (AnatomyModuleManager.Instance.ModelMode == ModelModes.Action)
            {
                Tester.Log(
                    "Scene " + scene._ModelMode.ToString() + " app " +
                    AnatomyModuleManager.Instance.ModelMode.ToString(), "white");
                AnatomyModuleManager.Instance.AnatomyDataManager.CachePartsFromScene(scene);

                // In Action mode the action spawns asynchronously, while notes and artifacts are
                // applied straight away without waiting for it.
                AnatomyModuleManager.Instance.ActionsManager.SpawnActionFromScene(scene, () =>
                {
                    onComplete?.Invoke();
                    _isLoading = false;
                });

                AnatomyModuleManager.Instance.MicroscopicManager.CacheMicroFromScene(scene);
                AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager._ScreenNoteManager
                    .CreateNotesFromScene(scene._ScreenNoteData);
                modelHolderPosition = scene._ActionHolderValues;

                cameraPosition = scene._ActionCameraPosition;
                Spawner.s_Instance.LoadArtifactsFromScene(scene);
            }
            else if (AnatomyModuleManager.Instance.ModelMode == ModelModes.Micro)
            {
                Tester.Log(
                    "Scene " + scene._ModelMode.ToString() + " app " +
                    AnatomyModuleManager.Instance.ModelMode.ToString(), "white");
                AnatomyModuleManager.Instance.AnatomyDataManager.CachePartsFromScene(scene);

                AnatomyModuleManager.Instance.ActionsManager.CacheActionFromScene(scene);

                // In Micro mode notes are created inside the spawn callback, after onComplete has
                // already run.
                AnatomyModuleManager.Instance.MicroscopicManager.SpawnMicroFronScene(scene, () =>
                {
                    onComplete?.Invoke();
                    AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager._ScreenNoteManager
                        .CreateNotesFromScene(scene._ScreenNoteData);
                    _isLoading = false;
                });

                modelHolderPosition = scene._MicroHolderValues;

                cameraPosition = scene._MicroCameraPosition;
                Spawner.s_Instance.LoadArtifactsFromScene(scene);
            }
            else
            {
                Tester.Log(
                    "Scene " + scene._ModelMode.ToString() + " app " +
                    AnatomyModuleManager.Instance.ModelMode.ToString(), "white");
                AnatomyModuleManager.Instance.AnatomyDataManager.CachePartsFromScene(scene);

                AnatomyModuleManager.Instance.ActionsManager.CacheActionFromScene(scene);

                AnatomyModuleManager.Instance.MicroscopicManager.CacheMicroFromScene(scene);

                modelHolderPosition = scene._ModelHolderValues;

                cameraPosition = scene._ModelCameraPosition;

                Spawner.s_Instance.LoadArtifactsFromScene(scene);
                onComplete?.Invoke();
                _isLoading = false;
            }

            // Lines are redrawn in every mode, right away, not inside the spawn callbacks.
            AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager.paintTool
                .CreateLinesFromScene(scene._LineData);

            AnatomyModuleManager.Instance._ModelHolder.transform.position = modelHolderPosition._Position;

            AnatomyModuleManager.Instance._ModelHolder.transform.rotation = Quaternion.identity;
            AnatomyModuleManager.Instance._ModelHolder.transform.rotation = modelHolderPosition._Rotation;
            // Scale is restored only in VR; outside VR it keeps the value set by the reset in
            // ResetTools.
            if (AppManager.Instance._IsVR)
            {
                AnatomyModuleManager.Instance._ModelHolder.transform.localScale = modelHolderPosition._Scale;
            }

            if (!AppManager.Instance._IsVR)
            {
                CameraController.s_Instance.SetCameraPosition(cameraPosition);
            }


            // Raised even when the saved level is zero, so the explosion tool is always brought to
            // the saved value.
            OnExplosionUpdated?.Invoke(scene._ExplosionLevel);

            if (scene._Dissolve._IsActive)
            {
                OnDissolveLoaded?.Invoke(scene._Dissolve);
            }

            if (scene._DissolveVR._IsActive)
            {
                OnDissolveLoadedVR?.Invoke(scene._DissolveVR);
            }

            // Outside a room every player updates the tools UI; inside a room only the true master
            // does.
            if (!PhotonNetwork.inRoom || NetworkManager.isTrueMaster)
            {
                OnSceneLoadedNotifyUI?.Invoke(scene._ToolsUISceneElements);
            }

            // The true master in a room pushes the loaded scene to the others as a background
            // feature.
            if (PhotonNetwork.inRoom && NetworkManager.isTrueMaster)
            {
                CoroutineInvoker.Instance.RunFeature(new Feature(SceneSyncSender(scene)));
            }
        }

        /// <summary>
        /// When a name is both local and remote, the local metadata is used. Remote metadata
        /// arrives asynchronously. A name found in neither store never calls the callback.
        /// </summary>
        public void LoadSceneMetadata(string sceneName, System.Action<SceneMetadataXML> onReturnSceneMetaDataXml)
        {
            if (IsBoth(sceneName))
            {
                SceneMetadataXML metadata = null;
                metadata = _LocalFiles[sceneName].GetMetaDataXML<SceneMetadataXML>();

                onReturnSceneMetaDataXml?.Invoke(metadata);
            }
            else if (IsLocal(sceneName))
            {
                SceneMetadataXML metadata = null;

                metadata = _LocalFiles[sceneName].GetMetaDataXML<SceneMetadataXML>();

                onReturnSceneMetaDataXml?.Invoke(metadata);
            }
            else if (IsRemote(sceneName))
            {
                GetRemoteSceneMetaDataXml(sceneName, onReturnSceneMetaDataXml);
            }
        }

        /// <summary>
        /// Downloads the metadata bytes and deserializes them with XmlSerializer. On a download
        /// error only a log entry is written and the callback is not called.
        /// </summary>
        private void GetRemoteSceneMetaDataXml(string sceneName, System.Action<SceneMetadataXML> onSceneMetadataXml)
        {
            AppManager.Instance._UserAssetsManager.DownloadFileMetaData(_RemoteFiles[sceneName],
                bytes =>
                {
                    XmlSerializer reader = new XmlSerializer(typeof(SceneMetadataXML));
                    SceneMetadataXML sceneMetadataXml = null;
                    using (Stream stream = new MemoryStream(bytes))
                    {
                        sceneMetadataXml = reader.Deserialize(stream) as SceneMetadataXML;
                    }

                    onSceneMetadataXml?.Invoke(sceneMetadataXml);
                }, error => { Debug.LogError(sceneName + "   FAILED TO LOAD REMOTE CONTENT"); },
                null, "https://files.example/files/scene_files/");
        }

        /// <summary>
        /// Empties the image dictionary, then refills it from the local file's resources. It
        /// returns without doing anything when no image note manager exists.
        /// </summary>
        public void LoadSceneImagesTool(string filename)
        {
            SceneImageData sceneImageData = null;
            if (AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager._ScreenNoteManager
                    ._ImageScreenNoteManager != null)
            {
                AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager._ScreenNoteManager
                    ._ImageScreenNoteManager._SceneLoadedImagesDict.Clear();
            }
            else
            {
                return;
            }


            _LocalFiles[filename].TryGetResoursesXML(out sceneImageData);

            // Null entries are skipped, and when two images share a name the first one is kept.
            if (!string.IsNullOrEmpty(filename) && _LocalFiles.ContainsKey(filename) &&
                _LocalFiles[filename].TryGetResoursesXML(out sceneImageData))
            {
                foreach (var imageData in sceneImageData._SceneImageByteArray)
                {
                    if (imageData != null && !AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager
                            ._ScreenNoteManager._ImageScreenNoteManager._SceneLoadedImagesDict
                            .ContainsKey(imageData._ImageName))
                    {
                        AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager._ScreenNoteManager
                            ._ImageScreenNoteManager._SceneLoadedImagesDict.Add(imageData._ImageName,
                                imageData._ImagePathArrayBytes);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when _scenesDirectory plus filename is not an existing file and false when
        /// it is. No extension is added to the name.
        /// </summary>
        public bool SceneExists(string filename)
        {
            Tester.Log(_scenesDirectory + filename, "white");
            return !File.Exists(_scenesDirectory + filename);
        }

        /// <summary>
        /// Marks the workspace as an unsaved "New Scene" and clears it. The next SaveCurrentScene
        /// goes through SaveNewSceneAction.
        /// </summary>
        public void NewScene()
        {
            _currentLoadedScene = "New Scene";
            _isCurrentSceneNew = true;
            onFileLoaded?.Invoke(_currentLoadedScene);
            ResetTools();
        }

        /// <summary>
        /// NetworkManager.LockNet is true for the whole reset and false again at the end. An
        /// exception in between leaves it true.
        /// </summary>
        private void ResetTools()
        {
            NetworkManager.LockNet = true;
            AnatomyModuleManager.Instance._ToolsManager.ResetTools();
            if (!AppManager.Instance._IsVR)
            {
                // The model holder and camera are reset only outside VR.
                AnatomyModuleManager.Instance.ModelTransformInteractionControllerNonVrBase
                    .ResetModelHolderTransformValues();
                CameraController.s_Instance.ResetCamera(false);
            }

            AnatomyModuleManager.Instance.AnatomyDataManager.DeleteAndClearCachedSpawnedParts();


            AnatomyModuleManager.Instance.ActionsManager.DeleteAndResetCache();


            AnatomyModuleManager.Instance.MicroscopicManager.DeleteAndResetCache();
            AnatomyModuleManager.Instance.FeatureMappingManager.DeleteAllFeatureMaps();
            Tester.Log("Reset tools", "white");
            ResetToolsUI?.Invoke();
            NetworkManager.LockNet = false;
        }

        /// <summary>
        /// Clears the file collections and the singleton reference. Categories and the open scene
        /// name stay on this object.
        /// </summary>
        public IEnumerator DestroyFeature(System.Action onComplete = null, System.Action onSuccess = null,
            System.Action onError = null)
        {
            _sceneNames.Clear();
            _RemoteFiles.Clear();
            _LocalFiles.Clear();
            _instance = null;
            yield return null;
        }

        /// <summary>
        /// Sends the scene to the other players. FilterPartStateData moves changed parts out of
        /// scene._PartStateData, which changes the caller's scene. Unchanged parts are then sent as
        /// runs (start id plus offset), and changed parts in batches half a second apart under code
        /// 5400. Everything else follows in one message under code 5300.
        /// </summary>
        private IEnumerator SceneSyncSender(SceneXML scene)
        {
            //Filter out the ones that are changed
            FilterPartStateData(scene._PartStateData);
            ExtractPartDataCons(FilteredPartStateData);

            List<PartDataCons> AllCons = new List<PartDataCons>();
            foreach (var g in AllPDCons)
            {
                PartDataCons p = new PartDataCons();
                p.StartC = g.First()._Id;
                // Ids are read as a four-character prefix and a five-digit number. For the run
                // XXXX00010…XXXX00013 the offset is 13 − 10 = 3.
                p.offset = int.Parse(g.Last()._Id.Substring(4, 5)) - int.Parse(g.First()._Id.Substring(4, 5));
                AllCons.Add(p);
            }

            Tester.Log("WILL SEND: " + AllCons.ToArray().Length, "white");


            Tester.Log(ChangedPSParts.Count, "white");
            // Captured before the batches empty the list; receivers wait for this many parts in
            // SceneLoadListener.
            int changedpartscount = ChangedPSParts.Count;
            // True marks the first batch, so receivers start a fresh ReceivedParts list.
            // SendChangedParts sets it false after sending a partial batch.
            bool startchanged = true;
            while (ChangedPSParts.Count > 0)
            {
                SendChangedParts(ref ChangedPSParts, ref startchanged);
                yield return new WaitForSeconds(.5f);
            }

            Tester.Log(scene._PartStateData.ToArray().Length, "white");
            // The unchanged parts are not sent as data, only as runs in ConsParts. Order takes the
            // next value from NetworkManager.IncStateCounter.
            Dictionary<string, object> msg = new Dictionary<string, object>()
            {
                {"ScreenNoteData", scene._ScreenNoteData.ToArray()},
                {"FeatureMapInfos", scene._FeatureMapInfos.ToArray()},
                {"LineData", scene._LineData.ToArray()},
                {"ToolArtifacts", scene._ToolArtifacts.ToArray()},
                {"ToolArtifactsGroups", scene._ToolArtifactGroups.ToArray()},
                {"ChangedPartsCount", changedpartscount},
                {"ConsParts", AllCons.ToArray()},
                {"ModelHolderValues", scene._ModelHolderValues},
                {"MicroHolderValues", scene._MicroHolderValues},
                {"ActionHolderValues", scene._ActionHolderValues},
                {"isVR", scene._IsVR},
                {"ModelMode", (int)scene._ModelMode},
                {"ModelCameraPosition", scene._ModelCameraPosition},
                {"ActionCameraPosition", scene._ActionCameraPosition},
                {"MicroCameraPosition", scene._MicroCameraPosition},
                {"ActionId", scene._ActionId},
                {"MicroId", scene._MicroId},
                {"DissolveSceneState", scene._Dissolve},
                {"DissolveSceneStateVR", scene._DissolveVR},
                {"ToolsUISceneElements", scene._ToolsUISceneElements.ToArray()},
                {"Gender", scene._Gender},
                {"Order", NetworkManager.IncStateCounter()}
            };
            // A pending restore target gets the message alone and is then cleared; otherwise the
            // message goes to everyone.
            if (NetworkManager.PlayerToRestore != null)
            {
                NetworkManager.OnModeAction?.Invoke(5300, msg, NetworkManager.PlayerToRestore);
                NetworkManager.PlayerToRestore = null;
            }
            else
            {
                NetworkManager.OnModeAction?.Invoke(5300, msg);
            }

            yield return null;
        }


        /// <summary>
        /// Results handed from FilterPartStateData and ExtractPartDataCons to SceneSyncSender; they
        /// live on the instance between calls.
        /// </summary>
        private List<PartStateData> FilteredPartStateData = new List<PartStateData>();
        private List<PartStateData> ChangedPSParts = new List<PartStateData>();

        /// <summary>
        /// Iterates a copy because it removes items from PD while scanning. PD is the caller's
        /// list, so the scene loses its changed parts, and FilteredPartStateData then points at
        /// that same list.
        /// </summary>
        public void FilterPartStateData(List<PartStateData> PD)
        {
            List<PartStateData> ToSend = PD.ToList();

            //Get all the changed ones form the list 
            foreach (PartStateData p in ToSend)
            {
                if (CheckChangedPartStateData(p))
                {
                    ChangedPSParts.Add(p);
                    PD.Remove(p);
                }
            }

            FilteredPartStateData = PD;
            Tester.Log(FilteredPartStateData.Count, "white");
            Tester.Log(ChangedPSParts.Count, "white");
        }

        /// <summary>
        /// Sends 100 parts only when the room has more than 10 players and more than 100 parts
        /// remain; otherwise all remaining parts go in one message and the list is emptied. For
        /// example, 250 parts with 12 players are sent as 100, 100 and then 50; with 10 or fewer
        /// players all 250 go at once.
        /// </summary>
        public void SendChangedParts(ref List<PartStateData> PSD, ref bool start)
        {
            if (PhotonNetwork.room.PlayerCount > 10 && PSD.Count > 100)
            {
                //Send 100 
                var newPSDList = new List<PartStateData>();
                newPSDList = PSD.GetRange(0, 100);
                PSD.RemoveRange(0, 100);
                Dictionary<string, object> sentmsg = new Dictionary<string, object>()
                {
                    {"ChangedParts", newPSDList.ToArray()},
                    {"StartChanged", start},
                    {"Order", NetworkManager.IncStateCounter()}
                };
                NetworkManager.OnModeAction?.Invoke(5400, sentmsg);
                start = false;
            }
            else
            {
                var newPSDList = new List<PartStateData>();
                var msg = new Dictionary<string, object>()
                {
                    {"ChangedParts", PSD.ToArray()},
                    {"StartChanged", start},
                    {"Order", NetworkManager.IncStateCounter()}
                };
                NetworkManager.OnModeAction?.Invoke(5400, msg);
                PSD.Clear();
            }
        }

        /// <summary>
        /// Replaced on each non-empty ExtractPartDataCons call. Empty input returns early and
        /// leaves the previous runs in place.
        /// </summary>
        private List<PartStateData[]> AllPDCons = new List<PartStateData[]>();

        /// <summary>
        /// Splits the list, in its given order, into runs where each id has the same four-character
        /// prefix and a five-digit number one above the previous id. Ids need digits at positions 4
        /// to 8, or Substring or int.Parse throws. For example, XXXX00001, XXXX00002, XXXX00005
        /// gives [1,2] and [5].
        /// </summary>
        public void ExtractPartDataCons(List<PartStateData> PD)
        {
            Tester.Log("ALL PD COUNT: " + PD.Count, "white");
            if (PD.Count == 0)
            {
                return;
            }

            List<PartStateData> conarray = new List<PartStateData>();
            AllPDCons = new List<PartStateData[]>();
            conarray.Add(PD[0]);
            if (PD.Count == 1)
            {
                AllPDCons.Add(conarray.ToArray());
            }
            else
            {
                for (int i = 1; i < PD.Count; i++)
                {
                    if (PD[i]._Id.Substring(0, 4) == PD[i - 1]._Id.Substring(0, 4) &&
                        int.Parse(PD[i]._Id.Substring(4, 5)) == int.Parse(PD[i - 1]._Id.Substring(4, 5)) + 1)
                    {
                        conarray.Add(PD[i]);
                    }
                    else
                    {
                        AllPDCons.Add(conarray.ToArray());
                        conarray.Clear();
                        conarray.Add(PD[i]);
                    }

                    // At the last element the open run is closed, so a trailing run is not lost;
                    // the re-seeded list is not used after that.
                    if (i == PD.Count - 1)
                    {
                        AllPDCons.Add(conarray.ToArray());
                        conarray.Clear();
                        conarray.Add(PD[i]);
                    }
                }
            }

            Tester.Log(AllPDCons.Count, "white");
            // The total is only logged, as a check that every part landed in a run.
            int tot = 0;
            foreach (var consdata in AllPDCons)
            {
                tot += consdata.Length;
            }

            Tester.Log("ALL GROUP COUNTS: " + tot, "white");
        }


        //Check if a partstatedata is changed
        public bool CheckChangedPartStateData(PartStateData ps)
        {
            if (!ps._IsHidden && !ps._IsFaded && ps._LocalRotation == Vector3.zero && !ps._IsFeatureMap &&
                ps._toolArtifacts.Count == 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Receiver-side buffer for batches from SendChangedParts; SceneLoadListener waits until it
        /// holds the announced number of parts.
        /// </summary>
        public List<PartStateData> ReceivedParts = new List<PartStateData>();

        /// <summary>
        /// A batch with start set begins a fresh list and later batches append to it, so the first
        /// batch has to arrive first.
        /// </summary>
        public void ReceiveChangedParts(PartStateData[] changedparts, bool start)
        {
            Tester.Log("receive changed aprts enum", "white");
            if (start)
            {
                ReceivedParts = new List<PartStateData>();
            }

            ReceivedParts.AddRange(changedparts.ToList());
        }

        /// <summary>
        /// Waits frame by frame until ReceivedParts.Count equals changedparts exactly, then adds
        /// the received parts to the scene. It restores the scene through LoadScene with an empty
        /// name. The completion callback reapplies the current gender.
        /// </summary>
        public IEnumerator SceneLoadListener(SceneXML scene, int changedparts)
        {
            if (changedparts > 0)
            {
                while (ReceivedParts.Count != changedparts)
                {
                    yield return new WaitForEndOfFrame();
                }

                scene._PartStateData.AddRange(ReceivedParts);
                LoadScene("",
                    () =>
                    {
                        AnatomyModuleManager.Instance.SystemsManager.EditChangeGender(AnatomyModuleManager.Instance
                            .SystemsManager.SystemGender);
                    }, scene);
                scene = new SceneXML();
            }
            else
            {
                LoadScene("",
                    () =>
                    {
                        AnatomyModuleManager.Instance.SystemsManager.EditChangeGender(AnatomyModuleManager.Instance
                            .SystemsManager.SystemGender);
                    }, scene);
                scene = new SceneXML();
            }

            yield return null;
        }

        /// <summary>
        /// Sends the live workspace state rather than a saved file. It goes to PlayerToRestore if
        /// one is set.
        /// </summary>
        public void RestoreClient()
        {
            var scene = SaveSceneData();
            CoroutineInvoker.Instance.RunFeature(new Feature(SceneSyncSender(scene)));
        }

        /// <summary>
        /// An unknown name does nothing, and onComplete is not called.
        /// </summary>
        public void DeleteLocalFile(string sceneName, System.Action onComplete)
        {
            if (_LocalFiles.ContainsKey(sceneName))
            {
                _LocalFiles.Remove(sceneName);
                _sceneNames.Remove(sceneName);
                AppManager.Instance._UserAssetsManager.DeleteLocalAssetFile(sceneName, _currentFileType);
                onComplete?.Invoke();
            }
        }

        /// <summary>
        /// The loading screen closes on both outcomes. Any local copy is left alone.
        /// </summary>
        public void DeleteRemoteFile(string sceneName, System.Action onSuccess, System.Action onError)
        {
            if (_RemoteFiles.ContainsKey(sceneName))
            {
                LoadingUIManager.Instance.OpenLoadingScreen(false, "", "");
                CoroutineInvoker.Instance.StartCoroutine(AppManager.Instance._UserAssetsManager.DeleteCloudFile(
                    sceneName, AppManager.Instance._IsVR ? "anatomy_sceneVR" : "anatomy_scene", () =>
                    {
                        _RemoteFiles.Remove(sceneName);
                        onSuccess?.Invoke();
                        LoadingUIManager.Instance.CloseLoadingScreen();
                    },
                    error =>
                    {
                        onError?.Invoke();
                        LoadingUIManager.Instance.CloseLoadingScreen();
                    }));
            }
        }

        /// <summary>
        /// Runs as a task for UploadScene. It looks up the local asset file three times, once per
        /// part, and zips the resources when present.
        /// </summary>
        private SceneDataBytes GetSceneDataBytes(string sceneName)
        {
            byte[] fileData = AppManager.Instance._UserAssetsManager.GetLocalAssetFile(sceneName, _currentFileType)
                .GetFileBytes();
            byte[] fileMetaData = AppManager.Instance._UserAssetsManager.GetLocalAssetFile(sceneName, _currentFileType)
                .GetMetaDataBytes();

            var resourcesXmlData = AppManager.Instance._UserAssetsManager
                .GetLocalAssetFile(sceneName, _currentFileType)
                .GetResoursesBytes();
            byte[] resources;
            if (resourcesXmlData != null)
            {
                resources = HelperFunctions.Zip(resourcesXmlData);
            }
            else
            {
                resources = null;
            }

            return new SceneDataBytes()
            {
                fileData = fileData, fileMetaData = fileMetaData, resourcesdata = resources
            };
        }

        /// <summary>
        /// Reads the file bytes off the main thread through TaskInvoker, then posts them with a
        /// loading screen and a translated toast for each outcome. On a name clash a yes/no dialog
        /// appears; on yes the remote copy is deleted and the upload retried with empty callbacks,
        /// so OnComplete and OnError are not called on that path.
        /// </summary>
        public void UploadScene(string sceneName, System.Action OnComplete, System.Action OnError)
        {
            TaskInvoker.RunAsTask(() => GetSceneDataBytes(sceneName), sceneDataBytes =>
            {
                LoadingUIManager.Instance.OpenLoadingScreen(false, "", "");
                PostFileForm postForm = new PostFileForm(sceneDataBytes.fileData, sceneName,
                    sceneDataBytes.fileMetaData, sceneDataBytes.resourcesdata,
                    AppManager.Instance._IsVR ? "anatomy_sceneVR" : "anatomy_scene");
                CoroutineInvoker.Instance.StartCoroutine(AppManager.Instance._UserAssetsManager.AddCloudFile(postForm,
                    uploadedData =>
                    {
                        LoadingUIManager.Instance.CloseLoadingScreen();
                        // Add throws if the name is already in _RemoteFiles.
                        _RemoteFiles.Add(sceneName, uploadedData);
                        ToastMessageUIManager.Instance.ShowToastTranslatedMessage("MM0457");
                        OnComplete?.Invoke();
                    },
                    e =>
                    {
                        LoadingUIManager.Instance.CloseLoadingScreen();
                        Tester.PrintString(e, "white");
                        ToastMessageUIManager.Instance.ShowToastTranslatedMessage("MM0347");
                        OnError?.Invoke();
                    }, (onSameName, filedata) =>
                    {
                        LoadingUIManager.Instance.CloseLoadingScreen();
                        DialogueUIManager.Instance.OpenYesNoDialogue("MM0303", () =>
                        {
                            DeleteRemoteFile(sceneName,
                                () =>
                                {
                                    UploadScene(sceneName, () => { }, () => { });
                                }, () => { });
                        });
                    }, null));
            });
        }

        /// <summary>
        /// Returns the remote entry's unique_hash, or an empty string when the name is not remote.
        /// </summary>
        public string GetShareHash(string name)
        {
            string hashCode = "";
            if (_RemoteFiles.ContainsKey(name))
            {
                hashCode = _RemoteFiles[name].unique_hash;
                return hashCode;
            }

            return hashCode;
        }

        /// <summary>
        /// If a local file of that name exists, the user is asked first; on yes the local file is
        /// deleted and the download follows. Declining changes nothing and calls neither callback.
        /// </summary>
        public void DownLoadScene(string sceneName, System.Action onSuccess, System.Action onError)
        {
            LoadingUIManager.Instance.OpenLoadingScreen(false, "", "");
            if (_LocalFiles.ContainsKey(sceneName))
            {
                LoadingUIManager.Instance.CloseLoadingScreen();
                DialogueUIManager.Instance.OpenYesNoDialogue("MM0449",
                    () => { DeleteLocalFile(sceneName, () => { DownloadIfSameSceneDoesNotExist(sceneName, onSuccess, onError); }); },
                    () => { });
            }
            else
            {
                DownloadIfSameSceneDoesNotExist(sceneName, onSuccess, onError);
            }
        }

        /// <summary>
        /// Throws when sceneName is not in _RemoteFiles. On success the file is added to both local
        /// lists, and Add throws if the name is already local.
        /// </summary>
        private void DownloadIfSameSceneDoesNotExist(string sceneName, System.Action onSuccess, System.Action onError)
        {
            LoadingUIManager.Instance.OpenLoadingScreen(false, "", "");
            AppManager.Instance._UserAssetsManager.DownloadFile(_RemoteFiles[sceneName], assetfile =>
            {
                _LocalFiles.Add(sceneName, assetfile);
                _sceneNames.Add(sceneName);
                onSuccess?.Invoke();
                LoadingUIManager.Instance.CloseLoadingScreen();
            },
            error =>
            {
                onError?.Invoke();
                LoadingUIManager.Instance.CloseLoadingScreen();
            }, null, null, "https://files.example/files/scene_files/");
        }

        /// <summary>
        /// With asset management, returns true when the name is in neither store; without it, true
        /// when the name is not local.
        /// </summary>
        public bool DeleteLocalOrRemote(string sceneName)
        {
            bool def = false;

            if (AppManager.Instance._HasAssetManagement)
            {
                if (!_LocalFiles.ContainsKey(sceneName) && !_RemoteFiles.ContainsKey(sceneName))
                {
                    def = true;
                }
            }
            else
            {
                if (!_LocalFiles.ContainsKey(sceneName))
                {
                    def = true;
                }
            }

            return def;
        }

        /// <summary>
        /// IsBoth, IsLocal and IsRemote test membership only; LoadSceneMetadata uses them to pick a
        /// source.
        /// </summary>
        public bool IsBoth(string sceneName)
        {
            bool def = false;
            if (_LocalFiles.ContainsKey(sceneName) && _RemoteFiles.ContainsKey(sceneName))
            {
                def = true;
            }

            return def;
        }

        public bool IsLocal(string sceneName)
        {
            bool def = false;
            if (_LocalFiles.ContainsKey(sceneName))
            {
                def = true;
            }

            return def;
        }

        public bool IsRemote(string sceneName)
        {
            bool def = false;
            if (_RemoteFiles.ContainsKey(sceneName))
            {
                def = true;
            }

            return def;
        }
    }
}
