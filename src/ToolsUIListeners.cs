/*
 * Wires the tool panel's buttons, toggles, color sliders and pin-spawning area to a tool manager
 * and to the shared visual managers. InitializeFeature runs each Setup method once, then hands the
 * manager two getters for the spawn rect and the color picker. Every hookup follows one pattern:
 * add an onClick or onValueChanged listener, then reuse or add an EventTrigger whose pointer-enter
 * and pointer-exit handlers drive the hover visuals. Each Setup method does nothing when its
 * inspector reference is null. The hover and selection state lives in UIButtonVisualsManager, and
 * the active-mode state lives in ToolsManager.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using LanteMex.Tools;
using UnityEngine.XR;
using UnityEngine.XR.ARFoundation;
using LanteMex.Scheduling.Coroutines;



/// <summary>
/// Scene singleton, exposed through the static instance and set up by the feature loader through
/// IFeature's initialize and destroy coroutines.
/// </summary>
public class ToolsUIListeners : MonoBehaviour, IFeature
{
    
    /// <summary>
    /// Set by the first ToolsUIListeners to run Awake; later copies remove themselves.
    /// </summary>
    public static ToolsUIListeners instance;

    [Header("UI Windows\n")]
    public GameObject _ToolsButtonsUIWindow;
    /// <summary>
    /// Shown and hidden together with the remove-pins toggle's state.
    /// </summary>
    public GameObject _RemovingPinsPanel;
    /// <summary>
    /// Target of pointer-down pin placement; ToolsManager also reads it through
    /// GetPinProjectionRect.
    /// </summary>
    public GameObject RectToSpawnPins;
    /// <summary>
    /// Must carry a ColorPicker component, which SetupColorPicker and GetColorPicker both fetch
    /// from it.
    /// </summary>
    public GameObject _ColorPicker;


    [Header("\nButtons\n")]
    public GameObject _OpenToolsButton;
    public GameObject _CloseToolsButton;

    public GameObject _ActivatePinsModeButton;
    public GameObject _ActivateDrawModeButton;
    public GameObject _ActivateDistanceModeButton;
    public GameObject _ActivateScreenshotModeButton;

    public GameObject _ToggleColorPicker;
    public GameObject _ToggleRemovePins;

    public GameObject _ResetPins;
    public GameObject _ResetDraw;
    public GameObject _ResetDistance;

    public GameObject _ResetAllToolsButton;

    /// <summary>
    /// Copied onto both toggles as their navigation setting; it is never assigned here, so they get
    /// the struct's default value.
    /// </summary>
    UnityEngine.UI.Navigation _customNav;
    /// <summary>
    /// Receives mode changes, resets, color updates and pointer data from every listener in this
    /// class.
    /// </summary>
    ToolsManagerTester ToolsManager;

    [Header("\nMiscellaneous\n")]
    public Color _SelectionColor = new Color(55.0f, 180.0f, 255.0f);

    void Awake()
    {
        // Whichever instance reaches Awake first keeps the slot, so the order in which scene
        // objects wake decides the survivor.
        if(instance == null)
        {
            instance = this;
        }
        else if(instance != this)
        {
            // Destroy(this) removes only this component; its GameObject and the UI it references
            // stay in the scene.
            Destroy(this);
        }
    }
#region TOOLSMODES
    //! Button to open the extern UI window for the Tools
    private void SetupOpenToolModesButton()
    {
        // Needs both the window and the button; if either is null, the open button gets no
        // listeners at all.
        if(_ToolsButtonsUIWindow != null && _OpenToolsButton != null)
        {
            //! Listener to the button for the actual function
            
            _OpenToolsButton.GetComponent<Button>().onClick.AddListener(() => {
                // Swaps in the tool window, marks the open button as the selected main mode,
                // resets tools to neutral, and clears hover on every tool sub-button, so no
                // earlier mode stays armed or highlighted.
                UIWindowManager.instance.SwapWindows(_ToolsButtonsUIWindow);
                UIButtonVisualsManager.instance.SelectModeButton(_OpenToolsButton);
                ToolsManager.ToggleToolMode(ToolMode.NeutralMode);
                UIButtonVisualsManager.instance.ExitHoverAllSubModeButtons(SubModeButtons.MainMode.Tools);
            });

            //! Event Trigger for the visual effect on hover
            if(_OpenToolsButton.TryGetComponent(out EventTrigger evTriggerOpenToolModesMenu))
            {
                // TryGetComponent reuses an existing EventTrigger so a button never carries two;
                // the else branch adds one and registers the same two handlers.
                evTriggerOpenToolModesMenu.AddPointerEventTrigger(EventTriggerType.PointerEnter, () => {
                    UIButtonVisualsManager.instance.HoverButton(_OpenToolsButton);
                });       
                evTriggerOpenToolModesMenu.AddPointerEventTrigger(EventTriggerType.PointerExit, () => {
                    UIButtonVisualsManager.instance.ExitHoverButton(_OpenToolsButton);
                });
            }
            else
            {
                _OpenToolsButton.AddComponent<EventTrigger>().AddPointerEventTrigger(EventTriggerType.PointerEnter, () => {
                    UIButtonVisualsManager.instance.HoverButton(_OpenToolsButton);
                });       
                // GetComponent here returns the EventTrigger that AddComponent created on the line
                // above.
                _OpenToolsButton.GetComponent<EventTrigger>().AddPointerEventTrigger(EventTriggerType.PointerExit, () => {
                    UIButtonVisualsManager.instance.ExitHoverButton(_OpenToolsButton);
                });
            }
        }
    }

    //! Button to close the window...obviously
    private void SetupCloseToolModesButton()
    {
        // Unlike the open button, this only checks the close button; _ToolsButtonsUIWindow is
        // passed to CloseUIWindow even when null.
        if(_CloseToolsButton != null)
        {
            _CloseToolsButton.GetComponent<Button>().onClick.AddListener(() => {
                // Closes the window, clears the close button's hover, selects the open button
                // again and sets GenericToolsManager.ToolBlocker back to false.
                UIWindowManager.instance.CloseUIWindow(_ToolsButtonsUIWindow);
                UIButtonVisualsManager.instance.ExitHoverButton(_CloseToolsButton);
                UIButtonVisualsManager.instance.SelectModeButton(_OpenToolsButton);
                GenericToolsManager.ToolBlocker = false;
            });

            if(_CloseToolsButton.TryGetComponent(out EventTrigger evTriggerOpenToolModesMenu))
            {
                evTriggerOpenToolModesMenu.AddPointerEventTrigger(EventTriggerType.PointerEnter, () => {
                    UIButtonVisualsManager.instance.HoverButton(_CloseToolsButton);
                });       
                evTriggerOpenToolModesMenu.AddPointerEventTrigger(EventTriggerType.PointerExit, () => {
                    UIButtonVisualsManager.instance.ExitHoverButton(_CloseToolsButton);
                });
            }
            else
            {
                _CloseToolsButton.AddComponent<EventTrigger>().AddPointerEventTrigger(EventTriggerType.PointerEnter, () => {
                    UIButtonVisualsManager.instance.HoverButton(_CloseToolsButton);
                });       
                _CloseToolsButton.GetComponent<EventTrigger>().AddPointerEventTrigger(EventTriggerType.PointerExit, () => {
                    UIButtonVisualsManager.instance.ExitHoverButton(_CloseToolsButton);
                });
            }
        }
    }

    /// <summary>
    /// The four mode buttons share one sequence: register with the visuals manager, add a click
    /// handler, then hover handlers. Only the ToolMode value and the button differ.
    /// </summary>
    private void SetupPinModeButton()
    {
        if(_ActivatePinsModeButton != null)
        {
            // Registers the button as a sub-button of the Tools main mode before any listener can
            // call SelectModeSubButton or ExitHoverSubButton for it.
            UIButtonVisualsManager.instance.AddNewModeSubButton(SubModeButtons.MainMode.Tools, _ActivatePinsModeButton, true);
            _ActivatePinsModeButton.GetComponent<Button>().onClick.AddListener(() => {
                // Hover is cleared on all Tools sub-buttons first, so after SelectModeSubButton
                // only the clicked button shows the selected look.
                UIButtonVisualsManager.instance.ExitHoverAllSubModeButtons(SubModeButtons.MainMode.Tools);
                
                ToolsManager.ToggleToolMode(ToolMode.PinMode);
                UIButtonVisualsManager.instance.SelectModeSubButton(SubModeButtons.MainMode.Tools, _ActivatePinsModeButton);
            });

            if(_ActivatePinsModeButton.TryGetComponent(out EventTrigger evTriggerOpenToolModesMenu))
            {
                evTriggerOpenToolModesMenu.AddPointerEventTrigger(EventTriggerType.PointerEnter, () => {
                    UIButtonVisualsManager.instance.HoverButton(_ActivatePinsModeButton);
                });       
                evTriggerOpenToolModesMenu.AddPointerEventTrigger(EventTriggerType.PointerExit, () => {
                    // _ActiveModes is read when the pointer leaves, not when the listener is
                    // added, so the button's exit state follows whether pin mode is on at that
                    // moment.
                    UIButtonVisualsManager.instance.ExitHoverSubButton(SubModeButtons.MainMode.Tools, _ActivatePinsModeButton, true, ToolsManager._ActiveModes[ToolMode.PinMode]);
                });
            }
            else
            {
                _ActivatePinsModeButton.AddComponent<EventTrigger>().AddPointerEventTrigger(EventTriggerType.PointerEnter, () => {
                    UIButtonVisualsManager.instance.HoverButton(_ActivatePinsModeButton);
                });       
                _ActivatePinsModeButton.GetComponent<EventTrigger>().AddPointerEventTrigger(EventTriggerType.PointerExit, () => {
                    UIButtonVisualsManager.instance.ExitHoverSubButton(SubModeButtons.MainMode.Tools, _ActivatePinsModeButton, true, ToolsManager._ActiveModes[ToolMode.PinMode]);
                });
            }
        }
    }

    /// <summary>
    /// Same flow as the pin button, for ToolMode.DrawMode.
    /// </summary>
    private void SetupDrawModeButton()
    {
        if(_ActivateDrawModeButton != null)
        {
            UIButtonVisualsManager.instance.AddNewModeSubButton(SubModeButtons.MainMode.Tools, _ActivateDrawModeButton, true);
            _ActivateDrawModeButton.GetComponent<Button>().onClick.AddListener(() => {
                UIButtonVisualsManager.instance.ExitHoverAllSubModeButtons(SubModeButtons.MainMode.Tools);
                ToolsManager.ToggleToolMode(ToolMode.DrawMode);
                UIButtonVisualsManager.instance.SelectModeSubButton(SubModeButtons.MainMode.Tools, _ActivateDrawModeButton);
            });

            if(_ActivateDrawModeButton.TryGetComponent(out EventTrigger evTriggerOpenToolModesMenu))
            {
                evTriggerOpenToolModesMenu.AddPointerEventTrigger(EventTriggerType.PointerEnter, () => {
                    UIButtonVisualsManager.instance.HoverButton(_ActivateDrawModeButton);
                });       
                evTriggerOpenToolModesMenu.AddPointerEventTrigger(EventTriggerType.PointerExit, () => {
                    // The draw mode's current entry in _ActiveModes decides how the button looks
                    // after hover ends.
                    UIButtonVisualsManager.instance.ExitHoverSubButton(SubModeButtons.MainMode.Tools, _ActivateDrawModeButton, true, ToolsManager._ActiveModes[ToolMode.DrawMode]);
                });
            }
            else
            {
                _ActivateDrawModeButton.AddComponent<EventTrigger>().AddPointerEventTrigger(EventTriggerType.PointerEnter, () => {
                    UIButtonVisualsManager.instance.HoverButton(_ActivateDrawModeButton);
                });       
                _ActivateDrawModeButton.GetComponent<EventTrigger>().AddPointerEventTrigger(EventTriggerType.PointerExit, () => {
                    UIButtonVisualsManager.instance.ExitHoverSubButton(SubModeButtons.MainMode.Tools, _ActivateDrawModeButton, true, ToolsManager._ActiveModes[ToolMode.DrawMode]);
                });
            }
        }
    }

    /// <summary>
    /// Same flow as the pin button, for ToolMode.DistanceMode.
    /// </summary>
    private void SetupDistanceModeButton()
    {
        if(_ActivateDistanceModeButton != null)
        {
            UIButtonVisualsManager.instance.AddNewModeSubButton(SubModeButtons.MainMode.Tools, _ActivateDistanceModeButton, true);
            _ActivateDistanceModeButton.GetComponent<Button>().onClick.AddListener(() => {
                UIButtonVisualsManager.instance.ExitHoverAllSubModeButtons(SubModeButtons.MainMode.Tools);
                ToolsManager.ToggleToolMode(ToolMode.DistanceMode);
                UIButtonVisualsManager.instance.SelectModeSubButton(SubModeButtons.MainMode.Tools, _ActivateDistanceModeButton);
            });

            if(_ActivateDistanceModeButton.TryGetComponent(out EventTrigger evTriggerOpenToolModesMenu))
            {
                evTriggerOpenToolModesMenu.AddPointerEventTrigger(EventTriggerType.PointerEnter, () => {
                    UIButtonVisualsManager.instance.HoverButton(_ActivateDistanceModeButton);
                });       
                evTriggerOpenToolModesMenu.AddPointerEventTrigger(EventTriggerType.PointerExit, () => {
                    UIButtonVisualsManager.instance.ExitHoverSubButton(SubModeButtons.MainMode.Tools, _ActivateDistanceModeButton, true, ToolsManager._ActiveModes[ToolMode.DistanceMode]);
                });
            }
            else
            {
                _ActivateDistanceModeButton.AddComponent<EventTrigger>().AddPointerEventTrigger(EventTriggerType.PointerEnter, () => {
                    UIButtonVisualsManager.instance.HoverButton(_ActivateDistanceModeButton);
                });       
                _ActivateDistanceModeButton.GetComponent<EventTrigger>().AddPointerEventTrigger(EventTriggerType.PointerExit, () => {
                    UIButtonVisualsManager.instance.ExitHoverSubButton(SubModeButtons.MainMode.Tools, _ActivateDistanceModeButton, true, ToolsManager._ActiveModes[ToolMode.DistanceMode]);
                });
            }
        }
    }

    /// <summary>
    /// Same flow as the pin button, for ToolMode.ScreenshotMode.
    /// </summary>
    private void SetupScreenshotModeButton()
    {
        if(_ActivateScreenshotModeButton != null)
        {
            UIButtonVisualsManager.instance.AddNewModeSubButton(SubModeButtons.MainMode.Tools, _ActivateScreenshotModeButton, true);
            _ActivateScreenshotModeButton.GetComponent<Button>().onClick.AddListener(() => {
                UIButtonVisualsManager.instance.ExitHoverAllSubModeButtons(SubModeButtons.MainMode.Tools);
                ToolsManager.ToggleToolMode(ToolMode.ScreenshotMode);
                UIButtonVisualsManager.instance.SelectModeSubButton(SubModeButtons.MainMode.Tools, _ActivateScreenshotModeButton);
            });

            if(_ActivateScreenshotModeButton.TryGetComponent(out EventTrigger evTriggerOpenToolModesMenu))
            {
                evTriggerOpenToolModesMenu.AddPointerEventTrigger(EventTriggerType.PointerEnter, () => {
                    UIButtonVisualsManager.instance.HoverButton(_ActivateScreenshotModeButton);
                });       
                evTriggerOpenToolModesMenu.AddPointerEventTrigger(EventTriggerType.PointerExit, () => {
                    UIButtonVisualsManager.instance.ExitHoverSubButton(SubModeButtons.MainMode.Tools, _ActivateScreenshotModeButton, true, ToolsManager._ActiveModes[ToolMode.ScreenshotMode]);
                });
            }
            else
            {
                _ActivateScreenshotModeButton.AddComponent<EventTrigger>().AddPointerEventTrigger(EventTriggerType.PointerEnter, () => {
                    UIButtonVisualsManager.instance.HoverButton(_ActivateScreenshotModeButton);
                });       
                _ActivateScreenshotModeButton.GetComponent<EventTrigger>().AddPointerEventTrigger(EventTriggerType.PointerExit, () => {
                    UIButtonVisualsManager.instance.ExitHoverSubButton(SubModeButtons.MainMode.Tools, _ActivateScreenshotModeButton, true, ToolsManager._ActiveModes[ToolMode.ScreenshotMode]);
                });
            }
        }
    }
#endregion

    /// <summary>
    /// Builds a new block on each call: highlighted and pressed use _SelectionColor, normal and
    /// selected are white, disabled is gray, multiplier 1 and a 0.1 second fade.
    /// </summary>
    ColorBlock CreateColorBlock()
    {
        return new ColorBlock()
        {
            highlightedColor = _SelectionColor,
            pressedColor = _SelectionColor,
            selectedColor = Color.white,
            normalColor = Color.white,
            disabledColor = Color.gray,
            colorMultiplier = 1.0f,
            fadeDuration = 0.1f
        };
    }

    /// <summary>
    /// Each of the three sliders stores its value on the picker before RefreshColor and
    /// UpdatePinColor run, so both are called only after the picker holds the new value.
    /// </summary>
    private void SetupColorPicker()
    {
        if(_ColorPicker != null)
        {
            ColorPicker _ColorPickerInstance = _ColorPicker.GetComponent<ColorPicker>();
            // The hue slider is looked up on the GameObject of Hueimg, so that object needs a
            // Slider component.
            _ColorPickerInstance.Hueimg.gameObject.GetComponent<Slider>().onValueChanged.AddListener((float value) => {
                _ColorPickerInstance.HueValue = value;
                _ColorPickerInstance.RefreshColor();
                ToolsManager.UpdatePinColor();
            });  

            // Same sequence for saturation, through the Slider on SatImg's GameObject.
            _ColorPickerInstance.SatImg.gameObject.GetComponent<Slider>().onValueChanged.AddListener((float value) => {
                _ColorPickerInstance.SatValue = value;
                _ColorPickerInstance.RefreshColor();
                ToolsManager.UpdatePinColor();
            });  

            // Same sequence for brightness, through the Slider on BrightImg's GameObject.
            _ColorPickerInstance.BrightImg.gameObject.GetComponent<Slider>().onValueChanged.AddListener((float value) => {
                _ColorPickerInstance.BrightValue = value;
                _ColorPickerInstance.RefreshColor();
                ToolsManager.UpdatePinColor();
            });
        }
    }

    private void SetupToggleColorPicker()
    {
        if(_ToggleColorPicker != null)
        {
            // The Toggle's bool goes straight to ToolsManager.ToggleColorPicker, then tints the
            // toggle's first child Image to show its state.
            _ToggleColorPicker.GetComponent<Toggle>().onValueChanged.AddListener((bool value) => {
                ToolsManager.ToggleColorPicker(value);   

                if(value)
                {
                    // GetChild(0) needs the toggle to have at least one child, and that child
                    // needs an Image.
                    _ToggleColorPicker.transform.GetChild(0).GetComponent<Image>().color = _SelectionColor;
                }
                else
                {
                    _ToggleColorPicker.transform.GetChild(0).GetComponent<Image>().color = Color.white;
                }             
            });
            // The colors and navigation are set after the listener is added, and setting them does
            // not fire onValueChanged.
            _ToggleColorPicker.GetComponent<Toggle>().colors = CreateColorBlock();
            _ToggleColorPicker.GetComponent<Toggle>().navigation = _customNav;
        }
    }

    private void SetupToggleRemovePinsMode()
    {
        if(_ToggleRemovePins != null)
        {
            // Writes the flag directly onto ToolsManager._RemovePinsMode, with no method call in
            // between.
            _ToggleRemovePins.GetComponent<Toggle>().onValueChanged.AddListener((bool value) => {
                ToolsManager._RemovePinsMode = value;   

                // The panel is optional; the flag and the icon tint still change when it is null.
                if(_RemovingPinsPanel != null)
                {
                    _RemovingPinsPanel.SetActive(value);
                }

                if(value)
                {
                    _ToggleRemovePins.transform.GetChild(0).GetComponent<Image>().color = _SelectionColor;
                }
                else
                {
                    _ToggleRemovePins.transform.GetChild(0).GetComponent<Image>().color = Color.white;
                }             
            });
            _ToggleRemovePins.GetComponent<Toggle>().colors = CreateColorBlock();
            _ToggleRemovePins.GetComponent<Toggle>().navigation = _customNav;
        }
    }

    /// <summary>
    /// Clicking calls ToolsManager.ResetPins; hover uses the plain HoverButton and ExitHoverButton
    /// calls, not the sub-button ones.
    /// </summary>
    private void SetupResetPins()
    {
        if(_ResetPins != null)
        {
            _ResetPins.GetComponent<Button>().onClick.AddListener(() => {
                ToolsManager.ResetPins();
            });

            if(_ResetPins.TryGetComponent(out EventTrigger evTriggerResetPins))
            {
                evTriggerResetPins.AddPointerEventTrigger(EventTriggerType.PointerEnter, () => {
                    UIButtonVisualsManager.instance.HoverButton(_ResetPins);
                });       
                evTriggerResetPins.AddPointerEventTrigger(EventTriggerType.PointerExit, () => {
                    UIButtonVisualsManager.instance.ExitHoverButton(_ResetPins);
                });
            }
            else
            {
                _ResetPins.AddComponent<EventTrigger>().AddPointerEventTrigger(EventTriggerType.PointerEnter, () => {
                    UIButtonVisualsManager.instance.HoverButton(_ResetPins);
                });       
                _ResetPins.GetComponent<EventTrigger>().AddPointerEventTrigger(EventTriggerType.PointerExit, () => {
                    UIButtonVisualsManager.instance.ExitHoverButton(_ResetPins);
                });
            }
        }
    }

    /// <summary>
    /// Clicking calls ToolsManager.ResetAllTools, with the same plain hover handling as the
    /// reset-pins button.
    /// </summary>
    private void SetupResetAllToolsButton()
    {
        if(_ResetAllToolsButton != null)
        {
            _ResetAllToolsButton.GetComponent<Button>().onClick.AddListener(() => {
                ToolsManager.ResetAllTools();
            });

            if(_ResetAllToolsButton.TryGetComponent(out EventTrigger evTriggerResetDistances))
            {
                evTriggerResetDistances.AddPointerEventTrigger(EventTriggerType.PointerEnter, () => {
                    UIButtonVisualsManager.instance.HoverButton(_ResetAllToolsButton);
                });       
                evTriggerResetDistances.AddPointerEventTrigger(EventTriggerType.PointerExit, () => {
                    UIButtonVisualsManager.instance.ExitHoverButton(_ResetAllToolsButton);
                });
            }
            else
            {
                _ResetAllToolsButton.AddComponent<EventTrigger>().AddPointerEventTrigger(EventTriggerType.PointerEnter, () => {
                    UIButtonVisualsManager.instance.HoverButton(_ResetAllToolsButton);
                });       
                _ResetAllToolsButton.GetComponent<EventTrigger>().AddPointerEventTrigger(EventTriggerType.PointerExit, () => {
                    UIButtonVisualsManager.instance.ExitHoverButton(_ResetAllToolsButton);
                });
            }
        }
    }

    /// <summary>
    /// Handles only PointerDown: each press on the rect sends the pointer data to
    /// ToolsManager.HandleToolDICOM.
    /// </summary>
    public void SetupPinProjectionCanvasInteractions()
    {

        if(RectToSpawnPins != null)
        {
            //mouse down
            if(RectToSpawnPins.TryGetComponent(out EventTrigger evTriggerSpawnPins))
            {
                evTriggerSpawnPins.AddPointerEventTrigger(EventTriggerType.PointerDown, ()  => {
                    // ImageEventDataHandler is looked up at press time, and its _CurrentEventData
                    // is whatever it holds at that moment; the rect must carry that component.
                    ToolsManager.HandleToolDICOM(RectToSpawnPins.GetComponent<ImageEventDataHandler>()._CurrentEventData);
                });
            }
            else
            {
                RectToSpawnPins.AddComponent<EventTrigger>().AddPointerEventTrigger(EventTriggerType.PointerDown, ()  => {
                    ToolsManager.HandleToolDICOM(RectToSpawnPins.GetComponent<ImageEventDataHandler>()._CurrentEventData);
                });
            }                           
        }
    }

    /// <summary>
    /// Assigned as a delegate to ToolsManager in InitializeFeature, so the manager reads the
    /// current field value each time it calls it.
    /// </summary>
    GameObject GetPinProjectionRect()
    {
        return RectToSpawnPins;
    }

    /// <summary>
    /// Runs GetComponent on every call instead of caching the result.
    /// </summary>
    ColorPicker GetColorPicker()
    {
        return _ColorPicker.GetComponent<ColorPicker>();
    }

    /// <summary>
    /// UnityEvent.AddListener and AddPointerEventTrigger both append, so each run of this coroutine
    /// adds another full set of handlers. None of the three callbacks is invoked here.
    /// </summary>
    public IEnumerator InitializeFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
    {
        
        // Mode buttons are set up before the toggles and sliders, but none of these Setup calls
        // reads state written by another, so their relative order does not matter.
        SetupOpenToolModesButton();
        SetupCloseToolModesButton();
        SetupPinModeButton();
        SetupDrawModeButton();
        SetupDistanceModeButton();
        SetupScreenshotModeButton();
        SetupPinProjectionCanvasInteractions();       
                
        SetupToggleColorPicker();
        SetupToggleRemovePinsMode();
        SetupColorPicker();
        SetupResetPins();
        SetupResetAllToolsButton();

        // The getters are handed over only after the listeners are in place; before this,
        // ToolsManager has no delegate to fetch the rect or the picker.
        ToolsManager.GetPinProjectionRect = GetPinProjectionRect;
        ToolsManager._GetColorPicker = GetColorPicker;

        // Yields a single frame, so the caller's coroutine continues on the next frame.
        yield return null;
    }

    /// <summary>
    /// Removes no listeners and destroys nothing; it only yields one frame, so any handlers added
    /// earlier stay on their buttons.
    /// </summary>
    public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
    {
        yield return null;
    }
}
