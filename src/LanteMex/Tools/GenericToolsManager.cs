/*
 * Builds and coordinates the anatomy viewer's interactive tools, and routes desktop mouse and VR
 * controller input to whichever tool is open. A coroutine initializer creates the tool objects,
 * awaits each sub-feature's own initializer, and builds per-tool settings profiles and delegate
 * groups from ToolsStartSettings. Opening a tool copies its profile into the static Current*
 * settings and swaps CurrentDelegates for a copy of that tool's delegate group, so input handlers
 * never need to know which tool is active. Several actions are also reported through
 * NetworkManager.OnModeAction with a numeric code and an incrementing order counter, but only when
 * the network check passes. DestroyFeature tears down the features and event subscriptions that
 * InitializeFeature set up.
 */
using LanteMex.Anatomy;
using System.Collections.Generic;
using UnityEngine;
using LanteMex.Scheduling.Coroutines;
using System;
using System.Collections;
using LanteMex.Utilities;
using UnityEngine.UI;
using LanteMex.Input;
using LanteMex.Utilities.Web;


namespace LanteMex.Tools
{
    /// <summary>
    /// Acts as a single-instance feature. Most tool state lives in static fields, so it is shared
    /// by every caller and is not cleared by DestroyFeature.
    /// </summary>
    public class GenericToolsManager : MonoBehaviour, IFeature
    {
        /// <summary>
        /// Prefab cloned once per session to create the dissolve tool; InitializeFeature adds
        /// either the desktop or the VR slice-dissolve component to the clone.
        /// </summary>
        public GameObject _disolvePrefab;
        [SerializeField] private GameObject _growthPrefab;
        [SerializeField] private GameObject _spurPrefab;
        [SerializeField] private GameObject _toolsPrefab;
        [SerializeField] private GameObject _painPrefab;
        [SerializeField] private GameObject _video360Prefab;
        [SerializeField] private GameObject _paintprefab;
        [SerializeField] private GameObject _webViewManagerPrefab;
        [SerializeField] private GameObject _screenNotePrefab;
        [SerializeField] private GameObject _screenNotePrefabVR;
        [SerializeField] private GameObject _FileBrowser;
        public bool _DissolveRessetSelectedOnly;

        /// <summary>
        /// Colour per tool id. SetArtifactToolSettings writes the entry for the opened tool, and
        /// the close methods read it back when saving the profile, so the key must exist before a
        /// tool is closed.
        /// </summary>
        public Dictionary<ToolsIds, Color> _ToolColors = new Dictionary<ToolsIds, Color>();
        [HideInInspector]
        public GameObject _ToolsHolder;
        [HideInInspector]
        public List<GameObject> _DisolveTools;
        [HideInInspector]
        public GameObject _GrowthTool;
        [HideInInspector]
        public GameObject _SpurTool;
        [HideInInspector]
        public GameObject _PainTool;
        [HideInInspector]
        public Video360CaptureController _Video360Tool;
        [HideInInspector]
        public GameObject _PaintTool;
        [HideInInspector]
        public GameObject _WebViewManagerGO;

        /// <summary>
        /// Tool ids that callers mark as open. SetToolInUse keeps each id at most once, so
        /// AnyToolOpen is true while at least one id remains.
        /// </summary>
        public List<ToolsIds> _toolsInUse = new List<ToolsIds>();
        public WebViewManager _WebViewManager;
        public ScreenNoteManager _ScreenNoteManager;
        /// <summary>
        /// Set by the first instance to run Awake. Later instances remove their own component and
        /// leave this reference unchanged.
        /// </summary>
        public static GenericToolsManager s_Instance;

        //Tools switches
        public Spawner spawner { get; private set; }
        public PaintTool paintTool { get; private set; }
        /// <summary>
        /// Id of the open tool, or ToolsIds.none. Open methods must set it before
        /// SetArtifactToolSettings runs, because that call writes the colour under CurrentTool.
        /// </summary>
        public static ToolsIds CurrentTool;
        /// <summary>
        /// Raised while any artifact, paint or dissolve tool is open and lowered when it closes.
        /// </summary>
        public static bool ToolBlocker;

        //Tool settings
        public static float CurrentToolObjectSize;
        public static float CurrentToolObjectDensity;
        public static float CurrentToolBrushSize;
        public static Color CurrentToolColor;
        public static float CurrentScaleRange;
        public static bool CurrentContinuous;

        //Tool Profiles
        public static ToolProfile GrowthProfile;
        public static ToolProfile SpurProfile;
        public static ToolProfile PainProfile;
        /// <summary>
        /// Holds the Growth, Spur and Pain profiles in that order. OpenArtifactTool and
        /// CloseArtifactTool index the list with (int)toolsId, and the size getters use indexes 0,
        /// 1 and 2, so the list order must match those enum values.
        /// </summary>
        public static List<ToolProfile> _ArtifactToolProfiles;
        public static ToolProfile PaintProfile;
        public static ToolProfile DissolveProfile;
        public ToolsSettings ToolsStartSettings;

        //XR Controllers Controls
        public static ToolsDelegatesGroup SpawnsDelegates, PaintDelegates, DissolveDelegates, CurrentDelegates;
        /// <summary>
        /// The interactor used by tools in VR. It is set by the left and right controller setup and
        /// refreshed when the input modality switches between hands and controllers.
        /// </summary>
        public static Org_VRInteractorController CurrentVRController;
        public static Org_VRInteractorController.Handiness CurrentHand;
        /// <summary>
        /// Registration handles for the three selection bindings. The left and right setup methods
        /// both store into these same fields, so binding one hand first removes the bindings of the
        /// other.
        /// </summary>
        private ActionHolder SetSelectRightPressDownActionHolder;
        private ActionHolder SetSelectRightHoldActionHolder;
        private ActionHolder SetSelectRightPressUpActionHolder;
        private ActionHolder SetSelectLeftPressDownActionHolder;
        private ActionHolder SetSelectLeftHoldActionHolder;
        private ActionHolder SetSelectLeftPressUpActionHolder;

