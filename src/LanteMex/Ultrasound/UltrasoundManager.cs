/*
 * Runs the ultrasound scene. InitializeFeature sets default probe values and picks a
 * platform-specific model holder. It then queues set-up with the coroutine invoker for the
 * anatomy, region, systems, interaction, tools, player, UI, probe references, body spawn, network,
 * visualization and environment. The body spawn enables the kept anatomy systems one at a time,
 * and SetUpUSVisual then swaps part shaders, tints parts per system and loads the curved probe.
 * The probe-switch, depth, noise, attenuation and linear-slide methods drive the probe's
 * ultrasound camera and the UI sliders through shared static state such as CurrentProbeSettings
 * and CurrentDepth, and probe and model state go out through NetworkManager.OnModeAction when
 * networking is active.
 */
using LanteMex.Anatomy;
using LanteMex.Utilities;
using LanteMex.Utilities.Files;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Coroutines = LanteMex.Scheduling.Coroutines;

namespace LanteMex.Ultrasound
{
    public class UltrasoundManager : MonoBehaviour
    {
        // Network codes: AllStateactions' handler index × 100.
        public enum ActionTypesEnum { ProbeMove = 8400 }

        /// <summary>
        /// Set in Awake and cleared in DestroyFeature, so it is null before the object wakes and
        /// after teardown.
        /// </summary>
        public static UltrasoundManager Instance;

        public GameObject ModelManagerPrefab;
        public AnatomyModuleManager anatomyManager;
        public UltrasoundSelection _ultrasoundSelection;
        /// <summary>
        /// Local position and Euler rotation given to the instantiated model holder in
        /// InitializeFeature.
        /// </summary>
        public Vector3 BodyStartPos, BodyStartRot;
        /// <summary>
        /// USUIPos becomes UsUI's local position; ProbeStartPos and ProbeStartRot place the
        /// instantiated probe holder.
        /// </summary>
        public Vector3 USUIPos, ProbeStartPos, ProbeStartRot;
        public List<string> StartSystems;
        public Shader NewShader;
        public GameObject ProbePrefab, USUIPrefab;
        public GameObject ProbeHolder;
        public GameObject UsUI;
        /// <summary>
        /// Per-system cap colours applied by ChangeShader through ChangeCapColor;
        /// ChangeSystemsColors can recompute each CapColor from its AcImpedance.
        /// </summary>
        public List<USSystemColor> SystemsColors;
        /// <summary>
        /// Keys of the anatomy systems to spawn, filled on the first SpawnUsSys call only, so a
        /// later spawn pass reuses the same list.
        /// </summary>
        List<string> systems = new List<string>();
        /// <summary>
        /// Set false by InitializeFeature and true at the end of ChangeShader, once parts carry the
        /// ultrasound shader.
        /// </summary>
        public static bool USOn;

        /// <summary>
        /// Index into systems of the next system to enable; SpawnUSBody resets it to 0 and each
        /// SpawnUsSys completion callback advances it.
        /// </summary>
        public int CurrentSys;
        public Color CurrentCapColor;

        /// <summary>
        /// Per-system ultrasound settings: System is matched against part hierarchy names in
        /// ChangeCapColor, and CapColor is the tint written to the _CapColor material property.
        /// </summary>
        [Serializable]
        public class USSystemColor
        {
            [SerializeField] public string System;
            [SerializeField] public Color CapColor;
            [SerializeField] public float AcImpedance;
            /// <summary>
            /// Maps impedance linearly to grey. Multiplying by 255 and dividing by 255 again
            /// cancels out, so each channel is AcImpedance / max: with AcImpedance 2.5 and max 5,
            /// intensity is 127.5 and each channel 0.5. Values above max give channels above 1, and
            /// a max of 0 gives infinite or NaN channels rather than an exception.
            /// </summary>
            public void CalcUSCColor(float MaxAcImpendance)
            {
                float max = MaxAcImpendance;
                float intensity = AcImpedance * 255 / max;
                CapColor = new Color(intensity / 255, intensity / 255, intensity / 255);
            }
        }

        #region V.7 - CONFIGS
        public UltrasoundUIManager _ultrasounduimanager;
        /// <summary>
        /// Upper bound used by CalcUSCColor; InitializeFeature resets it to 5 whatever the
        /// Inspector holds.
        /// </summary>
        public float MaxAcImpendance = 5;
        /// <summary>
        /// The controller taken from the instantiated ProbePrefab; every depth, noise and
        /// attenuation method reads its USCamera, so they need InitializeFeature to have run.
        /// </summary>
        public static UltraProbeController Probe;
        public USProbesSettings USProbeSettings;

        /// <summary>
        /// Groups the scene objects shown for one probe type; LoadProbe activates a group together
        /// and CloseRefs hides all of them. SetUpRefs fills the lists.
        /// </summary>
        [Serializable]
        public class ProbeRefs
        {
            [SerializeField] public USProbesIDs ProbeID;
            [SerializeField] public List<GameObject> ProbeObjs;

            public ProbeRefs()
            {
                ProbeObjs = new List<GameObject>();
            }
        }
        /// <summary>
        /// Built in SetUpRefs; CloseRefs and LoadProbe iterate all three.
        /// </summary>
        public ProbeRefs CurvedRefs, LinearRefs, CardiacRefs;
        /// <summary>
        /// Starts as a fresh USProbeSet in InitializeFeature and becomes the matching entry of
        /// USProbeSettings.Probes in LoadProbe; ChangeDepth dispatches on its Probe field.
        /// </summary>
        public static USProbeSet CurrentProbeSettings;
        /// <summary>
        /// InitializeFeature sets CamPosStep to 0.018 and OrthographicStep to 0.005; oldDepth holds
        /// the depth before the latest change.
        /// </summary>
        public float OrthographicStep, CamPosStep, oldDepth;
        /// <summary>
        /// Ends of the linear camera slide range: MaxLinRect is taken from the camera z when a
        /// linear probe is loaded, and MinLineRect lies below it by a depth-dependent span.
        /// </summary>
        public float MaxLinRect, MinLineRect;
        public float LinearCamScale;
        /// <summary>
        /// True when the probe being replaced in LoadProbe was linear; curved and cardiac depth
        /// changes then leave the camera position alone.
        /// </summary>
        public bool LinearProbeSwitchChange;
        /// <summary>
        /// True only while LoadProbe applies the new probe's default depth, which sends
        /// ChangeDepthLinear down its reset branch.
        /// </summary>
        public bool ProbeSwitchChange;
        /// <summary>
        /// Shared last-applied values; CurrentDepth is the baseline from which each depth change
        /// measures its step.
        /// </summary>
        public static float CurrentDepth, CurrentNoise, CurrentAttenuation;
        public static int HeightAdjustment;
        
