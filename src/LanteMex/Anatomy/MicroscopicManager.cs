/*
 * Loads and spawns microscopic models and keeps the state needed to restore one after leaving and
 * re-entering micro mode. InitializeFeature must finish first: it fills the id-to-addressable-key
 * map and the per-model position XML files that SpawnMicroscopic reads. Spawning instantiates the
 * model under the anatomy model holder, may move the holder and camera from that XML, and
 * registers every renderer part through TraverseMicroModel, raising OnMicroPartSpawned per part.
 * The cache methods save the holder transform and camera position, and SelectMicroscopicMode
 * respawns the cached id and reapplies them. DestroyFeature releases the loaded handles and drops
 * the singleton.
 */
using LanteMex.Scheduling.Coroutines;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;



namespace LanteMex.Anatomy
{
    public class MicroscopicManager : IFeature
    {
        /// <summary>
        /// Lazily created in Instance without locking; DestroyFeature sets it back to null, so the
        /// next access builds a fresh manager with empty dictionaries.
        /// </summary>
        private static MicroscopicManager _instance;

        public static MicroscopicManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new MicroscopicManager();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Keyed by TextAsset name, so a position file only applies when its asset name equals the
        /// microscopic id passed to SpawnMicroscopic.
        /// </summary>
        private Dictionary<string, TextAsset> _microscopicXmlFilesDict;
        private AsyncOperationHandle<TextAsset> _microscopicXml;
        private AsyncOperationHandle<TextAsset>[] _microscopicXmlFiles;

        /// <summary>
        /// Maps a microscopic id to its addressable key, filled from "id;key" entries in the index
        /// XML during InitializeFeature.
        /// </summary>
        public Dictionary<string, string> _AddressableMicroscopic = new Dictionary<string, string>();

        public Dictionary<string, GameObject> _microscopicObjects = new Dictionary<string, GameObject>();
        /// <summary>
        /// Keyed by the last underscore-separated token of each renderer child's name, as computed
        /// in TraverseMicroModel.
        /// </summary>
        public Dictionary<string, GameObject> _SpawnedMicroscopicPartsObjects = new Dictionary<string, GameObject>();

        /// <summary>
        /// An empty string means nothing is cached; SelectMicroscopicMode then only raises its
        /// events and spawns nothing.
        /// </summary>
        private string _cachedMicroscopic = "";
        public string CachedMicroscopicId { get { return _cachedMicroscopic; } }

        private Dictionary<string, string> _grabbedObjects = new Dictionary<string, string>();

        [SerializeField] private GameObject _modelHolderPrefab;

        public GameObject _DissectMicroHalfGameObject;


        private ModelHolderNonVRTransformValues _modelHolderPcTransformValues = new ModelHolderNonVRTransformValues(Vector3.zero, Quaternion.identity, Vector3.one);
        public ModelHolderNonVRTransformValues _ModelHolderPcTransformValues { get { return _modelHolderPcTransformValues; } }

        /// <summary>
        /// Vector3.zero is treated as unset: SelectMicroscopicMode falls back to the camera
        /// controller's start position in that case.
        /// </summary>
        private Vector3 _pcCameraPosition;
        public Vector3 _PcCameraPosition { get { return _pcCameraPosition; } }

        private MicroscopicManager()
        {
        }