        public Dictionary<string, bool> _IsSystemSlicableByDissolve = new Dictionary<string, bool>();
        public List<string> _CurrentlyDissolvables = new List<string>();
        /// <summary>
        /// Points at the SliceDissolvePC or SliceDissolveVR component on the first entry of
        /// _DisolveTools, depending on platform.
        /// </summary>
        public DissolveController _DissolveManager { get; private set; }


        /// <summary>
        /// Keeps only the first instance. Destroy(this) removes just this component, not its
        /// GameObject.
        /// </summary>
        private void Awake()
        {
            if (s_Instance != null)
            {
                Destroy(this);
                return;
            }
            s_Instance = this;
        }

        /// <summary>
        /// Each yield return of a sub-feature's initializer waits for it to finish, so the later
        /// steps can rely on earlier tools existing. The spawner and paint tool are initialized
        /// before their methods are captured in the delegate groups.
        /// </summary>
        public IEnumerator InitializeFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
        {
            Tester.Log("Generic", "green");
            // Every tool except the dissolve tool is parented under this holder, which lets
            // DestroyFeature remove them all by destroying it.
            _ToolsHolder = Instantiate(_toolsPrefab);
            _GrowthTool = Instantiate(_growthPrefab, _ToolsHolder.transform);
            _SpurTool = Instantiate(_spurPrefab, _ToolsHolder.transform);
            _PainTool = Instantiate(_painPrefab, _ToolsHolder.transform);
            _PaintTool = Instantiate(_paintprefab, _ToolsHolder.transform);

            // The web view and the 360 video tool are created only outside web builds, so
            // _WebViewManager and _Video360Tool stay unset on web.
            if (!AppManager.Instance._IsWeb)
            {
                _WebViewManagerGO = Instantiate(_webViewManagerPrefab, _ToolsHolder.transform);
                _WebViewManager = _WebViewManagerGO.GetComponent<WebViewManager>();
                // The web view is parented to the model UI canvas in VR and to the desktop tools
                // panel otherwise.
                yield return _WebViewManager.InitializeFeature(parameters: new object[]
                    {
                        AppManager.Instance._IsVR ? AnatomyModuleManager.Instance.ModelUIManager._Canvas.transform : AnatomyModuleManager.Instance.ModelUIManager._CanvasUIReferencesHolder._DesktopToolsPanelHolder
                    });
            }

            _ScreenNoteManager = ScreenNoteManager.Instance;
            // The screen note manager gets the canvas RectTransform, the main camera and the note
            // prefab for the current platform, VR or desktop.
            yield return _ScreenNoteManager.InitializeFeature(parameters: new object[]
                    {
                        ModelUIManager.s_Instance._Canvas.GetComponent<RectTransform>(),
                        Camera.main,
                        AppManager.Instance._IsVR ?
                        _screenNotePrefabVR :
                        _screenNotePrefab});

            if (!AppManager.Instance._IsVR)
            {
                // On desktop the dissolve prefab is placed under a new DissolveHolder object
                // attached to the model holder, and only the prefab clone is added to
                // _DisolveTools.
                GameObject dissolveHolder = new GameObject("DissolveHolder");
                dissolveHolder.transform.transform.parent = AnatomyModuleManager.Instance._ModelHolder.transform;
                _DisolveTools.Add(Instantiate(_disolvePrefab, dissolveHolder.transform));
                _DisolveTools[0].AddComponent<SliceDissolvePC>();
                _DissolveManager = _DisolveTools[0].GetComponent<SliceDissolvePC>();
            }
            else
            {
                // In VR the prefab clone sits directly under the model holder. Its graphic and
                // active flag follow the static CurrentTool as it stands at this point, so they
                // start enabled only if Dissolve is already the current tool.
                GameObject dissolveHolder = Instantiate(_disolvePrefab, AnatomyModuleManager.Instance._ModelHolder.transform);
                dissolveHolder.AddComponent<SliceDissolveVR>().EnableGraphic(CurrentTool == ToolsIds.Dissolve);
                dissolveHolder.GetComponent<SliceDissolveVR>()._IsActive = CurrentTool == ToolsIds.Dissolve;

                _DisolveTools.Add(dissolveHolder);
                _DissolveManager = _DisolveTools[0].GetComponent<SliceDissolveVR>();
            }
            // Runs after _DissolveManager is set in either branch, since both branches leave
            // _DisolveTools[0] holding the new dissolve object.
            yield return _DissolveManager.InitializeFeature();



            if (AppManager.Instance._IsVR && VRControllerManager.Instance != null)
            {
                // Lets the active interactor follow XR switches between tracked hands and motion
                // controllers. DestroyFeature removes these same listeners.
                VRControllerManager.Instance.XRInputModalityManager.trackedHandModeStarted.AddListener(ChangeVRModalityToHands);
                VRControllerManager.Instance.XRInputModalityManager.motionControllerModeStarted.AddListener(ChangeVRModalityToControllers);
            }

            if (!AppManager.Instance._IsWeb)
            {
                _Video360Tool = Instantiate(_video360Prefab, _ToolsHolder.transform).GetComponent<Video360CaptureController>();
                yield return _Video360Tool.InitializeFeature();
            }

            ToolBlocker = false;
            spawner = Spawner.s_Instance;
            paintTool = _PaintTool.GetComponent<PaintTool>();
            yield return spawner.InitializeFeature();
            yield return paintTool.InitializeFeature();

            // Profiles are built from the start settings only now, after the tools exist. Each
            // ToolProfile gets the same eighteen fields from its own settings section.
            _ArtifactToolProfiles = new List<ToolProfile>()
            {
                new ToolProfile(
                ToolsStartSettings.Growth.Tool,
                ToolsStartSettings.Growth.ToolObjectSize,
                ToolsStartSettings.Growth.ToolObjectDensity,
                ToolsStartSettings.Growth.ToolBrushSize,
                ToolsStartSettings.Growth.ToolColor,
                ToolsStartSettings.Growth.ToolColorVal,
                ToolsStartSettings.Growth.DissolveSettings,
                ToolsStartSettings.Growth.ToolObjectSizeVal,
                ToolsStartSettings.Growth.MaxToolObjectSizeVal,
                ToolsStartSettings.Growth.MinToolObjectSizeVal,
                ToolsStartSettings.Growth.ToolObjectDensityVal,
                ToolsStartSettings.Growth.MaxToolObjectDensityVal,
                ToolsStartSettings.Growth.MinToolObjectDensityVal,
                ToolsStartSettings.Growth.ToolBrushSizeVal,
                ToolsStartSettings.Growth.MaxToolBrushSizeVal,
                ToolsStartSettings.Growth.MinToolBrushSizeVal,
                ToolsStartSettings.Growth.RandomScaleRange,
                ToolsStartSettings.Growth.Continuous),
                new ToolProfile(
                ToolsStartSettings.Spur.Tool,
                ToolsStartSettings.Spur.ToolObjectSize,
                ToolsStartSettings.Spur.ToolObjectDensity,
                ToolsStartSettings.Spur.ToolBrushSize,
                ToolsStartSettings.Spur.ToolColor,
                ToolsStartSettings.Spur.ToolColorVal,
                ToolsStartSettings.Spur.DissolveSettings,
                ToolsStartSettings.Spur.ToolObjectSizeVal,
                ToolsStartSettings.Spur.MaxToolObjectSizeVal,
                ToolsStartSettings.Spur.MinToolObjectSizeVal,
                ToolsStartSettings.Spur.ToolObjectDensityVal,
                ToolsStartSettings.Spur.MaxToolObjectDensityVal,
                ToolsStartSettings.Spur.MinToolObjectDensityVal,
                ToolsStartSettings.Spur.ToolBrushSizeVal,
                ToolsStartSettings.Spur.MaxToolBrushSizeVal,
                ToolsStartSettings.Spur.MinToolBrushSizeVal,
                ToolsStartSettings.Spur.RandomScaleRange,
                ToolsStartSettings.Spur.Continuous),
                new ToolProfile(
                ToolsStartSettings.Pain.Tool,
                ToolsStartSettings.Pain.ToolObjectSize,
                ToolsStartSettings.Pain.ToolObjectDensity,
                ToolsStartSettings.Pain.ToolBrushSize,
                ToolsStartSettings.Pain.ToolColor,
                ToolsStartSettings.Pain.ToolColorVal,
                ToolsStartSettings.Pain.DissolveSettings,
                ToolsStartSettings.Pain.ToolObjectSizeVal,
                ToolsStartSettings.Pain.MaxToolObjectSizeVal,
                ToolsStartSettings.Pain.MinToolObjectSizeVal,
                ToolsStartSettings.Pain.ToolObjectDensityVal,
                ToolsStartSettings.Pain.MaxToolObjectDensityVal,
                ToolsStartSettings.Pain.MinToolObjectDensityVal,
                ToolsStartSettings.Pain.ToolBrushSizeVal,
                ToolsStartSettings.Pain.MaxToolBrushSizeVal,
                ToolsStartSettings.Pain.MinToolBrushSizeVal,
                ToolsStartSettings.Pain.RandomScaleRange,
                ToolsStartSettings.Pain.Continuous)
            };
            // The paint tool has its own profile outside the artifact list and is opened through
            // SetPaintToolOpen.
            PaintProfile = new ToolProfile(
                ToolsStartSettings.Paint.Tool,
                ToolsStartSettings.Paint.ToolObjectSize,
                ToolsStartSettings.Paint.ToolObjectDensity,
                ToolsStartSettings.Paint.ToolBrushSize,
                ToolsStartSettings.Paint.ToolColor,
                ToolsStartSettings.Paint.ToolColorVal,
                ToolsStartSettings.Paint.DissolveSettings,
                ToolsStartSettings.Paint.ToolObjectSizeVal,
                ToolsStartSettings.Paint.MaxToolObjectSizeVal,
                ToolsStartSettings.Paint.MinToolObjectSizeVal,
                ToolsStartSettings.Paint.ToolObjectDensityVal,
                ToolsStartSettings.Paint.MaxToolObjectDensityVal,
                ToolsStartSettings.Paint.MinToolObjectDensityVal,
                ToolsStartSettings.Paint.ToolBrushSizeVal,
                ToolsStartSettings.Paint.MaxToolBrushSizeVal,
                ToolsStartSettings.Paint.MinToolBrushSizeVal,
                ToolsStartSettings.Paint.RandomScaleRange,
                ToolsStartSettings.Paint.Continuous);

            // Built the same way as the other profiles, but none of the methods here read
            // DissolveProfile.
            DissolveProfile = new ToolProfile(
                ToolsStartSettings.Dissolve.Tool,
                ToolsStartSettings.Dissolve.ToolObjectSize,
                ToolsStartSettings.Dissolve.ToolObjectDensity,
                ToolsStartSettings.Dissolve.ToolBrushSize,
                ToolsStartSettings.Dissolve.ToolColor,
                ToolsStartSettings.Dissolve.ToolColorVal,
                ToolsStartSettings.Dissolve.DissolveSettings,
                ToolsStartSettings.Dissolve.ToolObjectSizeVal,
                ToolsStartSettings.Dissolve.MaxToolObjectSizeVal,
                ToolsStartSettings.Dissolve.MinToolObjectSizeVal,
                ToolsStartSettings.Dissolve.ToolObjectDensityVal,
                ToolsStartSettings.Dissolve.MaxToolObjectDensityVal,
                ToolsStartSettings.Dissolve.MinToolObjectDensityVal,
                ToolsStartSettings.Dissolve.ToolBrushSizeVal,
                ToolsStartSettings.Dissolve.MaxToolBrushSizeVal,
                ToolsStartSettings.Dissolve.MinToolBrushSizeVal,
                ToolsStartSettings.Dissolve.RandomScaleRange,
                ToolsStartSettings.Dissolve.Continuous);

            //Define generic delegates
            SpawnsDelegates = new ToolsDelegatesGroup(spawner.SpawnTool, spawner.CheckContinuousSpawing, spawner.UndoSpawn, spawner.RedoSpawn, spawner.ClearSpawn, spawner.ClearAll, spawner.DeleteTool);
            // The spawner and paint groups act as templates. The constructor keeps only place,
            // continue, clear and delete, so the undo, redo and clear-all arguments are not
            // stored. Paint has no delete action.
            PaintDelegates = new ToolsDelegatesGroup(paintTool.AddPaintLine, paintTool.CheckContinuousPaint, paintTool.UndoPaint, paintTool.RedoPaint, paintTool.ClearPaint, spawner.ClearAll, null);
            // Until a tool opens, CurrentDelegates holds no-op place, continue and delete actions,
            // so input handlers can call them without null checks. ClearTool stays null in this
            // group.
            CurrentDelegates = new ToolsDelegatesGroup();
            CurrentDelegates.PlaceTool = new Action(NoTool);
            CurrentDelegates.ContinueTool = new Action<bool>(NoContinue);
            CurrentDelegates.DeleteTool = new Action(RemoveTool);
            // Dissolve ignores place and continue; VR hold input drives the dissolve plane
            // directly. Clearing resets the dissolve transform.
            DissolveDelegates = new ToolsDelegatesGroup(delegate { }, delegate { }, delegate { }, delegate { }, _DissolveManager.ResetTransform, _DissolveManager.ResetTransform, null);


            if (!AppManager.Instance._IsVR)
            {
                //Define monoscreen delegates
                InputManager.SetLeftMousePressDownAction((context) =>
                {
                    if (IglooController._CanInteract)
                    {
                        CurrentDelegates.PlaceTool();
                    }
                });
                InputManager.SetLeftMouseHoldStartedAction((context) =>
                {
                    if (IglooController._CanInteract)
                    {
                        CurrentDelegates.ContinueTool(true);
                    }
                });
                InputManager.SetLeftMousePressUpAction((context) =>
                {
                    if (IglooController._CanInteract)
                    {
                        CurrentDelegates.ContinueTool(false);
                    }
                });

            }


            //Define VR controls
            if (AppManager.Instance._IsVR)
            {
                // Left is set up first and right second. Because both store into the same holders,
                // the right-hand setup removes the left bindings, and after initialization the
                // right hand is the bound one.
                SetLeftController();
                SetRightController();
            }

            if (AppManager.Instance._IsStandAloneBased)
            {
                // Requests external storage write permission on standalone builds only when it has
                // not already been granted.
                if (!UnityEngine.Android.Permission.HasUserAuthorizedPermission("android.permission.WRITE_EXTERNAL_STORAGE"))
                    UnityEngine.Android.Permission.RequestUserPermission("android.permission.WRITE_EXTERNAL_STORAGE");
            }

            // Subscribes to model mode changes so the dissolve objects show only in Dissolve mode
            // and the Explode tool reacts to mode changes. DestroyFeature removes both handlers.
            AnatomyModuleManager.Instance._OnModeChange += SetDissolveActiveWithoutNotify;
            AnatomyModuleManager.Instance._OnModeChange += AnatomyModuleManager.Instance._ToolsManager.GetTool<Explode>().OnModeChange;

            yield return null;
        }

