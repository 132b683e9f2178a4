/*
 * Tracks and acts on the object under the mouse. Update raycasts every frame to keep hover state
 * and the cached interfaces current, a tap toggles selection, a double tap moves focus, and a left
 * press updates the pivot through the base class. While the pointer is over UI, hover ends and the
 * cached interfaces are cleared, so clicks do not reach the scene. The static _isGrabbing flag is
 * read by the model transform controller, which cancels drags while it is true.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LanteMex;
using LanteMex.Anatomy;
using LanteMex.Input;
using LanteMex.Scheduling.Coroutines;
using LanteMex.Tools;
using LanteMex.UI;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Mouse interactor for NonVr Controller. Handle Infomation and Selection
/// </summary>
public class Org_MouseInteractorController : Org_InteractorController, IFeature<Org_MouseInteractorController>
{
    private Transform _lastInteractable;
    private Transform _currentInteractable;

    /// <summary>
    /// Static so the model transform controller can read it. HandleGrab sets it and HandleGrabEnd
    /// clears it.
    /// </summary>
    public static bool _isGrabbing = false;
    /// <summary>
    /// Lets TryHover end the hover on a frame where the ray hits nothing.
    /// </summary>
    private bool _isHittingThisFrame;
    private IHoverable _currentHoverable;
    private IHoverable _lastHoverable;
    private IFocusable _currentFocusableCandidate;
    private IFocusable _focusedFocusable;

    private ISelectable _selectable;
    private IGrabbable _grabbable;
    private IGrabbable _lastGrabbable;

    public Func<bool> ConditionToBlockSelection;
    public Action OnForceDeselect;

    /// <summary>
    /// Feature for initializing interactions by mouse
    /// </summary>
    /// <returns></returns>
    public IEnumerator InitializeFeature(Action<Org_MouseInteractorController> actionOnSelf = null, Action onComplete = null, Action onSuccess = null, Action onError = null, object[] parameters = null)
    {
        SetInput();
        _CanInteract = true;

        actionOnSelf?.Invoke(this);

        yield return null;
    }

    private void SetInput()
    {
        InputManager.SetLeftMouseTapAction(TrySelectDeselect);
        InputManager.SetLeftMouseDoubleTapAction(TryToggleFocus);
        InputManager.SetLeftMousePressDownAction(SetItemsForController);
    }

    private void Update()
    {
        if (HelperFunctions.IsPointerOverUIElement(HelperFunctions.GetEventSystemRaycastResults(), LayerMask.NameToLayer("UI")))
        {
            // Hover is ended before the interfaces are cleared; otherwise the reference would be
            // lost and the object would stay highlighted.
            if (_currentHoverable != null && _currentHoverable._IsHovered)
            {
                HandleHoverEnd(_currentHoverable);
            }
            ClearInterfaces();
            return;
        }
        HandleInteraction();
    }

    private void TryToggleFocus(InputAction.CallbackContext context)
    {
        if (_currentFocusableCandidate == null)
        {
            return;
        }

        if (!_CanInteract)
        {
            return;
        }

        if (GenericToolsManager.ToolBlocker)
        {
            return;
        }

        if (HelperFunctions.IsPointerOverUIElement(HelperFunctions.GetEventSystemRaycastResults(), LayerMask.NameToLayer("UI")))
        {
            return;
        }


        if (_focusedFocusable != null)
        {
            _focusedFocusable.ToggleFocus(false);
        }

        // Focus moves to the object currently under the cursor, because the candidate is refreshed
        // every frame.
        _currentFocusableCandidate.ToggleFocus(true);
        _focusedFocusable = _currentFocusableCandidate;
    }

    private void HandleInteraction()
    {
        if (!_CanInteract)
        {
            return;
        }

        // Also stores the hit in the shared static s_MouseRayHit, which SetItemsForController
        // overwrites on press.
        if (Physics.Raycast(_mainCamera.ScreenPointToRay(InputManager.s_PointerPos), out s_MouseRayHit, 100))
        {
            _isHittingThisFrame = true;
            _currentInteractable = s_MouseRayHit.transform;
            // TryGetInterfaces reads _lastHoverable from the previous frame's transform, so
            // _lastInteractable must be updated only after it runs.
            TryGetInterfaces();
            TryHover();

            _lastInteractable = _currentInteractable;
        }
        else
        {
            _isHittingThisFrame = false;
            // On a miss, the current hoverable becomes the last one so TryHover can end its hover.
            // Example: A is hovered, then the ray misses, so _lastHoverable = A, and since nothing
            // was hit this frame, A's hover ends before the interfaces are cleared.
            _lastHoverable = _currentHoverable;
            TryHover();
            ClearInterfaces();
            _currentInteractable = null;
            _lastInteractable = null;
        }
    }

    private void TryHover()
    {
        // Moving from A to B starts hover on B and ends it on A. Staying on A does nothing,
        // because A is already hovered and matches the last hoverable.
        if (_currentHoverable != null && !_currentHoverable._IsHovered)
        {
            HandleHover(_currentHoverable);
        }

        if (_lastHoverable != null)
        {
            if (_lastHoverable != _currentHoverable || !_isHittingThisFrame)
            {
                HandleHoverEnd(_lastHoverable);
            }
        }
    }

    /// <summary>
    /// Grab object.
    /// </summary>
    /// <param name="context"></param>
    private void TryGrab(InputAction.CallbackContext context)
    {
        if (GenericToolsManager.ToolBlocker)
        {
            return;
        }

        if (!_CanInteract)
        {
            return;
        }

        if (!_isGrabbing && _grabbable != null && !_grabbable._IsGrabed)
        {
            HandleGrab(_grabbable);
            _lastGrabbable = _grabbable;

            if (_selectable != null && !_selectable._IsSelected)
            {
                HandleSelect(_selectable);
            }
        }
    }

    private void TryGrabEnd(InputAction.CallbackContext context = default)
    {
        if (_isGrabbing)
        {
            HandleGrabEnd(_lastGrabbable);
        }
    }

    private void TrySelectDeselect(InputAction.CallbackContext context)
    {
        if (_isGrabbing)
        {
            return;
        }

        if (!_CanInteract)
        {
            return;
        }

        if (HelperFunctions.IsPointerOverUIElement(HelperFunctions.GetEventSystemRaycastResults(), LayerMask.NameToLayer("UI")))
        {
            return;
        }

        if (GenericToolsManager.ToolBlocker)
        {
            return;
        }

        if (_selectable != null && !_selectable._IsSelected)
        {
            HandleSelect(_selectable);
        }
        else if (_selectable != null && _selectable._IsSelected)
        {
            HandleDeselect(_selectable);
        }

        // Also true when the hit object has no ISelectable, so clicking empty space or a
        // non-selectable object raises forced deselection.
        if (_selectable == null)
        {
            OnForceDeselect?.Invoke();
        }
    }

    private void TryGetInterfaces()
    {
        _currentHoverable = _currentInteractable ? _currentInteractable.GetComponent<IHoverable>() : null;
        // Comes from the previous frame's hit, which TryHover compares with the current one.
        _lastHoverable = _lastInteractable ? _lastInteractable.GetComponent<IHoverable>() : null;

        _selectable = _currentInteractable ? _currentInteractable.GetComponent<ISelectable>() : null;
        _grabbable = _currentInteractable ? _currentInteractable.GetComponent<IGrabbable>() : null;
        _currentFocusableCandidate = _currentInteractable ? _currentInteractable.GetComponent<IFocusable>() : null;
    }

    private void ClearInterfaces()
    {
        _currentHoverable = null;
        _lastHoverable = null;

        _selectable = null;
        _grabbable = null;
        _currentFocusableCandidate = null;
    }

    private void HandleGrab(IGrabbable grabbable)
    {
        _isGrabbing = true;
        Debug.LogError("Mouse GRAB NOT IMPLEMENTED");
    }

    private void HandleGrabEnd(IGrabbable grabbable)
    {
        _isGrabbing = false;
        grabbable.OnGrabRelease();
    }

    private void HandleSelect(ISelectable selectable)
    {
        selectable.OnSelect();
    }

    private void HandleDeselect(ISelectable selectable)
    {
        selectable.OnDeselect(false);
    }

    private void HandleHover(IHoverable hoverable)
    {
        hoverable.OnHover(false);
    }

    private void HandleHoverEnd(IHoverable hoverable)
    {
        hoverable.OnHoverEnd();
    }

    /// <summary>
    /// Feature for DEInitializing interactions by mouse
    /// </summary>
    /// <returns></returns>
    public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
    {
        // Only the delegates are cleared; _CanInteract and the input bindings are left as they
        // are.
        ConditionToBlockSelection = null;
        OnForceDeselect = null;
        yield return null;
    }
}