        /// <summary>
        /// Store of saved probe positions, created as a SimpleXmlList named SavedProbePositions in
        /// InitializeFeature; CurrentProbePositions starts empty there.
        /// </summary>
        public static SimpleXmlList<ProbePosition> _ProbePositions;
        public List<ProbePosition> CurrentProbePositions;

        #region V.9 new

        Anatomy.AnatomyDataManager _anatomyDataManager;
        public Anatomy.AnatomyDataManager _AnatomyDataManager
        {
            get
            {
                return _anatomyDataManager;
            }
        }
        public Anatomy.RegionalManager _regionalManager;
        public Anatomy.SystemsManager _systemsManager;

        public Transform _modelHolder;
        /// <summary>
        /// Model holder prefabs; InitializeFeature instantiates exactly one of them, chosen by
        /// platform.
        /// </summary>
        [SerializeField] private GameObject _vrModelHolder;
        [SerializeField] private GameObject _pcModelHolder;
        [SerializeField] private GameObject _mobileModelHolder;

        GameObject _controller;

        public PartToolsManager _partToolsManager;
        public MenuUIController _MenuUIController;                      //is null if not using menu module

        public NetworkUIManager NetworkUIManager { get; private set; }

        public GameObject _MenuUICanvas;   
        public UltraProbeFunctionsPanel _ultraProbeFunctionsUIManager;
        public UltrasoundUITools _ultrasoundUITools;

        public GameObject _paintprefab;
        public UltrasoundUIReferencies _ultrasoundReferencies;


        /// <summary>
        /// Replaced by a new instance in VR during InitializeFeature; its ultrasound set-up is
        /// queued there and its teardown in DestroyFeature.
        /// </summary>
        public EnvironmentManager EnvironmentManager = new EnvironmentManager();

        public int ln;
        public GameObject UltraEnvironment, UpperBed;

        #endregion V.9 new
        #endregion V.7 CONFIGS



        /// <summary>
        /// Registers the singleton and hides two layers from the main camera while the scene loads;
        /// SpawnUsSys later resets the mask once the body is ready.
        /// </summary>
        private void Awake()
        {
            Instance = this;

            // Bit n of cullingMask controls layer n, so clearing (1 << 12) | (1 << 0) hides layers
            // 12 and 0 and leaves every other bit as it was.
            Camera.main.cullingMask &= ~((1 << 12) | (1 << 0));
        }

        /// <summary>
        /// Queued last among the scene steps by InitializeFeature. Waits for the end of the frame,
        /// restarts the system counter and queues the first SpawnUsSys pass with a callback that
        /// opens the loading screen. On non-VR platforms it turns off desktop rotating and moving
        /// of the model.
        /// </summary>
        public IEnumerator SpawnUSBody()
        {
            yield return new WaitForEndOfFrame();
            CurrentSys = 0;

            Coroutines.CoroutineInvoker.Instance.EnlistSequenceFeature(new Coroutines.Feature(
                SpawnUsSys(),
                () =>
                {
                    LoadingUIManager.Instance.EnableLoadingScreen(true);
                    LoadingUIManager.Instance.SetTotalProgress("Loading Body..");
                }));
            if (!AppManager.Instance._IsVR)
            {
                ModelTransformInteractionControllerPC.s_Instance._CanRotate = false;
                ModelTransformInteractionControllerPC.s_Instance._CanMove = false;
            }
            yield return null;
        }

        /// <summary>
        /// Enables one anatomy system per pass. Its completion callback increments CurrentSys and
        /// either queues another pass for the next key or, after the last one, queues SetUpUSVisual
        /// with a callback that hides loading and sets the final camera mask. With kept keys A, B
        /// and C, the chain runs three passes with CurrentSys 0, 1 and 2, then the visual set-up.
        /// At least one kept key is needed, since systems[CurrentSys] is indexed directly.
        /// </summary>
        public IEnumerator SpawnUsSys()
        {
            // The key list is built only once, and two system keys are left out of the ultrasound
            // body.
            if (systems.Count == 0)
            {
                foreach (string syskey in AnatomyDataManager.Instance._SystemInfos.Keys)
                {
                    Tester.Log(syskey, "white");
                    if (!syskey.Equals("S02") && !syskey.Equals("S07"))
                        systems.Add(syskey);
                }
            }

            // Nothing advances the chain except this callback, so the next pass starts only after
            // EnableSystem reports completion.
            _systemsManager.EnableSystem(true, systems[CurrentSys], () =>
            {
                CurrentSys++;
                if (CurrentSys < systems.Count)
                {
                    Coroutines.CoroutineInvoker.Instance.EnlistSequenceFeature(new Coroutines.Feature(
                        SpawnUsSys(),
                        () =>
                        {
                            LoadingUIManager.Instance.SetTotalProgress("Loading Body..");
                        }));
                }
                else
                {
                    Coroutines.CoroutineInvoker.Instance.EnlistSequenceFeature(
                        new Coroutines.Feature(SetUpUSVisual(), () =>
                        {
                            LoadingUIManager.Instance.EnableLoadingScreen(false);

                            ScreenTransitionUIManager.Instance.TurnScreenOn(1);
                            _ultrasounduimanager._CurvedToggleInst.SetIsOnWithoutNotify(true);

                            // Shows every layer again, then hides layers 7 and 11; ChangeShader
                            // has already moved the ultrasound parts to layer 11, so they drop out
                            // of the main camera's view.
                            Camera.main.cullingMask = ~0;
                            Camera.main.cullingMask &= ~(1 << 7); //1 << < layernumber of target layer  >  
                            Camera.main.cullingMask &= ~(1 << 11); //1 << < layernumber of target layer  >  

                            Tester.Log("FINISHED SYS", "white");
                        }));
                }
            });
            yield return null;
        }