        /// <summary>
        /// Adds the id only if it is missing, so repeated calls do not inflate the count used by
        /// AnyToolOpen.
        /// </summary>
        public void SetToolInUse(ToolsIds toolID)
        {
            if (!_toolsInUse.Contains(toolID))
                _toolsInUse.Add(toolID);
        }

        public void RemoveToolFromUse(ToolsIds toolID)
        {
            // List.Remove drops the first matching entry and does nothing if the id is absent.
            _toolsInUse.Remove(toolID);
        }

        /// <summary>
        /// Returns true if any tool is open
        /// </summary>
        /// <returns></returns>
        public bool AnyToolOpen()
        {
            // True while any id recorded by SetToolInUse is still present. Paint and dissolve
            // opening do not add to this list here.
            return _toolsInUse.Count > 0;
        }

        /// <summary>
        /// Clears spawned artifacts locally first. The network message is sent only if
        /// CheckNet(false) passes, so offline the clear stays local.
        /// </summary>
        public void ClearActiveArtifactTool()
        {
            Spawner.s_Instance.ClearSpawn();

            if (!NetworkManager.Instance.CheckNet(false))
                return;

            // Each network message carries an Order value from IncStateCounter, which advances the
            // counter on every send.
            Dictionary<string, object> data = new Dictionary<string, object>
            {
                { "Order", NetworkManager.IncStateCounter() }
            };

            NetworkManager.OnModeAction?.Invoke(2800, data, null);
        }