        /// <summary>
        /// Runs the two loads one after the other; the label load only starts after the index XML
        /// callback has filled _AddressableMicroscopic.
        /// </summary>
        public IEnumerator InitializeFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
        {

            _microscopicXmlFilesDict = new Dictionary<string, TextAsset>();

            yield return LoadAddressablesRemote.LoadAsset<TextAsset>("Assets/AddressablesMicro.xml", (microscopicxml) =>
            {
                _microscopicXml = microscopicxml;
                LoadDataFromXml loadDataFromXml = new LoadDataFromXml();
                loadDataFromXml.LoadXMLFromString(_microscopicXml.Result.text);

                foreach (var model in loadDataFromXml.HolderPaths)
                {
                    // For an entry "A;B", A becomes the id and B the addressable key; an entry
                    // without ';' throws IndexOutOfRangeException and a repeated id makes Add
                    // throw.
                    var pair = model.Split(';');
                    _AddressableMicroscopic.Add(pair[0], pair[1]);
                }
            }, null);
            yield return LoadAddressablesRemote.LoadAssetsByLabels<TextAsset>(new List<string>() { "microscopicxml" }, (handles) =>
            {
                // Only the handles of the first label group are kept.
                _microscopicXmlFiles = handles[0].ToArray();
            }, null);

            // Runs after both loads have been yielded, so the handles' Results are available here.
            foreach (var microscopic in _microscopicXmlFiles)
            {
                _microscopicXmlFilesDict.Add(microscopic.Result.name, microscopic.Result);
            }
        }

        /// <summary>
        /// Clears the dissect reference before anything else; an unknown id calls onComplete at
        /// once and returnModel is never called.
        /// </summary>
        public void SpawnMicroscopic(string microscopic, Action onComplete, Action<GameObject> returnModel = null, bool spawnedFromScene = false)
        {
            _DissectMicroHalfGameObject = null;
            if (!_AddressableMicroscopic.ContainsKey(microscopic))
            {
                onComplete?.Invoke();
                return;
            }

            // Started on CoroutineInvoker because this class is not a MonoBehaviour; the method
            // returns before the model exists, so callers must rely on the callbacks.
            CoroutineInvoker.Instance.StartCoroutine(
                LoadAddressablesRemote.InstatiateGameObject(_AddressableMicroscopic[microscopic],
                modelsystem =>
                {
                    // Passing false keeps the prefab's local transform relative to the holder
                    // instead of its world pose.
                    modelsystem.transform.SetParent(AnatomyModuleManager.Instance._ModelHolder.transform, false);
                    if (_microscopicXmlFilesDict.ContainsKey(microscopic))
                    {
                        var m_loadMircoscopicPositions = new LoadMicroscopicPositions();

                        m_loadMircoscopicPositions.LoadMicrosscopicPositionsXml(_microscopicXmlFilesDict[microscopic]);

                        // Holder and camera are moved only on desktop outside VR and mobile AR,
                        // and only when not spawned from a scene, since scene loads restore their
                        // own saved values.
                        if (!AppManager.Instance._IsVR && (!(AppManager.Instance._IsMobile && ArManager.s_IsArEnabled)) && !spawnedFromScene)
                        {
                            AnatomyModuleManager.Instance._ModelHolder.transform.position = m_loadMircoscopicPositions.ModelPosition;
                            Tester.Log("MODEL POS " + AnatomyModuleManager.Instance._ModelHolder.transform.position, AnatomyModuleManager.Instance._ModelHolder, "white");
                            AnatomyModuleManager.Instance._ModelHolder.transform.rotation = Quaternion.identity;
                            AnatomyModuleManager.Instance._ModelHolder.transform.rotation = m_loadMircoscopicPositions.ModelRotation;
                            CameraController.s_Instance.SetCameraPosition(m_loadMircoscopicPositions.CameraPosition);
                            Tester.Log($"{m_loadMircoscopicPositions.ModelPosition} {m_loadMircoscopicPositions.ModelRotation} {m_loadMircoscopicPositions.CameraPosition}", "white");
                        }
                    }
                    else
                    {
                        // Without a position file the model is zeroed locally under the holder and
                        // the holder itself is left where it is.
                        modelsystem.transform.localPosition = new Vector3(0f, 0f, 0f);
                        modelsystem.transform.localRotation = Quaternion.identity;
                    }

                    // Dictionary.Add throws if an instance with the same name is already
                    // registered, so earlier models must be removed with DeleteAllMicroscopic
                    // first.
                    _microscopicObjects.Add(modelsystem.name, modelsystem);

                    if (modelsystem.name.Contains("CRANIAL_NERVE_NUCLEI_MI07001000"))
                    {
                        SetDissect(modelsystem);
                    }
                    
                    // Parts are registered before the id is cached and before the callbacks run,
                    // so returnModel already sees every part in _SpawnedMicroscopicPartsObjects.
                    TraverseMicroModel(modelsystem.transform);
                    _cachedMicroscopic = microscopic;
                    onComplete?.Invoke();
                    returnModel?.Invoke(modelsystem);

                },
                   text =>
                   {
                       // On a failed load only a log is written; neither onComplete nor
                       // returnModel is called.
                       Tester.Log("Not found: " + text, "white");
                   }, null));
        }