        /// <summary>
        /// Hides the parent of each SystemIndependentMovementUIComponent below this object, applies
        /// the ultrasound shader, loads the curved probe and shows the clip, ultrasound view and
        /// organ label. It then queues the lobby create and join checks, spreading the work over
        /// several frames.
        /// </summary>
        IEnumerator SetUpUSVisual()
        {
            foreach (SystemIndependentMovementUIComponent item in GetComponentsInChildren<SystemIndependentMovementUIComponent>())
            {
                Tester.Log(item.name, "white");
                item.transform.parent.gameObject.SetActive(false);
            }

            ChangeShader();
            yield return new WaitForEndOfFrame();
            // LoadProbe iterates CurvedRefs and the other groups, so this relies on SetUpRefs
            // having been queued before SpawnUSBody.
            LoadProbe(USProbesIDs.Curved);
            _ultrasounduimanager.ClipView.SetActive(true);
            _ultrasounduimanager.Usview.SetActive(true);
            _ultrasounduimanager.OrganSelectionText.resizeTextForBestFit = true;
            _ultrasounduimanager.OrganSelectionText.resizeTextMaxSize = 30;
            _ultrasounduimanager.OrganSelectionText.transform.parent.gameObject.SetActive(true);
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            Coroutines.CoroutineInvoker.Instance.EnlistSequenceFeature(new Coroutines.Feature(
                NetworkUIManager.CheckForCreateLobbyRoom()));
            Coroutines.CoroutineInvoker.Instance.EnlistSequenceFeature(new Coroutines.Feature(
                NetworkUIManager.CheckForJoinLobbyRoom()));
            yield return null;
        }

        /// <summary>
        /// Prepares every BonePartDemo under this object. Parts whose names contain neither N15 nor
        /// N14 get NewShader, a random _CapIntensity between 0 and 1, render queue 2000 and layer
        /// 11, and lose any Rigidbody. The others go to layer 12 with _DissolveOn set to 0. The
        /// method then activates the slice-dissolve component, initialising it on the first call
        /// only, applies every system's cap colour and sets USOn.
        /// </summary>
        [ContextMenu("Change Shader")]
        public void ChangeShader()
        {
            BonePartDemo[] alltr = GetComponentsInChildren<BonePartDemo>();
            foreach (BonePartDemo item in alltr)
            {
                if (!item.name.Contains("N15") && !item.name.Contains("N14"))
                {
                    if (!item.name.Contains("N14"))
                    {
                        // Reading Renderer.material gives this renderer its own material instance,
                        // so the sharedMaterial writes below reach that instance alone and each
                        // part keeps its own random cap intensity.
                        item.GetComponent<Renderer>().material.shader = NewShader;
                        float ranpr = UnityEngine.Random.Range(0f, 1f);
                        item.GetComponent<Renderer>().sharedMaterial.renderQueue = 2000;
                        item.GetComponent<Renderer>().sharedMaterial.SetFloat("_CapIntensity", ranpr);
                        item.gameObject.layer = 11;//US
                        if (item.gameObject.GetComponent<Rigidbody>())
                            Destroy(item.gameObject.GetComponent<Rigidbody>());
                    }
                }
                else
                {
                    item.gameObject.layer = 12;//dis
                    // Here sharedMaterial is written without first reading material, so the change
                    // reaches every renderer that shares that material.
                    item.GetComponent<Renderer>().sharedMaterial.SetFloat("_DissolveOn", 0);
                }
            }

            _sliceDissolvePC.gameObject.SetActive(true);
            // _initialise limits InitialiseSliceOnUltraSound to the first call, so running
            // ChangeShader again from the context menu only re-activates the component.
            if (!_initialise)
            {
                _sliceDissolvePC.InitialiseSliceOnUltraSound();
                _initialise = true;
            }

            // Colours are applied after the shader swap, so _CapColor lands on the materials just
            // instanced above.
            foreach (USSystemColor syscol in SystemsColors)
            {
                ChangeCapColor(syscol, alltr);
            }

            Camera.main.cullingMask &= ~(1 << 7); //1 << < layernumber of target layer  >  
            Camera.main.cullingMask &= ~(1 << 11); //1 << < layernumber of target layer  >  

            USOn = true;
        }

        /// <summary>
        /// Looks up all BonePartDemo parts again and writes syscol.CapColor to _CapColor on each
        /// part whose grandparent's name contains syscol.System. Contains is a substring test, so a
        /// key that appears inside another system's name also matches that system's parts. Every
        /// part needs a parent and a grandparent.
        /// </summary>
        [ContextMenu("Change Cap Color")]
        public void ChangeCapColor(USSystemColor syscol, BonePartDemo[] alltr)
        {
            alltr = GetComponentsInChildren<BonePartDemo>();
            foreach (BonePartDemo item in alltr)
            {
                if (item.transform.parent.parent.name.Contains(syscol.System))
                    item.GetComponent<Renderer>().sharedMaterial.SetColor("_CapColor", syscol.CapColor);
            }
        }

        /// <summary>
        /// Recomputes each system's CapColor from its AcImpedance against MaxAcImpendance;
        /// materials pick up the new colours only on the next ChangeShader or ChangeCapColor call.
        /// </summary>
        [ContextMenu("Change Systems Colors")]
        public void ChangeSystemsColors()
        {
            foreach (USSystemColor item in SystemsColors)
                item.CalcUSCColor(MaxAcImpendance);
        }

        /// <summary>
        /// Walks each spawned system to its part ids, then adds the material of each part and of
        /// each of its sub-parts. A part id listed by a system but missing from _SpawnedParts
        /// throws KeyNotFoundException, and reading .material instances each renderer's material.
        /// </summary>
        private List<Material> GetMaterialsFromInstantiatedParts()
        {
            List<Material> materials = new List<Material>();

            foreach (string systemId in AnatomyDataManager.Instance._SpawnedSystems.Keys)
            {
                foreach (string partId in AnatomyDataManager.Instance._SpawnedSystems[systemId]._PartIds)
                {
                    materials.Add(AnatomyDataManager.Instance._SpawnedParts[partId]._PartGameObject.GetComponent<Renderer>().material);

                    foreach (GameObject subGameObject in AnatomyDataManager.Instance._SpawnedParts[partId]._SubPartsGameObjects)
                    {
                        materials.Add(subGameObject.GetComponent<Renderer>().material);
                    }
                }
            }

            Tester.Log("MATS: " + materials.Count, "white");
            return materials;
        }