        public void SetCurrentToolColor(Color color)
        {
            _ToolColors[CurrentTool] = color;
        }

        public void SetToolColor(ToolsIds toolId, Color color)
        {
            _ToolColors[toolId] = color;
        }

        /// <summary>
        /// Shows or hides a tool's spawns using the tool id as the spawner pool index, then reports
        /// the status and id over the network.
        /// </summary>
        public void SetActiveArtifactToolInActive(ToolsIds toolsId, bool status)
        {
            Spawner.s_Instance.SetSpawnsActive((int)toolsId, status);

            if (!NetworkManager.Instance.CheckNet(false))
                return;

            Dictionary<string, object> data = new Dictionary<string, object>
            {
                { "status", status },
                { "toolsid", (int)toolsId },
                { "Order", NetworkManager.IncStateCounter() }
            };

            NetworkManager.OnModeAction?.Invoke(2600, data, null);
        }

        /// <summary>
        /// Order matters here: CurrentTool is set before SetArtifactToolSettings so the profile
        /// colour lands under the opened tool's key. Then CurrentDelegates is replaced with a copy
        /// of SpawnsDelegates.
        /// </summary>
        public void OpenArtifactTool(ToolsIds toolsId)
        {
            ToolBlocker = true;
            CurrentTool = toolsId;
            Spawner.s_Instance.ChangePool((int)toolsId, 0);
            SetArtifactToolSettings(_ArtifactToolProfiles[(int)toolsId]);
            // A copy is used because closing calls ResetDelegates on CurrentDelegates; sharing the
            // template would overwrite SpawnsDelegates with no-ops.
            CurrentDelegates = new ToolsDelegatesGroup(SpawnsDelegates);

            if (!NetworkManager.Instance.CheckNet(false))
                return;

            Dictionary<string, object> data = new Dictionary<string, object>
            {
                { "ToolsId", (int)toolsId },
                { "Order", NetworkManager.IncStateCounter() }
            };

            NetworkManager.OnModeAction?.Invoke(1800, data, null);
        }

