/*
 * Moves and rotates a model with the mouse on desktop: holding the left button rotates it, and
 * holding the middle button or pressing the right button moves it. Each gesture turns off the
 * player manager, so the camera rig stays still while the model is dragged, and turns it back on
 * when the gesture stops. InitializeFeature must run first: it reads strengths from settings,
 * registers with the active module's manager, binds the mouse callbacks and sets the flag that
 * lets Update act. Update applies each frame's pointer delta to this transform, or to
 * _TargetObject in the DICOM module. During a drag it sends the rotation or position over the
 * network about every sixteenth frame, and stopping a gesture can send one final message.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Igloo.Common;
using LanteMex;
using LanteMex.Anatomy;
using LanteMex.Input;
using LanteMex.RTI.Settings;
using LanteMex.Scheduling.Coroutines;
using LanteMex.Tools;
using UnityEngine;
using UnityEngine.InputSystem;

public class ModelTransformInteractionControllerPC : ModelTransformInteractionControllerNonVrBase, IFeature<ModelTransformInteractionControllerPC>
{
    /// <summary>
    /// Set by the first Awake; any later instance destroys this component and leaves the existing
    /// singleton in place.
    /// </summary>
    public static ModelTransformInteractionControllerPC s_Instance;

    /// <summary>
    /// In practice only one of these is true at a time, because OnRotate calls OnStopMove first and
    /// OnMove calls OnStopRotate first. The Update branches test for one flag without the other.
    /// </summary>
    public bool _IsRotating;
    public bool _IsMoving;

    [HideInInspector]
    public float _moveStrength, _rotationStrength;

    private int _uILayer;
    private Vector2 _mouseDelta;

    /// <summary>
    /// Used only by RotateVolume, where their product times the mouse axis and the fixed delta time
    /// gives an angle in degrees.
    /// </summary>
    private float RotationSpeed = 200f;
    private float DistanceWeight = 1f;

    public bool isDICOMModule;
    private Vector2 lastframeMousePos;
    /// <summary>
    /// Reset to 1 on initialization and used only by MoveVolume.
    /// </summary>
    public float _TempSensitivity = 1f;
    public static bool s_HasFocusedPart = false;

    /// <summary>
    /// Once initialized, Update invokes this without a null check, so a delegate must be assigned
    /// before then, for example through actionOnSelf. Returning true pauses all dragging for that
    /// frame.
    /// </summary>
    public Func<bool> _IsInteractionBlocked;
    /// <summary>
    /// Both fire on every button start and stop before the gesture checks run. They still fire when
    /// the gesture itself is refused, for example over UI.
    /// </summary>
    public Action OnObjectHold;
    public Action OnObjectRelease;

    /// <summary>
    /// Gates Update. Set at the end of InitializeFeature and cleared first in DestroyFeature.
    /// </summary>
    private bool isInitialized;

    void Awake()
    {
        if (s_Instance == null)
        {
            s_Instance = this;
        }
        else
        {
            // Removes only this component; the GameObject stays.
            Destroy(this);
            return;
        }
    }

    public IEnumerator InitializeFeature(Action<ModelTransformInteractionControllerPC> actionOnSelf = null, Action onComplete = null, Action onSuccess = null, Action onError = null, object[] parameters = null)
    {
        // Runs first so the caller can configure this instance, such as assigning
        // _IsInteractionBlocked, before input is bound and Update starts.
        actionOnSelf?.Invoke(this);

        _TempSensitivity = 1f;

        _moveStrength = RTISettingsManager.s_PlayerControllerSettings._PcPlayerControllerSettings._MoveStrength;
        _rotationStrength = RTISettingsManager.s_PlayerControllerSettings._PcPlayerControllerSettings._RotationStrenght;


        // Rotation pivots on this object by default. Update restores the same default if the pivot
        // is later cleared.
        SetupRotatingObject(transform);

        // Only the Anatomy, Quiz and Examverse modules get a reference to this controller; other
        // modules, including DICOM, are left unregistered.
        if (AppManager.Instance._AppModule == AppModule.Anatomy)
        {
            AnatomyModuleManager.Instance.ModelTransformInteractionControllerNonVrBase = this;
        }
        else if (AppManager.Instance._AppModule == AppModule.Quiz)
        {
            QuizModuleManager.Instance.ModelTransformInteractionControllerNonVrBase = this;
        }
        else if(AppManager.Instance._AppModule == AppModule.Examverse)
        {
            AppManager.Instance._ExamverseModuleManager.ModelTransformInteractionControllerNonVrBase = this;
        }

        InitializeInput();
        // Cached for the pointer-over-UI checks in OnMove and OnRotate.
        _uILayer = LayerMask.NameToLayer("UI");
        isInitialized = true;
        onComplete?.Invoke();
        yield return null;
    }

    private void InitializeInput()
    {
        InputManager.SetLeftMouseHoldStartedAction((InputAction.CallbackContext context) =>
        {
            OnObjectHold?.Invoke();
            OnRotate();
        });
        InputManager.SetLeftMouseHoldStopedAction((InputAction.CallbackContext context) =>
        {
            OnObjectRelease?.Invoke();
            OnStopRotate();
        });

        InputManager.SetMiddleMouseHoldStartedAction((InputAction.CallbackContext context) =>
        {
            OnObjectHold?.Invoke();
            OnMove();
        });
        InputManager.SetMiddleMouseHoldStopedAction((InputAction.CallbackContext context) =>
        {
            OnObjectRelease?.Invoke();
            OnStopMove();
        });

        // The right button uses press down and up rather than hold, so it starts a move
        // immediately.
        InputManager.SetRightMousePressDownAction((InputAction.CallbackContext context) =>
        {
            OnObjectHold?.Invoke();
            OnMove();
        });
        InputManager.SetRightMousePressUpAction((InputAction.CallbackContext context) =>
        {
            OnObjectRelease?.Invoke();
            OnStopMove();
        });
    }

    /// <summary>
    /// Clears the move state and re-enables the player manager without checking whether a move was
    /// active. A call from OnRotate or Update therefore also reaches the network step.
    /// </summary>
    private void OnStopMove()
    {
        _IsMoving = false;
        PlayerManager manager = IglooManager.instance.PlayerManager;
        manager.enabled = true;

        // In the Quiz module, and when offline, state is reset locally but no position is sent.
        if(AppManager.Instance._AppModule == AppModule.Quiz)
        {
            return;
        }

        if (!NetworkManager.Instance.CheckNet(false))
        {
            return;
        }

        Vector3 position = AppManager.Instance._AppModule == AppModule.Dicom ? s_Instance._TargetObject.position : s_Instance.transform.position;

        // Each message takes a new value from IncStateCounter under "Order", which tags the
        // sequence of transform updates.
        Dictionary<string, object> data = new Dictionary<string, object>()
        {
            {"Position", position },
            {"Order", NetworkManager.IncStateCounter()}
        };
        NetworkManager.OnModeAction?.Invoke((int)ModelTransformRequestsEnum.SendPositionChange, data, null);
    }

    private void OnMove()
    {
        // A press that starts over UI never starts a move. _CanMove comes from the base
        // controller.
        if (HelperFunctions.IsPointerOverUIElement(HelperFunctions.GetEventSystemRaycastResults(), _uILayer))
        {
            return;
        }
        if (!_CanMove)
        {
            return;
        }

        OnStopRotate();
        _IsMoving = true;
        PlayerManager manager = IglooManager.instance.PlayerManager;
        manager.enabled = false;
    }

    private void OnStopRotate()
    {
        // Captured before clearing so that the player manager and the network message are affected
        // only when a rotation was actually running; the call from OnMove when idle changes
        // nothing.
        bool wasRotating = _IsRotating;
        if (wasRotating)
        {
            _IsRotating = false;
            PlayerManager manager = IglooManager.instance.PlayerManager;
            manager.enabled = true;
        }

        // With a tool blocking, local state is still reset above, but no rotation is sent.
        if (GenericToolsManager.ToolBlocker)
        {
            return;
        }

        if (!NetworkManager.Instance.CheckNet(false) || !wasRotating)
        {
            return;
        }

        Quaternion rotation = AppManager.Instance._AppModule == AppModule.Dicom ? _TargetObject.rotation : transform.rotation;

        Dictionary<string, object> data = new Dictionary<string, object>()
        {
            {"Rotation", rotation },
            {"rotPosition", transform.position },
            {"Order", NetworkManager.IncStateCounter()}
        };
        NetworkManager.OnModeAction?.Invoke((int)ModelTransformRequestsEnum.SendRotationChange, data, null);
    }

    private void OnRotate()
    {
        // Both a blocking tool and _CanRotate from the base are checked before the UI test; any
        // one refuses the rotation.
        if (GenericToolsManager.ToolBlocker || !_CanRotate)
        {
            return;
        }

        if (HelperFunctions.IsPointerOverUIElement(HelperFunctions.GetEventSystemRaycastResults(), _uILayer))
        {
            return;
        }

        OnStopMove();
        _IsRotating = true;
        PlayerManager manager = IglooManager.instance.PlayerManager;
        manager.enabled = false;
    }

    void Update()
    {
        if (!isInitialized)
        {
            return;
        }

        // The order of these guards matters: a blocking tool, the caller's block delegate, or no
        // network each skip the whole frame, including the grab handling below.
        if (GenericToolsManager.ToolBlocker || _IsInteractionBlocked.Invoke())
        {
            return;
        }

        if (!NetworkManager.Instance.CheckNet(false))
        {
            return;
        }

        // While the mouse interactor reports a grab, any drag in progress is cancelled. Both stop
        // methods run so that flags and the player manager are restored.
        if (Org_MouseInteractorController._isGrabbing == true)
        {
            if (_IsMoving || _IsRotating)
            {
                OnStopMove();
                OnStopRotate();
                return;
            }
        }

        if (_transformToRotateAround == null)
        {
            _transformToRotateAround = transform;
        }

        if (_IsRotating && !_IsMoving && _CanRotate)
        {
            _mouseDelta = InputManager.s_PointerDelta.ReadValue<Vector2>();

            if (AppManager.Instance._AppModule == AppModule.Dicom)
            {
                RotateVolume();
            }
            else
            {
                // A camera-relative horizontal axis. For a camera facing +Z,
                // Cross((0,0,1),(0,1,0)) gives (-1,0,0). Vertical drags turn around this axis, and
                // horizontal drags turn around the pivot's up axis.
                Vector3 rotationAxisHorizontal = Vector3.Cross(Camera.main.transform.forward, Vector3.up);
                RotateObject(new Vector3(-_mouseDelta.x, -_mouseDelta.y, 0), rotationAxisHorizontal, _transformToRotateAround.up);
            }
            

            lastframeMousePos = InputManager.s_PointerPos;

            // netcounter throttles sends, and the rotate and move branches share it. Starting from
            // 0, fifteen frames only increment it to 15, and the sixteenth sends and resets it to
            // 0.
            if (netcounter < 15)
            {
                netcounter++;
            }
            else
            {
                if (!NetworkManager.Instance.CheckNet(false))
                {
                    return;
                }

                Quaternion rotation = AppManager.Instance._AppModule == AppModule.Dicom ? _TargetObject.rotation : transform.rotation;

                Dictionary<string, object> data = new Dictionary<string, object>()
                {
                    {"Rotation", rotation },
                    {"rotPosition", transform.position },
                    {"Order", NetworkManager.IncStateCounter()}
                };
                NetworkManager.OnModeAction?.Invoke((int)ModelTransformRequestsEnum.SendRotationChange, data, null);
                netcounter = 0;
            }
        }
        if (_IsMoving && !_IsRotating)
        {
            _mouseDelta = InputManager.s_PointerDelta.ReadValue<Vector2>();

            if (AppManager.Instance._AppModule == AppModule.Dicom)
            {
                // Only the horizontal delta is negated here; the vertical delta keeps its sign.
                MoveVolume(new Vector3(-_mouseDelta.x, _mouseDelta.y, 0));
            }
            else
            {
                MoveObject(new Vector3(-_mouseDelta.x, _mouseDelta.y, 0));
            }

            if (netcounter < 15)
            {
                netcounter++;
            }
            else
            {
                if (!NetworkManager.Instance.CheckNet(false))
                {
                    return;
                }

                Vector3 position = AppManager.Instance._AppModule == AppModule.Dicom ? _TargetObject.position : transform.position;

                Dictionary<string, object> data = new Dictionary<string, object>()
                {
                    {"Position", position },
                    {"Order", NetworkManager.IncStateCounter()}
                };
                NetworkManager.OnModeAction?.Invoke((int)ModelTransformRequestsEnum.SendPositionChange, data, null);

                netcounter = 0;
            }
        }
    }

    public void SetupRotatingObject(Transform targetObject)
    {
        _transformToRotateAround = targetObject;
    }

    private void MoveObject(Vector3 moveValues)
    {
        // dpiScale is the ratio of the window diagonal to the display diagonal. A 1280x720 window
        // on a 2560x1440 display gives 1468.6 / 2937.2 = 0.5.
        Vector2 resolution = new Vector2(Screen.width, Screen.height);
        float screenDiagonal = resolution.magnitude;

        Vector2 displayResolution = new Vector2(Screen.currentResolution.width, Screen.currentResolution.height);
        float displayDiagonal = displayResolution.magnitude;

        float dpiScale = screenDiagonal / displayDiagonal;
        Vector3 cameraRight = Camera.main.transform.forward;
        Vector3 targetDir = transform.position - Camera.main.transform.position; // This is now the normal of the plane
        // The cross product of world up and the camera-to-object direction lies in the horizontal
        // plane. Its negated unit vector carries horizontal mouse motion on X and Z, while
        // vertical motion goes to world Y scaled by dpiScale.
        Vector3 forward = Vector3.Cross(Vector3.up, targetDir);
        Vector3 right = -(forward / forward.magnitude);

        Vector3 moveVector = Vector3.zero;
        moveVector.x = moveValues.x * right.x;
        moveVector.z = moveValues.x * right.z;
        moveVector.y = moveValues.y * dpiScale;

        // Example: a delta of (-10, 4, 0), right = (1, 0, 0), dpiScale 0.5 and _moveStrength 2
        // give moveVector (-10, 2, 0) times speed 1.
        float moveSpeed = _moveStrength / 2;

        transform.position += moveVector * moveSpeed;
    }

    private void MoveVolume(Vector3 moveValues)
    {
        // Moves along world axes with no camera alignment. A delta of (-10, 4, 0) with strength 2
        // and sensitivity 1 moves by (-2, 0.8, 0).
        _TargetObject.position += moveValues * (_moveStrength * 0.1f * _TempSensitivity);
    }

    private void RotateObject(Vector3 rotationValues, Vector3 horizontalAxis, Vector3 verticalAxis)
    {
        // Deltas are normalized to a 2560x1440 reference, so a given pixel drag gives the same
        // angle at any resolution. For example, -256 / 2560 = -0.1, and with strength 300 and
        // deltaTime 0.016 that is -0.48 degrees.
        float horizontalRotation = rotationValues.x / 2560;
        float verticalRotation = rotationValues.y / 1440;

        if (NullTarget)
        {
            // The horizontal drag is applied first, around the vertical axis; the vertical drag is
            // then applied around the camera-relative horizontal axis.
            transform.RotateAround(positionToRotateAround, verticalAxis, horizontalRotation * _rotationStrength * Time.deltaTime);
            transform.RotateAround(positionToRotateAround, horizontalAxis, verticalRotation * _rotationStrength * Time.deltaTime);
        }
        else
        {
            transform.RotateAround(positionToRotateAround, verticalAxis, horizontalRotation * _rotationStrength * Time.deltaTime);
            transform.RotateAround(positionToRotateAround, horizontalAxis, verticalRotation * _rotationStrength * Time.deltaTime);
        }
    }

    private void RotateVolume()
    {
        // Reads the legacy input axes rather than the pointer delta, and acts only while the left
        // button is held.
        float mouseX = UnityEngine.Input.GetAxis("Mouse X");
        float mouseY = UnityEngine.Input.GetAxis("Mouse Y");

        Vector3 axisForVertical = Vector3.Cross(Camera.main.transform.forward, Vector3.down);

        if (UnityEngine.Input.GetMouseButton(0))
        {
            // The angle is DistanceWeight * RotationSpeed * mouse axis * fixedDeltaTime, which is
            // 1 * 200 * 0.02 = 4 degrees per unit of axis at a 0.02 fixed step. Pre-multiplying
            // rotates about a world-space axis.
            Quaternion horizontalRotation = Quaternion.AngleAxis(DistanceWeight * RotationSpeed * mouseY * Time.fixedDeltaTime, axisForVertical) * _TargetObject.rotation;
            // The slerp factor fixedDeltaTime * 20 (0.4 at a 0.02 step) covers only part of the
            // turn in each call, which smooths it.
            _TargetObject.rotation = Quaternion.Slerp(_TargetObject.rotation, horizontalRotation, (Time.fixedDeltaTime * 20f));

            // Post-multiplying rotates about the volume's own forward axis for horizontal mouse
            // motion.
            Quaternion verticalRotation = _TargetObject.rotation * Quaternion.AngleAxis(DistanceWeight * RotationSpeed * mouseX * Time.fixedDeltaTime, Vector3.forward);
            _TargetObject.rotation = Quaternion.Slerp(_TargetObject.rotation, verticalRotation, (Time.fixedDeltaTime * 20f));
        }
    }

    #region IFeature

    public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
    {
        // The flag is cleared before the delegate is nulled, so Update returns early instead of
        // invoking a null delegate. Clearing s_Instance lets a later instance take over.
        isInitialized = false;
        _IsInteractionBlocked = null;

        s_Instance = null;
        yield return null;
    }

    #endregion
}
