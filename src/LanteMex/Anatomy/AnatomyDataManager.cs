/*
 * Keeps anatomy data and per-part scene state as one lazily created singleton. InitializeFeature
 * must run first: it takes the model holder, reads two addressable XML text assets, builds an
 * empty GameObject per system and subsystem under the holder, and registers a state for every
 * part. SpawnPart and DespawnPart then attach or release part objects and keep the spawned-part,
 * subsystem and system registries in step. The caching methods save the visible part ids and the
 * model-holder and camera values so a later mode switch can restore them. Public delegates let UI
 * components react, and DestroyFeature releases assets and drops the singleton.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using LanteMex.Scheduling.Coroutines;

using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.InputSystem;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;

namespace LanteMex.Anatomy
{
    public class AnatomyDataManager : IFeature<AnatomyDataManager>
    {
        /// <summary>
        /// Holds only parts whose GameObject is in the scene; each value is the same PartState
        /// object stored in _partStates, so edits through either dictionary are shared.
        /// </summary>
        public Dictionary<string, PartState> _SpawnedParts = new Dictionary<string, PartState>();
        /// <summary>
        /// Subsystems and systems enter these when their first part spawns in SpawnPart, and
        /// DespawnPart removes them through RemovePart callbacks.
        /// </summary>
        public Dictionary<string, SubSystemState> _SpawnedSubSystems = new Dictionary<string, SubSystemState>();
        public Dictionary<string, SystemState> _SpawnedSystems = new Dictionary<string, SystemState>();
        /// <summary>
        /// Ids of parts to bring back later; filled by DeleteAndCacheSpawnedParts from visible
        /// parts or by CachePartsFromScene from a saved scene.
        /// </summary>
        public List<string> _CachedParts = new List<string>();
        /// <summary>
        /// Filled by SelectionObjectData with the selected entry's child-order ids, in reversed
        /// order and without the "N" prefix.
        /// </summary>
        public List<string> PathIds = new List<string>();
        private AnatomyDataManager() { }
        /// <summary>
        /// Reset to null by DestroyFeature, so the next Instance access builds a fresh manager with
        /// empty dictionaries.
        /// </summary>
        private static AnatomyDataManager _instance;
        public static AnatomyDataManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new AnatomyDataManager();
                }
                return _instance;
            }
        }
        private Transform _modelHolder;
        public Transform _ModelHolder
        {
            get { return _modelHolder; }
        }
        /// <summary>
        /// Keyed by Items.xml data ids, which carry no "N" prefix; part ids elsewhere are built as
        /// "N" plus such an id.
        /// </summary>
        private Dictionary<string, ChildrenDataIdsList> _dataIdChildrenDict = new Dictionary<string, ChildrenDataIdsList>();
        public Dictionary<string, ChildrenDataIdsList> DataIdChildrenDict
        {
            get { return _dataIdChildrenDict; }

        }

        private Dictionary<string, SystemInfo> _systemInfos = new Dictionary<string, SystemInfo>();
        public Dictionary<string, SystemInfo> _SystemInfos
        {
            get { return _systemInfos; }
        }

        private Dictionary<string, SubSystemInfo> _subSystemInfos = new Dictionary<string, SubSystemInfo>();
        public Dictionary<string, SubSystemInfo> _SubSystemInfos
        {
            get { return _subSystemInfos; }
        }

        private Dictionary<string, PartInfo> _partInfos = new Dictionary<string, PartInfo>();
        public Dictionary<string, PartInfo> _PartInfos
        {
            get { return _partInfos; }
        }

        private Dictionary<string, SubPartInfo> _subPartInfos = new Dictionary<string, SubPartInfo>();
        public Dictionary<string, SubPartInfo> _SubPartInfos
        {
            get { return _subPartInfos; }
        }



        /// <summary>
        /// Holds a state for every part loaded from AnatomyDataInfo.xml, spawned or not, so
        /// position, fade and hidden flags survive a despawn.
        /// </summary>
        private Dictionary<string, PartState> _partStates = new Dictionary<string, PartState>();
        private Dictionary<string, SubSystemState> _subSystemStates = new Dictionary<string, SubSystemState>();
        public Dictionary<string, SubSystemState> _SubSystemStates
        {
            get { return _subSystemStates; }
        }

        private Dictionary<string, SystemState> _systemStates = new Dictionary<string, SystemState>();

        /// <summary>
        /// Text asset handles are kept so DestroyFeature can release them.
        /// </summary>
        [SerializeField]
        private List<AsyncOperationHandle<TextAsset>> _standardTextHandles = new List<AsyncOperationHandle<TextAsset>>();

        public List<GroupInfo> _CachedGroupInfos;
        /// <summary>
        /// Set from a saved scene in CachePartsFromScene and applied by SelectModelMode, outside VR
        /// only.
        /// </summary>
        public ModelHolderNonVRTransformValues _modelHolderNonVrTransformValues;
        public Vector3 _nonVrCameraPosition;

        public ModelHolderNonVRTransformValues _ModelHolderPcTransformValues
        {
            get { return _modelHolderNonVrTransformValues; }
        }
        public Vector3 _PcCameraPosition
        {
            get { return _nonVrCameraPosition; }
        }

        /// <summary>
        /// parameters[0] must be the Transform that becomes the model holder. Items.xml is read
        /// first, then AnatomyDataInfo.xml; only after the second load yields are its lists read
        /// and converted. Systems must be created before subsystems, because each subsystem is
        /// parented to its system's object.
        /// </summary>
        public IEnumerator InitializeFeature(System.Action<AnatomyDataManager> actionOnSelf = null, System.Action onComplete = null, System.Action onSuccess = null, System.Action onError = null, params object[] parameters)
        {
            // The cast throws if the first parameter is missing or is not a Transform.
            _modelHolder = (Transform)parameters[0];
            yield return LoadAddressablesRemote.LoadAsset<TextAsset>("Assets/Items.xml", (AsyncOperationHandle<TextAsset> handle) =>
            {
                _standardTextHandles.Add(handle);
                DataHolder _txtReader = new DataHolder();
                _txtReader.Load(handle.Result);

                // These arrays are parallel: entry j of each describes the same data id, so the
                // loop below assumes DataChild, DataName and DataLatin are at least as long as
                // DataID.
                DataID = _txtReader.DataID;
                DataName = _txtReader.DataName;
                DataInfo = _txtReader.DataInfo;
                DataLatin = _txtReader.DataLatin;
                DataMaxFileName = _txtReader.DataMaxFileName;
                DataPartOfMaleOrFemale = _txtReader.DataPartOfMaleOrFemale;
                DataChild = _txtReader.DataChild;
                DataDisease = _txtReader.DataDisease;
                DataChildOrder = _txtReader.DataChildOrder;

                for (int j = 0; j < DataID.Length; j++)
                {
                    ChildrenDataIdsList _childrenIdList = new ChildrenDataIdsList();
                    // Comma-separated child ids are trimmed and empty entries dropped, so a
                    // trailing comma adds nothing to childrenids.
                    string[] _childrenSplit = DataChild[j].Trim().Split(',');
                    _childrenIdList.dataname = DataName[j].Trim();
                    _childrenIdList.datanameLatin = DataLatin[j].Trim();
                    _childrenIdList.index = j;
                    
                    foreach (string ids in _childrenSplit)
                    {
                        if (!string.IsNullOrEmpty(ids))
                        {
                            _childrenIdList.childrenids.Add(ids.Trim());
                        }
                    }
                    // When a data id appears twice, only its first row is kept in the dictionary.
                    if (!_dataIdChildrenDict.ContainsKey(DataID[j]))
                    {
                        _dataIdChildrenDict.Add(DataID[j], _childrenIdList);
                    }
                }
            }, (float percent) => { });


            LoadAnatomyData loadDataFromXml = new LoadAnatomyData();
            yield return LoadAddressablesRemote.LoadAsset<TextAsset>("Assets/AnatomyDataInfo.xml", (AsyncOperationHandle<TextAsset> handle) =>
            {
                _standardTextHandles.Add(handle);
                loadDataFromXml.LoadXMLFromString(handle.Result.text);

            }, null);

            List<SystemInfo> systemInfos = loadDataFromXml._SystemInfos;
            List<SubSystemInfo> subSystemInfos = loadDataFromXml._SubSystemInfos;
            List<PartInfo> partInfos = loadDataFromXml._PartInfos;
            List<SubPartInfo> subPartInfos = loadDataFromXml._SubPartInfos;

            Tester.Error($"System: {systemInfos.Count}, Subsystem: {subSystemInfos.Count}, Part: {partInfos.Count}, Subpart: {subPartInfos.Count}", "red");
            // One progress step per loaded entry across all four lists. Progress is reported
            // before step is incremented, so with 200 steps the first report is 0/200 and the last
            // is 199/200.
            int steps = systemInfos.Count + subSystemInfos.Count + partInfos.Count + subPartInfos.Count;
            int step = 0;

            // Convert into game elements
            foreach (SystemInfo systemInfo in systemInfos)
            {
                // Dictionary.Add throws on a repeated system id; only the part loop below skips
                // duplicates.
                _systemInfos.Add(systemInfo._Id, systemInfo);
                GameObject systemObject = new GameObject(systemInfo._Id);
                Transform systemTransform = systemObject.transform;
                systemTransform.parent = _modelHolder;
                systemTransform.localPosition = AnatomyModuleManager._ModelOffset;
                systemTransform.localEulerAngles = Vector3.zero;
                _systemStates.Add(systemInfo._Id, new SystemState(systemInfo._Id, systemObject));
                LoadingUIManager.Instance.LoadingPercent((float)step++ / (float)steps);
            }
            int i = 0;
            foreach (SubSystemInfo subSystemInfo in subSystemInfos)
            {
                _subSystemInfos.Add(subSystemInfo._Id, subSystemInfo);
                GameObject subSystemObject = new GameObject(subSystemInfo._Id);
                Transform subSystemTransform = subSystemObject.transform;
                subSystemTransform.parent = _systemStates[subSystemInfo._ParentSystemId]._GameObject.transform;
                subSystemTransform.localPosition = subSystemInfo._LocalPosition;
                subSystemTransform.localEulerAngles = subSystemInfo._LocalRotation;
                // Subsystems receive consecutive numbers in load order: the first gets 3001, the
                // second 3002.
                _subSystemStates.Add(subSystemInfo._Id, new SubSystemState(subSystemInfo._Id, subSystemObject, 3001 + i++));
                LoadingUIManager.Instance.LoadingPercent((float)step++ / (float)steps);
                // step counts across all lists, so the coroutine pauses for a frame whenever the
                // running total reaches a multiple of 100. This spreads the object creation over
                // several frames.
                if (step % 100 == 0)
                    yield return null;
            }
            // Parts only register data and state here; their GameObjects are created later through
            // SpawnPart.
            foreach (PartInfo partInfo in partInfos)
            {
                if (_partInfos.ContainsKey(partInfo._Id))
                {
                    Tester.Log("Dublicate " + partInfo._Id);
                    continue;
                }
                _partInfos.Add(partInfo._Id, partInfo);
                _partStates.Add(partInfo._Id, new PartState(partInfo));
                LoadingUIManager.Instance.LoadingPercent((float)step++ / (float)steps);

                // Part entries do no object work, so the pause interval is 1000 steps instead of
                // 100.
                if (step % 1000 == 0)
                    yield return null;
            }
            foreach (SubPartInfo subPartInfo in subPartInfos)
            {
                _subPartInfos.Add(subPartInfo._Id, subPartInfo);

                LoadingUIManager.Instance.LoadingPercent((float)step++ / (float)steps);
                if (step % 100 == 0)
                    yield return null;
            }

            // actionOnSelf runs before onComplete, so a caller can store the instance before
            // completion logic uses it.
            actionOnSelf?.Invoke(this);
            onComplete?.Invoke();
        }

        /// <summary>
        /// Returns null when the part id is unknown or when its subsystem has no spawned part yet.
        /// </summary>
        public Transform GetParentTransformOfSpawnedPart(string partId)
        {
            if (_partInfos.ContainsKey(partId) && _SpawnedSubSystems.ContainsKey(_partInfos[partId]._SubSystemId))
            {
                return _SpawnedSubSystems[_partInfos[partId]._SubSystemId]._GameObject.transform;
            }
            else return null;
        }

        /// <summary>
        /// The id must be a loaded part; an unknown id throws from the dictionary indexer.
        /// </summary>
        public void CopyTransformValuesFromPart(Transform targetTransform, string partId)
        {
            targetTransform.localPosition = _partStates[partId]._PartStateData._LocalPositon;
            targetTransform.localEulerAngles = _partStates[partId]._PartStateData._LocalRotation;
            targetTransform.localScale = _partStates[partId]._PartStateData._LocalScale;
        }


        #region actions
        public System.Action DeleteHierarchyDataParts, DeleteAnatomyHierarchyButtons;
        public System.Action<List<string>> _CreateAnatomyHierarchyButtons;
        public System.Action OnModelModeSelected;

        /// <summary>
        /// Starts respawning the cached parts. The two completion callbacks fire from that spawn's
        /// callback, while the non-VR holder and camera values are applied straight after the call.
        /// </summary>
        public void SelectModelMode(System.Action onComplete)
        {
            Tester.Log("SelectModelMode");
            RegionalManager.Instance.SpawnCachedParts(() =>
            {
                OnModelModeSelected?.Invoke();
                onComplete?.Invoke();
            });

            if (!AppManager.Instance._IsVR)
            {
                AnatomyModuleManager.Instance.ModelTransformInteractionControllerNonVrBase.SetModelHolderTransformValues(_modelHolderNonVrTransformValues);
                // A camera position equal to Vector3.zero stands for "not set", so the camera's
                // start position is used instead.
                CameraController.s_Instance.SetCameraPosition(_nonVrCameraPosition == Vector3.zero ? CameraController.s_Instance._CameraStartPos : _nonVrCameraPosition);
            }
        }
        public System.Action DeleteCadaverImages;
        public System.Action DeleteClinicalButtons;
        public string _SelectedDataTextInfo;
        public System.Action SetDefinitionText;
        public System.Action DisplayCadaverImages;
        public System.Action OpenMultiselection;

        #endregion

        public System.Action OnModelModeCached;
        public System.Action<string> OnPartSpawned;
        public System.Action<string> OnPartDespawned;
        public System.Action OnPartBundleDespawn;
        public System.Action<string> FadeOutPartInScene;
        public System.Action<GameObject, string, PartState, bool> ActionOnNewPart;
        /// <summary>
        /// Takes ownership of an already created part object. If the id is already spawned, the
        /// duplicate object is handed to DiscardGameObject and nothing else changes.
        /// </summary>
        public void SpawnPart(string id, GameObject gameObject, System.Func<string, bool> conditionToFadeIn = null)
        {
            if (!_SpawnedParts.ContainsKey(id))
            {
                _SpawnedParts.Add(id, _partStates[id]);
                _partStates[id]._PartGameObject = gameObject;

                Transform newTransform = gameObject.transform;
                // The object is parented under its subsystem's GameObject and gets the stored
                // local position and rotation, but its scale is always reset to one.
                newTransform.parent = _subSystemStates[_partInfos[id]._SubSystemId]._GameObject.transform;
                newTransform.localPosition = _partStates[id]._PartStateData._LocalPositon;
                newTransform.localEulerAngles = _partStates[id]._PartStateData._LocalRotation;
                newTransform.localScale = Vector3.one;
                
                // Child processing and colliders are skipped only when the module is Ultrasound
                // and the app runs on Android; every other pairing gets them.
                if(AppManager.Instance._AppModule != AppModule.Ultrasound || Application.platform != RuntimePlatform.Android)
                {    
                // Actions on part objects after the part is spawned
                    foreach (Transform child in gameObject.transform)
                    {
                        _partStates[id].AddSubParts(child.gameObject);
                        // The first nine characters of each child's name serve as its id, so child
                        // names must be at least nine characters long. The final true marks a
                        // child object; the main object below gets false.
                        ActionOnNewPart?.Invoke(child.gameObject, child.name.Substring(0, 9), _partStates[id], true);
                        child.gameObject.AddComponent<MeshCollider>();
                    }

                // Actions on main object after the part is spawned
                    gameObject.AddComponent<MeshCollider>();
                }
                ActionOnNewPart?.Invoke(gameObject, id, _partStates[id], false);

                conditionToFadeIn?.Invoke(id);

                // A part whose saved state is faded is faded out again as soon as it is spawned.
                if (_partStates[id]._PartStateData._IsFaded)
                {
                    FadeOutPartInScene?.Invoke(id);
                }

                // Saving this object to the global object list
                if (_SpawnedSubSystems.ContainsKey(_partInfos[id]._SubSystemId))
                {
                    _subSystemStates[_partInfos[id]._SubSystemId].AddPart(id);
                }
                else
                {
                    _SpawnedSubSystems.Add(_partInfos[id]._SubSystemId, _subSystemStates[_partInfos[id]._SubSystemId]);
                    _subSystemStates[_partInfos[id]._SubSystemId].AddPart(id);
                    _systemStates[_partInfos[id]._SystemId].AddSubSystem(_partInfos[id]._SubSystemId);
                }
                if (_SpawnedSystems.ContainsKey(_partInfos[id]._SystemId))
                {
                    _systemStates[_partInfos[id]._SystemId].AddPart(id);
                }
                else
                {
                    _SpawnedSystems.Add(_partInfos[id]._SystemId, _systemStates[_partInfos[id]._SystemId]);
                    _systemStates[_partInfos[id]._SystemId].AddPart(id);
                }


                // Listeners are told only after the part is placed and registered with its
                // subsystem and system.
                OnPartSpawned?.Invoke(id);
            }
            else
            {
                AppManager.Instance.DiscardGameObject(gameObject);
            }
        }
        /// <summary>
        /// Does nothing for ids that are not spawned. With resetState false, the part keeps its
        /// saved transform and flags for a later respawn.
        /// </summary>
        public void DespawnPart(string id, bool resetState)
        {
            if (_SpawnedParts.ContainsKey(id))
            {
                // The callbacks drop the subsystem or system from the spawned sets and unlink the
                // subsystem from its system; when they run is up to RemovePart.
                _subSystemStates[_partInfos[id]._SubSystemId].RemovePart(id, () =>
                    {
                        _SpawnedSubSystems.Remove(_partInfos[id]._SubSystemId);
                        _systemStates[_partInfos[id]._SystemId].RemoveSubSystem(_partInfos[id]._SubSystemId);
                    });

                _systemStates[_partInfos[id]._SystemId].RemovePart(id, () =>
                {
                    _SpawnedSystems.Remove(_partInfos[id]._SystemId);
                });

                // The part is deselected and listeners are told while its GameObject still exists,
                // before ReleaseInstance frees it.
                _SpawnedParts[id]._PartGameObject.GetComponent<ISelectable>()?.OnDeselect(true);
                OnPartDespawned?.Invoke(id);

                Addressables.ReleaseInstance(_partStates[id]._PartGameObject);
                _partStates[id]._PartGameObject = null;
                _partStates[id]._SubPartsGameObjects.Clear();
                _SpawnedParts.Remove(id);
                if (resetState)
                    _partStates[id].ResetPartState();
            }
        }
        /// <summary>
        /// OnPartBundleDespawn fires once after all ids are processed, even when the list is empty.
        /// </summary>
        public void DespawnParts(IEnumerable<string> partIds, bool resetState)
        {
            foreach (string id in partIds)
            {
                DespawnPart(id, resetState);
            }
            OnPartBundleDespawn?.Invoke();
        }
        public void SetSystemActive(string id, bool state)
        {
            // The ?. only guards a null stored state; an id missing from the dictionary throws
            // from the indexer first.
            _systemStates[id]?._GameObject.SetActive(state);
        }

        public System.Action GetModelHolderTransformValues;

        public void DeleteAndCacheSpawnedParts()
        {
            // Outside VR, listeners are asked to save the model-holder values before the parts are
            // removed.
            if (!AppManager.Instance._IsVR)
            {
                GetModelHolderTransformValues?.Invoke();
            }

            _CachedParts.Clear();
            // Only parts not flagged hidden are remembered, so hidden parts stay absent when the
            // cache is respawned.
            foreach (var item in _SpawnedParts.Where(x => !x.Value._PartStateData._IsHidden))
            {
                _CachedParts.Add(item.Key);

            }
            // The keys are copied with ToList because DespawnPart removes entries from
            // _SpawnedParts during the loop. Passing false keeps each part's state for the
            // respawn.
            DespawnParts(_SpawnedParts.Keys.ToList(), false);
            OnModelModeCached?.Invoke();
        }
        public void DeleteAndClearCachedSpawnedParts()
        {
            // OnModelModeCached fires while the cache is still filled; the cache is emptied only
            // afterwards.
            DeleteAndCacheSpawnedParts();
            _CachedParts.Clear();
        }

        public PartState GetPartState(string partId)
        {
            if (_partStates.ContainsKey(partId))
            {
                return _partStates[partId];
            }
            else return null;
        }
        /// <summary>
        /// Replaces the cache with every part in the saved scene and loads each part's saved data
        /// into its state. Each id must already be a loaded part.
        /// </summary>
        public void CachePartsFromScene(SceneXML sceneXML)
        {
            _CachedParts.Clear();
            foreach (PartStateData psd in sceneXML._PartStateData)
            {
                _CachedParts.Add(psd._Id);
                _partStates[psd._Id].SetPartData(psd);
                // The transform is reset only when the state is flagged as at its starting
                // position, and only in VR or when the saved local x position equals 10000.
                if(AppManager.Instance._IsVR || _partStates[psd._Id]._PartStateData._LocalPositon.x == 10000)
                {
                    if (_partStates[psd._Id]._PartStateData._isAtStartingPosition)
                    {
                        _partStates[psd._Id].ResetPartTransform();
                    }
                }
            }

            if (!AppManager.Instance._IsVR)
            {
                _modelHolderNonVrTransformValues = sceneXML._ModelHolderValues;
                _nonVrCameraPosition = sceneXML._ModelCameraPosition;
            }

        }

        /// <summary>
        /// Parallel per-entry columns from Items.xml, filled in InitializeFeature and set to null
        /// by DestroyFeature.
        /// </summary>
        public string[] DataID;
        public string[] DataName;
        public string[] DataInfo;
        public string[] DataLatin;
        public string[] DataMaxFileName;
        public string[] DataPartOfMaleOrFemale;
        public string[] DataChild;
        public string[] DataDisease;
        public string[] DataChildOrder;
        /// <summary>
        /// Builds the hierarchy panel for the single selected item; with multiselection on, only
        /// the old hierarchy buttons are removed.
        /// </summary>
        public void SelectionObjectData()
        {
            DeleteAnatomyHierarchyButtons?.Invoke(); //Remove old child objects from anatomy hierarchy

            string selectedPartId = null;
            if (!SelectionController.s_MultiSelectionEnabled)
            {

                if (!string.IsNullOrEmpty(PartToolsManager.s_SelectionController._SelectedPartId))
                {
                    // Drops the first character of the selected id and keeps the next eight, which
                    // turns a part id of "N" plus a data id back into its data id.
                    selectedPartId = PartToolsManager.s_SelectionController._SelectedPartId.Substring(1, 8);
                }
                if (AnatomyModuleManager.Instance.AnatomyDataManager.DataID.Contains(selectedPartId))
                {
                    DeleteCadaverImages?.Invoke();// Remove old cadaver images from anatomy hierarchy
                    int index = System.Array.IndexOf(AnatomyModuleManager.Instance.AnatomyDataManager.DataID, selectedPartId);


                    string selectedDataName = AnatomyModuleManager.Instance.AnatomyDataManager.DataIdChildrenDict[selectedPartId].dataname;
                    // The full selected id is checked against part infos, while the data lookups
                    // above use the shortened id.
                    if (_PartInfos.ContainsKey(PartToolsManager.s_SelectionController._SelectedPartId))
                    {
                        if (index != -1)
                        {
                            string selectedDataChildren = AnatomyModuleManager.Instance.AnatomyDataManager.DataChildOrder[index];

                            _SelectedDataTextInfo = Languages.LanguagesController.Instance.ReturnTranslationofId("D" + selectedPartId);
                            SetDefinitionText?.Invoke(); // Set Defiition text

                            // A child-order entry of three characters or fewer builds no
                            // hierarchy; the text above is still set.
                            if (selectedDataChildren.Length > 3)
                            {
                                string[] childrenIds = selectedDataChildren.Split(',');

                                // The child order is reversed before buttons are built. For
                                // example, "11111111,22222222" yields buttons for N22222222 then
                                // N11111111, followed by the selected item itself.
                                System.Array.Reverse(childrenIds);

                                List<string> finalsplit = new List<string>();


                                if (childrenIds.Length != 0)
                                {
                                    PathIds.Clear();
                                    for (int j = 0; j < childrenIds.Length; j++)
                                    {
                                        PathIds.Add(childrenIds[j]);
                                        // Duplicates are dropped for the button list but kept in
                                        // PathIds.
                                        if (!finalsplit.Contains("N" + childrenIds[j]))
                                            finalsplit.Add("N" + childrenIds[j]);
                                    }

                                    if (PartToolsManager.s_CadaverImages.IsScollViewOpen)
                                        DisplayCadaverImages?.Invoke(); // Get and open Cadaver iamges n the hierarchy list

                                    if (AnatomyModuleManager.Instance.AnatomyDataManager.DataIdChildrenDict.ContainsKey(selectedPartId))
                                    {
                                        if (!finalsplit.Contains("N" + selectedPartId))
                                            finalsplit.Add("N" + selectedPartId);
                                    }
                                    DeleteClinicalButtons?.Invoke(); // Remove the clinical links buttons from the button list

                                    _CreateAnatomyHierarchyButtons?.Invoke(finalsplit); // Create new  childrens buttons in the hierarchy list
                                }
                            }
                        }
                    }
                    else if (_SubPartInfos.ContainsKey(PartToolsManager.s_SelectionController._SelectedPartId))
                    {
                        AnatomyModuleManager.Instance.ModelUIManager.PartToolsUIManager.OpenPartToolsPanel(false, true, "");
                    }
                    
                    
                    // The selection colour is applied whenever the shortened id is a known data
                    // id, whichever branch ran.
                    PartToolsUIManager.s_Instance.PartToolsPanel._SelectedPrimaryLanguageName.color = AppManager.Instance._ThemeManager._CurrentTheme._SelectionColor;


                }
            }
        }
        /// <summary>
        /// Collects the display names and part ids under the named group, then shows only those
        /// parts.
        /// </summary>
        public void DisplaySelectedGroupNames(string name, out List<string> childrennames, out List<string> ids)
        {
            childrennames = new List<string>();
            ids = new List<string>();
            ShowTheSelectedObjectList(name, childrennames, ids); //Display all the normal childs list
            DisplaySelectedParts(ids); // Display all the parts of the normal child list

        }


        /// <summary>
        /// Scans every data entry whose name equals name, so same-named entries all add their
        /// children. Children are deduplicated by display name, not by id. A child that is not a
        /// part but is a data entry is expanded recursively by its name, so nested groups flatten
        /// into their parts.
        /// </summary>
        public void ShowTheSelectedObjectList(string name, List<string> childrennames, List<string> ids)
        {
            foreach (var item in _dataIdChildrenDict)
            {
                if (item.Value.dataname.Equals(name))
                {
                    List<string> childids = _dataIdChildrenDict[item.Key].childrenids;

                    if (childids.Count != 0)
                    {
                        foreach (string childid in childids)
                        {
                            if (!string.IsNullOrEmpty(childid))
                            {
                                if (_partInfos.ContainsKey("N" + childid.Trim()))
                                {
                                    // Shared parts are always listed, whatever the current system
                                    // gender.
                                    if (_partInfos["N" + childid.Trim()]._Gender.Equals(Gender.SHARED))
                                    {
                                        if (!childrennames.Contains(_dataIdChildrenDict[childid].dataname))
                                        {
                                            childrennames.Add(_dataIdChildrenDict[childid].dataname);
                                            ids.Add("N" + childid.Trim());
                                        }
                                    }
                                    if (AnatomyModuleManager.Instance.SystemsManager.SystemGender.Equals(Gender.MALE))
                                    {
                                        if (_partInfos["N" + childid.Trim()]._Gender.Equals(Gender.MALE))
                                        {
                                            if (!childrennames.Contains(_dataIdChildrenDict[childid].dataname))
                                            {
                                                childrennames.Add(_dataIdChildrenDict[childid].dataname);
                                                ids.Add("N" + childid.Trim());
                                            }
                                        }
                                        else if (_partInfos["N" + childid.Trim()]._Gender.Equals(Gender.FEMALE))
                                        {
                                            if (!string.IsNullOrEmpty(_partInfos["N" + childid.Trim()]._OppositeGenderId))
                                            {

                                                string oppoiteDatafileId = _partInfos["N" + childid.Trim()]._OppositeGenderId;
                                                if (!childrennames.Contains(_dataIdChildrenDict[(oppoiteDatafileId.Substring(1, 8))].dataname))
                                                {
                                                    childrennames.Add(_dataIdChildrenDict[(oppoiteDatafileId.Substring(1, 8))].dataname);
                                                    ids.Add(_partInfos[oppoiteDatafileId]._Id);
                                                }
                                            }
                                        }
                                    }
                                    else if (AnatomyModuleManager.Instance.SystemsManager.SystemGender.Equals(Gender.FEMALE))
                                    {
                                        if (_partInfos["N" + childid.Trim()]._Gender.Equals(Gender.FEMALE))
                                        {
                                            if (!childrennames.Contains(_dataIdChildrenDict[childid].dataname))
                                            {
                                                childrennames.Add(_dataIdChildrenDict[childid].dataname);
                                                ids.Add("N" + childid.Trim());
                                            }

                                        }
                                        else if (_partInfos["N" + childid.Trim()]._Gender.Equals(Gender.MALE))
                                        {
                                            if (!string.IsNullOrEmpty(_partInfos["N" + childid.Trim()]._OppositeGenderId))
                                            {

                                                string oppoiteDatafileId = _partInfos["N" + childid.Trim()]._OppositeGenderId;
                                                if (!childrennames.Contains(_dataIdChildrenDict[(oppoiteDatafileId.Substring(1, 8))].dataname))
                                                {
                                                    childrennames.Add(_dataIdChildrenDict[(oppoiteDatafileId.Substring(1, 8))].dataname);
                                                    ids.Add(_partInfos[oppoiteDatafileId]._Id);
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    if (!_partInfos.ContainsKey("N" + childid.Trim()))
                                    {
                                            if (_dataIdChildrenDict.ContainsKey(childid))
                                            {
                                                ShowTheSelectedObjectList(_dataIdChildrenDict[childid].dataname, childrennames, ids);

                                            }
                                     }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns on multiselection first, so each OnSelect below adds to the selection. Listed parts
        /// that are not spawned yet are spawned, even when no part is spawned yet.
        /// </summary>
        public void DisplaySelectedParts(List<string> ids)
        {
            PartToolsManager.s_SelectionController.ToggleMultiSelection(true);//Select multiselection bydefault                 
            if (_SpawnedParts.Count != 0 || ids.Count != 0)
            {
                // Walks backwards by index because DespawnPart removes entries during the loop;
                // going backwards keeps the remaining lower indices valid. Listed parts that are
                // already spawned but not selected are selected.
                for (int i = _SpawnedParts.Count - 1; i >= 0; i--)
                {
                    var item = _SpawnedParts.ElementAt(i);

                    string id = item.Key;
                    GameObject go = item.Value._PartGameObject;
                    if (!ids.Contains(id))
                    {
                        DespawnPart(id, true);
                    }
                    else
                    {
                        if (!PartToolsManager.s_SelectionController._SelectedPartsIds.Contains(id))
                        {
                            go.GetComponent<ISelectable>().OnSelect();
                        }
                    }
                }

                List<string> spawnnewpartsids = new List<string>();

                foreach (var id in ids)
                {
                    if (!_SpawnedParts.ContainsKey(id))
                    {
                        spawnnewpartsids.Add(id);
                    }
                }

                if (spawnnewpartsids.Count != 0)
                {
                    // Missing parts are spawned as one batch and selected in the spawn callback,
                    // where their PartState entries are in _SpawnedParts.
                    AnatomyModuleManager.Instance.RegionalManager.SpawnRegional(RegionalManager.RegionalMode.MergeOnSystems, spawnnewpartsids, () =>
                    {
                        foreach (string id in spawnnewpartsids)
                        {
                            _SpawnedParts[id]._PartGameObject.GetComponent<ISelectable>().OnSelect();
                        }
                    });
                }
            }
            // Any spawned part outside the list is deactivated rather than despawned, and listed
            // ones are reactivated.
            if (_SpawnedParts.Count != 0)
            {
                foreach (var id in _SpawnedParts.Keys)
                {
                    if (!ids.Contains(id))
                    {
                        _SpawnedParts[id]._PartGameObject.SetActive(false);
                    }
                    else
                    {

                        if (!_SpawnedParts[id]._PartGameObject.activeSelf)
                        {
                            _SpawnedParts[id]._PartGameObject.SetActive(true);
                        }
                    }
                }

            }
            ModelUIManager.s_Instance.PartToolsUIManager.SetSelectedText();

        }

        /// <summary>
        /// Releases part instances and text asset handles, destroys the system and subsystem
        /// objects, and drops the singleton. Call it only after InitializeFeature has run.
        /// </summary>
        public IEnumerator DestroyFeature(System.Action onComplete = null, System.Action onSuccess = null, System.Action onError = null)
        {

            // Nulling the arrays and the singleton lets a later Instance access start from
            // scratch.
            DataID = DataName = DataInfo = DataLatin = DataMaxFileName = DataPartOfMaleOrFemale = DataChild = DataDisease = DataChildOrder = null;
            _dataIdChildrenDict.Clear();
            foreach (PartState ps in _SpawnedParts.Values)
            {
                Addressables.ReleaseInstance(ps._PartGameObject);
            }
            foreach (AsyncOperationHandle<TextAsset> ah in _standardTextHandles)
            {
                Addressables.Release(ah);
            }
            foreach (SystemState s in _systemStates.Values)
            {
                MonoBehaviour.Destroy(s._GameObject);
            }
            foreach (SubSystemState s in _subSystemStates.Values)
            {
                MonoBehaviour.Destroy(s._GameObject);
            }
            _standardTextHandles.Clear();
            _SpawnedParts.Clear();
            _subSystemStates.Clear();
            _systemStates.Clear();
            ActionOnNewPart = null;
            _instance = null;
            yield return null;
        }

        /// <summary>
        /// Deactivates every spawned part without despawning it, so all of them stay in
        /// _SpawnedParts; the result is always true.
        /// </summary>
        public bool HideParts()
        {
            foreach (var kvp in _SpawnedParts)
            {
                kvp.Value._PartGameObject.SetActive(false);
            }
            return true;
        }
    }
}
