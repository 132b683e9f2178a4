/*
 * Drives the position, scale and rotation of a VR model from thumbstick input or, when hand
 * tracking is present, from hand gestures, and mirrors those changes over the network. Input
 * callbacks only set direction flags; Update reads those flags every frame, applies the matching
 * step to the movable transform and, on throttled frames, sends the new state through
 * NetworkManager.OnModeAction. The Dicom and Ultrasound app modules take their own paths: Dicom
 * moves a separate target object, scales relative to a start scale and syncs its measuring tools,
 * while Ultrasound moves a bed alongside the body and skips scaling. InitializeFeature must run
 * before Update does anything, and DestroyFeature undoes its gesture and loading-event
 * subscriptions. Separate coroutine-based helpers ease the object toward a given pose over a set
 * time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.XR.Interaction.Toolkit;
using LanteMex.Tools;
using LanteMex.Ultrasound;
using UnityVolumeRendering;
using System;
using LanteMex.Scheduling.Coroutines;
using LanteMex.RTI.Settings;
using LanteMex.Input;

namespace LanteMex.Anatomy
{
    public class ModelTransformInteractionControllerVR : MonoBehaviour, IFeature<ModelTransformInteractionControllerVR>
    {
        /// <summary>
        /// Per-second rates, copied from the VR player settings in InitializeFeature and multiplied
        /// by Time.deltaTime at each step.
        /// </summary>
        private float _scaleStrenght;
        private float _movementStrength;
        private float _rotationStrenght;

        /// <summary>
        /// These defaults are overwritten from settings. In the Dicom module they act as
        /// multipliers of _StartScale(). In other modules they are absolute local-scale bounds.
        /// </summary>
        private float _minModelScale = 0.5f;
        private float _maxModelScale = 1.5f;
        /// <summary>
        /// Bounds on the local Y of the moved object, checked after each vertical step outside the
        /// Ultrasound module.
        /// </summary>
        private float _minModelY = -1f;
        private float _maxModelY = 1f;

        /// <summary>
        /// Direction flags raised by the input handlers and read by Update each frame.
        /// StopMoveScale lowers all four at once.
        /// </summary>
        private bool _isScalingUp;
        private bool _isScalingDown;
        private bool _isMovingUp;
        private bool _isMovingDown;
        /// <summary>
        /// Tracks the last seen selection state of the XRGrabInteractable, so Update calls
        /// OnDicomGrabbed or OnDicomReleased once per transition rather than every frame.
        /// </summary>
        public bool DicomGrabbed = false;

        private bool _isRotatingNorth;
        private bool _isRotatingSouth;
        private bool _isRotatingEast;
        private bool _isRotatingWest;
        /// <summary>
        /// In the Dicom module, vertical movement applies to this transform instead of
        /// s_MovableObject. It has to be assigned before a Dicom move starts.
        /// </summary>
        public Transform _TargetObject = null;
        /// <summary>
        /// Rotation counts through _isRotating alone. The four direction flags are not consulted
        /// here.
        /// </summary>
        public bool _TransformIsChanging { get { return _isRotating || _isScalingUp || _isScalingDown || _isMovingUp || _isMovingDown; } }
        /// <summary>
        /// The transform that Update moves, scales and rotates. If it is null, the next Update
        /// resets it to this component's own transform.
        /// </summary>
        public static Transform s_MovableObject { get; private set; } = null;
        /// <summary>
        /// Supplies the reference scale for Dicom scaling. It is invoked several times per step and
        /// must be set before Dicom scaling happens.
        /// </summary>
        public Func<Vector3> _StartScale = null;
        /// <summary>
        /// Receives the ratio of new to old X scale after each Dicom scale step, for example 1.01
        /// when X grows from 2.0 to 2.02.
        /// </summary>
        public Action<float> OnScaleUpdate = null;
        public Action OnRotation = null;
        public Action OnStopRotation = null;
        public bool _isRotating = false;

        public static ModelTransformInteractionControllerVR s_Instance;
        /// <summary>
        /// Invoked every Update without a null check, so it must be assigned before initialization
        /// finishes. Returning true suspends all local transform changes and network sends.
        /// </summary>
        public Func<bool> _IsInteractionBlocked = null;

        /// <summary>
        /// Keeps only the first instance as s_Instance. A later duplicate removes just this
        /// component, not its GameObject.
        /// </summary>
        private void Awake()
        {
            if (s_Instance == null)
            {
                s_Instance = this;
            }
            else
            {
                Destroy(this);
            }
        }

        /// <summary>
        /// Copies the tuning values from settings, binds input and sets s_MovableObject to this
        /// transform. It then subscribes to the loading events and sets _isInitialized last, so
        /// Update stays idle until everything before it is in place.
        /// </summary>
        public IEnumerator InitializeFeature(Action<ModelTransformInteractionControllerVR> actionOnSelf = null, Action onComplete = null, Action onSuccess = null, Action onError = null, object[] parameters = null)
        {
            actionOnSelf?.Invoke(this);

            var setts = RTISettingsManager.s_PlayerControllerSettings._VrPlayerControllerSettings;

            _scaleStrenght = setts._ScaleStrenght;
            _movementStrength = setts._MovementStrenght;
            _rotationStrenght = setts._RotationStrenght;

            _minModelScale = setts._MinModelScale;
            _maxModelScale = setts._MaxModelScale;

            _minModelY = setts._MinModelY;
            _maxModelY = setts._MaxModelY;

            SetInput();
            // Sets the default movable object. Other code may later redirect it through
            // ReplaceMovableObject.
            s_MovableObject = transform;

            LoadingUIManager.Instance._OnLoadingStarted += DisableInteraction;
            LoadingUIManager.Instance._OnLoadingFinished += EnableInteraction;

            Tester.Error("INPUT INIT", "red");
            _isInitialized = true;
            yield return null;

        }

        /// <summary>
        /// Update only acts while this is true. EnableInteraction, subscribed to the
        /// loading-finished event, sets it true, and DisableInteraction, subscribed to the
        /// loading-started event, clears it. Before the first loading-finished event it stays
        /// false.
        /// </summary>
        public bool isLoading = false;
        void DisableInteraction()
        {
            isLoading = false;
        }
        void EnableInteraction()
        {
            isLoading = true;
        }


        /// <summary>
        /// The thumbstick started callbacks raise flags from the stick direction, and the stopped
        /// callbacks clear them and send a final network update. Gesture handlers are added only
        /// when a VRControllerManager exists and reports hand tracking.
        /// </summary>
        private void SetInput()
        {
            InputManager.SetThumbStickRightStartedAction(OnRotate);
            InputManager.SetThumbStickRightStopedAction(OnStopRotate);
            InputManager.SetThumbStickLeftStartedAction(OnMoveScale);
            InputManager.SetThumbStickLeftStopedAction(OnStopMoveScale);

            // Each gesture setter clears its group's flags before raising one, so at most one
            // gesture flag per hand is active.
            if (VRControllerManager.Instance != null && VRControllerManager.Instance.HasHandTracking)
            {

                VRControllerManager.Instance.GesturesController.AddActionToLeftHandDownGesture(SetMoveDown);
                VRControllerManager.Instance.GesturesController.AddActionToLeftHandLeftGesture(SetScaleDown);
                VRControllerManager.Instance.GesturesController.AddActionToLeftHandRightGesture(SetScaleUp);
                VRControllerManager.Instance.GesturesController.AddActionToLeftHandUpGesture(SetMoveUp);
                VRControllerManager.Instance.GesturesController.AddActionToLeftNoAction(StopMoveScale);

                VRControllerManager.Instance.GesturesController.AddActionToRightHandDownGesture(RotateDown);
                VRControllerManager.Instance.GesturesController.AddActionToRightHandLeftGesture(RotateLeft);
                VRControllerManager.Instance.GesturesController.AddActionToRightHandRightGesture(RotateRight);
                VRControllerManager.Instance.GesturesController.AddActionToRightHandUpGesture(RotateUp);
                VRControllerManager.Instance.GesturesController.AddActionToRightNoAction(StopRotate);
            }
        }

        /// <summary>
        /// Captures world position, world rotation and local scale. SetModelHolderTransformValues
        /// applies the same three back.
        /// </summary>
        public ModelHolderNonVRTransformValues GetModelHolderTransformValues()
        {
            return new ModelHolderNonVRTransformValues(transform.position, transform.rotation, transform.localScale);
        }
        public void SetModelHolderTransformValues(ModelHolderNonVRTransformValues values)
        {
            transform.SetPositionAndRotation(values._Position, values._Rotation);
            transform.localScale = values._Scale;
        }

        private bool _isInitialized = false;
        /// <summary>
        /// Frame counter that throttles network sends. It climbs from 0 to 10 on skipped frames and
        /// resets after a send, so one send goes out every 11 frames that pass the early guards.
        /// </summary>
        private int NetCounter;
        private void Update()
        {
            if (!_isInitialized)
                return;

            // When the network check fails, the method returns before any local movement, so input
            // has no visible effect either.
            if (!NetworkManager.Instance.CheckNet(false))
                return;

            // Restores the default target after ReplaceMovableObject(null) or a destroyed target,
            // and marks the first system group as selected.
            if(s_MovableObject == null)
            {
                s_MovableObject = transform;
                SystemIndependentMovementManager.s_Instance._SystemGroups[0].SetSelected(true);
            }

            if (_IsInteractionBlocked.Invoke() || !isLoading)
                return;

            // Grab detection runs before the move steps, so a grab that starts this frame begins
            // its periodic network sync at once.
            if (AppManager.Instance._AppModule == AppModule.Dicom)
            {
                if (GetComponent<XRGrabInteractable>().isSelected && !DicomGrabbed)
                {
                    OnDicomGrabbed();
                }
                if (!GetComponent<XRGrabInteractable>().isSelected && DicomGrabbed)
                {
                    OnDicomReleased();
                }

            }
            // Only one move-or-scale action runs per frame, in this priority: move down, move up,
            // scale down, scale up. Scaling is skipped entirely in the Ultrasound module. Dicom
            // movement goes to _TargetObject, and other modules move s_MovableObject.
            if (this._isMovingDown)
            {
                if (AppManager.Instance._AppModule == AppModule.Dicom)
                {
                    MoveVolumeDown();
                }
                else
                {
                    MoveDown();
                }
            }
            else if (this._isMovingUp)
            {
                if (AppManager.Instance._AppModule == AppModule.Dicom)
                {
                    MoveVolumeUp();
                }
                else
                {
                    MoveUp();
                }
            }
            else if (_isScalingDown && AppManager.Instance._AppModule != AppModule.Ultrasound)
            {
                ScaleDown();
            }
            else if (_isScalingUp && AppManager.Instance._AppModule != AppModule.Ultrasound)
            {
                ScaleUp();
            }

            // Rotation is applied independently of move/scale, with priority east, north, south,
            // west.
            if (this._isRotatingEast)
            {
                RotateEast();
            }
            else if (_isRotatingNorth)
            {
                RotateNorth();
            }
            else if (_isRotatingSouth)
            {
                RotateSouth();
            }
            else if (_isRotatingWest)
            {
                RotateWest();
            }
            // This early return comes after the local steps, so motion stays smooth every frame
            // and only the network traffic is throttled.
            if (NetCounter < 10)
            {
                NetCounter++;
                return;
            }
            // Each message carries an "Order" value taken from NetworkManager.IncStateCounter,
            // which is called once per message.
            if (this._isMovingDown || _isMovingUp)
            {
                Dictionary<string, object> data = new Dictionary<string, object>
                {
                    {"Position", s_MovableObject.position},
                    {"Order", NetworkManager.IncStateCounter()}
                };

                NetworkManager.OnModeAction?.Invoke((int)ModelTransformRequestsEnum.SendPositionChange, data, null);
            }

            // The Dicom scale message also carries the scale and distance modifiers, the distance
            // scale, and the pin and distance positions. After sending it, the visible slice plane
            // and cutout box and the distance points are synced as well.
            if (_isScalingDown || _isScalingUp)
            {
                if (AppManager.Instance._AppModule == AppModule.Dicom)
                {
                    float sModifier = DICOMInfoHolder.instance._CurrentScaleModifier;
                    float dModifier = DICOMInfoHolder.instance._CurrentDistanceModifier;
                    float dScale = DICOMModuleManager.Instance.DICOMToolsManager.GetTool<Distance>().GetDistanceScale();
                    Vector3[] pins = DICOMModuleManager.Instance.DICOMToolsManager.GetTool<Pin>().GetPinsPos().ToArray();
                    Vector3[] dists = DICOMModuleManager.Instance.DICOMToolsManager.GetTool<Distance>().GetDistsPos().ToArray();
                    Tester.Log("SEND SMODIFIER: " + sModifier.ToString());
                    Dictionary<string, object> data = new Dictionary<string, object>
                    {
                        {"Scale", s_MovableObject.localScale},
                        {"SModifier", sModifier},
                        {"DScale", dScale},
                        {"DModifier", dModifier},
                        {"PPos", pins},
                        {"DPos", dists},
                        {"Order", NetworkManager.IncStateCounter()}
                    };
                    NetworkManager.OnModeAction?.Invoke((int)ModelTransformRequestsEnum.SendScaleChange, data, null);

                    if (DICOMModuleManager.Instance.DICOMCullingToolsManager.SliceVisible)
                        DICOMInfoHolder.instance._SliceHolder.transform.GetChild(0).GetComponent<SlicingPlane>().SlicePlaneNetMoveSync();
                    if (DICOMModuleManager.Instance.DICOMCullingToolsManager.BoxVisible)
                        DICOMInfoHolder.instance._CutoffBoxHolder.transform.GetChild(0).GetComponent<CutoutBox>().CutOffPlaneNetMoveSync();
                    DICOMModuleManager.Instance.DICOMToolsManager.GetTool<Distance>().SyncNetAllDistancePoints();
                }
                else
                {
                    Dictionary<string, object> data = new Dictionary<string, object>
                    {
                        {"Scale", s_MovableObject.localScale},
                        {"Order", NetworkManager.IncStateCounter()}
                    };
                    NetworkManager.OnModeAction?.Invoke((int)ModelTransformRequestsEnum.SendScaleChange, data, null);
                }
            }

            // Sent whenever _isRotating is set, even on frames where no direction flag moved the
            // object.
            if (_isRotating)
            {
                Dictionary<string, object> data = new Dictionary<string, object>
                {
                    {"Rotation", s_MovableObject.rotation},
                    {"Order", NetworkManager.IncStateCounter()}
                };

                NetworkManager.OnModeAction?.Invoke((int)ModelTransformRequestsEnum.SendRotationChange, data, null);
            }

            // Reached only on sending frames, which restarts the 10-frame wait.
            NetCounter = 0;
        }

        /// <summary>
        /// Redirects what Update manipulates. Passing null makes the next Update fall back to this
        /// component's transform.
        /// </summary>
        public static void ReplaceMovableObject(Transform objectTransform)
        {
            s_MovableObject = objectTransform;
        }

        /// <summary>
        /// Called at the start of every scale step, so a hand that is holding an object is released
        /// before its scale changes.
        /// </summary>
        private void CheckIfInteractorsAreGrabbingAndForceEndGrab()
        {
            if (Org_VRInteractorController.s_RightHandInstance._IsGrabbing)
                Org_VRInteractorController.s_RightHandInstance.ForceGrabEnd();

            if (Org_VRInteractorController.s_LeftHandInstance._IsGrabbing)
                Org_VRInteractorController.s_LeftHandInstance.ForceGrabEnd();
        }

        public void OnGrab(Transform controller)
        {
            Tester.Log("DICOM GRABBED");
        }

        /// <summary>
        /// Removes the gesture handlers, when hand tracking is present, and the loading-event
        /// subscriptions. It then clears _isInitialized, the blocking predicate and s_Instance, so
        /// Update goes idle and a new instance can register in Awake.
        /// </summary>
        public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
        {
            if (VRControllerManager.Instance != null && VRControllerManager.Instance.HasHandTracking)
            {
                VRControllerManager.Instance.GesturesController.RemoveActionToLeftHandDownGesture(SetMoveDown);
                VRControllerManager.Instance.GesturesController.RemoveActionToLeftHandLeftGesture(SetScaleDown);
                VRControllerManager.Instance.GesturesController.RemoveActionToLeftHandRightGesture(SetScaleUp);
                VRControllerManager.Instance.GesturesController.RemoveActionToLeftHandUpGesture(SetMoveUp);
                VRControllerManager.Instance.GesturesController.RemoveActionToLeftNoAction(StopMoveScale);

                VRControllerManager.Instance.GesturesController.RemoveActionToRightHandDownGesture(RotateDown);
                VRControllerManager.Instance.GesturesController.RemoveActionToRightHandLeftGesture(RotateLeft);
                VRControllerManager.Instance.GesturesController.RemoveActionToRightHandRightGesture(RotateRight);
                VRControllerManager.Instance.GesturesController.RemoveActionToRightHandUpGesture(RotateUp);
                VRControllerManager.Instance.GesturesController.RemoveActionToRightNoAction(StopRotate);
            }

            LoadingUIManager.Instance._OnLoadingStarted -= DisableInteraction;
            LoadingUIManager.Instance._OnLoadingFinished -= EnableInteraction;

            _isInitialized = false;
            _IsInteractionBlocked = null;
            s_Instance = null;
            yield return null;
        }

        /// <summary>
        /// The step is taken in world space, but the clamp compares local Y, so the bounds apply in
        /// the parent's space.
        /// </summary>
        private void MoveDown()
        {
            if (AppManager.Instance._AppModule != AppModule.Ultrasound)
            {
                s_MovableObject.position += _movementStrength * Time.deltaTime * Vector3.down;

                if (s_MovableObject.localPosition.y <= _minModelY)
                {
                    s_MovableObject.localPosition = new Vector3(s_MovableObject.localPosition.x, _minModelY, s_MovableObject.localPosition.z);
                }
            }
            else
            {
                // Ultrasound moves at a quarter of the rate (a strength of 1 gives 0.25 units per
                // second) and shifts the upper bed by the same amount. At the body's minimum
                // height both the body and the bed snap to their own minimum heights.
                s_MovableObject.position += _movementStrength / 4f * Time.deltaTime * Vector3.down;
                UltrasoundManager.Instance.UpperBed.transform.position += _movementStrength / 4f * Time.deltaTime * Vector3.down;

                if (s_MovableObject.localPosition.y <= UltrasoundManager.Instance.BodyMinHeight)
                {
                    s_MovableObject.localPosition = new Vector3(s_MovableObject.localPosition.x, UltrasoundManager.Instance.BodyMinHeight, s_MovableObject.localPosition.z);
                    UltrasoundManager.Instance.UpperBed.transform.localPosition = new Vector3(UltrasoundManager.Instance.UpperBed.transform.localPosition.x, UltrasoundManager.Instance.BedMinHeight, UltrasoundManager.Instance.UpperBed.transform.localPosition.z);
                }
            }
        }

        /// <summary>
        /// Dicom vertical movement clamps _TargetObject's local Y and reports the new local
        /// position through OnTargetParentPan.
        /// </summary>
        private void MoveVolumeDown()
        {
            _TargetObject.position += _movementStrength * Time.deltaTime * Vector3.down;
            if (_TargetObject.localPosition.y <= _minModelY)
            {
                _TargetObject.localPosition = new Vector3(_TargetObject.localPosition.x, _minModelY, _TargetObject.localPosition.z);
            }
            OnTargetParentPan?.Invoke(_TargetObject.localPosition);
        }

        private void MoveUp()
        {
            if (AppManager.Instance._AppModule != AppModule.Ultrasound)
            {
                s_MovableObject.position += _movementStrength * Time.deltaTime * Vector3.up;

                if (s_MovableObject.localPosition.y >= _maxModelY)
                {
                    s_MovableObject.localPosition = new Vector3(s_MovableObject.localPosition.x, _maxModelY, s_MovableObject.localPosition.z);
                }
            }
            else
            {
                s_MovableObject.position += _movementStrength / 4f * Time.deltaTime * Vector3.up;
                UltrasoundManager.Instance.UpperBed.transform.position += _movementStrength / 4f * Time.deltaTime * Vector3.up;

                if (s_MovableObject.localPosition.y >= UltrasoundManager.Instance.BodyMaxHeight)
                {
                    s_MovableObject.localPosition = new Vector3(s_MovableObject.localPosition.x, UltrasoundManager.Instance.BodyMaxHeight, s_MovableObject.localPosition.z);
                    UltrasoundManager.Instance.UpperBed.transform.localPosition = new Vector3(UltrasoundManager.Instance.UpperBed.transform.localPosition.x, UltrasoundManager.Instance.BedMaxHeight, UltrasoundManager.Instance.UpperBed.transform.localPosition.z);
                }
            }
        }

        private void MoveVolumeUp()
        {
            _TargetObject.position += _movementStrength * Time.deltaTime * Vector3.up;
            if (_TargetObject.localPosition.y >= _maxModelY)
            {
                _TargetObject.localPosition = new Vector3(_TargetObject.localPosition.x, _maxModelY, _TargetObject.localPosition.z);
            }
            OnTargetParentPan?.Invoke(_TargetObject.localPosition);
        }

        /// <summary>
        /// Dicom steps scale relative to _StartScale(). With a start scale of (2,2,2), a strength
        /// of 0.5 and a deltaTime of 0.02, each axis shrinks by 0.02 and is clamped to [1,3] under
        /// the default 0.5 and 1.5 multipliers.
        /// </summary>
        private void ScaleDown()
        {
            CheckIfInteractorsAreGrabbingAndForceEndGrab();

            if (AppManager.Instance._AppModule == AppModule.Dicom)
            {
                // Only X is tested to decide whether a step is still possible. Once X reaches its
                // lower bound, the Dicom branch does nothing and OnScaleUpdate is not raised.
                if (s_MovableObject.localScale.x > _StartScale().x * _minModelScale)
                {
                    Vector3 tempScale = _StartScale();
                    tempScale = (-_scaleStrenght * Time.deltaTime * tempScale) + s_MovableObject.localScale;
                    tempScale.x = Mathf.Clamp(tempScale.x, _StartScale().x * _minModelScale, _StartScale().x * _maxModelScale);
                    tempScale.y = Mathf.Clamp(tempScale.y, _StartScale().y * _minModelScale, _StartScale().y * _maxModelScale);
                    tempScale.z = Mathf.Clamp(tempScale.z, _StartScale().z * _minModelScale, _StartScale().z * _maxModelScale);
                    // Ratio of new to old X, taken before the new scale is assigned. Listeners can
                    // use it to rescale dependent values by the same factor.
                    float mod = tempScale.x / s_MovableObject.localScale.x;
                    s_MovableObject.localScale = tempScale;
                    OnScaleUpdate?.Invoke(mod);
                    return;
                }


            }
            else
            {
                // Outside Dicom the step is uniform on all axes. If X falls to the minimum, the
                // whole scale snaps to that value on every axis; for example, 0.51 minus a 0.02
                // step becomes (0.5,0.5,0.5).
                s_MovableObject.localScale -= _scaleStrenght * Time.deltaTime * Vector3.one;
                if (s_MovableObject.localScale.x <= _minModelScale)
                {
                    s_MovableObject.localScale = new Vector3(_minModelScale, _minModelScale, _minModelScale);
                }
            }
        }
        /// <summary>
        /// Mirror of ScaleDown, growing toward the upper bound. The Dicom branch runs only while X
        /// is below _StartScale().x times _maxModelScale.
        /// </summary>
        private void ScaleUp()
        {
            CheckIfInteractorsAreGrabbingAndForceEndGrab();

            if (AppManager.Instance._AppModule == AppModule.Dicom)
            {
                if (s_MovableObject.localScale.x < _StartScale().x * _maxModelScale)
                {
                    Vector3 tempScale = _StartScale();
                    tempScale = (_scaleStrenght * Time.deltaTime * tempScale) + s_MovableObject.localScale;
                    tempScale.x = Mathf.Clamp(tempScale.x, _StartScale().x * _minModelScale, _StartScale().x * _maxModelScale);
                    tempScale.y = Mathf.Clamp(tempScale.y, _StartScale().y * _minModelScale, _StartScale().y * _maxModelScale);
                    tempScale.z = Mathf.Clamp(tempScale.z, _StartScale().z * _minModelScale, _StartScale().z * _maxModelScale);
                    float mod = tempScale.x / s_MovableObject.localScale.x;
                    Tester.PrintString("MOD UP " + mod);
                    s_MovableObject.localScale = tempScale;
                    OnScaleUpdate?.Invoke(mod);
                    return;
                }
            }
            else
            {
                s_MovableObject.localScale += _scaleStrenght * Time.deltaTime * Vector3.one;
                if (s_MovableObject.localScale.x >= _maxModelScale)
                {
                    s_MovableObject.localScale = new Vector3(_maxModelScale, _maxModelScale, _maxModelScale);
                }
            }
        }

        /// <summary>
        /// Outside Ultrasound this pitches about the world X axis. In Ultrasound it uses the
        /// object's local X axis instead. OnRotation fires in both cases.
        /// </summary>
        private void RotateNorth()
        {
            if (AppManager.Instance._AppModule != AppModule.Ultrasound)
            {
                s_MovableObject.Rotate((_rotationStrenght * Time.deltaTime * Vector3.left), Space.World);
            }
            else
            {
                s_MovableObject.Rotate((_rotationStrenght * Time.deltaTime * Vector3.left), Space.Self);
            }
            OnRotation?.Invoke();
        }

        private void RotateSouth()
        {
            if (AppManager.Instance._AppModule != AppModule.Ultrasound)
            {
                s_MovableObject.Rotate((_rotationStrenght * Time.deltaTime * Vector3.right), Space.World);
            }
            else
            {
                s_MovableObject.Rotate((_rotationStrenght * Time.deltaTime * Vector3.right), Space.Self);
            }

            OnRotation?.Invoke();
        }

        /// <summary>
        /// Dicom rolls about the world Z axis, other non-Ultrasound modules yaw about the local Y
        /// axis, and Ultrasound does not rotate. OnRotation is still raised in every case.
        /// </summary>
        private void RotateEast()
        {
            if (AppManager.Instance._AppModule == AppModule.Dicom)
            {
                s_MovableObject.Rotate((_rotationStrenght * Time.deltaTime * Vector3.forward), Space.World);
            }
            else if (AppManager.Instance._AppModule != AppModule.Ultrasound)
            {
                s_MovableObject.Rotate((_rotationStrenght * Time.deltaTime * (-Vector3.up)), Space.Self);
            }

            OnRotation?.Invoke();
        }

        private void RotateWest()
        {
            if (AppManager.Instance._AppModule == AppModule.Dicom)
            {
                s_MovableObject.Rotate((_rotationStrenght * Time.deltaTime * Vector3.back), Space.World);
            }
            else if (AppManager.Instance._AppModule != AppModule.Ultrasound)
            {
                s_MovableObject.Rotate((_rotationStrenght * Time.deltaTime * Vector3.up), Space.Self);
            }

            OnRotation?.Invoke();
        }

        private void RotateUltra()
        {
            s_MovableObject.Rotate((_rotationStrenght * Time.deltaTime * Vector3.left), Space.Self);
        }

        /// <summary>
        /// Runs when the left stick is released. It clears every move/scale flag, then sends the
        /// final position and the final scale in one go, whichever of the two was changing. The
        /// Dicom scale message is sent along with the slice, cutout box and distance-point syncs.
        /// </summary>
        private void OnStopMoveScale(InputAction.CallbackContext context)
        {
            StopMoveScale();
            if (!NetworkManager.Instance.CheckNet(false))
                return;

            Dictionary<string, object> data = new Dictionary<string, object>
            {
                {"Position", s_MovableObject.position},
                {"Order", NetworkManager.IncStateCounter()}
            };

            NetworkManager.OnModeAction?.Invoke((int)ModelTransformRequestsEnum.SendPositionChange, data, null);



            if (!NetworkManager.Instance.CheckNet(false))
            {
                if (_isScalingDown || _isScalingUp)
                    return;
            }
            if (AppManager.Instance._AppModule == AppModule.Dicom)
            {

                float sModifier = DICOMInfoHolder.instance._CurrentScaleModifier;
                float dModifier = DICOMInfoHolder.instance._CurrentDistanceModifier;
                Vector3[] pins = DICOMModuleManager.Instance.DICOMToolsManager.GetTool<Pin>().GetPinsPos().ToArray();
                Vector3[] dists = DICOMModuleManager.Instance.DICOMToolsManager.GetTool<Distance>().GetDistsPos().ToArray();
                float dScale = DICOMModuleManager.Instance.DICOMToolsManager.GetTool<Distance>().GetDistanceScale();
                Tester.Log("SEND SMODIFIER: " + sModifier.ToString());
                data = new Dictionary<string, object>
                {
                    {"Scale", s_MovableObject.localScale},
                    {"SModifier", sModifier},
                    {"DModifier", dModifier},
                    {"PPos", pins},
                    {"DPos", dists},
                    {"DScale", dScale},
                    {"Order", NetworkManager.IncStateCounter()}
                };
                NetworkManager.OnModeAction?.Invoke((int)ModelTransformRequestsEnum.SendScaleChange, data, null);

                TesterLogger.Log("SEND DMOD FOR SCALE: " + dModifier);
                if (DICOMModuleManager.Instance.DICOMCullingToolsManager.SliceVisible)
                    DICOMInfoHolder.instance._SliceHolder.transform.GetChild(0).GetComponent<SlicingPlane>().SlicePlaneNetMoveSync();
                if (DICOMModuleManager.Instance.DICOMCullingToolsManager.BoxVisible)
                    DICOMInfoHolder.instance._CutoffBoxHolder.transform.GetChild(0).GetComponent<CutoutBox>().CutOffPlaneNetMoveSync();
                DICOMModuleManager.Instance.DICOMToolsManager.GetTool<Distance>().SyncNetAllDistancePoints();
            }
            else
            {
                data = new Dictionary<string, object>
                {
                    {"Scale", s_MovableObject.localScale},
                    {"Order", NetworkManager.IncStateCounter()}
                };
                NetworkManager.OnModeAction?.Invoke((int)ModelTransformRequestsEnum.SendScaleChange, data, null);
            }
        }

        /// <summary>
        /// Clears all four move/scale flags. It is used by the stick release, the gesture setters
        /// and the left no-action gesture.
        /// </summary>
        private void StopMoveScale()
        {
            _isMovingDown = false;
            _isMovingUp = false;
            _isScalingDown = false;
            _isScalingUp = false;
        }

        /// <summary>
        /// Clears the rotation flags and raises OnStopRotation, then sends one final rotation
        /// message if the network check passes.
        /// </summary>
        private void OnStopRotate(InputAction.CallbackContext context)
        {

            StopRotate();
            if (!NetworkManager.Instance.CheckNet(false))
                return;

            Dictionary<string, object> data = new Dictionary<string, object>
            {
                {"Rotation", s_MovableObject.rotation},
                {"Order", NetworkManager.IncStateCounter()}
            };

            NetworkManager.OnModeAction?.Invoke((int)ModelTransformRequestsEnum.SendRotationChange, data, null);
        }

        private void StopRotate()
        {
            _isRotating = false;
            _isRotatingNorth = false;
            _isRotatingSouth = false;
            _isRotatingEast = false;
            _isRotatingWest = false;
            OnStopRotation?.Invoke();
        }

        /// <summary>
        /// A horizontal deflection beyond ±0.5 is tested first, so a diagonal push scales rather
        /// than moves. Flags are only raised here and stay set until the stop callback clears them.
        /// </summary>
        private void OnMoveScale(InputAction.CallbackContext context)
        {
            if (context.ReadValue<Vector2>().x < -0.5f)
            {
                _isScalingDown = true;
            }
            else if (context.ReadValue<Vector2>().x > 0.5f)
            {
                _isScalingUp = true;

            }
            else if (context.ReadValue<Vector2>().y < -0.5f)
            {
                _isMovingDown = true;
            }
            else if (context.ReadValue<Vector2>().y > 0.5f)
            {
                _isMovingUp = true;
            }
        }
        /// <summary>
        /// Gesture setters clear the other move/scale flags first, so switching gestures never
        /// leaves two actions active.
        /// </summary>
        private void SetScaleDown()
        {
            StopMoveScale();
            _isScalingDown = true;
        }
        private void SetScaleUp()
        {
            StopMoveScale();
            _isScalingUp = true;
        }
        private void SetMoveDown()
        {
            StopMoveScale();
            _isMovingDown = true;
        }
        private void SetMoveUp()
        {
            StopMoveScale();
            _isMovingUp = true;
        }
        /// <summary>
        /// Vertical deflection is tested before horizontal, so a diagonal push pitches rather than
        /// yaws. _isRotating is set and OnRotation raised on every start, whatever the direction.
        /// </summary>
        private void OnRotate(InputAction.CallbackContext context)
        {
            if (context.ReadValue<Vector2>().y < -0.5f)
            {
                _isRotatingSouth = true;
            }
            else if (context.ReadValue<Vector2>().y > 0.5f)
            {
                _isRotatingNorth = true;
            }
            else if (context.ReadValue<Vector2>().x < -0.5f)
            {
                _isRotatingWest = true;
            }
            else if (context.ReadValue<Vector2>().x > 0.5f)
            {
                _isRotatingEast = true;
            }
            _isRotating = true;
            OnRotation?.Invoke();
        }
        private void RotateUp()
        {
            StopRotate();
            _isRotatingNorth = true;
            _isRotating = true;
        }
        private void RotateDown()
        {
            StopRotate();
            _isRotatingSouth = true;
            _isRotating = true;
        }
        private void RotateLeft()
        {
            StopRotate();
            _isRotatingWest = true;
            _isRotating = true;
        }
        private void RotateRight()
        {
            StopRotate();
            _isRotatingEast = true;
            _isRotating = true;
        }

        /// <summary>
        /// OverTime is shared by all four smoothing coroutines, and each reads it on every
        /// iteration. Starting one therefore changes the duration of any other that is still
        /// running.
        /// </summary>
        private float OverTime = 0f;
        private Vector3 TargetPos = Vector3.zero;
        private Quaternion TargetRot = Quaternion.identity;
        private Vector3 TargetScale = Vector3.zero;
        public Action<Vector3> OnTargetParentPan = null;
        /// <summary>
        /// Moves this component's own transform, not s_MovableObject, linearly from its start
        /// position to TargetPos. An OverTime of 0 skips the loop and snaps straight to the target.
        /// </summary>
        private IEnumerator SmoothMoveObjectEnum()
        {
            float startTime = Time.time;

            Vector3 source = transform.position;

            // In Ultrasound the bed's target sits BedBodyDiff below the body target on Y. In other
            // modules the value is unused.
            Vector3 BedTargetPosition = AppManager.Instance._AppModule == AppModule.Ultrasound ? new Vector3(TargetPos.x, TargetPos.y - UltrasoundManager.Instance.BedBodyDiff, TargetPos.z) : Vector3.zero;

            while (Time.time < startTime + OverTime)
            {
                transform.position = Vector3.Lerp(source, TargetPos, (Time.time - startTime) / OverTime);
                if (AppManager.Instance._AppModule == AppModule.Ultrasound)
                {
                    // The bed lerps from its current position each frame rather than from a fixed
                    // start, so it closes the gap faster than the body. It still ends exactly on
                    // target through the final assignment.
                    UltrasoundManager.Instance.UpperBed.transform.position = Vector3.Lerp(UltrasoundManager.Instance.UpperBed.transform.position, BedTargetPosition, (Time.time - startTime) / OverTime);
                }
                yield return null;
            }

            // Final assignment guarantees the exact target, since the last loop frame stops short
            // of a full interpolation factor of 1.
            transform.position = TargetPos;
            if (AppManager.Instance._AppModule == AppModule.Ultrasound)
            {
                UltrasoundManager.Instance.UpperBed.transform.position = BedTargetPosition;
            }
        }

        /// <summary>
        /// Unlike the move and scale coroutines, this one rotates s_MovableObject rather than this
        /// transform.
        /// </summary>
        private IEnumerator SmoothRotObjectEnum()
        {
            float startTime = Time.time;

            Quaternion source = s_MovableObject.rotation;

            while (Time.time < startTime + OverTime)
            {
                s_MovableObject.rotation = Quaternion.Lerp(source, TargetRot, (Time.time - startTime) / OverTime);

                yield return null;
            }

            s_MovableObject.rotation = TargetRot;
        }

        /// <summary>
        /// Interpolates this transform's local scale from its start value to TargetScale over
        /// OverTime, then sets the exact target.
        /// </summary>
        private IEnumerator SmoothScaleObjectEnum()
        {
            float startTime = Time.time;

            Vector3 source = transform.localScale;

            while (Time.time < startTime + OverTime)
            {
                transform.localScale = Vector3.Lerp(source, TargetScale, (Time.time - startTime) / OverTime);

                yield return null;
            }

            transform.localScale = TargetScale;
        }
        /// <summary>
        /// Interpolates position and rotation together over the same time, then sets both exact
        /// targets.
        /// </summary>
        private IEnumerator SmoothDragDicomObjectEnum()
        {
            float startTime = Time.time;

            Quaternion RotSource = transform.rotation;
            Vector3 PosSource = transform.position;

            while (Time.time < startTime + OverTime)
            {
                transform.position = Vector3.Lerp(PosSource, TargetPos, (Time.time - startTime) / OverTime);
                transform.rotation = Quaternion.Lerp(RotSource, TargetRot, (Time.time - startTime) / OverTime);

                yield return null;
            }

            transform.position = TargetPos;
            transform.rotation = TargetRot;
        }

        /// <summary>
        /// The coroutines are started by name so that StopCoroutine with the same string can stop a
        /// previous run. A new call therefore replaces an unfinished movement of the same kind
        /// instead of letting two compete.
        /// </summary>
        public void SmoothMoveObject(Vector3 target, float overTime)
        {
            TargetPos = target;
            OverTime = overTime;

            StopCoroutine("SmoothMoveObjectEnum");
            StartCoroutine("SmoothMoveObjectEnum");
        }

        public void SmoothRotObject(Quaternion target, float overTime)
        {
            TargetRot = target;
            OverTime = overTime;

            StopCoroutine("SmoothRotObjectEnum");
            StartCoroutine("SmoothRotObjectEnum");
        }
        public void SmoothScaleObject(Vector3 target, float overTime)
        {
            TargetScale = target;
            OverTime = overTime;

            StopCoroutine("SmoothScaleObjectEnum");
            StartCoroutine("SmoothScaleObjectEnum");
        }

        public void SmoothDragDicomObject(Vector3 targetPos, Quaternion targetRot, float overTime)
        {
            TargetPos = targetPos;
            TargetRot = targetRot;
            OverTime = overTime;

            StopCoroutine("SmoothDragDicomObjectEnum");
            StartCoroutine("SmoothDragDicomObjectEnum");
        }
        /// <summary>
        /// Marks every child DistanceMeasurement with parentmove and starts sending the model's
        /// world pose every 0.05 seconds, which is about 20 messages per second, while the grab
        /// lasts.
        /// </summary>
        public void OnDicomGrabbed()
        {
            if (GetComponentsInChildren<DistanceMeasurement>().Length != 0)
            {
                foreach (DistanceMeasurement dm in GetComponentsInChildren<DistanceMeasurement>())
                {
                    dm.parentmove = true;
                }
            }
            DicomGrabbed = true;
            InvokeRepeating("DicomModelNetMoveSync", 0.05f, 0.05f);
        }
        /// <summary>
        /// Stops the periodic sync, then sends one last pose so remote copies end on the release
        /// position. Each measurement records its current position in prevplace before parentmove
        /// is cleared.
        /// </summary>
        public void OnDicomReleased()
        {
            CancelInvoke("DicomModelNetMoveSync");
            DicomGrabbed = false;
            DicomModelNetMoveSync();
            if (GetComponentsInChildren<DistanceMeasurement>().Length != 0)
            {
                foreach (DistanceMeasurement dm in GetComponentsInChildren<DistanceMeasurement>())
                {
                    dm.prevplace = dm.transform.position;
                    dm.parentmove = false;
                }
            }
        }

        /// <summary>
        /// Called by name through InvokeRepeating, so renaming it stops the periodic sync. It sends
        /// this transform's world position and rotation with a fresh order value.
        /// </summary>
        private void DicomModelNetMoveSync()
        {
            Dictionary<string, object> data = new Dictionary<string, object>
            {
                {"DicomPos", transform.position},
                {"DicomRot", transform.rotation},
                {"Order", NetworkManager.IncStateCounter()}
            };

            NetworkManager.OnModeAction?.Invoke((int)DicomModeController.TransformRequestsEnum.SendTransformChange, data, null);
        }

    }
}
