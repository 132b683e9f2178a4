/*
 * Coordinates the DICOM annotation tools (paint, pins, distance, screenshot) for a volume-rendered
 * scan, turning controller input into tool placement and mirroring every local action to other
 * clients through NetworkManager.OnModeAction messages. InitializeFeature must run first: it
 * registers the six select handlers, builds the sub-tools with their holders and wires their
 * detach and rescale callbacks into PrepareToolLoading and UpdateScale. Press-down places one-shot
 * tools through ActivateTool, while a hold starts a coroutine that calls UseContinousTool until a
 * release clears _continousToolActive. The Net listener methods replay messages from other clients
 * on the same tools. SaveToolData writes tool state as a JSON array that UpdateValues reads back,
 * and DestroyFeature undoes the registrations.
 */
using SimpleFileBrowser;
using LanteMex.Input;
using LanteMex.Scheduling.Coroutines;
using LanteMex.Utilities;
using LanteMex.Utilities.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using UnityVolumeRendering;

namespace LanteMex.Tools
{
    public class DICOMToolsManager : ToolsManager<DICOMToolsManagerDependencies>
    {
        private DICOMToolsManagerDependencies _dependencies;
        /// <summary>
        /// Set to false by DisableInteraction while the loading UI is shown in VR. All four press
        /// and hold handlers check it before placing anything.
        /// </summary>
        private bool _canPlaceTool = true;


        private ActionHolder SetSelectRightPressDownActionHolder;
        private ActionHolder SetSelectLeftPressDownActionHolder;
        private ActionHolder SetSelectRightHoldActionHolder;
        private ActionHolder SetSelectRightReleaseActionHolder;
        private ActionHolder SetSelectLeftHoldActionHolder;
        private ActionHolder SetSelectLeftReleaseActionHolder;

        public ToolType _ActiveTool;


        private Org_VRInteractorController _CurrentController;
        private GameObject _toolSpawner;
        private GameObject _paintHolder;
        private GameObject _distanceHolder;
        private GameObject _pinsHolder;

        //Cache screenshot callback for when screenshot dependencies have been initialized
        private Action<string> _screenshotCompleted;
        /// <summary>
        /// The running loop from ActivateContinousTool. ReleaseContinousTool stops it.
        /// </summary>
        private Coroutine continousAction;

        /// <summary>
        /// Receives each sub-tool's detach method during initialization. It is meant to be invoked
        /// before a scene loads, and UpdateValues reattaches the pins and distance points
        /// afterwards.
        /// </summary>
        public Action PrepareToolLoading;

        //Continuous Tools
        public bool _continousToolActive = false;
        /// <summary>
        /// True while continuous placement is driven by DicomToolPlaceNetListener rather than local
        /// input. The local release handlers then do nothing, so only the remote release message
        /// ends that stroke.
        /// </summary>
        private bool RemotePlacement = false;

        public Action<string> ScreenshotCompleted
        {
            get => _screenshotCompleted;
            set
            {
                _screenshotCompleted = value;
                // If the setter runs before InitializeFeature, the callback is only cached, and it
                // is handed over when screenshotDependencies is constructed.
                if (screenshotDependencies != null) screenshotDependencies.OnScreenshotComplete = value;
            }
        }
        ScreenshotDependencies screenshotDependencies;