        /// <summary>
        /// Hooked up as ActionOnNewPart in InitializeFeature, so each part the data manager spawns
        /// gets a BonePartDemo; _IsSubPart is set before Initialize runs.
        /// </summary>
        private void AssignPartSelectionScript(GameObject gameObject, string id, PartState partState, bool isSubPart)
        {
            gameObject.AddComponent<BonePartDemo>()._IsSubPart = isSubPart;
            gameObject.GetComponent<BonePartDemo>().Initialize(id, partState);
        }



        /// <summary>
        /// Sets defaults, then builds the scene mostly by queueing sub-feature coroutines; only the
        /// frame waits and the menu initialisation are yielded here. The probe holder, UI manager
        /// reference and slice component are created synchronously before SpawnUSBody is queued, so
        /// the later visual set-up finds them. parameters must hold a GameObject at index 0, or the
        /// cast below throws.
        /// </summary>
        public IEnumerator InitializeFeature(System.Action onComplete = null, Action onSuccess = null,
            Action onError = null, object[] parameters = null)
        {
            Tester.Log("Iinit ultra", "white");
            yield return null;
            #region V.7 CONFIGS
            // Placeholder probe set, so the first LoadProbe can read CurrentProbeSettings.Probe to
            // decide LinearProbeSwitchChange.
            CurrentProbeSettings = new USProbeSet();
            //Config default vars

            CamPosStep = 0.018f;//at 10cm depth
            OrthographicStep = 0.005f;//at 10cm
            // A default depth of 0.1 is the baseline the first ChangeDepth measures from.
            CurrentDepth = 0.1f;
            HeightAdjustment = 1;
            LinearCamScale = 1;
            LinearProbeSwitchChange = false;
            ProbeSwitchChange = false;
            MaxAcImpendance = 5;
            USOn = false;
            _ProbePositions = new SimpleXmlList<ProbePosition>("SavedProbePositions");
            CurrentProbePositions = new List<ProbePosition>();
            #endregion V.7 CONFIGS


            #region V9

            UltraEnvironment.SetActive(true);

            LoadingUIManager.Instance.OpenLoadingScreen(true, "", "");
            LoadingUIManager.Instance.SetTotalProgress("Loading Ultrasound..");

            _anatomyDataManager = AnatomyDataManager.Instance;
            _regionalManager = RegionalManager.Instance;
            _systemsManager = SystemsManager.Instance;

            _partToolsManager = PartToolsManager.s_Instance;

            #region V9 implementation
            _MenuUIController = MenuUIController.Instance;
            #endregion V9 implementation


            _ultraProbeFunctionsUIManager = UltraProbeFunctionsPanel.Instance;
            _ultrasoundUITools = _ultrasoundReferencies.UltrasoundUIToolsPanel;
            if (AppManager.Instance._IsVR)
            {
                EnvironmentManager = new EnvironmentManager();
            }

            
            // Exactly one holder prefab is instantiated under this object: VR first, then desktop
            // or WebGL, otherwise mobile.
            if (AppManager.Instance._IsVR)
                _modelHolder = Instantiate(_vrModelHolder, transform).transform;
            else if (AppManager.Instance._IsDesktop || AppManager.Instance._IsWebGL)
                _modelHolder = Instantiate(_pcModelHolder, transform).transform;
            else
                _modelHolder = Instantiate(_mobileModelHolder, transform).transform;

            _modelHolder.transform.localEulerAngles = BodyStartRot;
            _modelHolder.transform.localPosition = BodyStartPos;

            #region V9 SHARED DIALGOGUE & MENU

            // Blocks model interaction while no system is spawned; the same delegate goes to
            // whichever interaction controller is initialised below.
            Func<bool> modelTransformInteractionFunc = () => _anatomyDataManager._SpawnedSystems.Count == 0;
            Coroutines.CoroutineInvoker.Instance.EnlistSequenceFeature(new Coroutines.Feature(
            _anatomyDataManager.InitializeFeature(
                (dataManager) => {
                    dataManager.ActionOnNewPart = AssignPartSelectionScript;
                },
                null,
                null,
                null,
                new object[] { _modelHolder })
            ));

            Coroutines.CoroutineInvoker.Instance.EnlistSequenceFeature(new Coroutines.Feature(
            _regionalManager.InitializeFeature()
            ));

            Coroutines.CoroutineInvoker.Instance.EnlistSequenceFeature(new Coroutines.Feature(
            _systemsManager.InitializeFeature(new SystemsManager.SystemsManagerDependencies()
            {
                _RegionalManager = _regionalManager,
                _AnatomyDataManager = _anatomyDataManager,
                _StartingMuscleLevel = 3,
                _HasSkinOuline = false
            }
            )));

            // Chooses the VR or PC interaction controller on the instantiated holder, so the
            // holder prefab for each platform must carry the matching component.
            Coroutines.CoroutineInvoker.Instance.EnlistSequenceFeature(new Coroutines.Feature(
                AppManager.Instance._IsVR ? _modelHolder.GetComponent<ModelTransformInteractionControllerVR>().
                InitializeFeature(@interface =>
                {
                    @interface._IsInteractionBlocked = modelTransformInteractionFunc;
                }) : _modelHolder.GetComponent<ModelTransformInteractionControllerPC>().
                InitializeFeature(@interface =>
                {
                    @interface._IsInteractionBlocked = modelTransformInteractionFunc;
                }), () =>
                {
                }));

            _controller = (GameObject)parameters[0];

            Coroutines.CoroutineInvoker.Instance.EnlistSequenceFeature(new Coroutines.Feature(
            _partToolsManager.InitializeFeature()));


            if (MenuUIController.Instance != null)
            {
                // Yielded here rather than queued; the menu receives the app module name and the
                // menu canvas rect.
                yield return MenuUIController.Instance.InitializeFeature(
                null,
                null,
                null,
                null,
                new object[] { AppManager.Instance._AppModule.ToString(), _MenuUICanvas.GetComponent<RectTransform>() });
            }


            #endregion V9 SHARED DIALGOGUE & MENU
            #region V9 SHARED PLAYER
            Coroutines.CoroutineInvoker.Instance.EnlistSequenceFeature(
                new Coroutines.Feature(
                AppManager.Instance._PlayerController.GetComponent<FeaturesInitializer>().InitializeFeature(),
                () =>
                {
                }));

            #endregion V.9 SHARED PLAYER



            #region V.9 local implementations              

            // The probe holder is created here, synchronously, so Probe is set before any queued
            // step that reads it.
            ProbeHolder = Instantiate(ProbePrefab, transform);
            ProbeHolder.transform.localPosition = ProbeStartPos;
            ProbeHolder.transform.localEulerAngles = ProbeStartRot;
            Probe = ProbeHolder.GetComponent<UltraProbeController>();
            // SliceDissolvePC is added to the probe holder's second child, so the probe prefab's
            // child order matters; ChangeShader and DestroyFeature use this reference.
            _sliceDissolvePC = ProbeHolder.transform.GetChild(1).gameObject.AddComponent<SliceDissolvePC>();


            UsUI.transform.localPosition = USUIPos;
            _ultrasounduimanager = UsUI.GetComponent<UltrasoundUIManager>();


            Coroutines.CoroutineInvoker.Instance.EnlistSequenceFeature(new Coroutines.Feature(
            _ultrasounduimanager.InitializeFeature(),
            () =>
            {
            }));


            Coroutines.CoroutineInvoker.Instance.EnlistSequenceFeature(new Coroutines.Feature(
                _ultrasoundUITools.InitializeFeature(),
                () =>
                {
                }));


            yield return new WaitForEndOfFrame();
            // Moves the loading UI under the dialogue UI's parent, centres it and turns it 180
            // degrees about Y.
            LoadingUIManager.Instance.transform.SetParent(DialogueUIManager.Instance.transform.parent.transform);
            LoadingUIManager.Instance.transform.localPosition = Vector3.zero;
            LoadingUIManager.Instance.transform.localEulerAngles = new Vector3(0, 180, 0);


            #region V.9Ref
            // Queued before SpawnUSBody because the visual set-up at the end of the spawn chain
            // calls LoadProbe, which iterates these refs.
            Coroutines.CoroutineInvoker.Instance.EnlistSequenceFeature(new Coroutines.Feature(
            SetUpRefs(),
            () =>
            {
            }));
            #endregion V.9Ref

            #region V.9 -
            Coroutines.CoroutineInvoker.Instance.EnlistSequenceFeature(new Coroutines.Feature(
            SpawnUSBody()));
            #endregion V.9 -

            yield return new WaitForEndOfFrame();

            // global:: selects the NetworkUIManager type, since the property of the same name
            // would otherwise shadow it; SetUpUSVisual later uses this property for the lobby
            // checks.
            NetworkUIManager = global::NetworkUIManager.Instance;
            Coroutines.CoroutineInvoker.Instance.EnlistSequenceFeature(
                new Coroutines.Feature(
                    NetworkUIManager.InitializeFeatureUltrasound(
                        null,
                        null,
                        null,
                        null,
                        parameters: new object[] { _ultrasoundReferencies._NetworkPanel, _ultrasounduimanager.NetTggl,
                        _ultrasoundReferencies._NetworkInfoPanel, _ultrasounduimanager.NetTggl, _ultrasoundReferencies._NetworkChatPanel })
                ));
            Coroutines.CoroutineInvoker.Instance.EnlistSequenceFeature(
                new Coroutines.Feature(
                    Probe.USCamera.GetComponent<UltrasoundVisualization>().
                    InitializeFeature()
                ));
            Coroutines.CoroutineInvoker.Instance.EnlistSequenceFeature(
                new Coroutines.Feature(
                    EnvironmentManager.InitializeFeatureUS()
                ));

            #endregion
            #endregion V9
        }

