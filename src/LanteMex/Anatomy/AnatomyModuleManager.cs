/*
 * Boots, runs and tears down the anatomy module as a scene singleton, holding references to the
 * per-feature managers and wiring them to each other. Start enlists InitializeFeature, which reads
 * the license sets and picks platform prefabs for the model holder and canvas. It then waits for
 * cloud, canvas and player-controller setup, and enlists the concurrent manager start-ups, the
 * dependency wiring and the UI start-up in CoroutineInvoker's sequence. Once running, it switches
 * model modes by caching the outgoing mode's content before selecting the new one, tracks which
 * parts are grabbed in VR and answers license queries. It also builds the system/subsystem
 * hierarchy that spawned parts are parented into, and DestroyFeature undoes the wiring and
 * destroys the holder and this object.
 */
using System.Collections;
using UnityEngine;
using LanteMex.Utilities.Web;
using System.Collections.Generic;
using System;
using LanteMex.Scheduling.Coroutines;
using LanteMex.Tools;
using Igloo.Common;
using TreeDiagramAndTreeList;

namespace LanteMex.Anatomy
{
    public class AnatomyModuleManager : ModuleManager, IFeature
    {
        /// <summary>
        /// Set in Awake by the first instance and cleared in DestroyFeature's last enlisted step.
        /// CreateModelHierarchy, the deselect callbacks and CreateCanvasAndModelHolder read it, so
        /// they need a live module.
        /// </summary>
        public static AnatomyModuleManager Instance { get; private set; }
        public RegionalManager RegionalManager { get; private set; }
        public SystemsManager SystemsManager { get; private set; }
        public ActionsManager ActionsManager { get; private set; }
        public SearchManager SearchManager { get; private set; }
        public ModelUIManager ModelUIManager { get; private set; }
        public MicroscopicManager MicroscopicManager { get; private set; }
        public FeatureMappingManager FeatureMappingManager { get; private set; }
        public WorkSpaceSceneManager WorkSpaceSceneManager { get; private set; }
        public GenericToolsManager GenericToolsManager { get; private set; }
        public PartToolsManager PartToolsManager { get; private set; }
        /// <summary>
        /// Has a public setter, unlike its neighbours. Outside VR it is read by the deselect
        /// callbacks, ResetModelHolder, InitializeModelTransformController and
        /// GetModelHolderTransformValues.
        /// </summary>
        public ModelTransformInteractionControllerNonVrBase ModelTransformInteractionControllerNonVrBase { get; set; }
        public EnvironmentManager EnvironmentManager { get; private set; }
        public AnatomyQuestionManager AnatomyQuestionManager { get; private set; }
        public CloudManager CloudManager { get; private set; }
        public AnatomyDataManager AnatomyDataManager { get; private set; }
        /// <summary>
        /// Public hooks for other components. Of these, this class raises only _OnModeChange (from
        /// ChangeModelMode) and _ResetToolsUI (from ResetAnatomy); _OnSelectionData is bound in
        /// InitializeDepedencies and cleared in DestroyFeature.
        /// </summary>
        public System.Action _OnSelectionChange;
        public System.Action _OnPartBundleSpawn;
        public System.Action _OnPartBundleDespawn;
        public System.Action _OnSelectionData;
        public System.Action _ClosePartToolsPanel;
        public System.Action _OnSelectionChangePartTool;
        public ToolsManager<AnatomyToolsManagerDependencies> _ToolsManager;
        public System.Action<ModelModes> _OnModeChange;
        /// <summary>
        /// Platform prefabs. CreateCanvasAndModelHolder instantiates one of them under this object
        /// as _ModelHolder; the mobile one also serves any platform that is not VR, desktop, WebGL
        /// or mobile.
        /// </summary>
        [SerializeField] private GameObject _vrModelHolder;
        [SerializeField] private GameObject _pcModelHolder;
        [SerializeField] private GameObject _mobileModelHolder;
        public GameObject _PlayerController;
        /// <summary>
        /// Instantiated model root. Each system GameObject from CreateModelHierarchy is parented
        /// here, ResetModelHolder animates it, and DestroyFeature destroys it.
        /// </summary>
        [HideInInspector] public GameObject _ModelHolder;
        PivotController _pivotController;
        public ArManager _ARManager;

        /// <summary>
        /// Starts as None in VR and Model elsewhere; after that only ChangeModelMode changes it.
        /// </summary>
        public ModelModes ModelMode { get; private set; }
        public CheckModes CheckMode { get; private set; }
        public System.Action<ModelModes> SetModelModeAndNotifyUI;
        public PivotController _PivotController { get { return _pivotController; } }
        /// <summary>
        /// Becomes true only in the completion callback of ModelUIManager's InitializeFeature, the
        /// last step InitializeFeature enlists.
        /// </summary>
        public bool _InitializationFinished;
        public FadeController fadeController;

        /// <summary>
        /// Local position given to each new system root under the model holder, so every system
        /// sits 0.9 units below the holder's origin.
        /// </summary>
        public static Vector3 _ModelOffset = new Vector3(0, -0.9f, 0);
        public Vector3 _ModelHolderPos;
        public Vector3 _ModelHolderRot;
        public Vector3 _CameraZoomPos;
        /// <summary>
        /// Maps a grabbed object id to its holder. The holder is the Photon user id or "User" for
        /// local grabs, or the user id passed to OnNetworkGrab. An id can be grabbed only while it
        /// is absent from this map.
        /// </summary>
        private Dictionary<string, string> _grabbedObjects = new Dictionary<string, string>();
        public System.Action _ResetToolsUI;
        /// <summary>
        /// License lookups filled by InitializeLisence. The two "available" sets are allow-lists,
        /// so an id not listed is unavailable. The three "missing" sets are deny-lists, so an id
        /// not listed is available.
        /// </summary>
        private HashSet<string> _availableSystems;
        private HashSet<string> _availableActionSystems;
        private HashSet<string> _missingMenuFuctions;
        private HashSet<string> _missingGenericFuctions;
        private HashSet<string> _missingTools;

