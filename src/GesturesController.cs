/*
 * Turns per-frame hand-joint updates into direction callbacks for each hand, and highlights the
 * matching icon on a gesture UI panel. Initialize connects the normal and the DICOM tracking
 * source of a hand to the same handler, so both sources share one set of callbacks and one "pose
 * was active" flag per hand. Each handler tests four poses in a fixed order and fires the first
 * that matches. When no pose matches after one did, it fires the hand's no-action callback once
 * and closes the panel. Callers attach and detach callbacks through the Add/Remove methods, and
 * RemoveAllActions empties them all when InputManager raises OnClearSubscribedActions.
 */
using LanteMex;
using LanteMex.Input;
using UnityEngine;
using UnityEngine.XR.Hands;
using UnityEngine.XR.Hands.Gestures;

/// <summary>
/// Hand tracking gestures with flick tpye
/// </summary>
public class GesturesController : MonoBehaviour
{
    [SerializeField]
    private XRHandTrackingEvents _leftXRHandTrackingEvents, _rightXRHandTrackingEvents;
    [SerializeField]
    private XRHandTrackingEvents _leftXRHandTrackingEventsDICOM, _rightXRHandTrackingEventsDICOM;

    /// <summary>
    /// Each array is indexed by casting GestureDirection to int, so it must hold at least four
    /// poses in the order down, left, right, up (indices 0 to 3).
    /// </summary>
    [SerializeField]
    private XRHandPose[] _leftXRHandPoses, _rightXRHandPoses;

    /// <summary>
    /// Only one controller of a hand is driven: the DICOM one when AppManager's current module is
    /// Dicom, otherwise this one, chosen again on every event.
    /// </summary>
    [SerializeField]
    private GestureUIController _leftHandUIController, _rightHandUIController;
    [SerializeField]
    private GestureUIController _leftHandUIControllerDICOM, _rightHandUIControllerDICOM;
    
    private System.Action RightHandUpAction;
    private System.Action RightHandDownAction;
    private System.Action RightHandLeftAction;
    private System.Action RightHandRightAction;
    private System.Action RightHandNoAction;
    /// <summary>
    /// Set whenever a directional pose fires and cleared when the no-action callback runs, so that
    /// callback fires once per release instead of on every update without a pose.
    /// </summary>
    private bool _runRightHandNoAction = false;

    private System.Action LeftHandUpAction;
    private System.Action LeftHandDownAction;
    private System.Action LeftHandLeftAction;
    private System.Action LeftHandRightAction;
    private System.Action LeftHandNoAction;
    private bool _runLeftHandNoAction = false;

    /// <summary>
    /// The declared order fixes the values DOWN=0, LEFT=1, RIGHT=2, UP=3, which serve as array
    /// indices and as the order in which poses are tested; reordering it changes both.
    /// </summary>
    private enum GestureDirection
    {
        DOWN,
        LEFT,
        RIGHT,
        UP
    }

    public GestureUIController LeftHandUIController => _leftHandUIController;
    public GestureUIController RightHandUIController => _rightHandUIController;

    public GestureUIController LeftHandUIController_DICOM => _leftHandUIControllerDICOM;
    public GestureUIController RightHandUIController_DICOM => _rightHandUIControllerDICOM;

    /// <summary>
    /// Nothing is subscribed until this runs, so gestures are only detected after it. Calling it
    /// again registers the handlers again.
    /// </summary>
    public void Initialize()
    {
        _rightXRHandTrackingEvents.jointsUpdated.AddListener(TriggerRightHandAction);
        _leftXRHandTrackingEvents.jointsUpdated.AddListener(TriggerLeftHandAction);
        _rightXRHandTrackingEventsDICOM.jointsUpdated.AddListener(TriggerRightHandAction);
        _leftXRHandTrackingEventsDICOM.jointsUpdated.AddListener(TriggerLeftHandAction);

        // All four panels start hidden; after this only the trigger handlers highlight or close
        // them.
        _leftHandUIController.SetControllerVisible(false);
        _rightHandUIController.SetControllerVisible(false);
        _leftHandUIControllerDICOM.SetControllerVisible(false);
        _rightHandUIControllerDICOM.SetControllerVisible(false);
        
        // Lets a global clear request empty every callback list held here.
        InputManager.OnClearSubscribedActions += RemoveAllActions;
    }