        public void CloseArtifactTool(ToolsIds toolsId)
        {
            // The current settings are saved before CurrentTool becomes none, because the colour
            // is read under CurrentTool. The profile is chosen by toolsId, so the caller should
            // pass the tool that is open.
            _ArtifactToolProfiles[(int)toolsId].SaveProfile(CurrentToolObjectSize, CurrentToolObjectDensity, CurrentToolBrushSize, _ToolColors[CurrentTool]);
            ToolBlocker = false;
            CurrentTool = ToolsIds.none;
            CurrentDelegates.ResetDelegates();
        }

        /// <summary>
        /// Index 0 is the Growth profile. The returned range and current value come straight from
        /// the stored profile fields.
        /// </summary>
        public ArtifactToolSettingsValues GetGrowthToolSizeSettingValues()
        {
            return new ArtifactToolSettingsValues
            {
                MinValue = _ArtifactToolProfiles[0].MinToolObjectSizeVal,
                MaxValue = _ArtifactToolProfiles[0].MaxToolObjectSizeVal,
                CurrentValue = _ArtifactToolProfiles[0].ToolObjectSizeVal
            };
        }

        /// <summary>
        /// Index 1 is the Spur profile; Spur exposes size, density and brush ranges.
        /// </summary>
        public ArtifactToolSettingsValues GetSpurToolSizeSettingValues()
        {
            return new ArtifactToolSettingsValues
            {
                MinValue = _ArtifactToolProfiles[1].MinToolObjectSizeVal,
                MaxValue = _ArtifactToolProfiles[1].MaxToolObjectSizeVal,
                CurrentValue = _ArtifactToolProfiles[1].ToolObjectSizeVal
            };
        }

        public ArtifactToolSettingsValues GetSpurToolDensitySettingValues()
        {
            return new ArtifactToolSettingsValues
            {
                MinValue = _ArtifactToolProfiles[1].MinToolObjectDensityVal,
                MaxValue = _ArtifactToolProfiles[1].MaxToolObjectDensityVal,
                CurrentValue = _ArtifactToolProfiles[1].ToolObjectDensityVal
            };
        }

        public ArtifactToolSettingsValues GetSpurToolBrushSettingValues()
        {
            return new ArtifactToolSettingsValues
            {
                MinValue = _ArtifactToolProfiles[1].MinToolBrushSizeVal,
                MaxValue = _ArtifactToolProfiles[1].MaxToolBrushSizeVal,
                CurrentValue = _ArtifactToolProfiles[1].ToolBrushSizeVal
            };
        }

        /// <summary>
        /// Index 2 is the Pain profile.
        /// </summary>
        public ArtifactToolSettingsValues GetPainToolSizeSettingValues()
        {
            return new ArtifactToolSettingsValues
            {
                MinValue = _ArtifactToolProfiles[2].MinToolObjectSizeVal,
                MaxValue = _ArtifactToolProfiles[2].MaxToolObjectSizeVal,
                CurrentValue = _ArtifactToolProfiles[2].ToolObjectSizeVal
            };
        }

        public ArtifactToolSettingsValues GetPaintToolBrushSettingValues()
        {
            return new ArtifactToolSettingsValues
            {
                MinValue = PaintProfile.MinToolBrushSizeVal,
                MaxValue = PaintProfile.MaxToolBrushSizeVal,
                CurrentValue = PaintProfile.ToolBrushSizeVal
            };
        }

        /// <summary>
        /// Uses the tool id as the spawner pool index, the same mapping used by OpenArtifactTool.
        /// </summary>
        public bool ArtifactToolHasArtifactsSpawned(ToolsIds toolsId)
        {
            return Spawner.s_Instance.PoolHasArtifacts((int)toolsId);
        }

        /// <summary>
        /// Copies a profile into the static Current* settings that the tools read while in use. The
        /// colour goes into _ToolColors under CurrentTool, not under the profile's own id.
        /// </summary>
        private void SetArtifactToolSettings(ToolProfile toolProfile)
        {
            CurrentToolObjectSize = toolProfile.ToolObjectSizeVal;
            CurrentToolObjectDensity = toolProfile.ToolObjectDensityVal;
            CurrentToolBrushSize = toolProfile.ToolBrushSizeVal;
            _ToolColors[CurrentTool] = toolProfile.ToolColorVal;
            CurrentScaleRange = toolProfile.RandomScaleRange;
            CurrentContinuous = toolProfile.Continuous;
        }

        /// <summary>
        /// Opening follows the artifact pattern, then refreshes the paint ball colour from the
        /// newly set values. Closing hides the paint ball and saves settings before CurrentTool is
        /// cleared.
        /// </summary>
        public void SetPaintToolOpen(bool status)
        {
            if (status)
            {
                ToolBlocker = true;
                CurrentTool = ToolsIds.Paint;
                SetArtifactToolSettings(PaintProfile);
                paintTool.RefreshPaintBallColor();
                CurrentDelegates = new ToolsDelegatesGroup(PaintDelegates);
            }
            else
            {
                paintTool.DisablePaintBall();
                PaintProfile.SaveProfile(CurrentToolObjectSize, CurrentToolObjectDensity, CurrentToolBrushSize, _ToolColors[CurrentTool]);
                ToolBlocker = false;
                CurrentTool = ToolsIds.none;
                CurrentDelegates.ResetDelegates();
            }
        }