        public void ResetMicroscopic()
        {
            foreach (var microscopicPart in _SpawnedMicroscopicPartsObjects.Values)
            {
                microscopicPart.GetComponent<BonePartDemo>().ResetPartTransfrom();
            }
        }

        /// <summary>
        /// Depth-first: each child's subtree is handled before the child's own renderer is checked,
        /// and the root passed in is never itself checked. A child named "A_B_C" gets id "C"; two
        /// parts ending in the same token make Add throw.
        /// </summary>
        private void TraverseMicroModel(Transform microModel)
        {
            foreach (Transform child in microModel)
            {
                if (child.childCount > 0)
                {
                    TraverseMicroModel(child);
                }

                Renderer meshRenderer = child.GetComponent<Renderer>();

                if (meshRenderer)
                {
                    string[] s = child.name.Split('_');
                    string id = s[s.Length - 1];

                    if (AppManager.Instance._IsVR)
                    {
                        // VR parts get hover and persistent label callbacks plus the grab gate
                        // (CanGrab, ObjectGrabbed, ObjectReleased) kept in _grabbedObjects.
                        child.gameObject.AddComponent<BonePartDemo>()._IsSubPart = false;
                        child.GetComponent<BonePartDemo>().Initialize(id, null,
                            VRLabelManager.Instance.OpenHoverLabel, VRLabelManager.Instance.CloseHoverLabel,
                            VRLabelManager.Instance.CreatePersistentLabel, VRLabelManager.Instance.DeletePersistentLabel,
                            CanGrab, ObjectGrabbed, ObjectReleased);
                        child.gameObject.AddComponent<MeshCollider>();

                        _SpawnedMicroscopicPartsObjects.Add(id, child.gameObject);
                        OnMicroPartSpawned?.Invoke(id);
                    }
                    else
                    {
                        // Desktop parts are selection-only; selecting or deselecting one moves the
                        // pivot the model rotates around.
                        BonePartSelectableOnlyDemo bonePart = child.gameObject.AddComponent<BonePartSelectableOnlyDemo>();
                        bonePart._IsSubPart = false;
                        bonePart.Initialize(id, null);
                        bonePart.OnSelectNotifyPivot += AnatomyModuleManager.Instance._PivotController.SelectTransformToRotateAround;
                        bonePart.OnDeSelectNotifyPivot += AnatomyModuleManager.Instance._PivotController.DeselectTransformToRotateAround;
                        child.gameObject.AddComponent<MeshCollider>();

                        _SpawnedMicroscopicPartsObjects.Add(id, child.gameObject);
                        OnMicroPartSpawned?.Invoke(id);
                    }
                }
            }
        }


        #region  Callbacks for grabbing in VR
        /// <summary>
        /// Records who holds the part: the Photon player id when the network check passes,
        /// otherwise "User". Add throws if the id is already held, so CanGrab must be consulted
        /// first.
        /// </summary>
        private void ObjectGrabbed(string objectID)
        {
            if (NetworkManager.Instance.CheckNet(false))
            {
                _grabbedObjects.Add(objectID, PhotonNetwork.player.ID.ToString());
            }
            else
            {
                _grabbedObjects.Add(objectID, "User");
            }
        }