    #region Right Hand Actions
    /// <summary>
    /// Runs on every jointsUpdated event from either right-hand source. Only the first pose whose
    /// CheckConditions passes is handled, so if DOWN and UP both match, only DOWN fires. A held
    /// pose invokes its callback again on each update for which the check still passes. Example:
    /// down held for three updates, then released, runs RightHandDownAction three times, then
    /// RightHandNoAction once on the first update with no match; later unmatched updates do
    /// nothing.
    /// </summary>
    private void TriggerRightHandAction(XRHandJointsUpdatedEventArgs eventArgs)
    {
        if (_rightXRHandPoses[(int)GestureDirection.DOWN].CheckConditions(eventArgs))
        {
            RightHandDownAction?.Invoke();
            _runRightHandNoAction = true;
            // The module is read on every event, so switching modules moves the highlight to the
            // other panel without subscribing again.
            if (AppManager.Instance._AppModule == AppModule.Dicom)
            {
                _rightHandUIControllerDICOM.HighLightDownIcon();
            }
            else
            {
                _rightHandUIController.HighLightDownIcon();
            }
        }
        else if (_rightXRHandPoses[(int)GestureDirection.LEFT].CheckConditions(eventArgs))
        {
            RightHandLeftAction?.Invoke();
            _runRightHandNoAction = true;
            if (AppManager.Instance._AppModule == AppModule.Dicom)
            {
                _rightHandUIControllerDICOM.HighLightLeftIcon();
            }
            else
            {
                _rightHandUIController.HighLightLeftIcon();
            }
        }
        else if (_rightXRHandPoses[(int)GestureDirection.RIGHT].CheckConditions(eventArgs))
        {
            RightHandRightAction?.Invoke();
            _runRightHandNoAction = true;
            if (AppManager.Instance._AppModule == AppModule.Dicom)
            {
                _rightHandUIControllerDICOM.HighLightRightIcon();
            }
            else
            {
                _rightHandUIController.HighLightRightIcon();
            }
        }
        else if (_rightXRHandPoses[(int)GestureDirection.UP].CheckConditions(eventArgs))
        {
            RightHandUpAction?.Invoke();
            _runRightHandNoAction = true;
            if (AppManager.Instance._AppModule == AppModule.Dicom)
            {
                _rightHandUIControllerDICOM.HighLightUpIcon();
            }
            else
            {
                _rightHandUIController.HighLightUpIcon();
            }
        }
        else
        {
            if (_runRightHandNoAction)
            {
                RightHandNoAction?.Invoke();
                if (AppManager.Instance._AppModule == AppModule.Dicom)
                {
                    _rightHandUIControllerDICOM.ClosePanel();
                }
                else
                {
                    _rightHandUIController.ClosePanel();
                }
                // Cleared after the callback and the panel close, so each release is handled only
                // once.
                _runRightHandNoAction = false;
            }
        }
    }

    /// <summary>
    /// Delegate combination: adding the same method twice makes it run twice per gesture, and the
    /// matching Remove takes out only one occurrence, the last one added.
    /// </summary>
    public void AddActionToRightHandUpGesture(System.Action action)
    {
        RightHandUpAction += action;
    }
    public void AddActionToRightHandDownGesture(System.Action action)
    {
        RightHandDownAction += action;
    }
    public void AddActionToRightHandLeftGesture(System.Action action)
    {
        RightHandLeftAction += action;
    }

    public void AddActionToRightHandRightGesture(System.Action action)
    {
        RightHandRightAction += action;
    }
    public void AddActionToRightNoAction(System.Action action)
    {
        RightHandNoAction += action;
    }

    /// <summary>
    /// Removing a method that was never added leaves the list unchanged. Removing the last one sets
    /// the field to null, which the ?.Invoke calls in the handler allow for.
    /// </summary>
    public void RemoveActionToRightHandUpGesture(System.Action action)
    {
        RightHandUpAction -= action;
    }
    public void RemoveActionToRightHandDownGesture(System.Action action)
    {
        RightHandDownAction -= action;
    }
    public void RemoveActionToRightHandLeftGesture(System.Action action)
    {
        RightHandLeftAction -= action;
    }
    public void RemoveActionToRightHandRightGesture(System.Action action)
    {
        RightHandRightAction -= action;
    }

    public void RemoveActionToRightNoAction(System.Action action)
    {
        RightHandNoAction -= action;
    }

    #endregion

    #region Left Hand Actions