        public bool PaintToolHasLines()
        {
            return paintTool.HasLines();
        }

        public void ClearPaintTool()
        {
            paintTool.ClearPaint();
        }

        public void SetPaintToolActive(bool status)
        {
            paintTool.SetPaintActive(status);
        }

        /// <summary>
        /// Reacts to mode changes by only toggling the dissolve objects' active state. It sends
        /// nothing over the network and leaves CurrentTool alone.
        /// </summary>
        private void SetDissolveActiveWithoutNotify(ModelModes value)
        {
            if (value == ModelModes.Dissolve)
            {
                foreach (GameObject disolve in _DisolveTools)
                {
                    disolve.SetActive(true);
                }
            }
            else
            {
                foreach (GameObject disolve in _DisolveTools)
                {
                    disolve.SetActive(false);
                }
            }
        }

        /// <summary>
        /// In VR every dissolve object's graphic follows the open state; on desktop only the
        /// current tool and delegates change.
        /// </summary>
        public void SetDissolveToolOpen(bool status)
        {
            if (AppManager.Instance._IsVR)
            {
                foreach (GameObject disolve in _DisolveTools)
                {
                    disolve.GetComponent<SliceDissolveVR>().EnableGraphic(status);
                }
            }

            if (status == true)
            {
                ToolBlocker = true;
                CurrentTool = ToolsIds.Dissolve;
                // Copied for the same reason as the spawner group, so a later ResetDelegates
                // leaves DissolveDelegates intact.
                CurrentDelegates = new ToolsDelegatesGroup(DissolveDelegates);
            }
            else
            {
                ToolBlocker = false;
                CurrentTool = ToolsIds.none;
                CurrentDelegates.ResetDelegates();
            }

        }

        public void ResetDissolveTool()
        {
            // ClearTool is the dissolve manager's ResetTransform. The null-conditional call skips
            // it if the group has no clear action.
            DissolveDelegates.ClearTool?.Invoke();

            if (!NetworkManager.Instance.CheckNet(false))
                return;

            Dictionary<string, object> data = new Dictionary<string, object>
            {
                { "Order", NetworkManager.IncStateCounter() }
            };

            NetworkManager.OnModeAction?.Invoke(5800, data, null);
        }
        /// <summary>
        /// Removes any existing selection bindings before adding the right-hand ones, since
        /// registering again without removing would bind the same actions twice.
        /// </summary>
        private void SetRightController()
        {
            Tester.Log("SET TOOL CTRL RIGHT", "white");
            // A non-null _InputAction marks a holder whose binding is still registered.
            if (SetSelectRightPressDownActionHolder._InputAction != null)
                InputManager.RemoveAction(SetSelectRightPressDownActionHolder);
            if (SetSelectRightHoldActionHolder._InputAction != null)
                InputManager.RemoveAction(SetSelectRightHoldActionHolder);
            if (SetSelectRightPressUpActionHolder._InputAction != null)
                InputManager.RemoveAction(SetSelectRightPressUpActionHolder);

            //Add selected tool controls
            SetSelectRightPressDownActionHolder = InputManager.SetSelectRightPressDownAction((context) =>
           {
               // Every VR selection callback returns early when CheckNet(true) fails, so no tool
               // action runs in that case.
               if (!NetworkManager.Instance.CheckNet(true))
                   return;

               CurrentDelegates.PlaceTool();
           });
            SetSelectRightHoldActionHolder = InputManager.SetSelectRightHoldAction((context) =>
            {
                if (!NetworkManager.Instance.CheckNet(true))
                    return;
                CurrentDelegates.ContinueTool(true);
                // While the select input is held with Dissolve open, the dissolve object is
                // parented to the hand with world position kept. It then moves with the hand from
                // its current pose without jumping.
                if (CurrentTool == ToolsIds.Dissolve)
                {
                    _DissolveManager._IsActive = true;
                    _DissolveManager.transform.SetParent(Org_VRInteractorController.s_RightHandInstance.transform, true);
                    ((SliceDissolveVR)_DissolveManager).DissolvePlaneNetActive(true);
                }
            });
            SetSelectRightPressUpActionHolder = InputManager.SetSelectRightPressUpAction((context) =>
            {
                if (!NetworkManager.Instance.CheckNet(true))
                    return;
                // Release always calls the dissolve release methods through a SliceDissolveVR
                // cast, whichever tool is open.
                CurrentDelegates.ContinueTool(false);
                ((SliceDissolveVR)_DissolveManager).OnGrabRelease();
                ((SliceDissolveVR)_DissolveManager).DissolvePlaneNetActive(false);

            });

            CurrentVRController = Org_VRInteractorController.s_RightHandInstance;
            CurrentHand = Org_VRInteractorController.Handiness.right;

            // The final controller comes from VRControllerManager by handiness, after CurrentHand
            // is set. The paint ball is then switched to match.
            CurrentVRController = VRControllerManager.Instance.GetOrg_VRInteractorControllerByHandiness(CurrentHand);

            paintTool.SwitchPaintBalls();
        }