        #region V.9REf
        /// <summary>
        /// Builds the three ProbeRefs from UI views and probe objects and hides them all. List
        /// order matters: ChangeDepthLinear uses LinearRefs.ProbeObjs[1], which is the
        /// LinearDepthRectangle added second.
        /// </summary>
        IEnumerator SetUpRefs()
        {
            CurvedRefs = new ProbeRefs();
            CurvedRefs.ProbeID = USProbesIDs.Curved;
            CurvedRefs.ProbeObjs.Add(_ultrasounduimanager.CurvedUSView);
            CurvedRefs.ProbeObjs.Add(Probe.CurvedRectangle);
            CurvedRefs.ProbeObjs.Add(Probe.CurvedBody);
            LinearRefs = new ProbeRefs();
            LinearRefs.ProbeID = USProbesIDs.Linear;
            LinearRefs.ProbeObjs.Add(_ultrasounduimanager.LinearUSView);
            LinearRefs.ProbeObjs.Add(Probe.LinearDepthRectangle);
            LinearRefs.ProbeObjs.Add(Probe.LinearRectangle);
            LinearRefs.ProbeObjs.Add(Probe.LinearBody);
            CardiacRefs = new ProbeRefs();
            CardiacRefs.ProbeID = USProbesIDs.Cardiac;
            CardiacRefs.ProbeObjs.Add(_ultrasounduimanager.CardiacUSView);
            CardiacRefs.ProbeObjs.Add(Probe.CardiacRectangle);
            CardiacRefs.ProbeObjs.Add(Probe.CardiacBody);
            CloseRefs();
            yield return null;
        }
        #endregion V.9REf

