/*
 * Handles tap input for touch: a tap raycasts and toggles the selection of what was hit, a double
 * tap moves focus to the focusable found by the latest tap, and a press updates the pivot through
 * the base class. The raycast runs only on taps, not every frame, so the focus candidate reflects
 * the most recent tap. Empty taps raise OnForceDeselect.
 */
using System;
using System.Collections;
using LanteMex;
using LanteMex.Input;
using LanteMex.Scheduling.Coroutines;
using LanteMex.Tools;
using UnityEngine;
using UnityEngine.InputSystem;

public class Org_MobileInteractorController : Org_InteractorController, IFeature
{
    private RaycastHit _hit;

    private Transform _lastInteractable;
    private Transform _currentInteractable;
    private IFocusable _currentFocusableCandidate;
    /// <summary>
    /// Holds the single focused object, so it can be unfocused before a new one takes focus.
    /// </summary>
    private IFocusable _focusedFocusable;

    private ISelectable _selectable;
    public Action OnForceDeselect;

    public IEnumerator InitializeFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
    {

        SetInput();
        _CanInteract = true;

        yield return null;
    }

    private void SetInput()
    {
        InputManager.SetLeftMouseTapAction(TrySelectDeselect);
        InputManager.SetLeftMouseDoubleTapAction(TryToggleFocus);
        InputManager.SetLeftMousePressDownAction(SetItemsForController);
    }

    private void TryToggleFocus(InputAction.CallbackContext context)
    {
        // A double tap does nothing until a tap has found a focusable object.
        if (_currentFocusableCandidate == null)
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

        // Unfocusing the previous object first keeps at most one object focused.
        if (_focusedFocusable != null)
        {
            _focusedFocusable.ToggleFocus(false);
        }

        _currentFocusableCandidate.ToggleFocus(true);
        _focusedFocusable = _currentFocusableCandidate;
    }

    private void HandleInteraction()
    {
        if (Physics.Raycast(_mainCamera.ScreenPointToRay(InputManager.s_PointerPos), out _hit, 100))
        {
            // On a hit, the cached interfaces are refreshed from the hit object; on a miss, they
            // are all cleared.
            _currentInteractable = _hit.transform;
            TryGetInterfaces();
            _lastInteractable = _currentInteractable;
        }
        else
        {
            ClearInterfaces();
            _currentInteractable = null;
            _lastInteractable = null;
        }
    }

    private void TrySelectDeselect(InputAction.CallbackContext context)
    {
        if (HelperFunctions.IsPointerOverUIElement(HelperFunctions.GetEventSystemRaycastResults(), LayerMask.NameToLayer("UI")))
        {
            return;
        }

        // The raycast runs before the tool-blocker check, so candidates are updated even when
        // selection is then refused.
        HandleInteraction();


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
        // Also true when the hit object has no ISelectable, so tapping any non-selectable object
        // raises forced deselection.
        if(_selectable == null)
        {
           OnForceDeselect?.Invoke();
        }
    }

    private void TryGetInterfaces()
    {
        // Uses Unity's implicit bool on Transform, which treats destroyed objects as missing.
        _selectable = _currentInteractable ? _currentInteractable.GetComponent<ISelectable>() : null;
        _currentFocusableCandidate = _currentInteractable ? _currentInteractable.GetComponent<IFocusable>() : null;
    }

    private void ClearInterfaces()
    {
        _selectable = null;
        _currentFocusableCandidate = null;
    }

    private void HandleSelect(ISelectable selectable)
    {
        selectable.OnSelect();
    }

    private void HandleDeselect(ISelectable selectable)
    {
        selectable.OnDeselect(false);
    }

    public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
    {
        // Only the deselect delegate is cleared; _CanInteract and the input bindings are left as
        // they are.
        OnForceDeselect = null;
        yield return null;
    }
}