    /// <summary>
    /// Works like TriggerRightHandAction, with the same pose priority, the same repeat while a pose
    /// is held and a single no-action on release, but uses the left-hand poses, callbacks, panels
    /// and flag.
    /// </summary>
    private void TriggerLeftHandAction(XRHandJointsUpdatedEventArgs eventArgs)
    {

        if (_leftXRHandPoses[(int)GestureDirection.DOWN].CheckConditions(eventArgs))
        {
            LeftHandDownAction?.Invoke();
            if (AppManager.Instance._AppModule == AppModule.Dicom)
            {
                _leftHandUIControllerDICOM.HighLightDownIcon();
            }
            else
            {
                _leftHandUIController.HighLightDownIcon();
            }
            _runLeftHandNoAction = true;
        }
        else if (_leftXRHandPoses[(int)GestureDirection.LEFT].CheckConditions(eventArgs))
        {
            LeftHandLeftAction?.Invoke();
            
            if (AppManager.Instance._AppModule == AppModule.Dicom)
            {
                _leftHandUIControllerDICOM.HighLightLeftIcon();
            }
            else
            {
                _leftHandUIController.HighLightLeftIcon();
            }
            _runLeftHandNoAction = true;
        }
        else if (_leftXRHandPoses[(int)GestureDirection.RIGHT].CheckConditions(eventArgs))
        {
            LeftHandRightAction?.Invoke();
            if (AppManager.Instance._AppModule == AppModule.Dicom)
            {
                _leftHandUIControllerDICOM.HighLightRightIcon();
            }
            else
            {
                _leftHandUIController.HighLightRightIcon();
            }
            _runLeftHandNoAction = true;
        }
        else if (_leftXRHandPoses[(int)GestureDirection.UP].CheckConditions(eventArgs))
        {
            LeftHandUpAction?.Invoke();
            if (AppManager.Instance._AppModule == AppModule.Dicom)
            {
                _leftHandUIControllerDICOM.HighLightUpIcon();
            }
            else
            {
                _leftHandUIController.HighLightUpIcon();
            }
            _runLeftHandNoAction = true;
        }
        else
        {
            if (_runLeftHandNoAction)
            {
                LeftHandNoAction?.Invoke();
                if (AppManager.Instance._AppModule == AppModule.Dicom)
                {
                    _leftHandUIControllerDICOM.ClosePanel();
                }
                else
                {
                    _leftHandUIController.ClosePanel();
                }
                _runLeftHandNoAction = false;
            }
        }
    }

    public void AddActionToLeftHandUpGesture(System.Action action)
    {
        LeftHandUpAction += action;
    }
    public void AddActionToLeftHandDownGesture(System.Action action)
    {
        LeftHandDownAction += action;
    }
    public void AddActionToLeftHandLeftGesture(System.Action action)
    {
        LeftHandLeftAction += action;
    }
    public void AddActionToLeftHandRightGesture(System.Action action)
    {
        LeftHandRightAction += action;
    }
    public void AddActionToLeftNoAction(System.Action action)
    {
        LeftHandNoAction += action;
    }

    public void RemoveActionToLeftHandUpGesture(System.Action action)
    {
        LeftHandUpAction -= action;
    }
    public void RemoveActionToLeftHandDownGesture(System.Action action)
    {
        LeftHandDownAction -= action;
    }
    public void RemoveActionToLeftHandLeftGesture(System.Action action)
    {
        LeftHandLeftAction -= action;
    }
    public void RemoveActionToLeftHandRightGesture(System.Action action)
    {
        LeftHandRightAction -= action;
    }
    public void RemoveActionToLeftNoAction(System.Action action)
    {
        LeftHandNoAction -= action;
    }
    #endregion

    #region Remove Listener

    /// <summary>
    /// GetInvocationList returns a separate array, so entries can be removed while looping over it.
    /// Delegates are immutable, so each removal builds a new delegate, and the ref parameter is
    /// what writes it back to the field. After the loop the field is null.
    /// </summary>
    private void ClearAction(ref System.Action action)
    {
        if (action != null)
        {
            foreach (System.Delegate d in action.GetInvocationList())
            {
                action -= d as System.Action;
            }
        }
    }

    /// <summary>
    /// Clears callbacks only. The tracking-event listeners and the no-action flags stay as they
    /// are, so a pending release can still close its panel.
    /// </summary>
    public void RemoveAllActions()
    {
        ClearAction(ref RightHandUpAction);
        ClearAction(ref RightHandDownAction);
        ClearAction(ref RightHandLeftAction);
        ClearAction(ref RightHandRightAction);
        ClearAction(ref RightHandNoAction);

        ClearAction(ref LeftHandUpAction);
        ClearAction(ref LeftHandDownAction);
        ClearAction(ref LeftHandLeftAction);
        ClearAction(ref LeftHandRightAction);
        ClearAction(ref LeftHandNoAction);
    }
    #endregion
}