        private void ObjectReleased(string objectID)
        {
            _grabbedObjects.Remove(objectID);
        }

        /// <summary>
        /// A part can be grabbed only while no entry for it exists in _grabbedObjects.
        /// </summary>
        private bool CanGrab(string objectID)
        {
            return !_grabbedObjects.ContainsKey(objectID);
        }

        #endregion

        /// <summary>
        /// Checks only direct children; if several names contain "RIGHT_HALF", the last one found
        /// wins.
        /// </summary>
        private void SetDissect(GameObject modelsystem)
        {
            foreach (Transform childTransform in modelsystem.transform)
            {
                if (childTransform.name.Contains("RIGHT_HALF"))
                {
                    _DissectMicroHalfGameObject = childTransform.gameObject;
                }
            }
        }


        /// <summary>
        /// Does nothing when no dissect half was found for the current model.
        /// </summary>
        public void EnableDissect(bool status)
        {
            if (_DissectMicroHalfGameObject != null)
            {
                _DissectMicroHalfGameObject.SetActive(status);
            }
        }


        #region Cache

        /// <summary>
        /// VR reads the holder values from the VR interaction controller; desktop also stores the
        /// current camera position. OnMicroModeCached fires in both cases.
        /// </summary>
        private void CacheMicroscopic()
        {
            if (AppManager.Instance._IsVR)
            {
                _modelHolderPcTransformValues = ModelTransformInteractionControllerVR.s_Instance.GetModelHolderTransformValues();
            }
            else
            {
                _modelHolderPcTransformValues = AnatomyModuleManager.Instance.ModelTransformInteractionControllerNonVrBase.GetModelHolderTransformValues();
                _pcCameraPosition = CameraController.s_Instance.GetCurrentCameraPosition();
            }

            OnMicroModeCached?.Invoke();

        }

        /// <summary>
        /// Keeps _cachedMicroscopic, so a later SelectMicroscopicMode respawns the same model.
        /// </summary>
        public void DeleteAndCacheAllMicroscopic()
        {
            DeleteAllMicroscopic();
            CacheMicroscopic();
        }

        /// <summary>
        /// Clearing the id before caching means SelectMicroscopicMode will spawn nothing until a
        /// new model is chosen.
        /// </summary>
        public void DeleteAndResetCache()
        {
            DeleteAllMicroscopic();
            _cachedMicroscopic = "";
            CacheMicroscopic();
        }

        #endregion

        /// <summary>
        /// Deselects the currently selected part if it belongs to this model. Any exception there
        /// is logged and swallowed so the deletion still runs, and the method returns true in every
        /// case.
        /// </summary>
        public bool DeleteAllMicroscopic()
        {
            try
            {
                if (!string.IsNullOrEmpty(PartToolsManager.s_SelectionController._SelectedPartId) && _SpawnedMicroscopicPartsObjects.ContainsKey(PartToolsManager.s_SelectionController._SelectedPartId))
                {
                    _SpawnedMicroscopicPartsObjects[PartToolsManager.s_SelectionController._SelectedPartId].GetComponent<ISelectable>().OnDeselect(true);
                }
            }
            catch
            {
                Tester.PrintString("Not selectable", "white");
            }


            // Instances are released and the dictionaries cleared only while the model mode is
            // Micro; in other modes everything stays registered.
            if (AnatomyModuleManager.Instance.ModelMode == ModelModes.Micro)
            {
                foreach (GameObject spawnedmicroscopicObject in _microscopicObjects.Values)
                {
                    UnityEngine.AddressableAssets.Addressables.ReleaseInstance(spawnedmicroscopicObject);
                }

                // Despawn events fire for every registered id before the dictionaries are cleared.
                foreach (var id in _SpawnedMicroscopicPartsObjects.Keys)
                {
                    OnMicroPartDespawned?.Invoke(id);
                }
                _SpawnedMicroscopicPartsObjects.Clear();
                _microscopicObjects.Clear();
            }

            return true;
        }

