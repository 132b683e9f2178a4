/*
 * Drives mouse-pointer interaction with world objects and a hover tooltip. Each frame, Update
 * toggles cursor confinement on Escape, then stops early if the pointer is over UI. Otherwise
 * CheckHover updates the tooltip and HandleInteraction raycasts on the Default layer, caches the
 * hit transform's interface components and starts or ends hover. Input callbacks registered in
 * InitializeFeature use that cache: a tap toggles selection, and a press-down notifies a pivot.
 * InitializeFeature must run before any interaction or tooltip works, and DestroyFeature turns
 * both off and removes the label objects.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using Igloo.Common;
using System;
using System.Collections;
using LanteMex;
using LanteMex.Input;
using Newtonsoft.Json;
using System.Collections.Generic;
using LanteMex.Anatomy;
using UnityEngine.UI;
using LanteMex.Scheduling.Coroutines;
using LanteMex.Tools;

public class IglooControllerDependencies
{
    public Func<bool> ConditionToBlockSelection;
    public Action OnForceDeselect;
}

public class IglooController : Singleton<IglooController>, IFeatureWithDependencies<IglooControllerDependencies>
{
    #region VARIABLES

    //Interaction:
    public static bool _CanInteract = false;

    //Cursor lock state:
    private bool _cursorConfined = false;

    //Interactables:
    private Transform _lastInteractable;
    /// <summary>
    /// Previous and current frame's hit transforms; TryGetInterfaces reads hover components from
    /// both so TryHover can detect a change of target.
    /// </summary>
    private Transform _currentInteractable;

    //Grab:
    public static bool _isGrabbing;

    //Interface availability flags:
    private bool _isHittingThisFrame;

    //IHoverable:
    private IHoverable _currentHoverable;
    private IHoverable _lastHoverable;

    //IFocus:
    private IFocusable _currentFocusableCandidate;
    private IFocusable _focusedFocusable;

    //ISelectable:
    private ISelectable _selectable;

    //IGrabbable:
    private IGrabbable _grabbable;
    private IGrabbable _lastGrabbable;

    //Dependencies:
    private IglooControllerDependencies _iglooControllerDependencies;

    //Events:
    public Func<bool> ConditionToBlockSelection;
    /// <summary>
    /// Copied from the dependencies object in InitializeFeature and set to null in DestroyFeature;
    /// OnForceDeselect fires when a tap finds no selectable under the pointer.
    /// </summary>
    public Action OnForceDeselect;

    #endregion

    #region PREFABS

    [SerializeField] GameObject _LabelCanvasPrefab;
    [SerializeField] GameObject _LabelPrefab;

    /// <summary>
    /// Runtime instances made by CreateLabelAndAssignOnCanvas; while _labelInScene is null,
    /// CheckHover does nothing.
    /// </summary>
    GameObject _labelCanvasInScene;
    GameObject _labelInScene;
    LabelPanel _labelPanel;

    #endregion

    #region GENERAL

    protected override void AwakeInternal()
    {
        base.AwakeInternal();

        //Lock cursor to screen:
        Cursor.lockState = CursorLockMode.Confined;
        _cursorConfined = true;
    }

    #endregion

    #region FEATURE

    /// <summary>
    /// The dependencies argument is dereferenced, so it must not be null. Input is registered
    /// before _CanInteract is set, and the label is created last.
    /// </summary>
    public IEnumerator InitializeFeature(IglooControllerDependencies dependencies, Action onComplete = null, Action onSuccess = null, Action onError = null)
    {
        //Input:
        SetInput();
        _CanInteract = true;

        //Dependencies:
        ConditionToBlockSelection = dependencies.ConditionToBlockSelection;
        OnForceDeselect = dependencies.OnForceDeselect;


        //Tootips verison 4:

        CreateLabelAndAssignOnCanvas();

        yield return null;
    }

    /// <summary>
    /// The input actions from SetInput stay registered, but both handlers return early once
    /// _CanInteract is false.
    /// </summary>
    public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
    {
        //Interaction:
        _CanInteract = false;

        //Dependencies:
        ConditionToBlockSelection = null;
        OnForceDeselect = null;

        //Tootips verison 4:

        DestroyLabel();

        yield return null;
    }

    private void SetInput()
    {
        InputManager.SetLeftMouseTapAction(TrySelectDeselect);
        InputManager.SetLeftMousePressDownAction(SetItemsForController);
    }

    #endregion

    #region UPDATE

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // Example: with _cursorConfined true, Escape sets CursorLockMode.None and clears the
            // flag, and the next Escape restores Confined.
            Cursor.lockState = _cursorConfined ? CursorLockMode.None : CursorLockMode.Confined;
            _cursorConfined = !_cursorConfined;
        }

        // Over UI, any active hover is ended and the cached interfaces are cleared. Returning here
        // skips both raycasts, so objects behind the UI are never hovered or selected.
        if (HelperFunctions.IsPointerOverUIElement(
            HelperFunctions.GetEventSystemRaycastResults(), LayerMask.NameToLayer("UI")))
        {
            if (_currentHoverable != null && _currentHoverable._IsHovered)
            {
                HandleHoverEnd(_currentHoverable);
            }
            ClearInterfaces();
            return;
        }

        //Tootips version 4:

        CheckHover();

        // CheckHover and HandleInteraction each cast their own ray rather than sharing one result.
        HandleInteraction();
    }

    private void HandleInteraction()
    {
        if (!_CanInteract)
        {
            return;
        }

        PlayerPointer playerPointer = PlayerPointer.instance;

        RaycastHit hit = default;
        if (playerPointer.CastRay(LayerMask.GetMask(new[] { "Default" }), ref hit))
        {
            _isHittingThisFrame = true;

            _currentInteractable = hit.transform;

            // TryGetInterfaces rebuilds _lastHoverable from _lastInteractable before TryHover
            // compares it with the current one. _lastInteractable is updated only afterwards,
            // ready for the next frame.
            TryGetInterfaces();
            TryHover();


            _lastInteractable = _currentInteractable;
        }
        else
        {
            _isHittingThisFrame = false;
            // Shifting the current hoverable into _lastHoverable lets TryHover end its hover,
            // because _isHittingThisFrame is now false.
            _lastHoverable = _currentHoverable;
            _currentHoverable = null;
            TryHover();

            ClearInterfaces();

            // Resetting both transforms means the next hit starts with no previous hoverable, so
            // nothing stale gets a hover-end.
            _currentInteractable = null;
            _lastInteractable = null;
        }
    }


    #endregion

    #region HANDLERS

    /// <summary>
    /// Trace: hit A with nothing before calls HandleHover(A). Then hit B calls HandleHover(B) and
    /// HandleHoverEnd(A). Hitting B again does neither, because B is already hovered and equals the
    /// last hoverable.
    /// </summary>
    private void TryHover()
    {
        if (_currentHoverable != null && !_currentHoverable._IsHovered)
        {
            HandleHover(_currentHoverable);
        }

        if (_lastHoverable != null)
        {
            // If the last hoverable is not the same as the current one and we still hit a hoverable this frame (better gaze system solution)
            if (_lastHoverable != _currentHoverable || !_isHittingThisFrame)
            {
                HandleHoverEnd(_lastHoverable);
            }
        }
    }

    /// <summary>
    /// A tap flips the cached selectable's state via its _IsSelected flag. It is ignored while
    /// grabbing, before InitializeFeature, over UI, or while GenericToolsManager.ToolBlocker is
    /// set.
    /// </summary>
    private void TrySelectDeselect(InputAction.CallbackContext context)
    {
        if (_isGrabbing || !_CanInteract || HelperFunctions.IsPointerOverUIElement(
            HelperFunctions.GetEventSystemRaycastResults(), LayerMask.NameToLayer("UI")))
        {
            return;
        }


        if (!GenericToolsManager.ToolBlocker)
        {
            if (_selectable != null)
            {
                if (_selectable._IsSelected == false)
                {
                    HandleSelect(_selectable);
                }
                else if (_selectable._IsSelected == true)
                {
                    HandleDeselect(_selectable);
                }
            }

            // Only a tap with no selectable cached from the last raycast triggers the forced
            // deselect; toggling above never clears _selectable.
            if (_selectable == null)
            {
                OnForceDeselect?.Invoke();
            }
        }
    }

    #endregion

    #region TRY GET INTERFACES

    /// <summary>
    /// GetComponent looks only at the hit transform's own GameObject, not its parents or children.
    /// The Transform bool test treats destroyed objects as null.
    /// </summary>
    private void TryGetInterfaces()
    {
        _currentHoverable = _currentInteractable ? _currentInteractable.GetComponent<IHoverable>() : null;
        _lastHoverable = _lastInteractable ? _lastInteractable.GetComponent<IHoverable>() : null;
        _selectable = _currentInteractable ? _currentInteractable.GetComponent<ISelectable>() : null;
        _grabbable = _currentInteractable ? _currentInteractable.GetComponent<IGrabbable>() : null;
        _currentFocusableCandidate = _currentInteractable ? _currentInteractable.GetComponent<IFocusable>() : null;
    }

    /// <summary>
    /// The interactable transforms are left untouched, so HandleInteraction can still compare
    /// against _lastInteractable.
    /// </summary>
    private void ClearInterfaces()
    {
        _currentHoverable = null;
        _lastHoverable = null;
        _selectable = null;
        _grabbable = null;
        _currentFocusableCandidate = null;
    }

    #endregion

    #region HANDLE ACTIONS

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
    /// Press-down casts a fresh ray instead of using the cache. A hit with an ISelectable gets
    /// NotifyPivot(true), and a hit without one does nothing. A miss tells the manager of the
    /// active module, and any module other than these three gets no call.
    /// </summary>
    public void SetItemsForController(InputAction.CallbackContext context)
    {
        if (!_CanInteract)
        {
            return;
        }

        PlayerPointer playerPointer = PlayerPointer.instance;

        RaycastHit hit = default;
        if (playerPointer.CastRay(LayerMask.GetMask(new[] { "Default" }), ref hit))
        {
            hit.transform.GetComponent<ISelectable>()?.NotifyPivot(true);
        }
        else
        {
            if (AppManager.Instance._AppModule == AppModule.Anatomy)
            {
                AnatomyModuleManager.Instance.NotifyPivotControllerOnEmptySelection();
            }
            else if (AppManager.Instance._AppModule == AppModule.Quiz)
            {
                QuizModuleManager.Instance.NotifyPivotControllerOnEmptySelection();
            }
            else if (AppManager.Instance._AppModule == AppModule.Examverse)
            {
                AppManager.Instance._ExamverseModuleManager.NotifyPivotControllerOnEmptySelection();
            }
        }
    }

    #endregion

    #region TOOLTIPS VERSION 4


    //Create screen space canvas & label
    public void CreateLabelAndAssignOnCanvas()
    {
        // Label canvas
        _labelCanvasInScene = GameObject.Instantiate(_LabelCanvasPrefab, //Canvas prefab
            IglooManager.instance.PlayerManager.m_Camera.transform); //Camera holder

        // Label panel
        _labelInScene = GameObject.Instantiate(_LabelPrefab, //Label panel prefab
            _labelCanvasInScene.transform); //Canvas holder

        // Set label panel as first child
        _labelInScene.transform.SetAsFirstSibling();

        //Label panel reference
        _labelPanel = _labelInScene.GetComponent<LabelPanel>();
        // Adds the panel to the theme manager's "Anatomy" panel collection, then applies the
        // current theme straight away.
        ThemeManager.Instance._ModulePanelsReferencies["Anatomy"].Add(_labelPanel);

        _labelPanel.IntializeUITheme(ThemeManager.Instance._CurrentTheme);
    }

    //Destroy screen space canvas & label
    public void DestroyLabel()
    {
        // Unity's Destroy is deferred, but the fields are set to null at once so CheckHover stops
        // touching the label in the same frame.
        Destroy(_labelInScene);
        _labelInScene = null;
        _labelPanel = null;

        Destroy(_labelCanvasInScene);
        _labelCanvasInScene = null;
    }

    // Check hover and set label text to bone part's name
    void CheckHover()
    {
        if (_labelInScene == null)
        {
            return;
        }

        PlayerPointer playerPointer = PlayerPointer.instance;

        // Hoverable transforms get the tooltip. Non-hoverable hits and misses hide it, and
        // SetPanelActive is called only when _IsActive would change.
        if (playerPointer.CastRayForDefaultLayer(out var hit))
        {
            IHoverable hoverable = hit.transform.GetComponent<IHoverable>();

            if (hoverable != null)
            {
                // Hide toltip for pivot
                if (hit.transform.name.StartsWith("LN"))
                {
                    // Hoverables whose transform name starts with "LN" show no tooltip, and the
                    // method returns before any text is set.
                    if (_labelPanel._IsActive == true)
                    {
                        _labelPanel.SetPanelActive(false);
                    }

                    return;
                }
                else
                {
                    // Show tooltip only if panel is closed
                    if (_labelPanel._IsActive == false)
                    {
                        _labelPanel.SetPanelActive(true);
                    }
                }

                //Bone
                if (hit.transform.GetComponent<BonePartSelectableOnlyDemo>() != null)
                {
                    // If a transform has both components, this bone text is set first and then
                    // overwritten by the BonemapSelect branch below.
                    _labelInScene.GetComponentInChildren<Text>().text =
                        Languages.LanguagesController.Instance.ReturnTranslationofId(
                        hit.transform.GetComponent<BonePartSelectableOnlyDemo>()._Id);
                }

                //Muscle
                if (hit.transform.GetComponent<BonemapSelect>() != null)
                {
                    //Disable for lymph nodes
                    if (hit.transform.gameObject.GetComponent<BonemapSelect>()._SubfeatureId.StartsWith("LN"))
                    {
                        // A BonemapSelect whose _SubfeatureId starts with "LN" hides the panel
                        // that was just activated above, so it never shows for that frame.
                        if (_labelPanel._IsActive == true)
                        {
                            _labelPanel.SetPanelActive(false);
                        }

                        return;
                    }

                    _labelInScene.GetComponentInChildren<Text>().text =
                        Languages.LanguagesController.Instance.ReturnTranslationofId(
                        Org_InteractorController.s_MouseRayHit.transform.gameObject.GetComponent<BonemapSelect>()._Id);
                }
            }
            else
            {
                // Hide tooltip only if panel is opened
                if (_labelPanel._IsActive == true)
                {
                    _labelPanel.SetPanelActive(false);
                }
            }

        }
        else
        {
            // Hide tooltip only if panel is opened
            if (_labelPanel._IsActive == true)
            {
                _labelPanel.SetPanelActive(false);
            }
        }
    }


    #endregion
}