        [SerializeField] ToolSettings _toolSettings;

        /// <summary>
        /// Rebuilds the five lookup sets from AppManager's selected license settings. Because each
        /// call creates new sets, a repeated call drops ids from an earlier run instead of
        /// reporting them as duplicates.
        /// </summary>
        private void InitializeLisence()
        {
            _availableSystems = new HashSet<string>();
            _missingMenuFuctions = new HashSet<string>();
            _missingGenericFuctions = new HashSet<string>();
            _availableActionSystems = new HashSet<string>();
            _missingTools = new HashSet<string>();

            foreach (var item in AppManager.Instance._SelectedLicenseSettings._AvailableSystems)
            {
                AddIdToHashSet(item, _availableSystems);
            }
            foreach (var item in AppManager.Instance._SelectedLicenseSettings._AvailableActionSystems)
            {
                AddIdToHashSet(item, _availableActionSystems);
            }
            foreach (var item in AppManager.Instance._SelectedLicenseSettings._MissingAnatomyMenuFunctions)
            {
                AddIdToHashSet(item, _missingMenuFuctions);
            }
            foreach (var item in AppManager.Instance._SelectedLicenseSettings._MissingGenericFunctions)
            {
                AddIdToHashSet(item, _missingGenericFuctions);
            }
            foreach (var item in AppManager.Instance._SelectedLicenseSettings._MissingTools)
            {
                AddIdToHashSet(item, _missingTools);
            }
        }

        /// <summary>
        /// Adds id to the set once. A duplicate id is reported through Tester.Error and left as is,
        /// and a null set is reported and ignored. For example, listing S01 twice yields one entry
        /// and one error.
        /// </summary>
        private void AddIdToHashSet(string id, HashSet<string> hashSet)
        {
            if (hashSet == null)
            {
                Tester.Error("invalid collection", "red");
                return;
            }

            if (!hashSet.Contains(id))
                hashSet.Add(id);
            else
                Tester.Error($"{id} already exists!", "red");
        }

        /// <summary>
        /// Runs as the first enlisted feature from Start. The steps before the first yield are
        /// synchronous and their order matters: the managers must be fetched before
        /// CreateCanvasAndModelHolder reads ModelUIManager's canvas prefabs, and the canvas must
        /// exist before its CanvasUIReferencesHolder is initialised. The three callbacks are not
        /// invoked here.
        /// </summary>
        public IEnumerator InitializeFeature(System.Action onComplete = null, System.Action onSuccess = null, System.Action onError = null)
        {
            // The screen stays off until the UI completion callback below turns it back on.
            ScreenTransitionUIManager.Instance.TurnScreenOff(0);

            InitializeLisence();

            // Only mobile builds fetch the ArManager from the player controller.
            if (AppManager.Instance._IsVR)
            {
                ModelMode = ModelModes.None;
            }
            else
            {
                ModelMode = ModelModes.Model;
            }

            if (AppManager.Instance._IsMobile)
            {
                _ARManager = _PlayerController.GetComponent<ArManager>();
            }

            // The AnatomyToolsManager is stored under the generic base type, and GetToolsManager
            // casts it back.
            _ToolsManager = new AnatomyToolsManager();
            AnatomyDataManager = AnatomyDataManager.Instance;
            RegionalManager = RegionalManager.Instance;
            SystemsManager = LanteMex.Anatomy.SystemsManager.Instance;
            ActionsManager = LanteMex.Anatomy.ActionsManager.Instance;
            SearchManager = LanteMex.Anatomy.SearchManager.Instance;
            MicroscopicManager = MicroscopicManager.Instance;
            FeatureMappingManager = LanteMex.Anatomy.FeatureMappingManager.Instance;
            WorkSpaceSceneManager = LanteMex.Anatomy.WorkSpaceSceneManager.Instance;
            ModelUIManager = ModelUIManager.s_Instance;
            GenericToolsManager = GenericToolsManager.s_Instance;
            PartToolsManager = PartToolsManager.s_Instance;
            CloudManager = CloudManager.Instance;

            // Only VR creates an EnvironmentManager, so its initialise and destroy steps are
            // VR-only too.
            if (AppManager.Instance._IsVR)
            {
                EnvironmentManager = new EnvironmentManager();
            }

            CreateCanvasAndModelHolder();

            // Cloud, canvas references and player controller are awaited one after another. The
            // player controller must be ready before the concurrent step, because the transform
            // controller callbacks and AssignPartSelectionScript use _pivotController.
            yield return CloudManager.InitializeFeature();
            yield return CoroutineInvoker.Instance.StartCoroutine(ModelUIManager._CanvasUIReferencesHolder.InitializeFeature());
            yield return InitializePlayerController();

            LoadingUIManager.Instance.OpenLoadingScreen(true);

            // From here on the remaining start-up is enlisted, not awaited. The progress label
            // moves from 1/3 (Start's callback) to 2/3 after the concurrent features, and is
            // cleared when the UI finishes.
            CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(InitializeConcurrentFeatures(), () =>
            {
                ModelUIManager.SetTotalProgress("2/3");
            }));