        #region V.7 Functions
        /// <summary>
        /// Dispatches on the current probe type; a probe id matching none of the three does
        /// nothing.
        /// </summary>
        public void ChangeDepth(float depth)
        {
            if (CurrentProbeSettings.Probe == USProbesIDs.Curved)
            {
                ChangeDepthCurved(depth);
            }
            if (CurrentProbeSettings.Probe == USProbesIDs.Linear)
            {
                ChangeDepthLinear(depth);
            }
            if (CurrentProbeSettings.Probe == USProbesIDs.Cardiac)
            {
                ChangeDepthCardiac(depth);
            }

            
        }
        /// <summary>
        /// Sets the ultrasound camera's orthographic size to the depth, moves the camera along
        /// local z by 3.6 times the depth change (0.018 / 0.005), and scales the active rectangle
        /// to 10 × depth. Going from 0.1 to 0.15 gives a change of 0.05, moves the camera 0.18 down
        /// z and scales the rectangle to 1.5; going back moves it 0.18 up z. The selection camera
        /// copies the size.
        /// </summary>
        public void ChangeDepthCurved(float depth)
        {
            oldDepth = CurrentDepth;
            float change = Mathf.Abs(oldDepth - depth);
            float po = change * 0.018f / 0.005f;
            Probe.USCamera.orthographicSize = depth;
            // Both branches set the same scale; only the direction of the camera step differs, and
            // the step is skipped while LinearProbeSwitchChange holds.
            if (CurrentDepth > depth)
            {
                if (!LinearProbeSwitchChange)
                    Probe.USCamera.transform.localPosition = new Vector3(Probe.USCamera.transform.localPosition.x, Probe.USCamera.transform.localPosition.y, Probe.USCamera.transform.localPosition.z + po);
                Probe.ActiveRectangle.transform.localScale = new Vector3(depth * 10, depth * 10, 0);
            }
            else
            {
                if (!LinearProbeSwitchChange)
                    Probe.USCamera.transform.localPosition = new Vector3(Probe.USCamera.transform.localPosition.x, Probe.USCamera.transform.localPosition.y, Probe.USCamera.transform.localPosition.z - po);
                Probe.ActiveRectangle.transform.localScale = new Vector3(depth * 10, depth * 10, 0);
            }
            // Stored only after the comparison above, which needs the previous value.
            CurrentDepth = depth;
            Probe.SelectionCamera.orthographicSize = Probe.USCamera.orthographicSize;

        }
        /// <summary>
        /// Same camera size and z steps as the curved probe, but the rectangle scales to 6.67 ×
        /// depth, so a depth of 0.15 gives about 1.0.
        /// </summary>
        public void ChangeDepthCardiac(float depth)
        {
            oldDepth = CurrentDepth;
            float change = Mathf.Abs(oldDepth - depth);
            float po = change * 0.018f / 0.005f;
            Probe.USCamera.orthographicSize = depth;
            if (CurrentDepth > depth)
            {
                if (!LinearProbeSwitchChange)
                    Probe.USCamera.transform.localPosition = new Vector3(Probe.USCamera.transform.localPosition.x, Probe.USCamera.transform.localPosition.y, Probe.USCamera.transform.localPosition.z + po);
                Probe.ActiveRectangle.transform.localScale = new Vector3(depth * 6.67f, depth * 6.67f, 0);
            }
            else
            {
                if (!LinearProbeSwitchChange)
                    Probe.USCamera.transform.localPosition = new Vector3(Probe.USCamera.transform.localPosition.x, Probe.USCamera.transform.localPosition.y, Probe.USCamera.transform.localPosition.z - po);
                Probe.ActiveRectangle.transform.localScale = new Vector3(depth * 6.67f, depth * 6.67f, 0);
            }
            CurrentDepth = depth;
            Probe.SelectionCamera.orthographicSize = Probe.USCamera.orthographicSize;
        }
        /// <summary>
        /// Keeps the camera size fixed at 0.03 and changes the depth rectangle instead. On a normal
        /// change, each 0.01 of depth moves LinearRefs.ProbeObjs[1] by 0.036 along z and changes
        /// its y scale by 0.07148; the rectangle shrinks and moves up z when depth decreases. The
        /// slider span is 7.2 times the distance from the probe's MinDepth, so depth 0.05 with
        /// MinDepth 0.03 gives MinLineRect = MaxLinRect − 0.144.
        /// </summary>
        public void ChangeDepthLinear(float depth)
        {
            if (!ProbeSwitchChange)
            {
                Probe.USCamera.orthographicSize = 0.03f;
                oldDepth = CurrentDepth;
                float change = Mathf.Abs(oldDepth - depth);
                float camD = change * 0.036f / 0.01f;//camera z position
                float scaleD = change * 0.07148f / 0.01f;// scale size  
                float sliD = Mathf.Abs(CurrentProbeSettings.MinDepth - depth) * 0.072f / 0.01f;
                MinLineRect = MaxLinRect - sliD;
                _ultrasounduimanager.ChangeLinearSliderValues(MinLineRect, MaxLinRect);
                _ultrasounduimanager.ChangeLinearRectSliderValues(depth);
                if (CurrentDepth > depth)
                {
                    LinearRefs.ProbeObjs[1].transform.localScale = new Vector3(LinearRefs.ProbeObjs[1].transform.localScale.x,
                        LinearRefs.ProbeObjs[1].transform.localScale.y - scaleD, LinearRefs.ProbeObjs[1].transform.localScale.z);
                    LinearRefs.ProbeObjs[1].transform.localPosition = new Vector3(LinearRefs.ProbeObjs[1].transform.localPosition.x,
                        LinearRefs.ProbeObjs[1].transform.localPosition.y, LinearRefs.ProbeObjs[1].transform.localPosition.z + camD);
                }
                else
                {
                    LinearRefs.ProbeObjs[1].transform.localScale = new Vector3(LinearRefs.ProbeObjs[1].transform.localScale.x,
                        LinearRefs.ProbeObjs[1].transform.localScale.y + scaleD, LinearRefs.ProbeObjs[1].transform.localScale.z);
                    LinearRefs.ProbeObjs[1].transform.localPosition = new Vector3(LinearRefs.ProbeObjs[1].transform.localPosition.x,
                        LinearRefs.ProbeObjs[1].transform.localPosition.y, LinearRefs.ProbeObjs[1].transform.localPosition.z - camD);
                }
            }
            else
            {
                // During LoadProbe the rectangle is left as it is: MaxLinRect is re-anchored to
                // the current camera z and only the slider range is rebuilt, so the new default
                // depth becomes the baseline.
                Probe.USCamera.orthographicSize = 0.03f;
                oldDepth = depth;
                MaxLinRect = Probe.USCamera.transform.localPosition.z;
                float sliD = Mathf.Abs(CurrentProbeSettings.MinDepth - depth) * 0.072f / 0.01f;
                MinLineRect = MaxLinRect - sliD;
                _ultrasounduimanager.ChangeLinearSliderValues(MinLineRect, MaxLinRect);
            }
            CurrentDepth = depth;
            Probe.SelectionCamera.orthographicSize = Probe.USCamera.orthographicSize;
        }
        /// <summary>
        /// Writes _power to the noise material before CalcNoise, so the recalculation uses the new
        /// value; CurrentNoise keeps it.
        /// </summary>
        public void ChangeNoiseOpactiy(float noise)
        {
            Probe.USCamera.GetComponent<UltrasoundVisualization>().NoiseMat.SetFloat("_power", noise);
            Probe.USCamera.GetComponent<UltrasoundVisualization>().CalcNoise();
            CurrentNoise = noise;
        }
        /// <summary>
        /// Writes the shadow intensity straight to the visualization's shadow material and records
        /// it in CurrentAttenuation.
        /// </summary>
        public void ChangeAttenuation(float shadow)
        {
            Probe.USCamera.GetComponent<UltrasoundVisualization>().ShadowMat.SetFloat("_ShadowIntensity", shadow);
            CurrentAttenuation = shadow;
        }

