/*
 * A one-finger drag rotates this object around a pivot and a two-finger drag moves it. Both read
 * touches from InputManager each frame and are skipped while a tool blocks input or the pointer is
 * over UI. InitializeFeature loads the strengths, claims the singleton and registers this
 * controller with the manager of the current module. Rotation waits 0.1 s after a touch begins.
 * Both actions send the new transform over the network only every few calls, counted by the
 * netcounter field shared through the base class.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LanteMex;
using LanteMex.Anatomy;
using LanteMex.Input;
using LanteMex.Scheduling.Coroutines;
using LanteMex.Tools;
using UnityEngine;

/// <summary>
/// Model transform interaction controller for mobile. Inherits from Model Transform Non VR Base
/// </summary>
public class ModelTransformInteractionControllerMobile : ModelTransformInteractionControllerNonVrBase, IFeature
{
    #region Private variables

    private Vector2 _lastFrameCombinedTouchPos, _thisFrameCombinedTouchPos;
    private Vector2 _lastFrameTouch1Pos, _thisFrameTouch1Pos;

    private float _rotationStrength;
    private float _moveStrength;

    private readonly float _rotateDelay = 0.1f;

    /// <summary>
    /// True only on frames where a two-finger drag actually moved the object; a still frame or
    /// fewer fingers clears it.
    /// </summary>
    public bool _IsMoving;

    private float _rotateTimer = 0f;

    public static ModelTransformInteractionControllerMobile s_Instance;
    #endregion

    #region Interface Override
    public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
    {
        s_Instance = null;
        yield return null;
    }

    public IEnumerator InitializeFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
    {
        _rotationStrength = LanteMex.RTI.Settings.RTISettingsManager.s_PlayerControllerSettings._MobilePlayerControllerSettings._RotationStrenght;
        _moveStrength = LanteMex.RTI.Settings.RTISettingsManager.s_PlayerControllerSettings._MobilePlayerControllerSettings._MoveStrength;

        // A second instance destroys only its own component and completes at once, leaving the
        // first registration in place.
        if (s_Instance == null)
        {
            s_Instance = this;
        }
        else
        {
            Destroy(this);
            onComplete?.Invoke();
            yield break;
        }

        // Only the Anatomy, Quiz and Examverse modules get this controller assigned; in any other
        // module nothing is registered.
        if (AppManager.Instance._AppModule == AppModule.Anatomy)
        {
            AnatomyModuleManager.Instance.ModelTransformInteractionControllerNonVrBase = this;
        }
        else if (AppManager.Instance._AppModule == AppModule.Quiz)
        {
            QuizModuleManager.Instance.ModelTransformInteractionControllerNonVrBase = this;
        }
        else if (AppManager.Instance._AppModule == AppModule.Examverse)
        {
            AppManager.Instance._ExamverseModuleManager.ModelTransformInteractionControllerNonVrBase = this;
        }
        onComplete?.Invoke();
        yield return null;
    }
    #endregion
    #region Update
    private void Update()
    {
        if (_transformToRotateAround == null)
        {
            _transformToRotateAround = transform;
        }
        // At most one of the two acts in a frame, since rotation needs exactly one touch and
        // movement needs two.
        CheckForMove();
        CheckForRotate();
    }

    /// <summary>
    /// Check for rotation conditions
    /// </summary>
    private void CheckForRotate()
    {
        if (GenericToolsManager.ToolBlocker ||
            HelperFunctions.IsPointerOverUIElement(HelperFunctions.GetEventSystemRaycastResults(), LayerMask.NameToLayer("UI")))
        {
            return;
        }
        if (InputManager.s_Touch1._IsPressent == true && InputManager.s_Touch2._IsPressent == false)
        {
            _thisFrameTouch1Pos = InputManager.s_Touch1._Finger.screenPosition;

            // Zero marks the first frame of a touch, so no rotation happens until there is a
            // previous position to compare with.
            if (_lastFrameTouch1Pos != Vector2.zero)
            {
                Vector2 _touchPositionDifference = _lastFrameTouch1Pos - _thisFrameTouch1Pos;
                // Example: at 60 frames per second about six frames pass before the timer reaches
                // 0.1 s, so short taps never rotate.
                if (_rotateTimer >= _rotateDelay)
                {
                    // The cross of camera forward and world up is a horizontal axis across the
                    // view. Vertical finger motion tips the object around it, while horizontal
                    // motion spins the object around the rotation transform's up axis.
                    Vector3 horizontalAxis = Vector3.Cross(Camera.main.transform.forward, Vector3.up);
                    RotateObject(_touchPositionDifference, horizontalAxis, _transformToRotateAround.up);
                }
            }

            _lastFrameTouch1Pos = InputManager.s_Touch1._Finger.screenPosition;
            _rotateTimer += Time.deltaTime;
        }
        else
        {
            _lastFrameTouch1Pos = Vector2.zero;
            _rotateTimer = 0;
        }
    }

    /// <summary>
    /// Checks for movement conditions
    /// </summary>
    private void CheckForMove()
    {
        if (GenericToolsManager.ToolBlocker ||
            HelperFunctions.IsPointerOverUIElement(HelperFunctions.GetEventSystemRaycastResults(), LayerMask.NameToLayer("UI")))
        {
            return;
        }

        // In the Anatomy module's Diagram mode two-finger movement is off, while one-finger
        // rotation still works.
        if (AppManager.Instance._AppModule == AppModule.Anatomy &&
            AnatomyModuleManager.Instance.ModelMode == ModelModes.Diagram)
        {
            return;
        }
        //Condition to move
        //When 2 fingers is on screen and on zoom is not active
        if (InputManager.s_Touch2._IsPressent == true)
        {
            _thisFrameCombinedTouchPos = (InputManager.s_Touch1._Finger.screenPosition + InputManager.s_Touch2._Finger.screenPosition) / 2f;
            Vector2 touchPositionDifference = _lastFrameCombinedTouchPos - _thisFrameCombinedTouchPos;

            if (touchPositionDifference.magnitude > 0.01f)
            {
                if (_lastFrameCombinedTouchPos != Vector2.zero)
                {
                    _IsMoving = true;
                    // Both components are last minus current; y is negated before MoveObject uses
                    // it as the world vertical offset.
                    MoveObject(new Vector3(touchPositionDifference.x, -touchPositionDifference.y, 0f));
                }
                _lastFrameCombinedTouchPos = (InputManager.s_Touch1._Finger.screenPosition + InputManager.s_Touch2._Finger.screenPosition) / 2f;
            }
            else
            {
                _IsMoving = false;
                _lastFrameCombinedTouchPos = Vector2.zero;
            }
        }
        else
        {
            _IsMoving = false;
            _lastFrameCombinedTouchPos = Vector2.zero;
        }
    }
    #endregion

    #region Helper function   
    /// <summary>
    /// Rotate the parent object around position and horizontal axis - vertical axis
    /// </summary>
    /// <param name="rotationValues"></param>
    /// <param name="horizontalAxis"></param>
    /// <param name="verticalAxis"></param>
    private void RotateObject(Vector3 rotationValues, Vector3 horizontalAxis, Vector3 verticalAxis)
    {

        // Ratio of the window's diagonal to the diagonal of the display's current resolution: 1 in
        // full screen, 0.5 in a window half as wide and half as tall. It scales rotation only when
        // NullTarget is set.
        float resDifference = new Vector2(Screen.width, Screen.height).magnitude / new Vector2(Screen.currentResolution.width, Screen.currentResolution.height).magnitude;
        if (NullTarget)
        {
            transform.RotateAround(positionToRotateAround, verticalAxis, rotationValues.x * _rotationStrength * resDifference * Time.deltaTime);
            transform.RotateAround(positionToRotateAround, horizontalAxis, rotationValues.y * _rotationStrength * resDifference * Time.deltaTime);
        }
        else
        {
            transform.RotateAround(positionToRotateAround, verticalAxis, rotationValues.x * _rotationStrength * Time.deltaTime);
            transform.RotateAround(positionToRotateAround, horizontalAxis, rotationValues.y * _rotationStrength * Time.deltaTime);
        }

        // Sends on every sixth call: the first five only count netcounter from 0 to 5, and the
        // sixth sends and resets it. If CheckNet fails, the counter stays at 5 and the next call
        // tries again. MoveObject uses the same counter with a limit of 2, so mixed calls share
        // one count.
        if (netcounter < 5)
        {
            netcounter++;
            return;
        }

        if (!NetworkManager.Instance.CheckNet())
            return;

        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters.Add("Rotation", this.transform.rotation);
        parameters.Add("rotPosition", this.transform.position);
        parameters.Add("Order", NetworkManager.IncStateCounter());
        NetworkManager.OnModeAction?.Invoke((int)ModelTransformRequestsEnum.SendRotationChange, parameters, null);
        netcounter = 0;
    }

    /// <summary>
    /// Move the parent object
    /// </summary>
    /// <param name="moveValues"></param>
    private void MoveObject(Vector3 moveValues)
    {
        float resDifference = new Vector2(Screen.width, Screen.height).magnitude / new Vector2(Screen.currentResolution.width, Screen.currentResolution.height).magnitude;

        Vector3 cameraForward = Camera.main.transform.forward;

        Vector3 fromCameraToObject = transform.position - Camera.main.transform.position;
        Vector3 perpendicularVector = Vector3.Cross(Vector3.up, fromCameraToObject);
        // Unit horizontal vector at right angles to the line from the camera to the object, so
        // horizontal drags slide the object sideways relative to the view.
        Vector3 horizontalMoveAxis = -(perpendicularVector / perpendicularVector.magnitude);

        Vector3 moveDirection = Vector3.zero;
        moveDirection.x = moveValues.x * horizontalMoveAxis.x;
        moveDirection.z = moveValues.x * horizontalMoveAxis.z;
        // Only the vertical part is scaled by the window-to-display ratio, and then every part is
        // multiplied by half the move strength. Example: a drag of (10, −4) with strength 0.02 and
        // ratio 1 moves 0.1 units sideways and −0.04 vertically.
        moveDirection.y = moveValues.y * resDifference;

        float toUse = (_moveStrength / 2f);
        transform.position += moveDirection * toUse;

        // Sends on every third call, counting the same way as RotateObject but with a limit of 2.
        if (netcounter < 2)
        {
            netcounter++;
            return;
        }

        if (!NetworkManager.Instance.CheckNet())
            return;

        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters.Add("Position", this.transform.position);
        parameters.Add("Order", NetworkManager.IncStateCounter());
        NetworkManager.OnModeAction?.Invoke((int)ModelTransformRequestsEnum.SendPositionChange, parameters, null);
        netcounter = 0;

    }
    #endregion
}
