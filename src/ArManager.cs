/*
 * Switches the app between the normal camera view and an AR Foundation session, and places the
 * anatomy model on a detected AR plane with a tap. InitializeFeature registers the tap handler and
 * starts on the main camera. ToggleAR(true) hides the model, starts the AR session and plane
 * detection, and points the shared CameraController at the AR camera. The first tap that hits an
 * object tagged ArPlane places and shows the model, then stops plane detection. DestroyFeature
 * turns AR off and drops all event subscribers.
 */
using System;
using System.Collections;
using LanteMex;
using LanteMex.Anatomy;
using LanteMex.Scheduling.Coroutines;
using UnityEngine;
using UnityEngine.XR.ARFoundation;
using LanteMex.Input;
using UnityEngine.InputSystem;

public class ArManager : MonoBehaviour, IFeature
{
    [SerializeField] private ARSession _arSession;
    [SerializeField] private ARPlaneManager _arPlaneManager;
    [SerializeField] private Camera _aRCamera;
    [SerializeField] private Camera _mainCamera;

    /// <summary>
    /// Static, so it is shared by every instance and readable without a reference; ToggleAR and
    /// DestroyFeature are its writers here.
    /// </summary>
    public static bool s_IsArEnabled;
    /// <summary>
    /// Blocks further placement taps once the model is placed; every ToggleAR call clears it, so
    /// each switch allows one new placement.
    /// </summary>
    private bool _modelIsPlaced;
    private RaycastHit _hit;

    public Action OnArEnabled;
    public Action OnArDisabled;

    private void OnTapModelPlacement(InputAction.CallbackContext obj)
    {
        if (_modelIsPlaced) return;

        // Rays come from whichever camera CameraController currently holds, which ToggleAR(true)
        // sets to the AR camera; hits farther than 100 units are ignored.
        if (Physics.Raycast(CameraController.s_Instance._CameraRef.ScreenPointToRay(InputManager.s_PointerPos), out _hit,
                100f))
            if (_hit.transform.CompareTag("ArPlane"))
            {
                AnatomyModuleManager.Instance._ModelHolder.transform.position =
                    _hit.point + new Vector3(0, 0.9f, 0);
                // The camera position is flattened to the model's own height so LookAt turns the
                // model only around the vertical axis toward the viewer.
                Vector3 arCamPos = new Vector3(_aRCamera.transform.position.x,
                                               AnatomyModuleManager.Instance._ModelHolder.transform.position.y,
                                               _aRCamera.transform.position.z);
                AnatomyModuleManager.Instance._ModelHolder.transform.LookAt(arCamPos);
                AnatomyModuleManager.Instance._ModelHolder.SetActive(true);
                AnatomyModuleManager.Instance.ModelTransformInteractionControllerNonVrBase.ResetTargetPosition();
                // Hides the plane visuals already shown and disables the manager so no new planes
                // appear after placement.
                _arPlaneManager.SetTrackablesActive(false);
                _arPlaneManager.enabled = false;
                _modelIsPlaced = true;
            }
    }

    public void ToggleAR(bool value)
    {
        _arSession.enabled = value;
        _aRCamera.enabled = value;
        _mainCamera.enabled = !value;
        s_IsArEnabled = value;
        _arPlaneManager.enabled = value;
        _modelIsPlaced = false;

        // Swapping the MainCamera tag keeps Camera.main resolving to whichever camera is active.
        if (!value)
        {
            CameraController.s_Instance._CameraRef = _mainCamera;
            CameraController.s_Instance.ResetCameraTransform();
            AnatomyModuleManager.Instance.ResetModelHolder(true);
            AnatomyModuleManager.Instance._ModelHolder.SetActive(true);
            _mainCamera.tag = "MainCamera";
            _aRCamera.tag = "Untagged";
            OnArDisabled?.Invoke();
        }
        else
        {
            AnatomyModuleManager.Instance._ModelHolder.SetActive(false);
            CameraController.s_Instance._CameraRef = _aRCamera;
            _arPlaneManager.SetTrackablesActive(true);
            _mainCamera.tag = "Untagged";
            _aRCamera.tag = "MainCamera";
            OnArEnabled?.Invoke();
        }
    }

    public IEnumerator InitializeFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
    {
        InputManager.SetLeftMouseTapAction(OnTapModelPlacement);
        _aRCamera.enabled = false;
        _mainCamera.enabled = true;
        CameraController.s_Instance._CameraRef = _mainCamera;
        yield return null;
    }

    public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
    {
        if (s_IsArEnabled) ToggleAR(false);
        s_IsArEnabled = false;
        _modelIsPlaced = false;
        CameraController.s_Instance._CameraRef = _mainCamera;
        OnArEnabled = null;
        OnArDisabled = null;
        yield return null;
    }
}