        /// <summary>
        /// Mirrors SetRightController with the left-hand inputs and left interactor. It stores into
        /// the same holder fields so the right bindings are removed.
        /// </summary>
        private void SetLeftController()
        {
            Tester.Log("SET TOOL CTRL LEFT", "white");

            if (SetSelectRightPressDownActionHolder._InputAction != null)
                InputManager.RemoveAction(SetSelectRightPressDownActionHolder);
            if (SetSelectRightHoldActionHolder._InputAction != null)
                InputManager.RemoveAction(SetSelectRightHoldActionHolder);
            if (SetSelectRightPressUpActionHolder._InputAction != null)
                InputManager.RemoveAction(SetSelectRightPressUpActionHolder);

            //Add selected tool controls
            SetSelectRightPressDownActionHolder = InputManager.SetSelectLeftPressDownAction((context) =>
            {
                if (!NetworkManager.Instance.CheckNet(true))
                    return;
                CurrentDelegates.PlaceTool();
            });
            SetSelectRightHoldActionHolder = InputManager.SetSelectLeftHoldAction((context) =>
            {
                if (!NetworkManager.Instance.CheckNet(true))
                    return;
                CurrentDelegates.ContinueTool(true);
                if (CurrentTool == ToolsIds.Dissolve)
                {
                    _DissolveManager._IsActive = true;
                    _DissolveManager.transform.SetParent(Org_VRInteractorController.s_LeftHandInstance.transform, true);
                    ((SliceDissolveVR)_DissolveManager).DissolvePlaneNetActive(true);
                }
            });
            SetSelectRightPressUpActionHolder = InputManager.SetSelectLeftPressUpAction((context) =>
            {
                if (!NetworkManager.Instance.CheckNet(true))
                    return;
                CurrentDelegates.ContinueTool(false);
                ((SliceDissolveVR)_DissolveManager).OnGrabRelease();
                ((SliceDissolveVR)_DissolveManager).DissolvePlaneNetActive(false);
            });

            CurrentVRController = Org_VRInteractorController.s_LeftHandInstance;
            CurrentHand = Org_VRInteractorController.Handiness.left;

            CurrentVRController = VRControllerManager.Instance.GetOrg_VRInteractorControllerByHandiness(CurrentHand);

            paintTool.SwitchPaintBalls();

        }
        /// <summary>
        /// No-op targets for the initial CurrentDelegates, so input before any tool opens does
        /// nothing.
        /// </summary>
        public static void NoTool() { }
        public static void NoContinue(bool no) { }
        public static void RemoveTool() { }

        /// <summary>
        /// Keeps the same hand but switches to the tracked-hand interactor, then updates the paint
        /// ball to match.
        /// </summary>
        private void ChangeVRModalityToHands()
        {
            CurrentVRController = VRControllerManager.Instance.GetHandsOrg_VRInteractorControllerByHandiness(CurrentHand);
            paintTool.SwitchPaintBalls();
        }

        private void ChangeVRModalityToControllers()
        {
            CurrentVRController = VRControllerManager.Instance.GetControllersOrg_VRInteractorControllerByHandiness(CurrentHand);
            paintTool.SwitchPaintBalls();
        }

        /// <summary>
        /// Bundles the input-facing actions of one tool. Opening a tool copies a template group
        /// into CurrentDelegates, and closing replaces its members with no-op lambdas instead of
        /// null.
        /// </summary>
        public class ToolsDelegatesGroup
        {
            public Action PlaceTool;
            public Action DeleteTool;
            public Action<bool> ContinueTool;
            public Action ClearTool;

            public ToolsDelegatesGroup()
            {

            }
            public ToolsDelegatesGroup(Action _placetool, Action<bool> _continuetool, Action _undo, Action _redo, Action _clear, Action _clearall, Action deleteTool)
            {
                PlaceTool = _placetool;
                ContinueTool = _continuetool;
                ClearTool = _clear;
                DeleteTool = deleteTool;
            }
            /// <summary>
            /// Makes a shallow copy: the delegate references are shared, but later reassignment on
            /// the copy does not affect the source.
            /// </summary>
            public ToolsDelegatesGroup(ToolsDelegatesGroup tg)
            {
                PlaceTool = tg.PlaceTool;
                ContinueTool = tg.ContinueTool;
                ClearTool = tg.ClearTool;
                DeleteTool = tg.DeleteTool;
            }
            /// <summary>
            /// Assigns empty lambdas so callers can invoke any member after a tool closes without
            /// checking for null.
            /// </summary>
            public void ResetDelegates()
            {
                PlaceTool = () => { };
                ContinueTool = (status) => { };
                ClearTool = () => { };
                DeleteTool = () => { };
            }
        }

        /// <summary>
        /// Re-applies bindings for whatever CurrentHand is when called. Any value other than left
        /// selects the right hand.
        /// </summary>
        public void SwitchControllers()
        {
            if (CurrentHand == Org_VRInteractorController.Handiness.left)
                SetLeftController();
            else
                SetRightController();
        }

        /// <summary>
        /// Sets every dissolve object active or inactive directly, separately from mode changes and
        /// tool opening.
        /// </summary>
        public void ToggleDisolves(bool value)
        {
            foreach (GameObject disolve in _DisolveTools)
                disolve.SetActive(value);
        }

        /// <summary>
        /// Takes a screenshot and returns a success callback with the path to the screenshot as a string.
        /// </summary>
        /// <param name="onComplete"></param>
        public void CaptureScreenshot(Action<string> onComplete)
        {
            // Runs on CoroutineInvoker's instance rather than on this component.
            CoroutineInvoker.Instance.StartCoroutine(CaptureScreenshotEnum(onComplete));
        }

        private IEnumerator CaptureScreenshotEnum(Action<string> onComplete)
        {
            // Waits for the end of the frame so the frame is fully rendered before capture.
            yield return new WaitForEndOfFrame();
            // The timestamp uses hyphens in the time part, since colons are not allowed in Windows
            // file names. Two captures within the same second share a path.
            string path = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures) + "/3DORGANON_" + System.DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss") + ".png";
            // Standalone builds render the main camera to a 4096 by 4096 RGB24 texture and write
            // the PNG synchronously. Other builds use ScreenCapture, which writes the file at the
            // end of a frame.
            if (AppManager.Instance._IsStandAloneBased)
                System.IO.File.WriteAllBytes(path, HelperFunctions.GetScreenShot(Camera.main, 4096, 4096, TextureFormat.RGB24, false).EncodeToPNG());
            else
                ScreenCapture.CaptureScreenshot(path);
            // The extra frame wait gives ScreenCapture time to write before the path is handed to
            // the callback.
            yield return new WaitForEndOfFrame();
            onComplete?.Invoke(path);
        }

        /************************************************/
        /***************** VIDEO360 CAPTURE *****************/
        /************************************************/
        public void ToggleRecording(bool value)
        {
            // _Video360Tool exists only on non-web builds, because InitializeFeature creates it
            // only there.
            _Video360Tool.ToggleVideoCapture(value);
        }