        /// <summary>
        /// Moves the camera to the slider's z and shifts LinearCamRect.maxValue in the same
        /// direction by 0.14 per unit moved, so a move of 0.01 changes it by 0.0014. An unchanged
        /// value leaves the range alone.
        /// </summary>
        public void ChangeLinearCamSlide(float Value)
        {
            float old = Probe.USCamera.transform.localPosition.z;
            Probe.USCamera.transform.localPosition =
                new Vector3(Probe.USCamera.transform.localPosition.x, Probe.USCamera.transform.localPosition.y, Value);
            if (Value > old)
            {
                _ultrasounduimanager.LinearCamRect.maxValue += Mathf.Abs(Value - old) * 0.0014f / 0.01f;
            }
            if (Value < old)
            {
                _ultrasounduimanager.LinearCamRect.maxValue -= Mathf.Abs(Value - old) * 0.0014f / 0.01f;
            }

        }
        public void ChangeLinearCamRect(float Value)
        {
        }
        /// <summary>
        /// Hides every group, makes the first matching entry in USProbeSettings.Probes current,
        /// shows its group and loads its UI settings. It then resets the visualization texture to
        /// its default size and applies the default depth with ProbeSwitchChange set. The linear
        /// branch leaves ActiveRectangle as it was. If no entry matches, the old settings stay
        /// current but all groups remain hidden. When networked, the mode goes out as action 8500
        /// with a fresh order number.
        /// </summary>
        public void LoadProbe(USProbesIDs pid)
        {
            // Read before the loop overwrites CurrentProbeSettings, since it must describe the
            // previous probe.
            LinearProbeSwitchChange = CurrentProbeSettings.Probe == USProbesIDs.Linear;
            ProbeSwitchChange = true;
            CloseRefs();
            foreach (USProbeSet item in USProbeSettings.Probes)
            {
                if (item.Probe == pid)
                {
                    CurrentProbeSettings = item;
                    if (CurrentProbeSettings.Probe == USProbesIDs.Curved)
                    {
                        foreach (GameObject subitem in CurvedRefs.ProbeObjs)
                        {
                            subitem.SetActive(true);
                        }
                        Probe.ActiveRectangle = Probe.CurvedRectangle;
                    }
                    if (CurrentProbeSettings.Probe == USProbesIDs.Linear)
                    {
                        foreach (GameObject subitem in LinearRefs.ProbeObjs)
                        {
                            subitem.SetActive(true);
                        }
                    }
                    if (CurrentProbeSettings.Probe == USProbesIDs.Cardiac)
                    {
                        foreach (GameObject subitem in CardiacRefs.ProbeObjs)
                        {
                            subitem.SetActive(true);
                        }
                        Probe.ActiveRectangle = Probe.CardiacRectangle;
                    }
                    _ultrasounduimanager.LoadProbeSettings(CurrentProbeSettings);
                    break;
                }
            }
            Probe.USCamera.GetComponent<UltrasoundVisualization>().OrigWidth = Probe.USCamera.GetComponent<UltrasoundVisualization>().DefaultWidth;
            Probe.USCamera.GetComponent<UltrasoundVisualization>().OrigHeight = Probe.USCamera.GetComponent<UltrasoundVisualization>().DefaultHeight;
            Probe.USCamera.GetComponent<UltrasoundVisualization>().CreateOrigTex();
            // Runs with ProbeSwitchChange true; clearing it straight after sends later user depth
            // changes down the normal path.
            ChangeDepth(CurrentProbeSettings.DefaultDepth);
            ProbeSwitchChange = false;
            if (NetworkManager.Instance.CheckNet(false))
                NetworkManager.OnModeAction?.Invoke(8500, new Dictionary<string, object>()
                    { {"ProbeMode", (int)pid }, { "Order", NetworkManager.IncStateCounter() } }, null);
        }
        /// <summary>
        /// Hides every object of all three probe groups, whichever probe is current.
        /// </summary>
        public void CloseRefs()
        {
            foreach (GameObject subitem in CurvedRefs.ProbeObjs)
            {
                subitem.SetActive(false);
            }
            foreach (GameObject subitem in LinearRefs.ProbeObjs)
            {
                subitem.SetActive(false);
            }
            foreach (GameObject subitem in CardiacRefs.ProbeObjs)
            {
                subitem.SetActive(false);
            }
        }

