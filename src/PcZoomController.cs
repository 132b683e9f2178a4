/*
 * Zooms with the mouse wheel. Each wheel event computes a zoom velocity that the base
 * ZoomController applies through Zoom() in every Update. Faster scrolling raises the strength, a
 * distance-based multiplier scales it, and each accepted event also sends the velocity over the
 * network with action code 1000. InitializeFeature reads the strength and threshold settings and
 * the camera before enabling zoom.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LanteMex;
using LanteMex.Input;
using LanteMex.RTI.Settings;
using LanteMex.Scheduling.Coroutines;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Mouse wheel zoom controller
/// </summary>
public class PcZoomController : ZoomController, IFeature<PcZoomController>
{
    #region INIT

    public static PcZoomController s_Instance;

    /// <summary>
    /// Feature for initializing zoom by mouse
    /// </summary>
    /// <returns></returns>
    public IEnumerator InitializeFeature(Action<PcZoomController> actionOnSelf = null, Action onComplete = null, Action onSuccess = null, Action onError = null, object[] parameters = null)
    {
        _zoomStrength = RTISettingsManager.s_PlayerControllerSettings._PcPlayerControllerSettings._ZoomStrength;
        SetInput();
        _uILayer = LayerMask.NameToLayer("UI");
        // The threshold is added inside the distance multiplier computed in OnZoom.
        _zoomThreshold = RTISettingsManager.s_PlayerControllerSettings._PcPlayerControllerSettings._ZoomThreshold;

        // Requires the camera controller to exist at initialization.
        _cameraRef = CameraController.s_Instance._CameraRef;
        _CanZoom = true;
        yield return null;
    }
    /// <summary>
    /// Feature for DEinitializing zoom by mouse
    /// </summary>
    /// <returns></returns>
    public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
    {

        yield return null;
    }

    /// <summary>
    /// Set input!
    /// </summary>
    private void SetInput()
    {
        InputManager.SetMouseWheelAxisAction(OnZoom);
        
    }
    #endregion


    private void Awake()
    {
        if (!s_Instance)
        {
            s_Instance = this;
        }
        else
        {
            Destroy(this);
            return;
        }
    }

    public float _TempSensitivity = 1f;

    void Update()
    {
        Zoom();
    }

    private void OnZoom(InputAction.CallbackContext context)
    {
        if (!_CanZoom)
        {
            return;
        }

        if (HelperFunctions.IsPointerOverUIElement(HelperFunctions.GetEventSystemRaycastResults(), _uILayer))
        {
            return;
        }

        float scrollValue = context.ReadValue<Vector2>().y;

        // Wheel events with a zero vertical value are ignored.
        if (Mathf.Approximately(scrollValue, 0))
        {
            return;
        }

        float timeDelta = Time.time - _lastScrollTime;
        _lastScrollTime = Time.time;

        // Quicker notches raise the factor, clamped to 1..10. For a positive _scrollSensitivity,
        // two events with the same Time.time divide by zero, and the result clamps to 10.
        float sensitivityFactor = Mathf.Clamp(_scrollSensitivity / timeDelta, 1f, 10f);

        // The multiplier is 4(z/startZ)^2 + threshold, clamped to 0..1, using this object's z. At
        // half the start z this is 4 * 0.25 = 1 plus the threshold, which clamps to 1; at a
        // quarter it is 0.25 plus the threshold.
        s_ZoomMultiplier = Mathf.Clamp01(4 * Mathf.Pow(transform.position.z / CameraController.s_Instance._CameraStartPos.z, 2) + _zoomThreshold);

        // Scrolling down moves back toward the camera's start position; scrolling up moves along
        // the camera's forward direction.
        Vector3 zoomDirection = scrollValue < 0 ? (CameraController.s_Instance._CameraStartPos - _cameraRef.transform.position).normalized : _cameraRef.transform.forward;
        float currentZoomStrength = scrollValue < 0 ? _zoomOutStrength : _zoomInStrength;

        currentZoomStrength *= sensitivityFactor;

        Vector3 currentZoomVelocity = zoomDirection * Mathf.Abs(scrollValue) * s_ZoomMultiplier * currentZoomStrength;
        // The velocity is stored before the network check, so local zoom works offline and only
        // the send is skipped.
        _currentZoomVelocity = currentZoomVelocity;
        _IsZooming = true;
        

        if (!NetworkManager.Instance.CheckNet(false))
        {
            return;
        }
        Dictionary<string, object> data = new Dictionary<string, object>()
        {
            {"ZoomVelocity", _currentZoomVelocity },
            {"Order", NetworkManager.IncStateCounter()}
        };
        NetworkManager.OnModeAction?.Invoke(1000, data, null);
    }
}