        /// <summary>
        /// Downloads asset in the model holder
        /// </summary>
        /// <param name="hash">File to download</param>
        /// <param name="onSuccess">Delegate to execute on success</param>
        /// <param name="onComplete">Delegate that will be executed always</param>
        public void DownloadAssetByHash(string hash, Action onSuccess, Action onComplete, Action onError)
        {
            // A null or empty hash fails at once with onError and a toast. onComplete is not
            // called on this path or on either error callback.
            if (string.IsNullOrEmpty(hash))
            {
                onError?.Invoke();
                ToastMessageUIManager.Instance.ShowToastTranslatedMessage("MM0483", 1);
                return;
            }

            LoadingUIManager.Instance.OpenLoadingScreen();
            AppManager.Instance._UserAssetsManager.DownloadFileFromHash(hash,
                //Success case
                (AssetFile asset) =>
                {
                    // Each success records an analytics entry keyed by file type and closes the
                    // loading screen opened above.
                    AnalyticsManager.RegisterEntry("Anatomy/Tools/Share/" + asset._FileType);
                    LoadingUIManager.Instance.CloseLoadingScreen();

                    // Only the scene type for the current platform is treated as a loadable scene.
                    // It is added to local files, announced, and then offered for loading.
                    if (asset._FileType == (AppManager.Instance._IsVR ? "anatomy_sceneVR" : "anatomy_scene"))
                    {
                        AnatomyModuleManager.Instance.WorkSpaceSceneManager.AddSceneToLocalFiles(asset._Name);

                        AnatomyModuleManager.Instance.WorkSpaceSceneManager.onNewFileCreated?.Invoke(asset._Name);

                        onSuccess?.Invoke();
                        // Choosing yes passes onComplete to LoadScene; choosing no calls
                        // onComplete directly. Either way onSuccess has already run.
                        DialogueUIManager.Instance.OpenYesNoDialogue("MM0480", () => AnatomyModuleManager.Instance.WorkSpaceSceneManager.LoadScene(asset._Name, onComplete), () => { onComplete?.Invoke(); });
                    }
                    else
                    {
                        // Non-scene downloads get a toast and onComplete but never onSuccess.
                        ToastMessageUIManager.Instance.ShowToastTranslatedMessage("MM0447");
                        onComplete?.Invoke();
                    }
                },
                //File exists case
                (ResultGetFileData fileExists) =>
                {
                    LoadingUIManager.Instance.CloseLoadingScreen();
                    // When a local copy already exists, confirming deletes it and restarts the
                    // whole download with the same callbacks; declining only calls onComplete.
                    DialogueUIManager.Instance.OpenYesNoDialogue("MM0303", () =>
                    {
                        // Scene files are deleted through the workspace manager and re-downloaded
                        // in its completion callback. Other assets are deleted synchronously and
                        // re-downloaded straight after.
                        if (fileExists.file_type == (AppManager.Instance._IsVR ? "anatomy_sceneVR" : "anatomy_scene"))
                            AnatomyModuleManager.Instance.WorkSpaceSceneManager.DeleteLocalFile(fileExists.name, () =>
                            {
                                DownloadAssetByHash(hash, onSuccess, onComplete, onError);
                            });
                        else
                        {
                            AppManager.Instance._UserAssetsManager.DeleteLocalAssetFile(fileExists.name, fileExists.file_type);

                            DownloadAssetByHash(hash, onSuccess, onComplete, onError);
                        }
                    }
                    ,
                    () => { onComplete?.Invoke(); });
                },
                (unsupportedError) =>
                {
                    // Both failure callbacks show the message they receive as a translated toast,
                    // then call onError.
                    LoadingUIManager.Instance.CloseLoadingScreen();
                    ToastMessageUIManager.Instance.ShowToastTranslatedMessage(unsupportedError);
                    onError?.Invoke();
                },
                (serverError) =>
                {
                    LoadingUIManager.Instance.CloseLoadingScreen();
                    ToastMessageUIManager.Instance.ShowToastTranslatedMessage(serverError);
                    onError?.Invoke();
                });
        }

        /// <summary>
        /// Closes the dissolve tool first so CurrentDelegates and the VR graphics are reset before
        /// the dissolve manager is destroyed.
        /// </summary>
        public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
        {
            SetDissolveToolOpen(false);

            AnatomyModuleManager.Instance._OnModeChange -= SetDissolveActiveWithoutNotify;
            AnatomyModuleManager.Instance._OnModeChange -= AnatomyModuleManager.Instance._ToolsManager.GetTool<Explode>().OnModeChange;

            yield return _DissolveManager.DestroyFeature();
            yield return _ScreenNoteManager.DestroyFeature();
            _ScreenNoteManager = null;
            // The spawner's teardown is run through CoroutineInvoker and awaited before the
            // dissolve objects are removed.
            yield return CoroutineInvoker.Instance.StartCoroutine(_ToolsHolder.GetComponent<Spawner>().DestroyFeature());
            _DissolveManager = null;
            // The null check skips entries that Unity has already destroyed. Clearing the list
            // matters because InitializeFeature reads _DisolveTools[0] after adding, so leftover
            // entries would be picked up again.
            foreach (GameObject disolve in _DisolveTools)
                if (disolve != null) Destroy(disolve);
            _DisolveTools.Clear();
            if (AppManager.Instance._IsVR && VRControllerManager.Instance != null)
            {
                VRControllerManager.Instance.XRInputModalityManager.trackedHandModeStarted.RemoveListener(ChangeVRModalityToHands);
                VRControllerManager.Instance.XRInputModalityManager.motionControllerModeStarted.RemoveListener(ChangeVRModalityToControllers);
            }
            // Destroying the holder removes every tool that InitializeFeature parented under it.
            // The dissolve object is parented elsewhere, which is why it was destroyed separately
            // above.
            Destroy(_ToolsHolder);
            yield return null;
        }
    }
}
