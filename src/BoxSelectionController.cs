using System;
using System.Collections;
using LanteMex.Anatomy;
using LanteMex.Input;
using LanteMex.Scheduling.Coroutines;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Box selection on the player controller: with multi-selection on (Ctrl turns it on), a
/// Ctrl + left-mouse drag selects every shown part whose centre falls inside the dragged screen
/// rectangle. A drag shorter than _minimumBoxSize is a click and is left to the interactor.
/// Switched off (enabled = false) while the DICOM module is open.
/// </summary>
public class BoxSelectionController : MonoBehaviour, IFeature
{
    [SerializeField] private float _minimumBoxSize = 10f;

    private ActionHolder _pressDown;
    private ActionHolder _pressUp;
    private Vector2 _boxStart;
    private bool _isDragging;

    public IEnumerator InitializeFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
    {
        _pressDown = InputManager.SetCtrlAndLeftMousePressDownAction(OnBoxStarted);
        _pressUp = InputManager.SetCtrlAndLeftMousePressUpAction(OnBoxEnded);
        yield return null;
        onComplete?.Invoke();
    }

    public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
    {
        InputManager.RemoveAction(_pressDown);
        InputManager.RemoveAction(_pressUp);
        _isDragging = false;
        yield return null;
        onComplete?.Invoke();
    }

    private void OnBoxStarted(InputAction.CallbackContext context)
    {
        if (!enabled || !SelectionController.s_MultiSelectionEnabled)
            return;
        _boxStart = InputManager.s_PointerPos;
        _isDragging = true;
    }

    private void OnBoxEnded(InputAction.CallbackContext context)
    {
        if (!_isDragging)
            return;
        _isDragging = false;
        if (!enabled || !SelectionController.s_MultiSelectionEnabled)
            return;

        Vector2 boxEnd = InputManager.s_PointerPos;
        Rect box = Rect.MinMaxRect(Mathf.Min(_boxStart.x, boxEnd.x), Mathf.Min(_boxStart.y, boxEnd.y),
            Mathf.Max(_boxStart.x, boxEnd.x), Mathf.Max(_boxStart.y, boxEnd.y));
        if (box.width < _minimumBoxSize && box.height < _minimumBoxSize)
            return;

        Camera sceneCamera = CameraController.s_Instance._CameraRef;
        foreach (PartState part in AnatomyDataManager.Instance._SpawnedParts.Values)
        {
            if (part._PartGameObject == null || !part._PartGameObject.activeInHierarchy)
                continue;
            ISelectable selectable = part._PartGameObject.GetComponent<ISelectable>();
            if (selectable == null || selectable._IsSelected)
                continue;

            Renderer partRenderer = part._PartGameObject.GetComponentInChildren<Renderer>();
            Vector3 centre = partRenderer != null ? partRenderer.bounds.center : part._PartGameObject.transform.position;
            Vector3 onScreen = sceneCamera.WorldToScreenPoint(centre);
            // Behind the camera (z <= 0) is not on screen.
            if (onScreen.z > 0 && box.Contains(onScreen))
            {
                selectable.OnSelect();
            }
        }
    }
}