        /// <summary>
        /// Records the probe holder's world position, without its rotation, under the given name,
        /// with an id made of "Pos_" and the current UTC time text. The position is added to the
        /// store if one exists, and a UI button is created either way. Saves that produce the same
        /// time text share an id.
        /// </summary>
        public void SaveProbePosition(string PosName)
        {
            ProbePosition pps = new ProbePosition();
            pps.PosID = "Pos_" + System.DateTime.UtcNow.ToString();
            pps.Name = PosName;
            pps.Position = ProbeHolder.transform.position;
            _ProbePositions?.AddElement(pps);
            _ultrasounduimanager.CreateProbePositionButton(pps);
        }
        /// <summary>
        /// Removes the first stored position with that id; First throws InvalidOperationException
        /// when none matches, and no UI button is touched here.
        /// </summary>
        public void RemoveProbePosition(string pposID)
        {
            _ProbePositions.RemoveElement(_ProbePositions._List.First(s => s.PosID == pposID));
        }
        /// <summary>
        /// Moves the probe holder to the stored world position, keeping its rotation; when
        /// networked, the full pose goes out as ProbeMove with a new order number.
        /// </summary>
        public void LoadProbePosition(ProbePosition pps)
        {
            ProbeHolder.transform.position = pps.Position;

            if (!NetworkManager.Instance.CheckNet(false))
                return;
            NetworkManager.OnModeAction?.Invoke((int)ActionTypesEnum.ProbeMove, new Dictionary<string, object>()
            { {"ProbePos", ProbeHolder.transform.position }, { "ProbeRot", ProbeHolder.transform.rotation }, { "Order", NetworkManager.IncStateCounter() } }, null);
        }
        /// <summary>
        /// Creates a button for every stored position on each call.
        /// </summary>
        public void LoadAllProbePositions()
        {
            foreach (ProbePosition item in _ProbePositions._List)
            {
                _ultrasounduimanager.CreateProbePositionButton(item);
            }
        }
        /// <summary>
        /// Empties the store; existing UI buttons are not touched here.
        /// </summary>
        public void ClearAllProbePositions()
        {
            _ProbePositions.RemoveAllElements();
        }

        /// <summary>
        /// Replays current state to NetworkManager.PlayerToRestore: probe mode, probe pose, model
        /// position and rotation, then the depth, noise and attenuation slider values as
        /// ProbeSetting 0, 1 and 2. Each message takes the next IncStateCounter value, so the
        /// receiver gets them numbered in this order. PlayerToRestore is cleared at the end; with
        /// networking off the method returns first and leaves it set.
        /// </summary>
        public void RestoreClient()
        {
            if (!NetworkManager.Instance.CheckNet(false))
                return;

            NetworkManager.OnModeAction?.Invoke(8500, new Dictionary<string, object>()
                { {"ProbeMode", (int)CurrentProbeSettings.Probe }, { "Order", NetworkManager.IncStateCounter() } }, NetworkManager.PlayerToRestore);
            NetworkManager.OnModeAction?.Invoke((int)ActionTypesEnum.ProbeMove, new Dictionary<string, object>()
            { {"ProbePos", ProbeHolder.transform.position }, { "ProbeRot", ProbeHolder.transform.rotation }, { "Order", NetworkManager.IncStateCounter() } }, NetworkManager.PlayerToRestore);
            NetworkManager.OnModeAction?.Invoke((int)ModelTransformRequestsEnum.SendPositionChange, new Dictionary<string, object>()
                { {"Position", _modelHolder.position }, { "Order", NetworkManager.IncStateCounter() } }, NetworkManager.PlayerToRestore);
            NetworkManager.OnModeAction?.Invoke((int)ModelTransformRequestsEnum.SendRotationChange, new Dictionary<string, object>()
                { {"Rotation", _modelHolder.rotation }, { "Order", NetworkManager.IncStateCounter() } }, NetworkManager.PlayerToRestore);
            NetworkManager.OnModeAction?.Invoke(8600, new Dictionary<string, object>()
                { {"ProbeSetting", 0 }, { "Value", _ultrasounduimanager.DepthSlider.value }, { "Order", NetworkManager.IncStateCounter() } }, NetworkManager.PlayerToRestore);
            NetworkManager.OnModeAction?.Invoke(8600, new Dictionary<string, object>()
                { {"ProbeSetting", 1 }, { "Value", _ultrasounduimanager.NoiseOpactiySlider.value }, { "Order", NetworkManager.IncStateCounter() } }, NetworkManager.PlayerToRestore);
            NetworkManager.OnModeAction?.Invoke(8600, new Dictionary<string, object>()
                { {"ProbeSetting", 2 }, { "Value", _ultrasounduimanager.AttenuationSlider.value }, { "Order", NetworkManager.IncStateCounter() } }, NetworkManager.PlayerToRestore);
            NetworkManager.PlayerToRestore = null;
        }


        /// <summary>
        /// Guards the one-time slice initialisation in ChangeShader.
        /// </summary>
        bool _initialise;

        #endregion V.7 Functions




        /// <summary>
        /// Added to the probe in InitializeFeature, activated in ChangeShader and torn down in
        /// DestroyFeature.
        /// </summary>
        SliceDissolvePC _sliceDissolvePC;

        /// <summary>
        /// Tears down in order. The UI manager, regional manager, anatomy data, part tools and
        /// slice dissolve are each yielded in turn, while the environment teardown is only queued,
        /// and the menu, when present, receives the caller's callbacks. References and the
        /// singleton are then cleared and the object destroyed. _sliceDissolvePC must be set, since
        /// it is used before the null check below.
        /// </summary>
        public IEnumerator DestroyFeature(System.Action onComplete = null, Action onSuccess = null,
            Action onError = null)
        {
            yield return _ultrasounduimanager.DestroyFeature();

            yield return _regionalManager.DestroyFeature();
            yield return _anatomyDataManager.DestroyFeature();

            yield return _partToolsManager.DestroyFeature();

            Coroutines.CoroutineInvoker.Instance.EnlistSequenceFeature(new Coroutines.Feature(
                EnvironmentManager.DestroyFeature()));

            yield return _sliceDissolvePC.DestroySliceOnUltraSound();

            if (MenuUIController.Instance != null)
            {
                yield return MenuUIController.Instance.DestroyFeature(onComplete, onSuccess, onError);
            }

            _regionalManager = null;
            _anatomyDataManager = null;
            _systemsManager = null;

            Instance = null;

            //Changes because player persists
            Camera.main.cullingMask = ~0;

            if (_sliceDissolvePC != null)
                _sliceDissolvePC = null;

            Destroy(gameObject);
            yield return null;
        }

        public float BedMaxHeight = 0.6470000f;
        public float BedMinHeight = 0.4414274f;
        public float BodyMaxHeight = 0.2070000f;
        public float BodyMinHeight = -0.051f;
        public float BedBodyDiff = 0.6090000f;
    }
}