        /// <summary>
        /// Holds the pin and distance rescale methods, added once those tools finish initializing.
        /// </summary>
        public Action UpdateScale;
        /// <summary>
        /// Recreated on each initialization and passed by reference into PinDependencies, so the
        /// Pin tool and holders of this list share one collection.
        /// </summary>
        public List<Renderer> _PinsRenderers;
        public override IEnumerator InitializeFeature(DICOMToolsManagerDependencies dependencies, Action onComplete = null, Action onSuccess = null, Action onError = null)
        {
            _PinsRenderers = new();
            _CurrentController = VRControllerManager.Instance.GetOrg_VRInteractorControllerByHandiness(Org_VRInteractorController.Handiness.right);
            _toolSpawner = _CurrentController.PaintBallPoint;
            _dependencies = dependencies;
            _ToolData = _dependencies._ToolData;
            //Screenshot dependencies cache screenshot complete.
            screenshotDependencies = new(_screenshotCompleted);

            // Handlers from an earlier initialization are removed first, so that running this
            // again does not stack duplicate input callbacks.
            if (SetSelectRightHoldActionHolder._InputAction != null) InputManager.RemoveAction(SetSelectRightHoldActionHolder);
            if (SetSelectRightReleaseActionHolder._InputAction != null) InputManager.RemoveAction(SetSelectRightReleaseActionHolder);
            if (SetSelectLeftHoldActionHolder._InputAction != null) InputManager.RemoveAction(SetSelectLeftHoldActionHolder);
            if (SetSelectLeftReleaseActionHolder._InputAction != null) InputManager.RemoveAction(SetSelectLeftReleaseActionHolder);
            if (SetSelectRightPressDownActionHolder._InputAction != null) InputManager.RemoveAction(SetSelectRightPressDownActionHolder);
            if (SetSelectLeftPressDownActionHolder._InputAction != null) InputManager.RemoveAction(SetSelectLeftPressDownActionHolder);



            SetSelectRightHoldActionHolder = InputManager.SetSelectRightHoldAction((context) =>
            {
                // A new continuous loop starts only if none is running, so holding the trigger
                // does not launch parallel coroutines.
                if (NetworkManager.Instance.CheckNet(true) && !_continousToolActive)
                {
                    // The controller and spawner are looked up again on each event, so placement
                    // happens at whichever hand pressed, here the right hand.
                    _CurrentController = VRControllerManager.Instance.GetOrg_VRInteractorControllerByHandiness(Org_VRInteractorController.Handiness.right);
                    _toolSpawner = _CurrentController.PaintBallPoint;
                    if (_canPlaceTool)
                    {
                        continousAction = CoroutineInvoker.Instance.StartCoroutine(ActivateContinousTool());
                    }
                }
            });
            SetSelectRightReleaseActionHolder = InputManager.SetSelectRightPressUpAction((context) =>
            {
                // Only a stroke that this client started ends here. While RemotePlacement is true,
                // the release is left to the network listener.
                if (NetworkManager.Instance.CheckNet(true) && _continousToolActive && !RemotePlacement)
                {
                    ReleaseContinousTool();
                }
            });

            SetSelectLeftHoldActionHolder = InputManager.SetSelectLeftHoldAction((context) =>
            {
                if (NetworkManager.Instance.CheckNet(true) && !_continousToolActive)
                {
                    _CurrentController = VRControllerManager.Instance.GetOrg_VRInteractorControllerByHandiness(Org_VRInteractorController.Handiness.left);
                    _toolSpawner = _CurrentController.PaintBallPoint;
                    if (_canPlaceTool)
                    {
                        continousAction = CoroutineInvoker.Instance.StartCoroutine(ActivateContinousTool());
                    }
                }
            });
            SetSelectLeftReleaseActionHolder = InputManager.SetSelectLeftPressUpAction((context) =>
            {
                if (NetworkManager.Instance.CheckNet(true) && _continousToolActive && !RemotePlacement)
                {
                    ReleaseContinousTool();
                }
            });




            // Press-down fires the one-shot path. If the same press also becomes a hold,
            // ActivateContinousTool runs as well, but its loop only acts for Paint and Distance.
            SetSelectRightPressDownActionHolder = InputManager.SetSelectRightPressDownAction((context) =>
            {
                if (NetworkManager.Instance.CheckNet(true))
                {
                    _CurrentController = VRControllerManager.Instance.GetOrg_VRInteractorControllerByHandiness(Org_VRInteractorController.Handiness.right);
                    _toolSpawner = _CurrentController.PaintBallPoint;

                    if (_canPlaceTool)
                    {
                        ActivateTool();
                    }
                }

            });

            SetSelectLeftPressDownActionHolder = InputManager.SetSelectLeftPressDownAction((context) =>
            {
                if (NetworkManager.Instance.CheckNet(true))
                {
                    _CurrentController = VRControllerManager.Instance.GetOrg_VRInteractorControllerByHandiness(Org_VRInteractorController.Handiness.left);
                    _toolSpawner = _CurrentController.PaintBallPoint;

                    if (_canPlaceTool)
                    {
                        ActivateTool();
                    }
                }

            });


            // The paint holder is created here and parented to the volume object, so strokes
            // follow the volume's transform. DestroyFeature destroys it for the same reason.
            _paintHolder = new GameObject("PaintHolder");
            _paintHolder.transform.SetParent(DICOMModuleManager.Instance.DICOMInfoHolder._VolumeObject.transform);

            // The distance and pin holders already exist on DICOMInfoHolder and are only
            // referenced, not created.
            _distanceHolder = DICOMModuleManager.Instance.DICOMInfoHolder._DistanceHolder.gameObject;
            _pinsHolder = DICOMModuleManager.Instance.DICOMInfoHolder._PinHolder.gameObject;

            //3D Paint Tool
            yield return GetTool<Paint>()?.InitializeFeature(new PaintDependencies(_dependencies._ToolSettings.PaintSettings, _dependencies._ToolsProfile.GetModule(AppModule.Dicom), _paintHolder.transform));

            //Pin Tool
            yield return GetTool<Pin>()?.InitializeFeature(
                new PinDependencies(_dependencies._ToolSettings.PinSettings, _dependencies._ToolsProfile.GetModule(AppModule.Dicom), _pinsHolder.transform, _dependencies._OnScaling, _PinsRenderers, AppManager.Instance.DICOMProductHasTool(ToolType.Pin)),
                () =>
                {
                    // This callback runs only after Pin finishes initializing, so the delegates
                    // are wired to a ready tool. DestroyFeature removes the same methods.
                    PrepareToolLoading += GetTool<Pin>().DetachPins;
                    UpdateScale += GetTool<Pin>().UpdatePinsScale;
                });

            //Distance Tool
            yield return GetTool<Distance>()?.InitializeFeature(
                new DistanceDependencies(_dependencies._ToolSettings.DistanceSettings, _dependencies._ToolsProfile.GetModule(AppModule.Dicom), _distanceHolder.transform, _dependencies._OnScaling, AppManager.Instance.DICOMProductHasTool(ToolType.Distance)),
                () =>
                {
                    PrepareToolLoading += GetTool<Distance>().DetachDistancePoints;
                    UpdateScale += GetTool<Distance>().UpdateDistanceScale;
                });

            //Screenshot Tool
            yield return GetTool<Screenshot>()?.InitializeFeature(screenshotDependencies);

            // Placement is blocked for the duration of any loading screen in VR. The matching
            // unsubscription is in DestroyFeature.
            if (AppManager.Instance._IsVR)
            {
                LoadingUIManager.Instance._OnLoadingStarted += DisableInteraction;
                LoadingUIManager.Instance._OnLoadingFinished += EnableInteraction;
            }

            // The sub-tools are initialized in a fixed order: Paint, Pin, Distance, then
            // Screenshot. A missing tool yields null, which only waits one frame.
            onComplete?.Invoke();
        }

