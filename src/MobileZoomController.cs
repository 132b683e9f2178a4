/*
 * Pinch-to-zoom for touch screens. Each frame it compares the distance between two touches with
 * the previous frame's and, past a threshold, sets a zoom velocity along the camera's forward axis
 * and marks zooming active. InitializeFeature must run first, since it loads the strengths, the
 * threshold, the UI layer and the camera, and enables zooming. When the network check passes,
 * every frame past the threshold also sends the current velocity with an order counter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LanteMex;
using LanteMex.Input;
using LanteMex.RTI.Settings;
using UnityEngine;
using LanteMex.Scheduling.Coroutines;

/// <summary>
/// Mobile Zoom Controller inherits from zoom controller
/// </summary>
public class MobileZoomController : ZoomController, IFeature
{
    public static MobileZoomController s_Instance;
    private const float _zoomSpeed = 3f;
    private Vector2 _lastFrameTouchesDifference, _thisFrameTouchesDifference;
    private float _touchesDelta = 0;

    public IEnumerator InitializeFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
    {
        // Get Zoom strength from Settings
        _zoomStrength = RTISettingsManager.s_PlayerControllerSettings._MobilePlayerControllerSettings._ZoomStrength;

        // Get the UI layer
        _uILayer = LayerMask.NameToLayer("UI");

        // Get Zoom Threshold from settings
        _zoomThreshold = RTISettingsManager.s_PlayerControllerSettings._MobilePlayerControllerSettings._ZoomThreshold;

        _cameraRef = CameraController.s_Instance._CameraRef;
        _CanZoom = true;
        yield return null;
    }

    public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
    {
        yield return null;
    }

    #region Start

    /// <summary>
    /// Keeps the first instance as s_Instance; any later one removes only this component, not its
    /// GameObject.
    /// </summary>
    private void Awake()
    {
        if (!s_Instance)
        {
            s_Instance = this;
            return;
        }
        Destroy(this);
    }

    #endregion

    #region Update

    private void Update()
    {
        CheckForZoomInput();
        Zoom();
    }

    /// <summary>
    /// Checks if the conditions meet to zoom
    /// </summary>
    private void CheckForZoomInput()
    {
        if (_CanZoom == false)
        {
            return;
        }

        //Checks if pointer is over UI
        if (HelperFunctions.IsPointerOverUIElement(HelperFunctions.GetEventSystemRaycastResults(), _uILayer) == true)
        {
            return;
        }

        //Quadratic equation for zoom out strength depending on the distance from the object and start camera position
        s_ZoomMultiplier = Mathf.Clamp01(
           4 * (transform.position.z / CameraController.s_Instance._CameraStartPos.z)
                   * (transform.position.z / CameraController.s_Instance._CameraStartPos.z)
                   + _zoomThreshold);

        //Check for zoom if touch is active.
        if (InputManager.s_Touch2._IsPressent == true)
        {
            _thisFrameTouchesDifference = InputManager.s_Touch1._Finger.screenPosition - InputManager.s_Touch2._Finger.screenPosition;
            // Change in touch separation scaled by 0.1, so the 0.8 test below needs the fingers to
            // move apart or together by more than 8 pixels in one frame. Example: 200 to 215
            // pixels gives 1.5, a zoom in; 215 to 210 gives −0.5, which resets.
            _touchesDelta = (_thisFrameTouchesDifference.magnitude - _lastFrameTouchesDifference.magnitude) * 0.1f;
            if (Mathf.Abs(_touchesDelta) > 0.8f)
            {

                // A zero previous separation means no baseline yet. On that frame the delta is the
                // full separation times 0.1, so it normally passes the test, but only the baseline
                // is recorded and no new velocity is set.
                if (_lastFrameTouchesDifference != Vector2.zero)
                {
                    // Four times the square of this object's z over the start z, plus the
                    // threshold, clamped to 0..1. Example with start z −10 and threshold 0.1: at z
                    // −2.5 the ratio is 0.25, giving 4×0.0625+0.1 = 0.35; at z −5 it gives 1.1,
                    // clamped to 1. Zoom slows as z nears zero.
                    s_ZoomMultiplier = Mathf.Clamp01(4 * Mathf.Pow(transform.position.z / CameraController.s_Instance._CameraStartPos.z, 2) + _zoomThreshold);

                    Vector3 zoomDirection = _cameraRef.transform.forward * Mathf.Sign(_touchesDelta);
                    // A positive delta (fingers apart) moves along the camera's forward axis with
                    // the zoom-in strength; a negative one moves against it with the zoom-out
                    // strength.
                    float zoomInOutStrength = _touchesDelta < 0 ? _zoomOutStrength : _zoomInStrength;

                    _currentZoomVelocity = zoomDirection * s_ZoomMultiplier * zoomInOutStrength;

                    _IsZooming = true;
                }

                _lastFrameTouchesDifference = InputManager.s_Touch1._Finger.screenPosition - InputManager.s_Touch2._Finger.screenPosition;

                if (!NetworkManager.Instance.CheckNet())
                    return;
                Dictionary<string, object> parameters = new Dictionary<string, object>();
                parameters.Add("ZoomVelocity", _currentZoomVelocity);
                parameters.Add("Order", NetworkManager.IncStateCounter());
                NetworkManager.OnModeAction?.Invoke(1000, parameters, null);
            }
            else
            {
                // Dropping the baseline means the next frame over the threshold only records it
                // again, so zooming resumes one frame after any slow frame.
                _lastFrameTouchesDifference = Vector2.zero;
                _currentZoomVelocity = Vector3.zero;
                _IsZooming = false;
            }
        }
        else
        {
            _IsZooming = false;
            _lastFrameTouchesDifference = Vector2.zero;
        }
    }
    #endregion
}
