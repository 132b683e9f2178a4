/*
 * Central input registry that loads one Input Action asset from Resources, enables the action maps
 * that suit the running app type, and lets other code attach callbacks to named actions.
 * InitializeFeature must run first: it fills the static map fields that every Set method checks,
 * and a Set call made before it logs an error and returns default(ActionHolder). Each successful
 * Set call wraps the callback in an ActionHolder, records it in the shared static list, and
 * subscribes it to the action's performed or canceled event according to the holder's flag.
 * RemoveAction and ClearSubscribedActions read that flag to unsubscribe from the matching event
 * and drop the holders from the list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LanteMex.Scheduling.Coroutines;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.XR;
using UnityEngine.XR.Hands;

namespace LanteMex.Input
{
    /// <summary>
    /// All state is static, so the Set and Remove methods can be called without an instance; the
    /// single object reached through s_Instance carries the IFeature coroutines.
    /// </summary>
    public class InputManager : IFeature
    {
        /// <summary>
        /// Backing field for s_Instance; null until the property is first read.
        /// </summary>
        static InputManager _Instance = null;

        // Action maps
        static InputActionMap _mouseInputMap;

        /// <summary>
        /// The left and right controller maps are filled and enabled only in the VR branch of
        /// InitializeFeature; on any other build they stay null and the VR Set methods refuse to
        /// subscribe.
        /// </summary>
        static InputActionMap _LeftVRControllerInputMap;
        static InputActionMap _RightVRControllerInputMap;

        /// <summary>
        /// Map used by SetOnHandTrackedAction and SetOnControllerTrackedAction; like the controller
        /// maps it is assigned only in the VR branch.
        /// </summary>
        static InputActionMap _XrTrackingMap;

        // Utils
        static List<ActionHolder> _actionsHolder = new List<ActionHolder>();

        /// <summary>
        /// Loaded in InitializeFeature from the Resources asset named "XRI Default Input Actions";
        /// every map and action lookup in this class goes through it, so the names in the asset
        /// must match the strings used here.
        /// </summary>
        public static InputActionAsset s_InputActionAsset;

        /// <summary>
        /// Raised at the end of ClearSubscribedActions, after the list has been emptied, so
        /// listeners can register their callbacks again.
        /// </summary>
        public static Action OnClearSubscribedActions;

        /// <summary>
        /// Set to the MousePos action of the MouseInput map in both non-VR branches of
        /// InitializeFeature; the VR branch does not assign it.
        /// </summary>
        public static InputAction s_PointerDelta;

        /// <summary>
        /// Three static TouchData instances built with indices 0, 1 and 2 and shared by every
        /// caller.
        /// </summary>
        public static TouchData s_Touch1 = new TouchData(0);
        public static TouchData s_Touch2 = new TouchData(1);
        public static TouchData s_Touch3 = new TouchData(2);



        #region Properties
        /// <summary>
        /// Creates the instance on the first read and returns that same object on every later read.
        /// </summary>
        public static InputManager s_Instance
        {
            get
            {
                if (_Instance == null)
                {
                    _Instance = new InputManager();
                }
                return _Instance;
            }
        }
        #endregion 

        #region --Core Methods--
        /// <summary>
        /// Resolves and enables the maps for the current app type, chosen by the flags on
        /// AppManager.Instance. VR is tested first, so when _IsVR is set the desktop and WebGL
        /// flags are not consulted. The MouseInput map is used by both the desktop/WebGL branch and
        /// the fallback branch, so the mouse Set methods work on every non-VR build.
        /// </summary>
        public IEnumerator InitializeFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
        {
            // Get Input Actions Asset       
            s_InputActionAsset = Resources.Load<InputActionAsset>("XRI Default Input Actions");

            // Get Action maps
            if (AppManager.Instance._IsVR)
            {
                // Maps are found by name in the loaded asset; the tracking map and both hand
                // interaction maps are then enabled so their actions begin raising events.
                _LeftVRControllerInputMap = s_InputActionAsset.FindActionMap("XRI LeftHand Interaction");
                _RightVRControllerInputMap = s_InputActionAsset.FindActionMap("XRI RightHand Interaction");
                _XrTrackingMap = s_InputActionAsset.FindActionMap("XRI Tracking");
                _XrTrackingMap.Enable();
                _LeftVRControllerInputMap.Enable();
                _RightVRControllerInputMap.Enable();
            }
            else if(AppManager.Instance._IsDesktop || AppManager.Instance._IsWebGL)
            {
                // Desktop and WebGL share the MouseInput map; enabling the map enables all of its
                // actions, MousePos included.
                _mouseInputMap = s_InputActionAsset.FindActionMap("MouseInput");
                _mouseInputMap.Enable();
                s_PointerDelta = _mouseInputMap.FindAction("MousePos");
            }
            else
            {
                // Every remaining app type turns on Enhanced Touch support, which the
                // EnhancedTouch API needs before touches can be queried through it, and then uses
                // the same MouseInput map as desktop.
                UnityEngine.InputSystem.EnhancedTouch.EnhancedTouchSupport.Enable();
                _mouseInputMap = s_InputActionAsset.FindActionMap("MouseInput");
                _mouseInputMap.Enable();
                s_PointerDelta = _mouseInputMap.FindAction("MousePos");
            }

            // Yields a single frame before the coroutine ends.
            yield return null;
        }

        /// <summary>
        /// Ends at once without disabling maps, resetting the singleton or removing subscriptions;
        /// ClearSubscribedActions is the method that drops subscriptions.
        /// </summary>
        public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
        {
            yield break;
        }
        #endregion 

        #region --Mouse Actions--
        /// <summary>
        /// All mouse Set methods share one pattern: refuse when the mouse map is missing or the app
        /// is VR, otherwise register a holder and subscribe it. The true flag given to ActionHolder
        /// must match the event used below (performed), because RemoveAction and
        /// ClearSubscribedActions choose performed or canceled from that flag.
        /// </summary>
        public static ActionHolder SetLeftMouseTapAction(Action<InputAction.CallbackContext> action)
        {
            // The non-VR check passes for any app whose _IsVR is false, including the touch
            // fallback build, so mouse actions can be subscribed there too.
            if (IsInputMapNull(_mouseInputMap) || IsActionSubscribingToWrongAppVersion(false))
            {
                return default(ActionHolder);
            }

            // Each call creates a new holder, adds it to the list and subscribes it, so two calls
            // give two separate subscriptions that must each be removed.
            ActionHolder actionHolder = new ActionHolder(_mouseInputMap.FindAction("LeftMouseTap"), action, true);
            _actionsHolder.Add(actionHolder);
            // The holder's _GivenAction is what gets subscribed, so unsubscribing later needs the
            // same field from the returned holder.
            _mouseInputMap.FindAction("LeftMouseTap").performed += actionHolder._GivenAction;

            // Callers keep this holder to pass to RemoveAction later.
            return actionHolder;
        }

        /// <summary>
        /// Middle-button hold start and stop both use the MiddleMouseHold action: this start method
        /// listens to performed and its stop pair listens to canceled.
        /// </summary>
        public static ActionHolder SetMiddleMouseHoldStartedAction(Action<InputAction.CallbackContext> action)
        {
            if (IsInputMapNull(_mouseInputMap) || IsActionSubscribingToWrongAppVersion(false))
            {
                return default(ActionHolder);
            }

            ActionHolder actionHolder = new ActionHolder(_mouseInputMap.FindAction("MiddleMouseHold"), action, true);
            _actionsHolder.Add(actionHolder);
            _mouseInputMap.FindAction("MiddleMouseHold").performed += actionHolder._GivenAction;

            return actionHolder;
        }

        /// <summary>
        /// Passes false to ActionHolder because it hooks canceled; a mismatched flag would make
        /// RemoveAction unsubscribe from performed and leave this callback attached.
        /// </summary>
        public static ActionHolder SetMiddleMouseHoldStopedAction(Action<InputAction.CallbackContext> action)
        {
            if (IsInputMapNull(_mouseInputMap) || IsActionSubscribingToWrongAppVersion(false))
            {
                return default(ActionHolder);
            }

            ActionHolder actionHolder = new ActionHolder(_mouseInputMap.FindAction("MiddleMouseHold"), action, false);
            _actionsHolder.Add(actionHolder);
            _mouseInputMap.FindAction("MiddleMouseHold").canceled += actionHolder._GivenAction;

            return actionHolder;
        }

        /// <summary>
        /// Listens to performed of LeftDoubleTap; how taps are counted and timed is set by the
        /// action in the asset, not by this code.
        /// </summary>
        public static ActionHolder SetLeftMouseDoubleTapAction(Action<InputAction.CallbackContext> action)
        {
            if (IsInputMapNull(_mouseInputMap) || IsActionSubscribingToWrongAppVersion(false))
            {
                return default(ActionHolder);
            }

            ActionHolder actionHolder = new ActionHolder(_mouseInputMap.FindAction("LeftDoubleTap"), action, true);
            _actionsHolder.Add(actionHolder);
            _mouseInputMap.FindAction("LeftDoubleTap").performed += actionHolder._GivenAction;

            return actionHolder;
        }

        /// <summary>
        /// Ctrl with left press and Ctrl with left release are two separate actions in the map,
        /// each subscribed on performed.
        /// </summary>
        public static ActionHolder SetCtrlAndLeftMousePressDownAction(Action<InputAction.CallbackContext> action)
        {
            if (IsInputMapNull(_mouseInputMap) || IsActionSubscribingToWrongAppVersion(false))
            {
                return default(ActionHolder);
            }

            ActionHolder actionHolder = new ActionHolder(_mouseInputMap.FindAction("CtrlLeftMousePressDown"), action, true);
            _actionsHolder.Add(actionHolder);
            _mouseInputMap.FindAction("CtrlLeftMousePressDown").performed += actionHolder._GivenAction;

            return actionHolder;
        }

        /// <summary>
        /// Although it reports a release, this method listens to performed of its own up action, so
        /// its holder flag is true.
        /// </summary>
        public static ActionHolder SetCtrlAndLeftMousePressUpAction(Action<InputAction.CallbackContext> action)
        {
            if (IsInputMapNull(_mouseInputMap) || IsActionSubscribingToWrongAppVersion(false))
            {
                return default(ActionHolder);
            }

            ActionHolder actionHolder = new ActionHolder(_mouseInputMap.FindAction("CtrlLeftMousePressUp"), action, true);
            _actionsHolder.Add(actionHolder);
            _mouseInputMap.FindAction("CtrlLeftMousePressUp").performed += actionHolder._GivenAction;

            return actionHolder;
        }

        /// <summary>
        /// Left press down and left press up are likewise two separate actions, both subscribed on
        /// performed.
        /// </summary>
        public static ActionHolder SetLeftMousePressDownAction(Action<InputAction.CallbackContext> action)
        {
            if (IsInputMapNull(_mouseInputMap) || IsActionSubscribingToWrongAppVersion(false))
            {
                return default(ActionHolder);
            }

            ActionHolder actionHolder = new ActionHolder(_mouseInputMap.FindAction("LeftMouseDown"), action, true);
            _actionsHolder.Add(actionHolder);
            _mouseInputMap.FindAction("LeftMouseDown").performed += actionHolder._GivenAction;

            return actionHolder;
        }

        public static ActionHolder SetLeftMousePressUpAction(Action<InputAction.CallbackContext> action)
        {
            if (IsInputMapNull(_mouseInputMap) || IsActionSubscribingToWrongAppVersion(false))
            {
                return default(ActionHolder);
            }

            ActionHolder actionHolder = new ActionHolder(_mouseInputMap.FindAction("LeftMouseUp"), action, true);
            _actionsHolder.Add(actionHolder);
            _mouseInputMap.FindAction("LeftMouseUp").performed += actionHolder._GivenAction;

            return actionHolder;
        }

        /// <summary>
        /// Left hold start listens to performed of LeftMouseHold; SetLeftMouseHoldStopedAction
        /// listens to canceled of the same action.
        /// </summary>
        public static ActionHolder SetLeftMouseHoldStartedAction(Action<InputAction.CallbackContext> action)
        {
            if (IsInputMapNull(_mouseInputMap) || IsActionSubscribingToWrongAppVersion(false))
            {
                return default(ActionHolder);
            }

            ActionHolder actionHolder = new ActionHolder(_mouseInputMap.FindAction("LeftMouseHold"), action, true);
            _actionsHolder.Add(actionHolder);
            _mouseInputMap.FindAction("LeftMouseHold").performed += actionHolder._GivenAction;

            return actionHolder;
        }

        /// <summary>
        /// Hold stop is the canceled event of LeftMouseHold, so the holder is flagged false.
        /// </summary>
        public static ActionHolder SetLeftMouseHoldStopedAction(Action<InputAction.CallbackContext> action)
        {
            if (IsInputMapNull(_mouseInputMap) || IsActionSubscribingToWrongAppVersion(false))
            {
                return default(ActionHolder);
            }

            ActionHolder actionHolder = new ActionHolder(_mouseInputMap.FindAction("LeftMouseHold"), action, false);
            _actionsHolder.Add(actionHolder);
            _mouseInputMap.FindAction("LeftMouseHold").canceled += actionHolder._GivenAction;

            return actionHolder;
        }

        /// <summary>
        /// Right-button down and up follow the left-button pattern, using the RightMouseDown and
        /// RightMouseUp actions on performed.
        /// </summary>
        public static ActionHolder SetRightMousePressDownAction(Action<InputAction.CallbackContext> action)
        {
            if (IsInputMapNull(_mouseInputMap) || IsActionSubscribingToWrongAppVersion(false))
            {
                return default(ActionHolder);
            }

            ActionHolder actionHolder = new ActionHolder(_mouseInputMap.FindAction("RightMouseDown"), action, true);
            _actionsHolder.Add(actionHolder);
            _mouseInputMap.FindAction("RightMouseDown").performed += actionHolder._GivenAction;

            return actionHolder;
        }

        public static ActionHolder SetRightMousePressUpAction(Action<InputAction.CallbackContext> action)
        {
            if (IsInputMapNull(_mouseInputMap) || IsActionSubscribingToWrongAppVersion(false))
            {
                return default(ActionHolder);
            }

            ActionHolder actionHolder = new ActionHolder(_mouseInputMap.FindAction("RightMouseUp"), action, true);
            _actionsHolder.Add(actionHolder);
            _mouseInputMap.FindAction("RightMouseUp").performed += actionHolder._GivenAction;

            return actionHolder;
        }

        /// <summary>
        /// Subscribes to the DebugBypass action of the mouse map; like the other mouse methods it
        /// is refused on VR builds.
        /// </summary>
        public static ActionHolder SetDebugAction(Action<InputAction.CallbackContext> action)
        {
            if (IsInputMapNull(_mouseInputMap) || IsActionSubscribingToWrongAppVersion(false))
            {
                return default(ActionHolder);
            }

            ActionHolder actionHolder = new ActionHolder(_mouseInputMap.FindAction("DebugBypass"), action, true);
            _actionsHolder.Add(actionHolder);
            _mouseInputMap.FindAction("DebugBypass").performed += actionHolder._GivenAction;

            return actionHolder;
        }

        /// <summary>
        /// Listens only to performed of CtrlHold; this class offers no canceled variant, so Ctrl
        /// being released is not reported here.
        /// </summary>
        public static ActionHolder SetCtrlPressDownAction(Action<InputAction.CallbackContext> action)
        {
            if (IsInputMapNull(_mouseInputMap) || IsActionSubscribingToWrongAppVersion(false))
            {
                return default(ActionHolder);
            }

            ActionHolder actionHolder = new ActionHolder(_mouseInputMap.FindAction("CtrlHold"), action, true);
            _actionsHolder.Add(actionHolder);
            _mouseInputMap.FindAction("CtrlHold").performed += actionHolder._GivenAction;

            return actionHolder;
        }

        /// <summary>
        /// Delete key press, reported through performed of DelDown.
        /// </summary>
        public static ActionHolder SetDeletePressDownAction(Action<InputAction.CallbackContext> action)
        {
            if (IsInputMapNull(_mouseInputMap) || IsActionSubscribingToWrongAppVersion(false))
            {
                return default(ActionHolder);
            }

            ActionHolder actionHolder = new ActionHolder(_mouseInputMap.FindAction("DelDown"), action, true);
            _actionsHolder.Add(actionHolder);
            _mouseInputMap.FindAction("DelDown").performed += actionHolder._GivenAction;

            return actionHolder;
        }

        /// <summary>
        /// Right hold start and stop pair on RightMouseHold, performed for start and canceled for
        /// stop.
        /// </summary>
        public static ActionHolder SetRightMouseHoldStartedAction(Action<InputAction.CallbackContext> action)
        {
            if (IsInputMapNull(_mouseInputMap) || IsActionSubscribingToWrongAppVersion(false))
            {
                return default(ActionHolder);
            }

            ActionHolder actionHolder = new ActionHolder(_mouseInputMap.FindAction("RightMouseHold"), action, true);
            _actionsHolder.Add(actionHolder);
            _mouseInputMap.FindAction("RightMouseHold").performed += actionHolder._GivenAction;

            return actionHolder;
        }

        public static ActionHolder SetRightMouseHoldStopedAction(Action<InputAction.CallbackContext> action)
        {
            if (IsInputMapNull(_mouseInputMap) || IsActionSubscribingToWrongAppVersion(false))
            {
                return default(ActionHolder);
            }

            ActionHolder actionHolder = new ActionHolder(_mouseInputMap.FindAction("RightMouseHold"), action, false);
            _actionsHolder.Add(actionHolder);
            _mouseInputMap.FindAction("RightMouseHold").canceled += actionHolder._GivenAction;

            return actionHolder;
        }

        /// <summary>
        /// Listens to performed of WheelAxis; the callback reads the scroll value from the
        /// CallbackContext it receives.
        /// </summary>
        public static ActionHolder SetMouseWheelAxisAction(Action<InputAction.CallbackContext> action)
        {
            if (IsInputMapNull(_mouseInputMap) || IsActionSubscribingToWrongAppVersion(false))
            {
                return default(ActionHolder);
            }

            ActionHolder actionHolder = new ActionHolder(_mouseInputMap.FindAction("WheelAxis"), action, true);
            _actionsHolder.Add(actionHolder);
            _mouseInputMap.FindAction("WheelAxis").performed += actionHolder._GivenAction;

            return actionHolder;
        }

        #endregion

        #region --VR Actions--

        /// <summary>
        /// Reads Pointer.current, the pointer device the Input System reports as current, so a
        /// pointer device must be present; it does not depend on InitializeFeature.
        /// </summary>
        public static Vector2 s_PointerPos => Pointer.current.position.value;

        public static void SetGestureAction(Handedness handedness, string gestureDirection, Action action)
        {
            if (handedness == Handedness.Right)
            {

            }
        }


        /// <summary>
        /// VR Set methods mirror the mouse ones but need a VR map and an app whose _IsVR is true.
        /// On a non-VR build the map is null, so IsInputMapNull fails first and, because of the
        /// short-circuit, only its error is logged.
        /// </summary>
        public static ActionHolder SetThumbStickRightStartedAction(Action<InputAction.CallbackContext> action)
        {
            if (IsInputMapNull(_RightVRControllerInputMap) || IsActionSubscribingToWrongAppVersion(true))
            {
                return default(ActionHolder);
            }

            ActionHolder actionHolder = new ActionHolder(_RightVRControllerInputMap.FindAction("Thumbstick"), action, true);
            _actionsHolder.Add(actionHolder);
            _RightVRControllerInputMap.FindAction("Thumbstick").performed += actionHolder._GivenAction;

            return actionHolder;
        }
        /// <summary>
        /// Right thumbstick stop listens to canceled of the same Thumbstick action as the start
        /// method, so its holder is flagged false.
        /// </summary>
        public static ActionHolder SetThumbStickRightStopedAction(Action<InputAction.CallbackContext> action)
        {
            if (IsInputMapNull(_RightVRControllerInputMap) || IsActionSubscribingToWrongAppVersion(true))
            {
                return default(ActionHolder);
            }

            ActionHolder actionHolder = new ActionHolder(_RightVRControllerInputMap.FindAction("Thumbstick"), action, false);
            _actionsHolder.Add(actionHolder);
            _RightVRControllerInputMap.FindAction("Thumbstick").canceled += actionHolder._GivenAction;

            return actionHolder;
        }

        /// <summary>
        /// Left-hand methods look up the same action names in the left map, so each hand gets its
        /// own InputAction instance and separate subscriptions.
        /// </summary>
        public static ActionHolder SetThumbStickLeftStartedAction(Action<InputAction.CallbackContext> action)
        {
            if (IsInputMapNull(_LeftVRControllerInputMap) || IsActionSubscribingToWrongAppVersion(true))
            {
                return default(ActionHolder);
            }

            ActionHolder actionHolder = new ActionHolder(_LeftVRControllerInputMap.FindAction("Thumbstick"), action, true);
            _actionsHolder.Add(actionHolder);
            _LeftVRControllerInputMap.FindAction("Thumbstick").performed += actionHolder._GivenAction;

            return actionHolder;
        }
        public static ActionHolder SetThumbStickLeftStopedAction(Action<InputAction.CallbackContext> action)
        {
            if (IsInputMapNull(_LeftVRControllerInputMap) || IsActionSubscribingToWrongAppVersion(true))
            {
                return default(ActionHolder);
            }

            ActionHolder actionHolder = new ActionHolder(_LeftVRControllerInputMap.FindAction("Thumbstick"), action, false);
            _actionsHolder.Add(actionHolder);
            _LeftVRControllerInputMap.FindAction("Thumbstick").canceled += actionHolder._GivenAction;

            return actionHolder;
        }

        /// <summary>
        /// Left trigger hold start uses performed of Trigger Hold; its stop pair uses canceled of
        /// that action.
        /// </summary>
        public static ActionHolder SetTriggerLeftHoldStartedAction(Action<InputAction.CallbackContext> action)
        {
            if (IsInputMapNull(_LeftVRControllerInputMap) || IsActionSubscribingToWrongAppVersion(true))
            {
                return default(ActionHolder);
            }

            ActionHolder actionHolder = new ActionHolder(_LeftVRControllerInputMap.FindAction("Trigger Hold"), action, true);
            _actionsHolder.Add(actionHolder);
            _LeftVRControllerInputMap.FindAction("Trigger Hold").performed += actionHolder._GivenAction;

            return actionHolder;
        }

        public static ActionHolder SetTriggerLeftHoldStopedAction(Action<InputAction.CallbackContext> action)
        {
            if (IsInputMapNull(_LeftVRControllerInputMap) || IsActionSubscribingToWrongAppVersion(true))
            {
                return default(ActionHolder);
            }

            ActionHolder actionHolder = new ActionHolder(_LeftVRControllerInputMap.FindAction("Trigger Hold"), action, false);
            _actionsHolder.Add(actionHolder);
            _LeftVRControllerInputMap.FindAction("Trigger Hold").canceled += actionHolder._GivenAction;

            return actionHolder;
        }

        /// <summary>
        /// Trigger Down and Trigger Up are separate actions, each subscribed on performed.
        /// </summary>
        public static ActionHolder SetTriggerLeftPressDownAction(Action<InputAction.CallbackContext> action)
        {
            if (IsInputMapNull(_LeftVRControllerInputMap) || IsActionSubscribingToWrongAppVersion(true))
            {
                return default(ActionHolder);
            }

            ActionHolder actionHolder = new ActionHolder(_LeftVRControllerInputMap.FindAction("Trigger Down"), action, true);
            _actionsHolder.Add(actionHolder);
            _LeftVRControllerInputMap.FindAction("Trigger Down").performed += actionHolder._GivenAction;

            return actionHolder;
        }

        public static ActionHolder SetTriggerLeftPressUpAction(Action<InputAction.CallbackContext> action)
        {
            if (IsInputMapNull(_LeftVRControllerInputMap) || IsActionSubscribingToWrongAppVersion(true))
            {
                return default(ActionHolder);
            }

            ActionHolder actionHolder = new ActionHolder(_LeftVRControllerInputMap.FindAction("Trigger Up"), action, true);
            _actionsHolder.Add(actionHolder);
            _LeftVRControllerInputMap.FindAction("Trigger Up").performed += actionHolder._GivenAction;

            return actionHolder;
        }

        /// <summary>
        /// Select Down, Select Hold and Select Up are three separate actions, all on performed;
        /// there is no canceled-based select stop.
        /// </summary>
        public static ActionHolder SetSelectLeftPressDownAction(Action<InputAction.CallbackContext> action)
        {
            if (IsInputMapNull(_LeftVRControllerInputMap) || IsActionSubscribingToWrongAppVersion(true))
            {
                return default(ActionHolder);
            }

            ActionHolder actionHolder = new ActionHolder(_LeftVRControllerInputMap.FindAction("Select Down"), action, true);
            _actionsHolder.Add(actionHolder);
            _LeftVRControllerInputMap.FindAction("Select Down").performed += actionHolder._GivenAction;

            return actionHolder;
        }

        public static ActionHolder SetSelectLeftHoldAction(Action<InputAction.CallbackContext> action)
        {
            if (IsInputMapNull(_LeftVRControllerInputMap) || IsActionSubscribingToWrongAppVersion(true))
            {
                return default(ActionHolder);
            }

            ActionHolder actionHolder = new ActionHolder(_LeftVRControllerInputMap.FindAction("Select Hold"), action, true);
            _actionsHolder.Add(actionHolder);
            _LeftVRControllerInputMap.FindAction("Select Hold").performed += actionHolder._GivenAction;

            return actionHolder;
        }

        public static ActionHolder SetSelectLeftPressUpAction(Action<InputAction.CallbackContext> action)
        {
            if (IsInputMapNull(_LeftVRControllerInputMap) || IsActionSubscribingToWrongAppVersion(true))
            {
                return default(ActionHolder);
            }

            ActionHolder actionHolder = new ActionHolder(_LeftVRControllerInputMap.FindAction("Select Up"), action, true);
            _actionsHolder.Add(actionHolder);
            _LeftVRControllerInputMap.FindAction("Select Up").performed += actionHolder._GivenAction;

            return actionHolder;
        }

        /// <summary>
        /// Right trigger methods match the left ones but search the right interaction map.
        /// </summary>
        public static ActionHolder SetTriggerRightHoldStartedAction(Action<InputAction.CallbackContext> action)
        {
            if (IsInputMapNull(_RightVRControllerInputMap) || IsActionSubscribingToWrongAppVersion(true))
            {
                return default(ActionHolder);
            }

            ActionHolder actionHolder = new ActionHolder(_RightVRControllerInputMap.FindAction("Trigger Hold"), action, true);
            _actionsHolder.Add(actionHolder);
            _RightVRControllerInputMap.FindAction("Trigger Hold").performed += actionHolder._GivenAction;

            return actionHolder;
        }

        public static ActionHolder SetTriggerRightHoldStopedAction(Action<InputAction.CallbackContext> action)
        {
            if (IsInputMapNull(_RightVRControllerInputMap) || IsActionSubscribingToWrongAppVersion(true))
            {
                return default(ActionHolder);
            }

            ActionHolder actionHolder = new ActionHolder(_RightVRControllerInputMap.FindAction("Trigger Hold"), action, false);
            _actionsHolder.Add(actionHolder);
            _RightVRControllerInputMap.FindAction("Trigger Hold").canceled += actionHolder._GivenAction;

            return actionHolder;
        }

        public static ActionHolder SetTriggerRightPressDownAction(Action<InputAction.CallbackContext> action)
        {
            if (IsInputMapNull(_RightVRControllerInputMap) || IsActionSubscribingToWrongAppVersion(true))
            {
                return default(ActionHolder);
            }

            ActionHolder actionHolder = new ActionHolder(_RightVRControllerInputMap.FindAction("Trigger Down"), action, true);
            _actionsHolder.Add(actionHolder);
            _RightVRControllerInputMap.FindAction("Trigger Down").performed += actionHolder._GivenAction;

            return actionHolder;
        }

        public static ActionHolder SetTriggerRightPressUpAction(Action<InputAction.CallbackContext> action)
        {
            if (IsInputMapNull(_RightVRControllerInputMap) || IsActionSubscribingToWrongAppVersion(true))
            {
                return default(ActionHolder);
            }

            ActionHolder actionHolder = new ActionHolder(_RightVRControllerInputMap.FindAction("Trigger Up"), action, true);
            _actionsHolder.Add(actionHolder);
            _RightVRControllerInputMap.FindAction("Trigger Up").performed += actionHolder._GivenAction;

            return actionHolder;
        }

        /// <summary>
        /// Right select methods match the left ones against the right interaction map.
        /// </summary>
        public static ActionHolder SetSelectRightPressDownAction(Action<InputAction.CallbackContext> action)
        {
            if (IsInputMapNull(_RightVRControllerInputMap) || IsActionSubscribingToWrongAppVersion(true))
            {
                return default(ActionHolder);
            }

            ActionHolder actionHolder = new ActionHolder(_RightVRControllerInputMap.FindAction("Select Down"), action, true);
            _actionsHolder.Add(actionHolder);
            _RightVRControllerInputMap.FindAction("Select Down").performed += actionHolder._GivenAction;

            return actionHolder;
        }

        public static ActionHolder SetSelectRightHoldAction(Action<InputAction.CallbackContext> action)
        {
            if (IsInputMapNull(_RightVRControllerInputMap) || IsActionSubscribingToWrongAppVersion(true))
            {
                return default(ActionHolder);
            }

            ActionHolder actionHolder = new ActionHolder(_RightVRControllerInputMap.FindAction("Select Hold"), action, true);
            _actionsHolder.Add(actionHolder);
            _RightVRControllerInputMap.FindAction("Select Hold").performed += actionHolder._GivenAction;

            return actionHolder;
        }

        public static ActionHolder SetSelectRightPressUpAction(Action<InputAction.CallbackContext> action)
        {
            if (IsInputMapNull(_RightVRControllerInputMap) || IsActionSubscribingToWrongAppVersion(true))
            {
                return default(ActionHolder);
            }

            ActionHolder actionHolder = new ActionHolder(_RightVRControllerInputMap.FindAction("Select Up"), action, true);
            _actionsHolder.Add(actionHolder);
            _RightVRControllerInputMap.FindAction("Select Up").performed += actionHolder._GivenAction;

            return actionHolder;
        }


        /// <summary>
        /// Tracking callbacks come from the XRI Tracking map, which InitializeFeature enables
        /// together with the two hand maps.
        /// </summary>
        public static ActionHolder SetOnHandTrackedAction(Action<InputAction.CallbackContext> action)
        {
            if (IsInputMapNull(_XrTrackingMap) || IsActionSubscribingToWrongAppVersion(true))
            {
                return default(ActionHolder);
            }

            ActionHolder actionHolder = new ActionHolder(_XrTrackingMap.FindAction("Hand Tracked"), action, true);
            _actionsHolder.Add(actionHolder);
            _XrTrackingMap.FindAction("Hand Tracked").performed += actionHolder._GivenAction;

            return actionHolder;
        }

        public static ActionHolder SetOnControllerTrackedAction(Action<InputAction.CallbackContext> action)
        {
            if (IsInputMapNull(_XrTrackingMap) || IsActionSubscribingToWrongAppVersion(true))
            {
                return default(ActionHolder);
            }

            ActionHolder actionHolder = new ActionHolder(_XrTrackingMap.FindAction("Controller Tracked"), action, true);
            _actionsHolder.Add(actionHolder);
            _XrTrackingMap.FindAction("Controller Tracked").performed += actionHolder._GivenAction;

            return actionHolder;
        }

        #endregion

        #region --Methods--
        /// <summary>
        /// Unsubscribes a holder from the event its _Performed flag names and takes it out of the
        /// shared list. A holder whose _InputAction is null is only logged; nothing is unsubscribed
        /// and the list is untouched.
        /// </summary>
        public static void RemoveAction(ActionHolder actionHolder)
        {
            if (actionHolder._InputAction == null)
            {
                Debug.LogError("You tried to remove an action but the 'ActionHolder._InputAction' parameter is empty, this could've happen if you tried to remove an action that is not yet subscribed, you should null check 'ActionHolder._InputAction' before trying to remove the action. You can continue, this error is informative and won't break the app");
                return;
            }
            // The flag fixed at creation picks the event: true for performed, false for canceled.
            if (actionHolder._Performed)
            {
                actionHolder._InputAction.performed -= actionHolder._GivenAction;
            }
            else
            {
                actionHolder._InputAction.canceled -= actionHolder._GivenAction;
            }
            // Removes the first list entry equal to this holder; if none is found the list stays
            // as it is.
            _actionsHolder.Remove(actionHolder);
        }

        /// <summary>
        /// Unsubscribes every recorded holder from its flagged event, then empties the list and
        /// raises OnClearSubscribedActions.
        /// </summary>
        public static void ClearSubscribedActions()
        {

            // The loop only unsubscribes and never changes the list, so iterating it with foreach
            // is valid.
            foreach (ActionHolder action in _actionsHolder)
            {
                if (action._Performed)
                {
                    action._InputAction.performed -= action._GivenAction;
                }
                else
                {
                    action._InputAction.canceled -= action._GivenAction;
                }
            }
            // Clearing happens after the loop because foreach needs the list unchanged while it
            // runs.
            _actionsHolder.Clear();
            // Raised once the list is empty, so a handler that registers new actions adds them to
            // a fresh list.
            OnClearSubscribedActions?.Invoke();
        }

        /// <summary>
        /// Returns true and logs when the map is null, which happens before InitializeFeature runs
        /// or when the current app type's branch does not assign that map.
        /// </summary>
        private static bool IsInputMapNull(InputActionMap inputMap)
        {
            if (inputMap != null) return false;
            Debug.LogError("You are trying to subscribe an action but its Null. Are you Initializing InputManager?");
            return true;
        }

        /// <summary>
        /// Returns true and logs when the requested action family does not match the app: isVR true
        /// needs _IsVR true, and isVR false needs _IsVR false. Example: on a desktop build a mouse
        /// call passes isVR = false with _IsVR = false, reaches the third check and returns false,
        /// so subscribing goes on; on a VR build the same call falls through to the final error and
        /// returns true.
        /// </summary>
        private static bool IsActionSubscribingToWrongAppVersion(bool isVR)
        {
            if (isVR && AppManager.Instance._IsVR) return false;

            if (isVR && !AppManager.Instance._IsVR)
            {
                Debug.LogError("You are trying to subscribe to a VR Action but the app version is not VR.");
                return true;
            }
            if (!isVR && !AppManager.Instance._IsVR) return false;

            Debug.LogError("You are trying to subscribe to a NonVR Action but the app version is VR.");
            return true;
        }

        #endregion  
    }
}