        public void EnableMicroscopic(string microscopic, Action onComplete, Action<GameObject> returnModel = null, bool spawnedFromScene = false)
        {
            DeleteAllMicroscopic();
            SpawnMicroscopic(microscopic, onComplete, returnModel, spawnedFromScene);
        }


        public Action OnMicroModeSelected, OnMicroModeCached;

        public Action<string> OnMicroPartSpawned, OnMicroPartDespawned;
        public Action MicroOpenedMobile;
        /// <summary>
        /// On restore, onComplete (and OnMicroModeSelected) runs inside SpawnMicroscopic before
        /// returnModel, so listeners fire before the holder transform and camera are reapplied.
        /// </summary>
        public void SelectMicroscopicMode(Action onComplete)
        {
            AnatomyModuleManager.Instance.ModelUIManager.PartToolsUIManager.ClosePanelOnChangeMode();
            AnatomyModuleManager.Instance.ModelUIManager.PartToolsUIManager._SetIsolateToggleNotify?.Invoke();
         

            if (string.IsNullOrEmpty(_cachedMicroscopic))
            {
                OnMicroModeSelected?.Invoke();

                onComplete?.Invoke();
                return;
            }
            EnableMicroscopic(_cachedMicroscopic, () =>
            {
                OnMicroModeSelected?.Invoke();

                onComplete?.Invoke();

            }, (returnmodel) =>
            {
                // Finds the dissect half again and turns the dissect toggle on for this one model.
                if (_cachedMicroscopic == "MI07001000")
                {
                    SetDissect(returnmodel);
                    ModelUIManager.s_Instance.PartToolsUIManager._DissectToggleStatus.Invoke(true);
                }

                ModelUIManager.s_Instance.PartToolsUIManager._ResetButtonStatus?.Invoke(true);

                if (!AppManager.Instance._IsVR)
                {
                    AnatomyModuleManager.Instance.ModelTransformInteractionControllerNonVrBase.SetTransformToRotateAround(AnatomyModuleManager.Instance.ModelTransformInteractionControllerNonVrBase.transform);
                    AnatomyModuleManager.Instance.ModelTransformInteractionControllerNonVrBase.SetModelHolderTransformValues(_modelHolderPcTransformValues);
                    CameraController.s_Instance.SetCameraPosition((_pcCameraPosition == Vector3.zero) ? CameraController.s_Instance._CameraStartPos : _pcCameraPosition);

                }
                else
                {
                    ModelTransformInteractionControllerVR.s_Instance.SetModelHolderTransformValues(_modelHolderPcTransformValues);
                }

            }, false);

        }

        /// <summary>
        /// Passing true stops SpawnMicroscopic from moving the holder and camera from the position
        /// XML.
        /// </summary>
        public void SpawnMicroFronScene(SceneXML scene, Action onComplete)
        {
            EnableMicroscopic(scene._MicroId, onComplete, null, true);
        }

        /// <summary>
        /// Only stores values; nothing is spawned until SelectMicroscopicMode or
        /// SpawnMicroFronScene runs. The camera position is taken only outside VR.
        /// </summary>
        public void CacheMicroFromScene(SceneXML scene)
        {
            _cachedMicroscopic = scene._MicroId;

            _modelHolderPcTransformValues = scene._MicroHolderValues;

            if (!AppManager.Instance._IsVR)
            {
                _pcCameraPosition = scene._MicroCameraPosition;
            }
        }

        /// <summary>
        /// Deletes spawned models first, then releases the index XML handle and every label handle
        /// before clearing the map and the singleton; yields one frame.
        /// </summary>
        public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
        {
            DeleteAllMicroscopic();
            Addressables.Release(_microscopicXml);

            foreach (var microscopic in _microscopicXmlFiles)
            {
                Addressables.Release(microscopic);
            }

            _microscopicXmlFiles = null;
            _microscopicXmlFilesDict.Clear();

            _instance = null;
            yield return null;
        }
    }
}