            if (AppManager.Instance._IsVR)
            {
                CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(_ModelHolder.GetComponent<VRLabelManager>().InitializeFeature()));
                CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(EnvironmentManager.InitializeFeature()));
            }

            if (!AppManager.Instance._IsVR)
            {
                CameraController.s_Instance.ResetCamera(false);
            }

            CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(InitializeDepedencies()));

            // Last enlisted step: it reveals the canvas and marks the module initialised. In VR
            // the loading screen closes straight away; elsewhere it closes only after system S01
            // has been enabled. In both cases the lobby join and create checks are enlisted after
            // the loading screen closes.
            CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(ModelUIManager.InitializeFeature(), () =>
            {
                _InitializationFinished = true;
                ModelUIManager._Canvas.SetActive(true);
                ScreenTransitionUIManager.Instance.TurnScreenOn(1);
                ModelUIManager.SetTotalProgress("");
                ModelUIManager.SetBundleLoading("");

                if (AppManager.Instance._IsVR)
                {
                    LoadingUIManager.Instance.CloseLoadingScreen();
                    CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(NetworkUIManager.Instance.CheckForJoinLobbyRoom()));
                    CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(NetworkUIManager.Instance.CheckForCreateLobbyRoom()));
                }
                else
                {
                    ModelUIManager.TriggerPanelStatusToggle();
                    SystemsManager.EnableSystem(true, "S01", () =>
                    {
                        LoadingUIManager.Instance.CloseLoadingScreen();
                        CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(NetworkUIManager.Instance.CheckForJoinLobbyRoom()));
                        CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(NetworkUIManager.Instance.CheckForCreateLobbyRoom()));
                    });
                }
            }
            ));

            // These lines run as soon as the enlisting calls above return, without waiting for the
            // enlisted features.
            AnatomyDataManager.GetModelHolderTransformValues = GetModelHolderTransformValues;
            RegionalManager.SetRegionalGenderMode?.Invoke(Gender.MALE);

            if (AppManager.Instance._IsVR)
            {
                RegionalManager.SetResetForVrAnatomy();
            }
        }

        /// <summary>
        /// Runs in strict order because RegionalManager and SystemsManager build on
        /// AnatomyDataManager. As a whole it is one of the concurrent coroutines in
        /// InitializeConcurrentFeatures. SystemsManager starts with muscle level 0 and the skin
        /// outline enabled.
        /// </summary>
        private IEnumerator InitializeModel()
        {
            yield return AnatomyDataManager.InitializeFeature(null, null, null, null, _ModelHolder.transform);
            yield return RegionalManager.InitializeFeature();
            yield return SystemsManager.InitializeFeature(new SystemsManager.SystemsManagerDependencies
            {
                _RegionalManager = RegionalManager,
                _AnatomyDataManager = AnatomyDataManager,
                _StartingMuscleLevel = 0,
                _HasSkinOuline = true,
            });
        }

        /// <summary>
        /// Starts the listed manager start-ups together and resumes once all of them have finished,
        /// then optionally starts the question manager. Outside VR the hover and label delegates
        /// passed to FeatureMappingManager are null.
        /// </summary>
        private IEnumerator InitializeConcurrentFeatures()
        {
            Tester.Log("TOOLZ : " + _ToolsManager?.ToString(), "white");

            yield return CoroutineInvoker.Instance.WaitConcurrentCoroutines(new List<IEnumerator>()
                {
                    InitializeModel(),
                    ActionsManager.InitializeFeature(),
                    SearchManager.InitializeFeature(),
                    MicroscopicManager.InitializeFeature(),
                    FeatureMappingManager.InitializeFeature(new FeatureMappingManager.FeatureMappingDepedencies()
                    {
                        _AnatomyDataManager = AnatomyDataManager,
                        _SystemsManager = SystemsManager,
                        _RegionalManager = RegionalManager,
                        _AnatomyModuleManager = this,
                        _HasSelectionController = true,
                        OnHoverEnter = AppManager.Instance._IsVR ? VRLabelManager.Instance.OpenHoverLabel : null,
                        OnHoverExit = AppManager.Instance._IsVR ? VRLabelManager.Instance.CloseHoverLabel : null,
                        CreateLabel = AppManager.Instance._IsVR ? VRLabelManager.Instance.CreatePersistentLabel : null,
                        DestroyLabel = AppManager.Instance._IsVR ? VRLabelManager.Instance.DeletePersistentLabel : null
                    }),
                    _ToolsManager.InitializeFeature(new AnatomyToolsManagerDependencies(
                        GenericToolsManager,
                        _toolsProfile.ModuleTools[0],
                        _toolSettings,
                        WorkSpaceSceneManager,
                        AnatomyDataManager,
                        FeatureMappingManager,
                        RegionalManager)),
                    PartToolsManager.InitializeFeature(),
                    WorkSpaceSceneManager.InitializeFeature(),
                    InitializeModelTransformController()
                }
            );

            // Uses the same condition as DestroyFeature, which tears AnatomyQuestionManager down
            // and nulls it. The manager exists only when questions can be created and the device
            // is not a phone.
            if (AppManager.Instance._ExamverseCanCreateQuestion && !AppManager.Instance._IsPhone)
            {
                AnatomyQuestionManager = new AnatomyQuestionManager();
                yield return AnatomyQuestionManager.InitializeFeature(new AnatomyQuestionManager.AnatomyQuestionDepedencies()
                {
                    _AnatomyDataManager = AnatomyDataManager,
                    _SystemsManager = SystemsManager,
                    _RegionalManager = RegionalManager,
                    _FeatureMappingManager = FeatureMappingManager,
                    _WorkSpaceSceneManager = WorkSpaceSceneManager,
                });
            }
        }

        /// <summary>
        /// The leading yield defers the wiring by one frame. The FadeOutPartInScene subscription is
        /// removed in DestroyFeature's WorkSpaceSceneManager callback, so a second start-up without
        /// a teardown would subscribe ForceFadeOutPart twice.
        /// </summary>
        private IEnumerator InitializeDepedencies()
        {
            yield return null;
            _OnSelectionData = AnatomyDataManager.SelectionObjectData;
            AnatomyDataManager.ActionOnNewPart = AssignPartSelectionScript;
            RegionalManager.fadeController = PartToolsManager.s_FadeController;
            AnatomyDataManager.FadeOutPartInScene += PartToolsManager.s_FadeController.ForceFadeOutPart;
        }


        /// <summary>
        /// Sets up input for the current platform, checked in the order desktop/WebGL, VR, phone,
        /// then any other device; the first match ends the coroutine through yield break. Every
        /// branch stores the PivotController it initialised in _pivotController.
        /// </summary>
        private IEnumerator InitializePlayerController()
        {
            if (AppManager.Instance._IsDesktop || AppManager.Instance._IsWebGL)
            {
                yield return IglooController.instance.InitializeFeature(new IglooControllerDependencies
                {
                    ConditionToBlockSelection = () => { return false; },
                    OnForceDeselect = () =>
                    {
                        if (!SelectionController.s_MultiSelectionEnabled)
                        {
                            PartToolsManager.s_SelectionController.DeselectSelectedPart();
                            Instance.ModelTransformInteractionControllerNonVrBase.SetTransformToRotateAround(null);
                            ModelTransformInteractionControllerPC.s_HasFocusedPart = false;
                        }
                    },
                });

                yield return IglooController.instance.GetComponent<PivotController>().InitializeFeature(pivotController =>
                {
                    _pivotController = pivotController;
                });
                yield return _PlayerController.GetComponent<PcZoomController>().InitializeFeature();
                yield break;
            }

            if (AppManager.Instance._IsVR)
            {
                yield return IglooController.instance.GetComponent<PivotController>().InitializeFeature(pivotController =>
                {
                    _pivotController = pivotController;
                });
                yield break;
            }

            if (AppManager.Instance._IsPhone)
            {
                yield return _PlayerController.GetComponent<PcZoomController>().InitializeFeature();
                yield return _PlayerController.GetComponent<BoxSelectionController>().InitializeFeature();
                yield return _PlayerController.GetComponent<PivotController>().InitializeFeature(pivotController =>
                {
                    _pivotController = pivotController;
                });
                yield break;
            }

            // Remaining non-phone devices get the same deselect rule on the mobile interactor,
            // without the focused-part flag and without any Igloo setup.
            _PlayerController.GetComponentInChildren<Org_MobileInteractorController>().OnForceDeselect = () =>
            {
                if (!SelectionController.s_MultiSelectionEnabled)
                {
                    PartToolsManager.s_SelectionController.DeselectSelectedPart();
                    Instance.ModelTransformInteractionControllerNonVrBase.SetTransformToRotateAround(null);
                }
            };

            yield return _PlayerController.GetComponent<PivotController>().InitializeFeature(pivotController =>
            {
                _pivotController = pivotController;
            });
        }

        /// <summary>
        /// Returns null if _ToolsManager is unassigned or holds another ToolsManager type.
        /// </summary>
        public AnatomyToolsManager GetToolsManager() => _ToolsManager as AnatomyToolsManager;

        public void NotifyPivotControllerOnEmptySelection()
        {

        }

        /// <summary>
        /// Not an iterator, so the log and the platform choice happen when
        /// InitializeConcurrentFeatures builds its list. The chosen controller's own coroutine is
        /// returned for the concurrent wait.
        /// </summary>
        private IEnumerator InitializeModelTransformController()
        {
            Tester.Log("TransformController", "green");
            // Reports interaction as blocked only while the scene is empty: no spawned systems,
            // skin outline off, no microscopic parts and no action parts. Spawning any one of
            // these, such as a single microscopic object, makes it false and unblocks model
            // transforms.
            Func<bool> modelTransformInteractionFunc = () => AnatomyDataManager._SpawnedSystems.Count == 0
                && SystemsManager._SkinOutlineIsOn == false
                && MicroscopicManager._SpawnedMicroscopicPartsObjects.Count == 0
                && ActionsManager._SpawnedActionPartsGameObjects.Count == 0;

            // Desktop/WebGL and the final branch pass a completion callback that hands
            // ModelTransformInteractionControllerNonVrBase to the pivot controller. Only
            // desktop/WebGL and VR receive the blocking rule.
            if (AppManager.Instance._IsDesktop || AppManager.Instance._IsWebGL)
                return _ModelHolder.GetComponent<ModelTransformInteractionControllerPC>().InitializeFeature(interactionController =>
                {
                    interactionController._IsInteractionBlocked = modelTransformInteractionFunc;
                }, () => { _pivotController._interactionControllerNonVrBase = ModelTransformInteractionControllerNonVrBase; });
            else if (AppManager.Instance._IsVR)
                return _ModelHolder.GetComponent<ModelTransformInteractionControllerVR>().InitializeFeature(interactionController =>
                {
                    interactionController._IsInteractionBlocked = modelTransformInteractionFunc;
                });
            else
                return _ModelHolder.GetComponent<ModelTransformInteractionControllerMobile>().InitializeFeature(() => { _pivotController._interactionControllerNonVrBase = ModelTransformInteractionControllerNonVrBase; });
        }

        /// <summary>
        /// Assigned as AnatomyDataManager.ActionOnNewPart, so it runs for each newly created part.
        /// VR parts get a grabbable BonePartDemo with the label callbacks and the grab gate below.
        /// Other platforms get a selectable-only component whose select and deselect move the
        /// pivot's rotate-around target, so _pivotController must already be set.
        /// </summary>
        private void AssignPartSelectionScript(GameObject gameObject, string id, PartState partState, bool isSubPart)
        {
            if (AppManager.Instance._IsVR)
            {
                gameObject.AddComponent<BonePartDemo>()._IsSubPart = isSubPart;
                gameObject.GetComponent<BonePartDemo>().Initialize(id, partState, VRLabelManager.Instance.OpenHoverLabel, VRLabelManager.Instance.CloseHoverLabel, VRLabelManager.Instance.CreatePersistentLabel, VRLabelManager.Instance.DeletePersistentLabel, CanGrab, ObjectGrabbed, ObjectReleased);
            }
            else
            {
                BonePartSelectableOnlyDemo onlyIntractiveController = gameObject.AddComponent<BonePartSelectableOnlyDemo>();
                onlyIntractiveController._IsSubPart = isSubPart;
                onlyIntractiveController.Initialize(id, partState);
                onlyIntractiveController.OnSelectNotifyPivot += _pivotController.SelectTransformToRotateAround;
                onlyIntractiveController.OnDeSelectNotifyPivot += _pivotController.DeselectTransformToRotateAround;
            }
        }

        /// <summary>
        /// Runs when a VR part is grabbed locally. Online the holder is the Photon player's user
        /// id; offline it is the literal "User". Dictionary.Add throws if the id is already
        /// recorded, which is why CanGrab is handed to the part alongside this callback.
        /// </summary>
        private void ObjectGrabbed(string objectID)
        {
            if (NetworkManager.Instance.CheckNet(false))
            {
                _grabbedObjects.Add(objectID, PhotonNetwork.player.UserId.ToString());
            }
            else
            {
                _grabbedObjects.Add(objectID, "User");
            }
        }

        /// <summary>
        /// Removing an id that is not held does nothing.
        /// </summary>
        private void ObjectReleased(string objectID)
        {
            _grabbedObjects.Remove(objectID);
        }

        /// <summary>
        /// An object can be grabbed only while nobody, local or remote, is recorded as its holder.
        /// </summary>
        private bool CanGrab(string objectID)
        {
            return !_grabbedObjects.ContainsKey(objectID);
        }

        /// <summary>
        /// Applies a grab or release from another user. A grab records the given user as the
        /// holder, replacing any earlier holder. A release of an unknown id does nothing.
        /// </summary>
        public void OnNetworkGrab(bool isGrabbed, string objectID, string userID)
        {
            if (isGrabbed)
            {
                _grabbedObjects[objectID] = userID;
            }
            else
            {
                _grabbedObjects.Remove(objectID);
            }
        }

        /// <summary>
        /// Chooses prefabs by platform: VR, then desktop/WebGL, then mobile (phone canvas on
        /// phones, PC canvas on other mobile), and otherwise the mobile holder with the PC canvas.
        /// Only the VR canvas is given a world camera.
        /// </summary>
        private void CreateCanvasAndModelHolder()
        {
            GameObject canvas;

            if (AppManager.Instance._IsVR)
            {
                _ModelHolder = Instantiate(_vrModelHolder, transform);
                canvas = Instantiate(ModelUIManager._vrCanvas);
                canvas.GetComponent<Canvas>().worldCamera = Camera.main;
            }
            else if (AppManager.Instance._IsDesktop || AppManager.Instance._IsWebGL)
            {
                _ModelHolder = Instantiate(_pcModelHolder, transform);
                canvas = Instantiate(ModelUIManager._pcCanvas);
            }
            else if (AppManager.Instance._IsMobile)
            {
                _ModelHolder = Instantiate(_mobileModelHolder, transform);

                if (AppManager.Instance._IsPhone)
                {
                    canvas = Instantiate(ModelUIManager._MobileCanvas);
                }
                else
                {
                    canvas = Instantiate(ModelUIManager._pcCanvas);
                }
            }
            else
            {
                _ModelHolder = Instantiate(_mobileModelHolder, transform);
                canvas = Instantiate(ModelUIManager._pcCanvas);
            }

            ModelUIManager._Canvas = canvas;
            // The usable width is three quarters of the freshly instantiated canvas width; for
            // example, a 1920-wide rect gives 1440.
            ModelUIManager._CanvasWidth = Instance.ModelUIManager._Canvas.GetComponent<RectTransform>().rect.width * 3f / 4f;
            ModelUIManager._Referencies = canvas.GetComponent<CanvasUIReferencesHolder>()._Referencies;
            ModelUIManager._CanvasUIReferencesHolder = canvas.GetComponent<CanvasUIReferencesHolder>();
        }

        /// <summary>
        /// Enlists each manager's DestroyFeature in CoroutineInvoker's sequence, while the VR label
        /// manager, the question manager and the player-side controllers are awaited directly
        /// inside this coroutine. The three callbacks are not invoked here.
        /// </summary>
        public IEnumerator DestroyFeature(System.Action onComplete = null, System.Action onSuccess = null, System.Action onError = null)
        {
            CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(ModelUIManager.DestroyFeature()));

            if (AppManager.Instance._IsDesktop || AppManager.Instance._IsWebGL)
                CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(_ModelHolder.GetComponent<ModelTransformInteractionControllerPC>().DestroyFeature()));
            else if (AppManager.Instance._IsVR)
            {
                CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(EnvironmentManager.DestroyFeature()));
                CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(_ModelHolder.GetComponent<ModelTransformInteractionControllerVR>().DestroyFeature()));
                yield return _ModelHolder.GetComponent<VRLabelManager>().DestroyFeature();
            }
            else
                CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(_ModelHolder.GetComponent<ModelTransformInteractionControllerMobile>().DestroyFeature()));

            // Matches the creation condition in InitializeConcurrentFeatures, the only place
            // AnatomyQuestionManager is created.
            if (AppManager.Instance._ExamverseCanCreateQuestion && !AppManager.Instance._IsPhone)
            {
                yield return AnatomyQuestionManager.DestroyFeature();
                AnatomyQuestionManager = null;
            }

            // The fade subscription added in InitializeDepedencies is removed only after
            // WorkSpaceSceneManager has finished tearing down.
            CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(WorkSpaceSceneManager.DestroyFeature(), () =>
            {
                AnatomyDataManager.FadeOutPartInScene -= PartToolsManager.s_FadeController.ForceFadeOutPart;
            }));

            CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(PartToolsManager.DestroyFeature()));
            CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(_ToolsManager.DestroyFeature()));
            CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(MicroscopicManager.DestroyFeature()));
            CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(FeatureMappingManager.DestroyFeature()));
            CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(SearchManager.DestroyFeature()));
            CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(ActionsManager.DestroyFeature()));
            CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(SystemsManager.DestroyFeature()));
            CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(CloudManager.DestroyFeature()));
            CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(RegionalManager.DestroyFeature(() =>
            {
                RegionalManager.ResetRegionalforVR = null;
            })));

            // Last enlisted step. After AnatomyDataManager is torn down, it unhooks the delegates,
            // destroys the model holder and this GameObject, and clears Instance so a new module
            // can register in Awake.
            CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(AnatomyDataManager.DestroyFeature(), () =>
            {
                AnatomyDataManager.GetModelHolderTransformValues = null;
                _OnSelectionData = null;

                Destroy(_ModelHolder);
                Destroy(gameObject);
                Instance = null;
            }));

            // Player-side teardown follows the platform split of InitializePlayerController, but
            // mobile and other devices go through FeaturesInitializer.
            if (AppManager.Instance._IsDesktop || AppManager.Instance._IsWebGL)
            {
                yield return IglooController.instance.DestroyFeature();
                yield return IglooController.instance.GetComponent<PivotController>().DestroyFeature();
            }
            else if (AppManager.Instance._IsMobile)
            {
                yield return _PlayerController.GetComponent<FeaturesInitializer>().DestroyFeature();
                yield return _PlayerController.GetComponent<PivotController>().DestroyFeature();
            }
            else
            {
                yield return _PlayerController.GetComponent<FeaturesInitializer>().DestroyFeature();
            }

            // Empties the license sets in place; InitializeLisence replaces them with new sets on
            // the next start-up.
            _availableSystems.Clear();
            _missingMenuFuctions.Clear();
            _missingGenericFuctions.Clear();
            _missingTools.Clear();

            yield return null;
        }

        /// <summary>
        /// Keeps the first instance as the singleton. A later instance destroys only this
        /// component, leaving its GameObject alive.
        /// </summary>
        private void Awake()
        {
            if (Instance == null)
                Instance = this;
            else
                Destroy(this);
        }

        /// <summary>
        /// Start-up is enlisted rather than run directly, so it takes its turn in
        /// CoroutineInvoker's sequence.
        /// </summary>
        private void Start()
        {
            CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(InitializeFeature(), () =>
            {
                ModelUIManager.SetTotalProgress("1/3");
            }));
        }

        /// <summary>
        /// Animates the holder over one second back to the world origin, identity rotation and unit
        /// scale. Outside VR the camera is reset on every scale step, and the interaction target is
        /// reset once all three lerps finish, just before onComplete.
        /// </summary>
        // Theme hooks of the workspace scenes: re-colour the module's panels, then its menu functions.
        public void InitEssentials()
        {
            // Looks up the panels under the "Anatomy" key; the dictionary indexer throws if that
            // key is absent.
            foreach (PanelBase panel in ThemeManager.Instance._ModulePanelsReferencies["Anatomy"])
            {
                panel.SetUiTheme(ThemeManager.Instance._CurrentTheme);
            }
        }

        public void InitMotherFunctions()
        {
            // Elements without an _OnChangeTheme handler are skipped.
            foreach (UIInfoBase element in ModelUIManager._ColoredElements)
            {
                element._OnChangeTheme?.Invoke();
            }
        }

        /// <summary>
        /// The three lerps start together through RunConcurrentCoroutines. isHardReset is passed
        /// unchanged to CameraController.ResetCamera. The scale is written back from the lerped
        /// value, because localScale is passed in only as the starting Vector3.
        /// </summary>
        public void ResetModelHolder(bool isHardReset = false, System.Action onComplete = null)
        {
            CoroutineInvoker.Instance.RunConcurrentCoroutines(new List<IEnumerator>(){
                LerpFunctions.LerpWorldPosition(_ModelHolder.transform, Vector3.zero, 1),
                LerpFunctions.LerpWorldRotation(_ModelHolder.transform, Quaternion.identity, 1),
                LerpFunctions.LerpVector3(_ModelHolder.transform.localScale, Vector3.one, 1, scale =>
                {
                    _ModelHolder.transform.localScale = scale;
                    if (!AppManager.Instance._IsVR)
                    {
                        CameraController.s_Instance.ResetCamera(isHardReset);
                    }
                })
            }, () =>
            {
                if (!AppManager.Instance._IsVR)
                {
                    ModelTransformInteractionControllerNonVrBase.ResetTargetPosition();
                }
                onComplete?.Invoke();
            });
        }

        /// <summary>
        /// Returns the module to its start state in this order: loading screen on, spawned content
        /// and caches cleared per manager, tools and their UI reset, mode set to Model through
        /// SetModelModeAndNotifyUI, holder reset, muscle level reset, and system S01 re-enabled.
        /// The loading screen goes off only in S01's completion callback.
        /// </summary>
        public void ResetAnatomy()
        {
            ModelUIManager.SetLoadingScreenActive(true);
            if (AppManager.Instance._IsVR) SystemIndependentMovementManager.s_Instance.RessetSelectedGroups();
            AnatomyDataManager.DeleteAndClearCachedSpawnedParts();
            RegionalManager.ResetRegional();
            ActionsManager.DeleteAndResetCache();
            MicroscopicManager.DeleteAndResetCache();
            FeatureMappingManager.DeleteAllFeatureMaps();
            _ToolsManager.ResetTools();
            _ResetToolsUI?.Invoke();
            SetModelModeAndNotifyUI?.Invoke(ModelModes.Model);
            ResetModelHolder();
            SystemsManager.ResetMuscleLevel();
            SystemsManager.EnableSystem(true, "S01", () => ModelUIManager.SetLoadingScreenActive(false));
        }

        /// <summary>
        /// Stores the holder pose, with rotation as Euler angles, and the camera position.
        /// ApplyModelHolderAndCameraPos writes back whatever the last call stored.
        /// </summary>
        public void CacheModelHolderAndCameraPos()
        {
            _ModelHolderPos = _ModelHolder.transform.position;
            _ModelHolderRot = _ModelHolder.transform.eulerAngles;
            _CameraZoomPos = CameraController.s_Instance.GetCurrentCameraPosition();
        }

        public void ApplyModelHolderAndCameraPos()
        {
            _ModelHolder.transform.position = _ModelHolderPos;
            _ModelHolder.transform.eulerAngles = _ModelHolderRot;
            CameraController.s_Instance.SetCameraPosition(_CameraZoomPos);
        }

        /// <summary>
        /// Switches between Model, Action, Micro, Diagram and None. Picking the current mode calls
        /// onComplete at once and raises no event. Otherwise the outgoing mode's content is deleted
        /// and cached, then the new mode is selected with onComplete. For example, Action to Micro
        /// runs DeleteAndCacheActions, then SelectMicroscopicMode(onComplete), then sets ModelMode
        /// to Micro and raises _OnModeChange(Micro).
        /// </summary>
        public void ChangeModelMode(ModelModes modelMode, System.Action onComplete)
        {
            Tester.PrintString(modelMode.ToString());

            if (modelMode == ModelMode)
            {
                onComplete?.Invoke();
                return;
            }

            if (modelMode == ModelModes.Model)
            {
                if (ModelMode == ModelModes.Action)
                    ActionsManager.DeleteAndCacheActions();
                else if (ModelMode == ModelModes.Micro)
                    MicroscopicManager.DeleteAndCacheAllMicroscopic();
                else if (ModelMode == ModelModes.Diagram)
                    DiagramManager.s_Instance.DeleteAndCacheDiagramItem();

                AnatomyDataManager.SelectModelMode(onComplete);
            }
            else if (modelMode == ModelModes.Action)
            {
                if (ModelMode == ModelModes.Model)
                    AnatomyDataManager.DeleteAndCacheSpawnedParts();
                else if (ModelMode == ModelModes.Micro)
                    MicroscopicManager.DeleteAndCacheAllMicroscopic();
                else if (ModelMode == ModelModes.Diagram)
                    DiagramManager.s_Instance.DeleteAndCacheDiagramItem();

                ActionsManager.SelectActionMode(onComplete);
            }
            else if (modelMode == ModelModes.Micro)
            {
                if (ModelMode == ModelModes.Model)
                    AnatomyDataManager.DeleteAndCacheSpawnedParts();
                else if (ModelMode == ModelModes.Action)
                    ActionsManager.DeleteAndCacheActions();
                else if (ModelMode == ModelModes.Diagram)
                    DiagramManager.s_Instance.DeleteAndCacheDiagramItem();

                MicroscopicManager.SelectMicroscopicMode(onComplete);
            }
            else if (modelMode == ModelModes.Diagram)
            {
                if (ModelMode == ModelModes.Model)
                    AnatomyDataManager.DeleteAndCacheSpawnedParts();
                else if (ModelMode == ModelModes.Action)
                    ActionsManager.DeleteAndCacheActions();
                else if (ModelMode == ModelModes.Micro)
                    MicroscopicManager.DeleteAndCacheAllMicroscopic();

                DiagramManager.s_Instance.SelectDiagramMode(onComplete);
            }
            else if (modelMode == ModelModes.None)
            {
                ModelUIManager.PartToolsUIManager.ClosePanelOnChangeMode();

                if (ModelMode == ModelModes.Action)
                    ActionsManager.DeleteAndCacheActions();
                else if (ModelMode == ModelModes.Micro)
                    MicroscopicManager.DeleteAndCacheAllMicroscopic();
                else if (ModelMode == ModelModes.Diagram)
                    DiagramManager.s_Instance.DeleteAndCacheDiagramItem();
                else if (ModelMode == ModelModes.Model)
                    AnatomyDataManager.DeleteAndCacheSpawnedParts();
            }

            // Assigned after the Select call returns, so an onComplete that runs synchronously
            // inside that call still sees the old ModelMode.
            ModelMode = modelMode;
            _OnModeChange?.Invoke(ModelMode);
        }

        /// <summary>
        /// Stores the mode and forwards it to the topographic UI through the ModelUIManager
        /// singleton.
        /// </summary>
        public void SetCheckMode(CheckModes checkMode)
        {
            CheckMode = checkMode;
            ModelUIManager.s_Instance.Topographic.ChangeCheckMode(checkMode);
        }

        /// <summary>
        /// Installed as AnatomyDataManager.GetModelHolderTransformValues during start-up and
        /// removed in DestroyFeature. It pushes the non-VR holder transform and the camera position
        /// into AnatomyDataManager's fields.
        /// </summary>
        private void GetModelHolderTransformValues()
        {
            AnatomyDataManager._modelHolderNonVrTransformValues = Instance.ModelTransformInteractionControllerNonVrBase.GetModelHolderTransformValues();
            AnatomyDataManager._nonVrCameraPosition = CameraController.s_Instance.GetCurrentCameraPosition();
        }

        /// <summary>
        /// Valid only after InitializeLisence has created the sets; before that these lookups throw
        /// on null.
        /// </summary>
        public bool SystemIsAvailable(string systemId)
        {
            return _availableSystems.Contains(systemId);
        }

        public bool ActionsSystemIsAvailable(string systemId)
        {
            return _availableActionSystems.Contains(systemId);
        }

        /// <summary>
        /// Deny-list lookup: any id not listed as missing, including an unknown one, counts as
        /// available.
        /// </summary>
        public bool MenuFunctionIsAvailable(string functionId)
        {
            return !_missingMenuFuctions.Contains(functionId);
        }

        public bool GenericFunctionIsAvailable(string genericFunctionId)
        {
            return !_missingGenericFuctions.Contains(genericFunctionId);
        }

        public bool ToolIsAvailable(string toolId)
        {
            return !_missingTools.Contains(toolId);
        }

        /// <summary>
        /// Parents part under a system and subsystem GameObject named from path, creating each on
        /// first use and caching it in the passed dictionaries. For the path "root/Sys/SubM/file"
        /// the system is "Sys" and the subsystem "SubM"; a path with fewer than three segments
        /// throws. Subsystems are keyed by name alone, so the same subsystem name under two systems
        /// shares the first GameObject.
        /// </summary>
        public static void CreateModelHierarchy(GameObject part, Dictionary<string, GameObject> subsystemGameObjects, Dictionary<string, GameObject> systemGameObjects,
            string path, out Gender gender, Action<Transform> newSubsystemCallback = null, Action<GameObject> newSystemCallback = null)
        {
            string[] splittedFilePath = path.Split('/');
            GameObject mainSystemGO;
            // A new system root is placed under the model holder at _ModelOffset with no rotation,
            // cached, then passed to newSystemCallback. A cached system root is reactivated with
            // SetActive(true).
            if (!systemGameObjects.ContainsKey(splittedFilePath[splittedFilePath.Length - 3]))
            {
                mainSystemGO = new GameObject();
                mainSystemGO.name = splittedFilePath[splittedFilePath.Length - 3];
                mainSystemGO.transform.parent = Instance._ModelHolder.transform;
                mainSystemGO.transform.localPosition = _ModelOffset;
                mainSystemGO.transform.localRotation = Quaternion.identity;
                systemGameObjects.Add(splittedFilePath[splittedFilePath.Length - 3], mainSystemGO);

                newSystemCallback?.Invoke(mainSystemGO);
            }
            else
            {
                mainSystemGO = systemGameObjects[splittedFilePath[splittedFilePath.Length - 3]];
                mainSystemGO.SetActive(true);
            }

            GameObject subsystemGO;
            if (!subsystemGameObjects.ContainsKey(splittedFilePath[splittedFilePath.Length - 2]))
            {
                subsystemGO = new GameObject();
                subsystemGO.name = splittedFilePath[splittedFilePath.Length - 2];
                subsystemGO.transform.parent = mainSystemGO.transform;

                // newSubsystemCallback runs after the subsystem is parented to its system but
                // before it is cached.
                newSubsystemCallback?.Invoke(subsystemGO.transform);
                subsystemGameObjects.Add(splittedFilePath[splittedFilePath.Length - 2], subsystemGO);
            }
            else
            {
                subsystemGO = subsystemGameObjects[splittedFilePath[splittedFilePath.Length - 2]];
            }

            // Gender comes from the subsystem name, case-sensitively, with M checked first: "SubM"
            // is MALE, "SubF" FEMALE, "SubMF" MALE, and a name with neither letter is SHARED.
            if (subsystemGO.name.Contains("M"))
            {
                gender = Gender.MALE;
            }
            else if (subsystemGO.name.Contains("F"))
            {
                gender = Gender.FEMALE;
            }
            else
            {
                gender = Gender.SHARED;
            }
            part.transform.parent = subsystemGO.transform;
        }
    }
}