        /// <summary>
        /// Applies a saved scene's tool state, taking the given info or, if info is null, the
        /// global info.
        /// </summary>
        public IEnumerator UpdateValues(VolumeRenderedObject volume, DICOMInformation info = null)
        {
            DICOMInformation infoToLoad = info ?? DICOMModuleManager.Instance.DICOMInfoHolder._GlobalInfo;

            if (AppManager.Instance._IsVR)
            {
                // These undo the detach calls made through PrepareToolLoading before loading.
                GetTool<Pin>()?.ReattachPins();
                GetTool<Distance>()?.ReattachDistancePoints();
            }

            // _SceneTools is the JSON array produced by SaveToolData. Each entry's "_ID" is a
            // ToolType name, for example "Distance" from DistanceData's constructor, and it
            // selects the tool that loads that entry. An _ID that is not a ToolType name makes
            // Enum.Parse throw.
            if (!string.IsNullOrEmpty(infoToLoad._VolumeScene._SceneTools))
            {
                JArray sceneTools = AppManager.Instance.CustomSerializer.Deserialize<JArray>(infoToLoad._VolumeScene._SceneTools);
                foreach (JObject toolData in sceneTools)
                {
                    ToolType type = (ToolType)Enum.Parse(typeof(ToolType), toolData["_ID"].ToString());
                    Tool tool = GetToolByType(type);
                    tool.LoadTool(toolData);
                }
            }
            else
            {
                // A scene without saved tools clears existing pins and distances in VR, so that
                // they don't carry over into the new volume.
                Tester.Log($"RESCALING TOOLS", "white");

                if (AppManager.Instance._IsVR)
                {
                    GetTool<Pin>()?.Reset();
                    GetTool<Distance>()?.Reset();
                }
            }
            yield return null;
        }

        void EnableInteraction() { _canPlaceTool = true; }
        void DisableInteraction() { _canPlaceTool = false; }

