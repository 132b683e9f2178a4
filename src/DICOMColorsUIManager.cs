/*
 * Builds and wires the DICOM color-scheme panel: node-mode toggles, save, reset and close buttons,
 * histogram clicks that add nodes, HU and alpha input fields, color picker sliders, a two-handle
 * HU slider that zooms the histogram, and one item button per saved transfer function.
 * InitializeFeature must run first, because it reads the panel and close toggle from its
 * parameters and then hands DICOMColorManager delegates that call back into this UI. Each created
 * element's info is added to _ColorsColoredElements, and saved schemes are tracked by file path in
 * _colorSchemesButtons and _ColorSchemes. Saving and deleting ask for confirmation through
 * dialogues, then rebuild the matching item button. DestroyFeature empties the collections and
 * drops the singleton, so the next Instance access starts fresh.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using LanteMex;
using LanteMex.Scheduling.Coroutines;
using LanteMex.Tools;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityVolumeRendering;

/// <summary>
/// Lazily created singleton that DICOMColorManager uses as its view for color schemes, through the
/// delegates assigned in SetupUI.
/// </summary>
public class DICOMColorsUIManager : IFeature<DICOMColorsUIManager>
{
    private static DICOMColorsUIManager instance;
    public static DICOMColorsUIManager Instance
    {
        get
        {
            // Created on first access. DestroyFeature sets this back to null, so the next access
            // builds a new object with empty collections.
            if (instance == null)
            {
                instance = new DICOMColorsUIManager();
            }
            return instance;
        }
    }

    private InputField _NewColorSchemeNameInput;
    private DICOMColorizePanel _DICOMColorizePanel; //Contains all the necessary UI elements that this class requires
    /// <summary>
    /// Uses the same full-path keys as _ColorSchemes. RemoveColorSchemeButton destroys the
    /// GameObject stored here.
    /// </summary>
    private Dictionary<string, GameObject> _colorSchemesButtons = new Dictionary<string, GameObject>(); //TransferFunction file path: button
    private Toggle _colorsToggleToClose;
    private DICOMColorManager DICOMColorManager; //Other classes will access this class to control all the methods related to color schemes
    public List<UIInfoBase> _ColorsColoredElements = new List<UIInfoBase>(); //Elements in Colors panel that will be changed when changing color schemes
    /// <summary>
    /// Filled from the item button creation callback in SetupNewTransferFunction. Entries are
    /// removed only when a scheme is deleted.
    /// </summary>
    public Dictionary<string, UIInfoBase> _ColorSchemes = new Dictionary<string, UIInfoBase>();


    /// <summary>
    /// Captured once in SetupHUSlider, before any zoom, and used as the fixed base for every later
    /// width and position calculation.
    /// </summary>
    private Vector3 _histogramStartingSize;
    private Vector3 _histogramStartingPos;
    /// <summary>
    /// Multiplier for the fully zoomed histogram width, which is ten times the starting width.
    /// </summary>
    private float _zoomModifier = 10f;
    private Text _minimumHUVisible;
    private Text _maximumHUVisible;
    /// <summary>
    /// Stays null until the input field creation callback in SetupHistogramInteractions runs.
    /// DisplayNodeInfo writes into these two fields.
    /// </summary>
    public InputField _currentNodeHU;
    public InputField _currentNodeAlpha;


    /// <summary>
    /// Private, so the only way to get an object is through Instance.
    /// </summary>
    private DICOMColorsUIManager() { }
    private void SetupCloseColorSettingsWindow()
    {
        // The button only turns off the toggle passed as parameters[1]. Whatever that toggle is
        // bound to does the actual closing.
        AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, _DICOMColorizePanel._CloseColorsButtonPosition.parent, "I0120", "", ItemStatus.Active, () => _colorsToggleToClose.isOn = false, _DICOMColorizePanel._CloseColorsButtonPosition, (result) => _ColorsColoredElements.Add(result));
    }
    private void SetupAddingNodesModeToggle()
    {
        AppUIManager.Instance.CreateMenuToggle(AppManager.Instance._UIData._MenuTogglePrefab, _DICOMColorizePanel._AddingNodesModeTogglePosition.parent, "I0094", "", ItemStatus.Active,
            (bool toggleValue) => { DICOMColorManager.ToggleAddingNodesMode(toggleValue); },
            _DICOMColorizePanel._AddingNodesModeTogglePosition, delegate (MenuToggleInfo toggleinfo)
            {
                // The adding and removing toggles share the main window's ToggleGroup, so Unity's
                // group rules stop both node modes from being on at once. The color picker toggle
                // is left out of the group.
                toggleinfo._Toggle.group = _DICOMColorizePanel._ColorsMainWindow.GetComponent<ToggleGroup>();
                _ColorsColoredElements.Add(toggleinfo);
            });
    }
    private void SetupRemovingNodesModeToggle()
    {
        // Besides switching the removing mode in the color manager, this toggle also shows or
        // hides the removing-nodes panel to match.
        AppUIManager.Instance.CreateMenuToggle(AppManager.Instance._UIData._MenuTogglePrefab, _DICOMColorizePanel._RemovingNodesModeTogglePosition.parent, "I0095", "", ItemStatus.Active,
            (toggleValue) => { DICOMColorManager.ToggleRemovingNodesMode(toggleValue); _DICOMColorizePanel._RemovingNodesPanel.SetActive(toggleValue); },
            _DICOMColorizePanel._RemovingNodesModeTogglePosition, delegate (MenuToggleInfo toggleinfo)
            {
                toggleinfo._Toggle.group = _DICOMColorizePanel._ColorsMainWindow.GetComponent<ToggleGroup>();
                _ColorsColoredElements.Add(toggleinfo);
            });
    }
    private void SetupColorPickerToggle()
    {
        AppUIManager.Instance.CreateMenuToggle(AppManager.Instance._UIData._MenuTogglePrefab, _DICOMColorizePanel._ColorPickerTogglePosition.parent, "I0105", "", ItemStatus.Active,
            (bool toggleValue) => { DICOMColorManager.ToggleColorPickerMode(toggleValue); },
            _DICOMColorizePanel._ColorPickerTogglePosition, delegate (MenuToggleInfo toggleInfo) { _ColorsColoredElements.Add(toggleInfo); });
    }
    private void SetupSavingColorSchemeButton()
    {
        AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, _DICOMColorizePanel._ConfirmSavingColorSchemeButtonPosition.parent, "I0045", "MM0276", ItemStatus.Active,
            () =>
            {
                // Asks for a name, then checks it in this order: empty, default scheme name,
                // existing file. Only a fresh name is saved directly.
                DialogueUIManager.Instance.OpenUserInputDialogue("MM0058", // Please input new color scheme name
                (newColorSchemeName) =>
                {
                    // A name made only of spaces passes this check.
                    if (string.IsNullOrEmpty(newColorSchemeName)) //if it is empty or null
                    {
                        DialogueUIManager.Instance.OpenOkDialogue("MM0489"); //Please enter a name for the color scheme
                        return;
                    }
                    AnalyticsManager.RegisterEntry("Dicom/Colors/NewColorScheme");
                    // The path is user path / color schemes folder / typed name, with no extension
                    // added, so File.Exists looks for exactly that name.
                    var pathToSave = Path.Combine(AppManager.Instance._UserPath, DICOMConstants.COLOR_SCHEMES_FOLDER, newColorSchemeName);
                    if (!DICOMColorManager.IsDefaultColorScheme(newColorSchemeName))
                    {
                        if (!File.Exists(pathToSave)) //if there is no file with file path equal to inputed color scheme name, proceed to make a color scheme
                        {
                            // The steps are chained: save the scheme, then add an item button for
                            // the manager's current transfer function, then apply the scheme from
                            // the new path.
                            DICOMColorManager.SaveNewColorScheme(newColorSchemeName, OnComplete: () => SetupNewTransferFunction(DICOMColorManager._CurrentTransferFunction, pathToSave, OnComplete:() => { DICOMColorManager.ApplyColorScheme(pathToSave); }));
                        }
                        else
                        {
                            // The name already has a file, so the overwrite confirmation is shown
                            // instead of saving.
                            SetupConfirmationDialogue(false, pathToSave);
                        }
                    }
                    else
                    {
                        DialogueUIManager.Instance.OpenOkDialogue("MM0379"); //Cannot temper with default color pallete            
                    }
                });
            },
            _DICOMColorizePanel._ConfirmSavingColorSchemeButtonPosition, (result) => _ColorsColoredElements.Add(result), pixelsPerUnitMod: 1f
        );
    }
    /// <summary>
    /// Handles both delete and overwrite confirmation. Nothing changes until the user presses yes.
    /// </summary>
    private void SetupConfirmationDialogue(bool deleting, string filePath)
    {
        string _message;
        if (deleting)
        {
            _message = "MM0285"; //Are you sure you want to delete?
        }
        else
        {
            _message = "MM0286"; //This name already exists. Do you want to override?
        }
        //execute function when user clicks yes button
        Action onYesAction = () =>
        {
            //Clean List of UISCHEMES Toggles
            RemoveColorSchemeButton(filePath);
            // Both branches have already destroyed the old button. On overwrite,
            // SetupNewTransferFunction creates a replacement, so the list never shows two buttons
            // for one path.
            if (deleting)
            {
                DICOMColorManager.DeleteColorScheme(filePath);
                _ColorSchemes.Remove(filePath);
                // Returns early, so a delete neither clears the name input nor shows the toast.
                return;
            }
            else
            {
                // SaveNewColorScheme takes a bare name, like the new-name path does, so only the
                // file name is passed on.
                var fileName = Path.GetFileName(filePath);
                DICOMColorManager.SaveNewColorScheme(fileName, OnComplete: () => SetupNewTransferFunction(DICOMColorManager._CurrentTransferFunction, filePath, OnComplete: () => { DICOMColorManager.ApplyColorScheme(filePath); }));
            }
            if (_NewColorSchemeNameInput != null)
            {
                _NewColorSchemeNameInput.text = null;
            }
            // Reached only on the overwrite path.
            ToastMessageUIManager.Instance.ShowToastMessage("Saved at: " + filePath, timeOnScreen: 1f);
        };

        // The file name is passed as replacement text for the dialogue message.
        DialogueUIManager.Instance.OpenYesNoDialogue(_message, onYesAction, replaceStringWith: Path.GetFileName(filePath));
    }
    /// <summary>
    /// Adds one item button to the transfer-function container for the scheme saved at filePath.
    /// Clicking it applies the scheme, and ApplyColorScheme also gets an action that opens the
    /// MM0488 dialogue. A delete button is placed inside the item's button layout. OnComplete runs
    /// at the end of this method.
    /// </summary>
    public void SetupNewTransferFunction(DICOMTransferFunction transferFunction, string filePath, Action OnComplete = null)
    {
        // Held in a local so the creation callback paints the button's foreground with the
        // transfer function passed in.
        DICOMTransferFunction newTransferFunction = transferFunction;
        GameObject newColorSchemeItem = AppUIManager.Instance.CreateItemButton(
            AppManager.Instance._UIData._ItemButtonPrefab,
            _DICOMColorizePanel._TransferFunctionContainer,
            "",
            Path.GetFileName(filePath),
            () => DICOMColorManager.ApplyColorScheme(filePath, () => DialogueUIManager.Instance.OpenOkDialogue("MM0488")),
            _DICOMColorizePanel._ColorSchemeRect,
            (itemButtonInfo) =>
            {
                itemButtonInfo.ActivateBorderOnHover();
                DICOMColorManager.ApplyColorVisuals(itemButtonInfo._Foreground.gameObject, newTransferFunction);

                // The indexer replaces any earlier entry for the same path instead of throwing.
                _ColorSchemes[filePath] = itemButtonInfo;
                var labelRect = itemButtonInfo._Label.GetComponent<RectTransform>();
                // Keeps x and y and sets the label's z to -0.05. The delete button's rect below
                // gets the same offset.
                labelRect.anchoredPosition3D = new Vector3(labelRect.anchoredPosition3D.x, labelRect.anchoredPosition3D.y, -0.05f);
                _ColorsColoredElements.Add(itemButtonInfo);
            });
        // Replaces any previous entry without destroying its GameObject. This is why the
        // confirmation flow removes the old button before rebuilding it.
        _colorSchemesButtons[filePath] = newColorSchemeItem;
        AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, newColorSchemeItem.GetComponent<ItemButtonInfo>()._ButtonsLayout, "I0116", "", ItemStatus.Active,
            () =>
            {

                // Default schemes are recognised by file name, and those cannot be deleted.
                if (!DICOMColorManager.IsDefaultColorScheme(Path.GetFileName(filePath)))
                {
                    AnalyticsManager.RegisterEntry("Dicom/Colors/Delete");
                    SetupConfirmationDialogue(true, filePath);
                }
                else
                {
                    DialogueUIManager.Instance.OpenOkDialogue("MM0378"); //Default color scheme cannot be deleted
                }
            },
            newColorSchemeItem.GetComponent<ItemButtonInfo>()._ButtonPosition, (result) =>
            {
                var labelRect = result.GetComponent<RectTransform>();
                labelRect.anchoredPosition3D = new Vector3(labelRect.anchoredPosition3D.x, labelRect.anchoredPosition3D.y, -0.05f);
                _ColorsColoredElements.Add(result);
            }, pixelsPerUnitMod: 3f);
        OnComplete?.Invoke();
    }
    /// <summary>
    /// Sets up three things: pointer-down on the histogram adds a node, and two integer fields edit
    /// the current node's HU and alpha. An existing EventTrigger on the histogram is reused;
    /// otherwise one is added.
    /// </summary>
    public void SetupHistogramInteractions()
    {
        if (_DICOMColorizePanel._Histogram != null)
        {
            if (_DICOMColorizePanel._Histogram.TryGetComponent<EventTrigger>(out var histogram))
            {
                histogram.AddPointerEventTrigger(EventTriggerType.PointerDown, () =>
                {
                    // Reads _CurrentEventData at click time, so the histogram must also carry an
                    // ImageEventDataHandler.
                    DICOMColorManager.AddColorSchemeNode(_DICOMColorizePanel._Histogram.GetComponent<ImageEventDataHandler>()._CurrentEventData);
                });
            }
            else
            {
                _DICOMColorizePanel._Histogram.AddComponent<EventTrigger>().AddPointerEventTrigger(EventTriggerType.PointerDown, () =>
                {
                    DICOMColorManager.AddColorSchemeNode(_DICOMColorizePanel._Histogram.GetComponent<ImageEventDataHandler>()._CurrentEventData);
                });
            }
        }

        AppUIManager.Instance.CreateTextLabel(AppManager.Instance._UIData._LabelPrefab, _DICOMColorizePanel._HUInputTitleRect.parent, "HU Value ", AppManager.Instance._UIData._BodyTextSettings, _DICOMColorizePanel._HUInputTitleRect, "MM0414", (result) => _ColorsColoredElements.Add(result));
        // The value-changed handler is empty. Edits are applied only in the onEndEdit listener
        // added below.
        AppUIManager.Instance.CreateInputfieldItem(AppManager.Instance._UIData._InputfieldPrefab, _DICOMColorizePanel._HUInputRect.parent, "0", (textValue) => { }, _DICOMColorizePanel._HUInputRect,
            delegate (InputFieldInfo valueinfo)
            {
                _currentNodeHU = valueinfo._InputField;
                valueinfo._InputField.contentType = InputField.ContentType.IntegerNumber;
                // A failed parse leaves the value at 0. It is then clamped to -1024..3071 and
                // written back before being normalized against the HU scale constants. For
                // example, "5000" becomes 3071, and "-" becomes 0.
                valueinfo._InputField.onEndEdit.AddListener(delegate (string text) { int value; int.TryParse(text, out value); value = Math.Clamp(value, -1024, 3071); valueinfo._InputField.text = value.ToString(); DICOMColorManager.SetCurrentNodeValue(HUScaleTransform.NormalizedValue((float)value, DICOMConstants._HUSCALEMIN, DICOMConstants._HUSCALEMAX)); });
                valueinfo._InputField.textComponent.alignment = TextAnchor.MiddleCenter;
                _ColorsColoredElements.Add(valueinfo);
            }
        );
        AppUIManager.Instance.CreateTextLabel(AppManager.Instance._UIData._LabelPrefab, _DICOMColorizePanel._AlphaInputTitleRect.parent, "Alpha Value % ", AppManager.Instance._UIData._BodyTextSettings, _DICOMColorizePanel._AlphaInputTitleRect, "MM0415", (result) => _ColorsColoredElements.Add(result));
        AppUIManager.Instance.CreateInputfieldItem(AppManager.Instance._UIData._InputfieldPrefab, _DICOMColorizePanel._AlphaInputRect.parent, "0", (textValue) => { }, _DICOMColorizePanel._AlphaInputRect,
            delegate (InputFieldInfo valueinfo)
            {
                _currentNodeAlpha = valueinfo._InputField;
                valueinfo._InputField.contentType = InputField.ContentType.IntegerNumber;
                // Parsed like the HU field, clamped to 0..100, then divided by 100f. For example,
                // "150" becomes 100 and is sent as 1.0, and "abc" becomes 0 and is sent as 0.
                valueinfo._InputField.onEndEdit.AddListener(delegate (string text) { int value; int.TryParse(text, out value); value = Math.Clamp(value, 0, 100); valueinfo._InputField.text = value.ToString(); DICOMColorManager.SetCurrentNodeAlpha((float)(value / 100f)); });
                valueinfo._InputField.textComponent.alignment = TextAnchor.MiddleCenter;
                _ColorsColoredElements.Add(valueinfo);
            }
        );
    }
    /// <summary>
    /// Passed to DICOMColorManager as its ToggleInfoPanel delegate to show or hide the node input
    /// panel.
    /// </summary>
    private void ToggleInfoPanel(bool status)
    {
        _DICOMColorizePanel._NodeInputPanel.SetActive(status);
    }

    /// <summary>
    /// filePath must already have an entry in _colorSchemesButtons, because a Dictionary indexer
    /// throws on a missing key.
    /// </summary>
    private void RemoveColorSchemeButton(string filePath)
    {
        UnityEngine.Object.Destroy(_colorSchemesButtons[filePath]);
        _colorSchemesButtons.Remove(filePath);
    }
    private void SetupColorPicker()
    {
        if (_DICOMColorizePanel._ColorPicker != null)
        {
            ColorPicker _colorPicker = _DICOMColorizePanel._ColorPicker.GetComponent<ColorPicker>();
            // On each hue, saturation or brightness change, the slider value is stored in the
            // picker and the picker is refreshed, and only then is the current node's color update
            // requested.
            _colorPicker.Hueimg.gameObject.GetComponent<Slider>().onValueChanged.AddListener(delegate (float value) { _colorPicker.HueValue = value; _colorPicker.RefreshColor(); DICOMColorManager.UpdateCurrentNodeColor(); });
            _colorPicker.SatImg.gameObject.GetComponent<Slider>().onValueChanged.AddListener(delegate (float value) { _colorPicker.SatValue = value; _colorPicker.RefreshColor(); DICOMColorManager.UpdateCurrentNodeColor(); });
            _colorPicker.BrightImg.gameObject.GetComponent<Slider>().onValueChanged.AddListener(delegate (float value) { _colorPicker.BrightValue = value; _colorPicker.RefreshColor(); DICOMColorManager.UpdateCurrentNodeColor(); });
        }
    }
    private void SetupResetColorSchemeButton()
    {
        AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, _DICOMColorizePanel._ResetColorSchemeButtonPosition.parent, "I0055", "", ItemStatus.Active,
                 () =>
                 {
                     AnalyticsManager.RegisterEntry("Dicom/Colors/Reset");
                     DICOMColorManager.ResetColorScheme();
                 },
                 _DICOMColorizePanel._ResetColorSchemeButtonPosition, (result) => _ColorsColoredElements.Add(result));
    }
    /// <summary>
    /// The slider's value is the lower handle and valueMax is the upper one. Moving either handle
    /// changes the histogram's width, and moving the upper handle also shifts it sideways. The two
    /// handles share the shifted-position vectors below through their closures.
    /// </summary>
    private void SetupHUSlider()
    {
        var histogramRect = GetHistogram().GetComponent<RectTransform>();
        _histogramStartingSize = histogramRect.sizeDelta;
        _histogramStartingPos = histogramRect.anchoredPosition;
        // Each listener writes one of these and reads the other, so the two stay consistent across
        // handle moves. Only their x parts affect the layout.
        Vector2 shiftedPosMin = Vector2.zero;
        Vector2 shiftedPosMax = Vector2.zero;
        _DICOMColorizePanel._HUSlider.onValueChanged.AddListener(delegate (float value)
        {
            // If the upper handle minus (lower + 0.001) is under 0.1, the lower handle is set
            // 0.001 lower instead of resizing. For example, lower 0.85 and upper 0.9 gives 0.049,
            // so the lower handle moves to 0.849.
            if (_DICOMColorizePanel._HUSlider.valueMax - (value + 0.001f) < 0.1f)
            {
                _DICOMColorizePanel._HUSlider.Set(value - 0.001f, true);
            }
            else
            {
                // The new width is R(lower) + R(maxValue) − R(upper), where R is
                // ReverseNormalization between the starting width and ten times that width. The
                // height is kept.
                histogramRect.sizeDelta = new Vector2(
                    HUScaleTransform.ReverseNormalization(value, _histogramStartingSize.x, _histogramStartingSize.x * _zoomModifier) +
                    HUScaleTransform.ReverseNormalization(_DICOMColorizePanel._HUSlider.maxValue, _histogramStartingSize.x, _histogramStartingSize.x * _zoomModifier) -
                    HUScaleTransform.ReverseNormalization(_DICOMColorizePanel._HUSlider.valueMax, _histogramStartingSize.x, _histogramStartingSize.x * _zoomModifier),
                    histogramRect.sizeDelta.y);
                // Stores the width growth minus the offset recorded by the upper handle. The
                // upper-handle listener reads this to place the histogram.
                shiftedPosMin = new Vector2(histogramRect.sizeDelta.x - _histogramStartingSize.x, histogramRect.sizeDelta.y) - shiftedPosMax;
            }
        });
        _DICOMColorizePanel._HUSlider.onValueMaxChanged.AddListener(delegate (float value)
        {
            // Mirrors the lower-handle guard: if the gap is under 0.1 after subtracting 0.001, the
            // upper handle is pushed up by 0.001 instead.
            if (value - 0.001f - _DICOMColorizePanel._HUSlider.value < 0.1f)
            {
                _DICOMColorizePanel._HUSlider.SetMax(value + 0.001f, true);
            }
            else
            {
                histogramRect.sizeDelta = new Vector2(
                HUScaleTransform.ReverseNormalization(_DICOMColorizePanel._HUSlider.maxValue, _histogramStartingSize.x, _histogramStartingSize.x * _zoomModifier) -
                HUScaleTransform.ReverseNormalization(value, _histogramStartingSize.x, _histogramStartingSize.x * _zoomModifier) +
                HUScaleTransform.ReverseNormalization(_DICOMColorizePanel._HUSlider.value, _histogramStartingSize.x, _histogramStartingSize.x * _zoomModifier),
                histogramRect.sizeDelta.y);
                // The histogram's x position becomes the width growth minus the lower handle's
                // stored shift, and its y is kept. The result is saved in shiftedPosMax for the
                // lower-handle listener.
                histogramRect.anchoredPosition = new Vector2(
                    histogramRect.sizeDelta.x - _histogramStartingSize.x - shiftedPosMin.x,
                    histogramRect.anchoredPosition.y);
                shiftedPosMax = histogramRect.anchoredPosition;
            }
        });
    }
    /// <summary>
    /// Passed to DICOMColorManager as ShowNodeInfo. It writes without notifying, so filling the
    /// fields does not fire their listeners back into the manager. For example, alpha 0.456 shows
    /// as 46.
    /// </summary>
    public void DisplayNodeInfo()
    {
        if (DICOMColorManager._CurrentNode != null)
        {
            _currentNodeAlpha.SetTextWithoutNotify(Mathf.Round(DICOMColorManager._CurrentNode._ControlNode.Value.alphaPoint.alphaValue * 100).ToString());
            _currentNodeHU.SetTextWithoutNotify(Mathf.Round(HUScaleTransform.ReverseNormalization(DICOMColorManager._CurrentNode._ControlNode.Value.colorPoint.dataValue, DICOMConstants._HUSCALEMIN, DICOMConstants._HUSCALEMAX)).ToString());
        }
    }
    private ColorPicker GetColorPicker()
    {
        return _DICOMColorizePanel._ColorPicker.GetComponent<ColorPicker>();
    }
    /// <summary>
    /// Desktop only. Adds the close button and a WindowDragger bound to the DICOM UI manager's
    /// RectTransform.
    /// </summary>
    private void SetupUI_Desktop()
    {
        SetupCloseColorSettingsWindow();
        //Add the script that drags the panel using the mouse
        _DICOMColorizePanel.gameObject.AddComponent<WindowDragger>().InitializeOnSelf(DICOMModuleManager.Instance.DICOMUIManager.GetComponent<RectTransform>(), bringFrontOnPointer: true);
    }
    /// <summary>
    /// When hiding, the default empty text also clears the label.
    /// </summary>
    private void DisplayHUValue(bool status, string text = "")
    {
        _DICOMColorizePanel._HUValuePanel.SetActive(status);
        _DICOMColorizePanel._HUValue.text = text;
    }
    private void SetupHUVisibility()
    {
        // The two labels show the HU values at normalized 0 and 1, which are the ends of the HU
        // scale.
        AppUIManager.Instance.CreateTextLabel(AppManager.Instance._UIData._LabelPrefab, _DICOMColorizePanel._MinimumHUVisibleRect.parent, MathF.Round(HUScaleTransform.ReverseNormalization(0, DICOMConstants._HUSCALEMIN, DICOMConstants._HUSCALEMAX)).ToString(), AppManager.Instance._UIData._HeaderTextSettings, _DICOMColorizePanel._MinimumHUVisibleRect, "", (textInfo) => { _minimumHUVisible = textInfo._LabelText; _ColorsColoredElements.Add(textInfo); });
        AppUIManager.Instance.CreateTextLabel(AppManager.Instance._UIData._LabelPrefab, _DICOMColorizePanel._MaximumHUVisibleRect.parent, MathF.Round(HUScaleTransform.ReverseNormalization(1, DICOMConstants._HUSCALEMIN, DICOMConstants._HUSCALEMAX)).ToString(), AppManager.Instance._UIData._HeaderTextSettings, _DICOMColorizePanel._MaximumHUVisibleRect, "", (textInfo) => { _maximumHUVisible = textInfo._LabelText; _ColorsColoredElements.Add(textInfo); });
    }
    #region BaseMethods
    /// <summary>
    /// SetupUI must run first, because both platform setups read _DICOMColorizePanel and
    /// _colorsToggleToClose. Setup happens before the single yield.
    /// </summary>
    public IEnumerator InitializeFeature(Action<DICOMColorsUIManager> actionOnSelf = null, Action onComplete = null, Action onSuccess = null, Action onError = null, params object[] parameters)
    {
        SetupUI(parameters);
        if (!AppManager.Instance._IsVR)
        {
            SetupUI_Desktop();
        }
        else
        {
            SetupUI_VR();
        }
        yield return null;
    }
    /// <summary>
    /// Get parameters and other important variables
    /// </summary>
    /// <param name="parameters">Contains the other components that this class needs to control</param>
    private void SetupUI(object[] parameters)
    {
        // parameters[0] must be the DICOMColorizePanel and parameters[1] the close Toggle. The
        // casts throw on any other types.
        DICOMColorManager = DICOMModuleManager.Instance.DICOMColorManager;
        _DICOMColorizePanel = (DICOMColorizePanel)parameters[0];
        _colorsToggleToClose = (Toggle)parameters[1];

        AppUIManager.Instance.CreateTextLabel(AppManager.Instance._UIData._LabelPrefab, _DICOMColorizePanel._WindowTitleRect.parent, "Color Schemes", AppManager.Instance._UIData._HeaderTextSettings, _DICOMColorizePanel._WindowTitleRect, "MM0424", (result) => _ColorsColoredElements.Add(result), true);
        SetupAddingNodesModeToggle();
        SetupRemovingNodesModeToggle();
        SetupColorPickerToggle();
        SetupSavingColorSchemeButton();
        // Runs before the saved schemes are built, so the HU and alpha fields exist before any
        // delegate can call DisplayNodeInfo.
        SetupHistogramInteractions();
        SetupColorPicker();
        SetupResetColorSchemeButton();

        //Set up saved transfer function
        foreach (var savedTransferFunction in DICOMColorManager._SavedTransferFunctions)
        {
            // In each entry the key is the transfer function and the value is its file path. No
            // OnComplete is passed, so loading does not apply any scheme.
            SetupNewTransferFunction(savedTransferFunction.Key, savedTransferFunction.Value);
        }

        // Runs after the item buttons exist and captures the histogram's unzoomed size. The width
        // recorded next also comes before any zoom.
        SetupHUSlider();

        DICOMColorManager._DefaultHistogramRectWidth = _DICOMColorizePanel._Histogram.GetComponent<RectTransform>().rect.width;

        // These delegates are how DICOMColorManager reads the histogram and color picker and
        // drives the HU display, node info and info panel in this class.
        DICOMColorManager._GetHistogram = GetHistogram;
        DICOMColorManager._GetColorPicker = GetColorPicker;
        DICOMColorManager._DisplayHUValue = DisplayHUValue;
        DICOMColorManager.ShowNodeInfo = DisplayNodeInfo;
        DICOMColorManager.ToggleInfoPanel = ToggleInfoPanel;
    }
    /// <summary>
    /// In VR, the close button also reopens the DICOM main menu and closes the colorize panel
    /// through DICOMUIManager.instance.
    /// </summary>
    private void SetupUI_VR()    //VR Function
    {
        AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, _DICOMColorizePanel._CloseColorsButtonPosition.parent, "I0005", "", ItemStatus.Active,
           () =>
           {
               _colorsToggleToClose.isOn = false;
               DICOMUIManager.instance._DICOMMainMenuPanel.OpenPanel(false);
               DICOMUIManager.instance._DICOMColorizePanel.ClosePanel(false);
           },
           _DICOMColorizePanel._CloseColorsButtonPosition, (result) => _ColorsColoredElements.Add(result), pixelsPerUnitMod: 1f);
    }
    private GameObject GetHistogram()
    {
        return _DICOMColorizePanel._Histogram;
    }
    /// <summary>
    /// Clears the two dictionaries and the colored-elements list and drops the singleton reference.
    /// Nothing else is torn down here.
    /// </summary>
    public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
    {
        _ColorSchemes.Clear();
        _ColorsColoredElements.Clear();
        _colorSchemesButtons.Clear();
        instance = null;

        yield return null;
    }
    #endregion
}