        /// <summary>
        /// Stores the new active tool and activates its sub-tool. Only None deactivates Pin, Paint
        /// and Distance.
        /// </summary>
        public void SetActiveTool(ToolType toolType)
        {
            _ActiveTool = toolType;

            // To disable old stuff
            switch (_ActiveTool)
            {
                case ToolType.None:
                    //Deactivate dicom module tools
                    GetTool<Pin>()?.Deactivate();
                    GetTool<Paint>()?.Deactivate();
                    GetTool<Distance>()?.Deactivate();
                    break;
                case ToolType.Paint:
                    GetTool<Paint>()?.Activate();
                    break;
                // Screenshot acts as a one-shot: it fires immediately and resets _ActiveTool to
                // None, so that later presses don't place anything.
                case ToolType.Screenshot:
                    GetTool<Screenshot>()?.TakeScreenshot();
                    _ActiveTool = ToolType.None;
                    break;
                case ToolType.Pin:
                    GetTool<Pin>()?.Activate();
                    break;
                case ToolType.Distance:
                    GetTool<Distance>()?.Activate();
                    break;
                // Explode, Notes, Video and Web are only recorded in _ActiveTool, with no sub-tool
                // call.
                case ToolType.Explode:
                    break;
                case ToolType.Notes:
                    break;
                case ToolType.Video:
                    break;
                case ToolType.Web:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Places a pin at the spawner in the volume's space when Pin is active, then broadcasts
        /// the press.
        /// </summary>
        void ActivateTool()
        {
            if (_ActiveTool == ToolType.Pin)
            {
                GetTool<Pin>()?.PlaceTool(_toolSpawner.transform.position, DICOMModuleManager.Instance.DICOMInfoHolder._VolumeObject.transform);
            }


            // The local pin is placed before this check, so it appears even when offline. Only the
            // broadcast depends on the network.
            if (!NetworkManager.Instance.CheckNet()) return;

            // Message 9700 carries the placement. "Continuous" false with "Release" false tells
            // DicomToolPlaceNetListener to take its single-placement branch. "Order" takes the
            // next value of NetworkManager's state counter.
            Dictionary<string, object> Data = new Dictionary<string, object> { { "Continuous", false }, { "Release", false }, { "PlacePos", _toolSpawner.transform.position }, { "StartPos", Vector3.zero }, { "Tool", DICOMModuleManager.Instance.DICOMToolsManager._ActiveTool }, { "Order", NetworkManager.IncStateCounter() } };
            NetworkManager.OnModeAction?.Invoke(9700, Data);
        }

        /// <summary>
        /// Runs until ReleaseContinousTool clears _continousToolActive or stops this coroutine.
        /// WaitForSeconds resumes on a frame after 0.01 s has passed, so UseContinousTool runs at
        /// most once per frame.
        /// </summary>
        IEnumerator ActivateContinousTool()
        {
            _continousToolActive = true;
            while (_continousToolActive)
            {
                UseContinousTool();

                yield return new WaitForSeconds(0.01f);
            }
            yield break;
        }
        /// <summary>
        /// Adds one sample of the current stroke at the spawner. Paint gets no parent, while
        /// Distance is parented to the spawner's own parent.
        /// </summary>
        void UseContinousTool()
        {
            switch (_ActiveTool)
            {
                case ToolType.Paint:
                    GetTool<Paint>()?.PlaceTool(_toolSpawner.transform.position, null, false);
                    break;
                case ToolType.Distance:
                    GetTool<Distance>()?.PlaceTool(_toolSpawner.transform.position, _toolSpawner.transform.parent, false);
                    break;
                default:
                    break;
            }

            // Other active tools produce neither placement nor broadcast.
            if (_ActiveTool != ToolType.Paint && _ActiveTool != ToolType.Distance) return;

            if (!NetworkManager.Instance.CheckNet()) return;
            // Local use clears RemotePlacement, so the local release handlers apply to this stroke
            // again.
            RemotePlacement = false;
            Dictionary<string, object> Data = new Dictionary<string, object> { { "Continuous", true }, { "Release", false }, { "PlacePos", _toolSpawner.transform.position }, { "StartPos", Vector3.zero }, { "Tool", DICOMModuleManager.Instance.DICOMToolsManager._ActiveTool }, { "Order", NetworkManager.IncStateCounter() } };
            NetworkManager.OnModeAction?.Invoke(9700, Data);
        }
        /// <summary>
        /// The _continousToolActive guard makes repeated calls harmless, because only the first
        /// release ends the stroke. Clearing the flag first also makes the coroutine loop exit if
        /// stopping it fails.
        /// </summary>
        private void ReleaseContinousTool()
        {
            if (_continousToolActive)
            {
                _continousToolActive = false;
                switch (_ActiveTool)
                {
                    case ToolType.Paint:
                        GetTool<Paint>()?.ReleaseTool();
                        break;
                    case ToolType.Distance:
                        GetTool<Distance>()?.ReleaseTool();
                        break;
                    case ToolType.Explode:

                        break;
                    default:
                        break;
                }
                if (continousAction != null) CoroutineInvoker.Instance.StopCoroutine(continousAction);

                if (!NetworkManager.Instance.CheckNet()) return;
                // A Distance release is never broadcast from here. Other tools send 9700 with
                // "Continuous" and "Release" both true, and with no "StartPos" entry.
                if (_ActiveTool == ToolType.Distance) return;
                Dictionary<string, object> Data = new Dictionary<string, object> { { "Continuous", true }, { "Release", true }, { "PlacePos", _toolSpawner.transform.position }, { "Tool", DICOMModuleManager.Instance.DICOMToolsManager._ActiveTool }, { "Order", NetworkManager.IncStateCounter() } };
                NetworkManager.OnModeAction?.Invoke(9700, Data);
            }
        }


        /// <summary>
        /// Clears pin, paint and distance instances. Screenshot is not reset.
        /// </summary>
        public override void ResetTools()
        {
            GetTool<Pin>()?.Reset();
            GetTool<Paint>()?.Reset();
            GetTool<Distance>()?.Reset();
        }

        /// <summary>
        /// The color is applied locally first, then sent as a SetToolDataUpdate with "Change" 0.
        /// The paint and distance setters below follow the same pattern.
        /// </summary>
        public void SetPinColor(Color pinColor)
        {
            GetTool<Pin>()?.ChangeColor(pinColor);
            if (!NetworkManager.Instance.CheckNet()) return;
            Dictionary<string, object> Data = new Dictionary<string, object> { { "Change", 0 }, { "ToolType", ToolType.Pin }, { "Color", pinColor }, { "Order", NetworkManager.IncStateCounter() } };
            NetworkManager.OnModeAction?.Invoke(NetworkMessageIDs.SetToolDataUpdate, Data);
        }

        public void SetPaintColor(Color paintColor)
        {
            Tester.Log($"CHANGE COLOR", "white");
            GetTool<Paint>()?.ChangeColor(paintColor);
            if (!NetworkManager.Instance.CheckNet()) return;
            Dictionary<string, object> Data = new Dictionary<string, object> { { "Change", 0 }, { "ToolType", ToolType.Paint }, { "Color", paintColor }, { "Order", NetworkManager.IncStateCounter() } };
            NetworkManager.OnModeAction?.Invoke(NetworkMessageIDs.SetToolDataUpdate, Data);
        }

        public void SetDistanceColor(Color distanceColor)
        {
            GetTool<Distance>()?.ChangeColor(distanceColor);
            if (!NetworkManager.Instance.CheckNet()) return;
            Dictionary<string, object> Data = new Dictionary<string, object> { { "Change", 0 }, { "ToolType", ToolType.Distance }, { "Color", distanceColor }, { "Order", NetworkManager.IncStateCounter() } };
            NetworkManager.OnModeAction?.Invoke(NetworkMessageIDs.SetToolDataUpdate, Data);
        }


        Color GetFontColor()
        {
            return AppManager.Instance._ThemeManager._CurrentTheme._FontColor;
        }

        /// <summary>
        /// Only Paint, Pin and Distance change visibility locally. The 9800 message is still sent
        /// for any tool type when the network check passes.
        /// </summary>
        public void ToggleToolInstancesVisibility(ToolType toolType, bool status)
        {
            switch (toolType)
            {
                case ToolType.Paint:
                    if (status)
                        GetTool<Paint>()?.Show();
                    else
                        GetTool<Paint>()?.Hide();
                    break;
                case ToolType.Pin:
                    if (status)
                        GetTool<Pin>()?.Show();
                    else
                        GetTool<Pin>()?.Hide();
                    break;
                case ToolType.Distance:
                    if (status)
                        GetTool<Distance>()?.Show();
                    else
                        GetTool<Distance>()?.Hide();
                    break;
            }
            if (!NetworkManager.Instance.CheckNet()) return;
            // "PermDel" false marks this message as a visibility change.
            // DicomToolRemoveNetListener branches on that value.
            Dictionary<string, object> Data = new Dictionary<string, object> { { "PermDel", false }, { "ToolType", toolType }, { "Visibility", status }, { "Order", NetworkManager.IncStateCounter() } };
            NetworkManager.OnModeAction?.Invoke(9800, Data);
        }



        /// <summary>
        /// Clears all instances of one tool type and broadcasts 9800 with "PermDel" true.
        /// GetToolByType must find the tool, because the result is used without a null check.
        /// </summary>
        public void DeleteToolInstances(ToolType toolType)
        {
            Tool _tool = GetToolByType(toolType);

            _tool.Reset();
            if (!NetworkManager.Instance.CheckNet()) return;
            Dictionary<string, object> Data = new Dictionary<string, object> { { "PermDel", true }, { "ToolType", toolType }, { "Visibility", false }, { "Order", NetworkManager.IncStateCounter() } };
            NetworkManager.OnModeAction?.Invoke(9800, Data);
        }

        /// <summary>
        /// Serializes each available tool's instance data and reparses it as a JObject, so the
        /// result is a JSON array that UpdateValues can split per tool. No available tools gives
        /// "[]".
        /// </summary>
        public string SaveToolData()
        {
            List<Tool> availableTools = _ToolData.GetAvailableTools();
            Tester.Log($"TOOL NUMBERS {availableTools.Count}", "white");
            JArray dataArray = new JArray();

            for (int i = 0; i < availableTools.Count; i++)
            {
                dataArray.Add(JObject.Parse(AppManager.Instance.CustomSerializer.Serialize(availableTools[i].SerializeToolData())));
            }
            return dataArray.ToString();
        }

        /// <summary>
        /// Tears down in roughly the reverse order of InitializeFeature. Input handlers are removed
        /// first, and delegates are unsubscribed before each tool is destroyed.
        /// </summary>
        public override IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
        {
            if (SetSelectRightHoldActionHolder._InputAction != null) InputManager.RemoveAction(SetSelectRightHoldActionHolder);
            if (SetSelectRightReleaseActionHolder._InputAction != null) InputManager.RemoveAction(SetSelectRightReleaseActionHolder);
            if (SetSelectLeftHoldActionHolder._InputAction != null) InputManager.RemoveAction(SetSelectLeftHoldActionHolder);
            if (SetSelectLeftReleaseActionHolder._InputAction != null) InputManager.RemoveAction(SetSelectLeftReleaseActionHolder);
            if (SetSelectRightPressDownActionHolder._InputAction != null) InputManager.RemoveAction(SetSelectRightPressDownActionHolder);
            if (SetSelectLeftPressDownActionHolder._InputAction != null) InputManager.RemoveAction(SetSelectLeftPressDownActionHolder);

            if (GetTool<Pin>() != null)
            {
                UpdateScale -= GetTool<Pin>().UpdatePinsScale;
                PrepareToolLoading -= GetTool<Pin>().DetachPins;
                yield return GetTool<Pin>().DestroyFeature();
            }
            if (GetTool<Paint>() != null)
            {
                yield return GetTool<Paint>().DestroyFeature();
            }
            if (GetTool<Distance>() != null)
            {
                UpdateScale -= GetTool<Distance>().UpdateDistanceScale;
                PrepareToolLoading -= GetTool<Distance>().DetachDistancePoints;
                yield return GetTool<Distance>().DestroyFeature();
            }

            if (GetTool<Screenshot>() != null)
            {
                yield return GetTool<Screenshot>().DestroyFeature();
            }


            // Only the paint holder is destroyed, because this class created it. The distance and
            // pin holders belong to DICOMInfoHolder.
            if (_paintHolder != null) UnityEngine.Object.Destroy(_paintHolder);
            _distanceHolder = null;

            if (AppManager.Instance._IsVR)
            {
                LoadingUIManager.Instance._OnLoadingStarted -= DisableInteraction;
                LoadingUIManager.Instance._OnLoadingFinished -= EnableInteraction;
            }
            yield return null;
        }

        /// <summary>
        /// Shows or hides the spawner marker on both hands together.
        /// </summary>
        public void EnableSpawnerVisuals(bool status)
        {
            VRControllerManager.Instance.GetOrg_VRInteractorControllerByHandiness(Org_VRInteractorController.Handiness.right).PaintBallPoint.SetActive(status);
            VRControllerManager.Instance.GetOrg_VRInteractorControllerByHandiness(Org_VRInteractorController.Handiness.left).PaintBallPoint.SetActive(status);
        }

        /// <summary>
        /// Replays a 9700 placement from another client. The tool it acts on is this client's own
        /// _ActiveTool, since the message passes no tool type.
        /// </summary>
        public void DicomToolPlaceNetListener(bool continuous, Vector3 PlacePos, bool Release = false, string disttext = "")
        {
            if (continuous && !Release)
            {
                // Marking the stroke as active and remote makes the local release handlers ignore
                // it until the remote release arrives.
                _continousToolActive = true;
                RemotePlacement = true;


                if (_ActiveTool == ToolType.Paint) GetTool<Paint>()?.PlaceTool(PlacePos, null, false);
                if (_ActiveTool == ToolType.Distance) GetTool<Distance>()?.PlaceTool(PlacePos, null, false);
            }

            if (continuous & Release)
            {
                // On release, the current distance end point is snapped to the sender's final
                // position before the stroke ends.
                if (_ActiveTool == ToolType.Distance && GetTool<Distance>()._currentDistancePointEnd)
                {
                    GetTool<Distance>()._currentDistancePointEnd.transform.position = PlacePos;
                }
                // The stroke was started by a remote message, so ReleaseContinousTool is called
                // directly here rather than waiting for local input.
                if (_continousToolActive)
                {
                    ReleaseContinousTool();
                }
                RemotePlacement = false;
            }

            if (!continuous)
            {
                if (_ActiveTool == ToolType.Pin) GetTool<Pin>()?.PlaceTool(PlacePos, DICOMModuleManager.Instance.DICOMInfoHolder._VolumeObject.transform);
            }
        }

        /// <summary>
        /// Replays a 9800 message. Permanent deletes clear the tool, and anything else changes
        /// visibility.
        /// </summary>
        public void DicomToolRemoveNetListener(bool permanentdelete, ToolType tooltype, bool visibility = true)
        {
            if (permanentdelete) DeleteToolInstances(tooltype);
            if (!permanentdelete)
            {
                ToggleToolInstancesVisibility(tooltype, visibility);


                if (tooltype == ToolType.Paint)
                {
                    // The panel toggle is set to the opposite of its current isOn, independent of
                    // visibility. SetIsOnWithoutNotify keeps its change handler from firing and
                    // sending another message.
                    DICOMUIManager.instance._DICOMPaintPanel._HidePaintToggleRect.parent.GetComponentInChildren<Toggle>().SetIsOnWithoutNotify(!DICOMUIManager.instance._DICOMPaintPanel._HidePaintToggleRect.parent.GetComponentInChildren<Toggle>().isOn);
                }

                if (tooltype == ToolType.Pin)
                {
                    DICOMUIManager.instance._DICOMPinsPanel._HidePinsToggleRect.parent.GetComponentInChildren<Toggle>().SetIsOnWithoutNotify(!DICOMUIManager.instance._DICOMPinsPanel._HidePinsToggleRect.parent.GetComponentInChildren<Toggle>().isOn);
                }

                if (tooltype == ToolType.Distance)
                {
                    DICOMUIManager.instance._DICOMDistancePanel._HideDistanceToggleRect.parent.GetComponentInChildren<Toggle>().SetIsOnWithoutNotify(!DICOMUIManager.instance._DICOMDistancePanel._HideDistanceToggleRect.parent.GetComponentInChildren<Toggle>().isOn);
                }
            }
        }

        /// <summary>
        /// Encapsulate downloading an asset, passing a successful AssetFile to the callback using onComplete.
        /// </summary>
        public void DownloadAssetFromHash(string hash, Action<AssetFile> onComplete, Action<ResultGetFileData> OnFileExists, Action<string> OnUnsupportedError, Action<string> OnServerError)
        {
            // Each callback is wrapped in a null-conditional invoke, so a caller may pass null for
            // any of them. OnFileExists is passed through unwrapped.
            AppManager.Instance._UserAssetsManager.DownloadFileFromHash(hash, assetFile =>
            {
                onComplete?.Invoke(assetFile);
            }, OnFileExists, unsupportedFile =>
            {
                OnUnsupportedError?.Invoke(unsupportedFile);
            }, serverError =>
            {
                OnServerError?.Invoke(serverError);
            });
        }
    }
}
