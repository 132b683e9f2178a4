/*
 * Builds the DICOM shader settings panel and connects its controls to the volume shader manager.
 * InitializeFeature takes the panel and a closing toggle as parameters, creates the labels,
 * buttons, render-mode toggles and sliders, and then adds either the desktop or the VR close
 * handling. Each slider or toggle change goes to DICOMShaderManager, updates its label, and, when
 * NetworkManager.CheckNet passes, sends a ShadersOperation message carrying a fresh order counter.
 * SetupUI also gives the shader manager callbacks so it can move these controls itself.
 * DestroyFeature removes the slider listeners and drops the singleton.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using LanteMex;
using LanteMex.Networking;
using TMPro;
using UnityEngine.Events;
using UnityVolumeRendering;
using LanteMex.Scheduling.Coroutines;

/// <summary>
/// Lazily created singleton with a private constructor. DestroyFeature nulls the instance, so the
/// next call to Instance builds a new, uninitialized manager that needs InitializeFeature again.
/// </summary>
public class DICOMShadersUIManager : IFeature<DICOMShadersUIManager>
{
    private static DICOMShadersUIManager instance;
    public static DICOMShadersUIManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new DICOMShadersUIManager();
            }
            return instance;
        }
    }
    /// <summary>
    /// Every label, button and toggle info created here is added to this list. DestroyFeature
    /// clears it.
    /// </summary>
    public List<UIInfoBase> _ShadersColoredElements = new List<UIInfoBase>();

    /// <summary>
    /// These hold the toggle GameObjects returned by CreateMenuToggle. ResetSettings and
    /// SetRenderMode switch them through their Toggle component.
    /// </summary>
    GameObject _DirectRenderingToggle;
    GameObject _IsosurfaceRenderingToggle;

    /// <summary>
    /// These are filled from CreateTextLabel callbacks in SetupPanelTexts. Every writer checks them
    /// for null, so slider code still runs if a label was never assigned.
    /// </summary>
    public Text _DensityValueText;
    public Text _MinLayerText;
    public Text _MaxLayerText;

    private DICOMShadersUIManager() { }

    /// <summary>
    /// This is the toggle that opens the panel, passed in as parameters[1]. Close buttons turn it
    /// off instead of hiding the panel directly.
    /// </summary>
    Toggle _shadersToggleToClose;
    public DICOMShadersPanel _DICOMShadersPanel;
    DICOMShaderManager DICOMShaderManager;

    /// <summary>
    /// Desktop close button. It only turns off the opening toggle and leaves the rest to whatever
    /// listens to that toggle.
    /// </summary>
    private void SetupCloseShaderSettingsButton()
    {
        AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, _DICOMShadersPanel._CloseShaderSettingsButtonPosition.parent, "I0120", "", ItemStatus.Active, () =>
        {
            _shadersToggleToClose.GetComponent<Toggle>().isOn = false;
        }, _DICOMShadersPanel._CloseShaderSettingsButtonPosition,
        (buttonInfo) =>
        {
            _ShadersColoredElements.Add(buttonInfo);
        });
    }

    private void SetupResetSettingsButton()
    {
        AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, _DICOMShadersPanel._ResetSettingsButtonPosition.parent, "I0055", "", ItemStatus.Active, () =>
        {
            ResetSettings();
        }, _DICOMShadersPanel._ResetSettingsButtonPosition,
        (buttonInfo) =>
        {
            _ShadersColoredElements.Add(buttonInfo);
        });
    }

    /// <summary>
    /// The listener ignores the bool it receives, so both turning this toggle on and turning it off
    /// call SetRenderingMode with direct rendering. Because both toggles share the window's
    /// ToggleGroup, one click can fire both listeners.
    /// </summary>
    private void SetupDirectRenderingToggle()
    {
        _DirectRenderingToggle = AppUIManager.Instance.CreateMenuToggle(AppManager.Instance._UIData._MenuTogglePrefab, _DICOMShadersPanel._DirectRenderingTogglePosition.parent, "I0106", "", ItemStatus.Active, (value) =>
        {
            DICOMShaderManager.SetRenderingMode(VolumeRenderMode.DirectVolumeRendering);
        }, _DICOMShadersPanel._DirectRenderingTogglePosition,
        (toggleinfo) =>
        {
            toggleinfo._Toggle.group = _DICOMShadersPanel._ShaderSettingsWindow.GetComponent<ToggleGroup>();
            _ShadersColoredElements.Add(toggleinfo);
        });
    }

    private void SetupIsoRenderingToggle()
    {
        _IsosurfaceRenderingToggle = AppUIManager.Instance.CreateMenuToggle(AppManager.Instance._UIData._MenuTogglePrefab, _DICOMShadersPanel._IsosurfaceRenderingTogglePosition.parent, "I0107", "", ItemStatus.Active, (value) =>
        {
            // The analytics entry is recorded only when the toggle turns on, while the rendering
            // mode is set on every change.
            if (value)
            {
                AnalyticsManager.RegisterEntry("Dicom/Shaders/IsoRendering");
            }
            DICOMShaderManager.SetRenderingMode(VolumeRenderMode.IsosurfaceRendering);
        }, _DICOMShadersPanel._IsosurfaceRenderingTogglePosition,
        (toggleinfo) =>
        {
            toggleinfo._Toggle.group = _DICOMShadersPanel._ShaderSettingsWindow.GetComponent<ToggleGroup>();
            _ShadersColoredElements.Add(toggleinfo);
        });
    }

    /// <summary>
    /// Density slider: the range comes from DICOMConstants. The shader manager gets the value
    /// truncated to an int, but the label shows the raw float text.
    /// </summary>
    private void SetupDensitySlider()
    {
        if (_DICOMShadersPanel._DensitySlider != null)
        {
            _DICOMShadersPanel._DensitySlider.minValue = DICOMConstants._DENSITYMIN;
            _DICOMShadersPanel._DensitySlider.maxValue = DICOMConstants._DENSITYMAX;
            _DICOMShadersPanel._DensitySlider.onValueChanged.AddListener((value) =>
            {
                DICOMShaderManager.ChangeVolumeQuality((int)value);

                if (_DensityValueText != null)
                {
                    _DensityValueText.text = value.ToString();
                }

                // When the network check fails, only the local change is kept and no message is
                // sent.
                if (!NetworkManager.Instance.CheckNet())
                {
                    return;
                }

                Dictionary<string, object> dic = new Dictionary<string, object>()
                {
                    { NetworkOperationParameter.ShadersFunction, ShadersOperationsDefinition.QualityDensity },
                    { NetworkOperationParameter.QualityValue, value },
                    { NetworkOperationParameter.Order, NetworkManager.IncStateCounter() }
                };

                NetworkManager.OnModeAction?.Invoke(DefinedPackages.ShadersOperation, dic, null);
            });

            // The default is assigned after the listener is added, so the listener can run for it
            // and also set the label. The explicit label write covers the case where it doesn't
            // fire.
            _DICOMShadersPanel._DensitySlider.value = DICOMConstants._DENSITYDEFAULT;
            if (_DensityValueText != null)
            {
                _DensityValueText.text = DICOMConstants._DENSITYDEFAULT.ToString();
            }
        }
    }

    /// <summary>
    /// The tissue filter is a two-handle slider working in normalized Hounsfield units. The lower
    /// handle (value) and the upper handle (valueMax) each have their own event. Labels convert
    /// back to whole HU with ReverseNormalization and an int cast.
    /// </summary>
    private void SetupTissueFilterSlider()
    {
        if (_DICOMShadersPanel._TissueFilterSlider != null)
        {
            _DICOMShadersPanel._TissueFilterSlider.minValue = HUScaleTransform.NormalizedValue(DICOMConstants._HUSCALEMIN, DICOMConstants._HUSCALEMIN, DICOMConstants._HUSCALEMAX);
            _DICOMShadersPanel._TissueFilterSlider.maxValue = HUScaleTransform.NormalizedValue(DICOMConstants._HUSCALEMAX, DICOMConstants._HUSCALEMIN, DICOMConstants._HUSCALEMAX);
            // Both handles start at the ends of the range, so no tissue is filtered out at first.
            _DICOMShadersPanel._TissueFilterSlider.value = _DICOMShadersPanel._TissueFilterSlider.minValue;
            _DICOMShadersPanel._TissueFilterSlider.valueMax = _DICOMShadersPanel._TissueFilterSlider.maxValue;

            if (_MinLayerText != null)
            {
                _MinLayerText.text = ((int)HUScaleTransform.ReverseNormalization(_DICOMShadersPanel._TissueFilterSlider.value, DICOMConstants._HUSCALEMIN, DICOMConstants._HUSCALEMAX)).ToString();
            }
            if (_MaxLayerText != null)
            {
                _MaxLayerText.text = ((int)HUScaleTransform.ReverseNormalization(_DICOMShadersPanel._TissueFilterSlider.valueMax, DICOMConstants._HUSCALEMIN, DICOMConstants._HUSCALEMAX)).ToString();
            }

            // Lower handle: sets the shader's minimum layer, then broadcasts with Layer "Min".
            _DICOMShadersPanel._TissueFilterSlider.onValueChanged.AddListener((value) =>
            {
                DICOMShaderManager.SetMinimumLayer(value);
                if (_MinLayerText != null)
                {
                    _MinLayerText.text = ((int)HUScaleTransform.ReverseNormalization(value, DICOMConstants._HUSCALEMIN, DICOMConstants._HUSCALEMAX)).ToString();
                }

                if (!NetworkManager.Instance.CheckNet())
                {
                    return;
                }

                Dictionary<string, object> dic = new Dictionary<string, object>()
                {
                    { NetworkOperationParameter.ShadersFunction, ShadersOperationsDefinition.QualityMinimumLayer },
                    { NetworkOperationParameter.Layer, "Min" },
                    { NetworkOperationParameter.Value, value },
                    { NetworkOperationParameter.Order, NetworkManager.IncStateCounter() }
                };

                NetworkManager.OnModeAction?.Invoke(DefinedPackages.ShadersOperation, dic, null);
            });
            // Upper handle: sets the maximum layer. Its message uses the same QualityMinimumLayer
            // function id as the lower handle and differs only by Layer "Max".
            _DICOMShadersPanel._TissueFilterSlider.onValueMaxChanged.AddListener((value) =>
            {
                DICOMShaderManager.SetMaximumLayer(value);
                if (_MaxLayerText != null)
                {
                    _MaxLayerText.text = ((int)HUScaleTransform.ReverseNormalization(value, DICOMConstants._HUSCALEMIN, DICOMConstants._HUSCALEMAX)).ToString();
                }

                if (!NetworkManager.Instance.CheckNet())
                {
                    return;
                }

                Dictionary<string, object> dic = new Dictionary<string, object>()
                {
                    { NetworkOperationParameter.ShadersFunction, ShadersOperationsDefinition.QualityMinimumLayer },
                    { NetworkOperationParameter.Layer, "Max" },
                    { NetworkOperationParameter.Value, value },
                    { NetworkOperationParameter.Order, NetworkManager.IncStateCounter() }
                };

                NetworkManager.OnModeAction?.Invoke(DefinedPackages.ShadersOperation, dic, null);
            });
        }
    }

    /// <summary>
    /// This creates both render-mode toggles and the tissue filter, then calls ResetSettings, which
    /// needs both toggles and both panel sliders to exist. SetupUI calls SetupDensitySlider
    /// afterwards, so this reset sets the density slider before its range and listener are
    /// configured, and SetupDensitySlider applies the default again.
    /// </summary>
    public void SetupRenderingButtons()
    {
        SetupDirectRenderingToggle();
        SetupIsoRenderingToggle();
        SetupTissueFilterSlider();

        ResetSettings();
    }

    /// <summary>
    /// Puts the UI back to defaults: direct rendering, the full tissue range and the default
    /// density. Any slider listeners that fire can send their own messages, and one Reset message
    /// is sent after them when the network check passes. The shader manager's OnReset callback also
    /// leads here.
    /// </summary>
    public void ResetSettings()
    {
        _DirectRenderingToggle.GetComponent<Toggle>().isOn = true;
        _DICOMShadersPanel._TissueFilterSlider.value = _DICOMShadersPanel._TissueFilterSlider.minValue;
        _DICOMShadersPanel._TissueFilterSlider.valueMax = _DICOMShadersPanel._TissueFilterSlider.maxValue;
        _DICOMShadersPanel._DensitySlider.value = DICOMConstants._DENSITYDEFAULT;

        if (!NetworkManager.Instance.CheckNet())
        {
            return;
        }

        Dictionary<string, object> dic = new Dictionary<string, object>()
        {
            { NetworkOperationParameter.ShadersFunction, ShadersOperationsDefinition.Reset },
            { NetworkOperationParameter.Order, NetworkManager.IncStateCounter() }
        };

        NetworkManager.OnModeAction?.Invoke(DefinedPackages.ShadersOperation, dic, null);
    }

    /// <summary>
    /// Only the slider handles are set here. The shader manager, the labels and any network message
    /// are updated by the listeners from SetupTissueFilterSlider, if the slider raises its change
    /// events. Values are expected in the normalized range, not HU.
    /// </summary>
    public void SetTissueFilter(float minTissue, float maxTissue)
    {
        _DICOMShadersPanel._TissueFilterSlider.value = minTissue;
        _DICOMShadersPanel._TissueFilterSlider.valueMax = maxTissue;
    }

    /// <summary>
    /// This works like SetTissueFilter: the density listener does the rest, and the value is
    /// truncated to an int before it reaches the shader manager.
    /// </summary>
    public void SetDensity(float density)
    {
        _DICOMShadersPanel._DensitySlider.value = density;
    }

    /// <summary>
    /// Selecting a toggle lets its listener set the shader mode. Any mode other than direct
    /// rendering, including unknown values, falls through to the isosurface toggle.
    /// </summary>
    public void SetRenderMode(VolumeRenderMode renderMode)
    {
        switch (renderMode)
        {
            case VolumeRenderMode.DirectVolumeRendering:
                _DirectRenderingToggle.GetComponent<Toggle>().isOn = true;
                break;
            case VolumeRenderMode.IsosurfaceRendering:
            default:
                _IsosurfaceRenderingToggle.GetComponent<Toggle>().isOn = true;
                break;
        }
    }

    /// <summary>
    /// On desktop the panel gets a close button and a WindowDragger that is initialized with the
    /// DICOM UI manager's RectTransform.
    /// </summary>
    private void SetupUI_Desktop()
    {
        SetupCloseShaderSettingsButton();

        _DICOMShadersPanel.gameObject.AddComponent<WindowDragger>().
            InitializeOnSelf(DICOMModuleManager.Instance.DICOMUIManager.GetComponent<RectTransform>(), true);
    }

    /// <summary>
    /// The three value labels start empty and store their Text components in the fields used by the
    /// sliders. The two title labels are only added to the coloured-elements list.
    /// </summary>
    private void SetupPanelTexts()
    {
        AppUIManager.Instance.CreateTextLabel(AppManager.Instance._UIData._LabelPrefab, _DICOMShadersPanel._DensityValueTextPosition.parent, "", AppManager.Instance._UIData._HeaderTextSettings, _DICOMShadersPanel._DensityValueTextPosition, "",
            (textinfo) =>
            {
                _DensityValueText = textinfo._LabelText;
                _ShadersColoredElements.Add(textinfo);
            }, false);
        AppUIManager.Instance.CreateTextLabel(AppManager.Instance._UIData._LabelPrefab, _DICOMShadersPanel._DensityTitle.parent, "Detail", AppManager.Instance._UIData._HeaderTextSettings, _DICOMShadersPanel._DensityTitle, "MM0318",
            (textinfo) =>
            {
                _ShadersColoredElements.Add(textinfo);
            }, false);
        AppUIManager.Instance.CreateTextLabel(AppManager.Instance._UIData._LabelPrefab, _DICOMShadersPanel._TissueFilterTitlePosition.parent, "Tissue Filtering", AppManager.Instance._UIData._HeaderTextSettings, _DICOMShadersPanel._TissueFilterTitlePosition, "MM0321",
            (textinfo) =>
            {
                TranslatedText translatedText = new TranslatedText();
                _ShadersColoredElements.Add(textinfo);
            }, false);
        AppUIManager.Instance.CreateTextLabel(AppManager.Instance._UIData._LabelPrefab, _DICOMShadersPanel._MinLayerTextPosition.parent, "", AppManager.Instance._UIData._HeaderTextSettings, _DICOMShadersPanel._MinLayerTextPosition, "",
            (textinfo) =>
            {
                _MinLayerText = textinfo._LabelText;
                _ShadersColoredElements.Add(textinfo);
            }, false);
        AppUIManager.Instance.CreateTextLabel(AppManager.Instance._UIData._LabelPrefab, _DICOMShadersPanel._MaxLayerTextPosition.parent, "", AppManager.Instance._UIData._HeaderTextSettings, _DICOMShadersPanel._MaxLayerTextPosition, "",
            (textinfo) =>
            {
                _MaxLayerText = textinfo._LabelText;
                _ShadersColoredElements.Add(textinfo);
            }, false);
    }

    /// <summary>
    /// The VR close button also opens the DICOM main menu panel and closes this shader panel, since
    /// the VR layout has no window dragger.
    /// </summary>
    private void SetupUI_VR()
    {
        AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, _DICOMShadersPanel._CloseShaderSettingsButtonPosition.parent, "I0005", "", ItemStatus.Active, () =>
        {
            _shadersToggleToClose.GetComponent<Toggle>().isOn = false;
            DICOMUIManager.instance._DICOMMainMenuPanel.OpenPanel(false);
            DICOMUIManager.instance._DICOMShadersPanel.ClosePanel(false);
        }, _DICOMShadersPanel._CloseShaderSettingsButtonPosition,
        (buttonInfo) =>
        {
            _ShadersColoredElements.Add(buttonInfo);
        });
    }

    /// <summary>
    /// parameters must hold the DICOMShadersPanel at index 0 and the closing Toggle at index 1, or
    /// the casts in SetupUI throw. actionOnSelf and the completion callbacks are not invoked here.
    /// </summary>
    public IEnumerator InitializeFeature(System.Action<DICOMShadersUIManager> actionOnSelf = null, System.Action onComplete = null, System.Action onSuccess = null, System.Action onError = null, params object[] parameters)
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

        // The coroutine finishes after one frame, once all setup has been done synchronously.
        yield return null;
    }

    private void SetupUI(object[] parameters)
    {
        // The shader manager is fetched before any control is built, because the reset inside
        // SetupRenderingButtons can already trigger listeners that use it.
        DICOMShaderManager = DICOMModuleManager.Instance.DICOMShaderManager;

        _DICOMShadersPanel = (DICOMShadersPanel)parameters[0];
        _shadersToggleToClose = (Toggle)parameters[1];

        AppUIManager.Instance.CreateTextLabel(AppManager.Instance._UIData._LabelPrefab, _DICOMShadersPanel._PanelTitleRect.parent, "Shaders Settings", AppManager.Instance._UIData._HeaderTextSettings, _DICOMShadersPanel._PanelTitleRect, "MM0425",
        (textinfo) =>
        {
            _ShadersColoredElements.Add(textinfo);
        }, true);

        // Panel texts come before the sliders so the value labels can exist when the sliders first
        // write to them.
        SetupPanelTexts();
        SetupResetSettingsButton();
        SetupRenderingButtons();
        SetupDensitySlider();

        // These delegates let the shader manager move this UI itself. Each one routes into the
        // same methods a user action uses, so listeners and broadcasts run the same way. Plain
        // assignment replaces any handler set before.
        DICOMShaderManager.OnReset = () =>
        {
            ResetSettings();
        };
        DICOMShaderManager.SetTissueFilter = (minTissue,maxTissue) =>
        {
            SetTissueFilter(minTissue, maxTissue);
        };
        DICOMShaderManager.SetDensitySlider = (density) =>
        {
            SetDensity(density);
        };
        DICOMShaderManager.SetVolumeRenderMode = (renderMode) =>
        {
            SetRenderMode(renderMode);
        };
    }

    /// <summary>
    /// This clears the element list and removes every listener from both sliders' events, including
    /// the upper handle's. Then it nulls the singleton so the next Instance access starts from
    /// scratch.
    /// </summary>
    public IEnumerator DestroyFeature(System.Action onComplete = null, System.Action onSuccess = null, System.Action onError = null)
    {
        _ShadersColoredElements.Clear();
        if (_DICOMShadersPanel != null)
        {
            if (_DICOMShadersPanel._DensitySlider != null)
            {
                _DICOMShadersPanel._DensitySlider.onValueChanged.RemoveAllListeners();
            }
            if (_DICOMShadersPanel._TissueFilterSlider != null)
            {
                _DICOMShadersPanel._TissueFilterSlider.onValueChanged.RemoveAllListeners();
                _DICOMShadersPanel._TissueFilterSlider.onValueMaxChanged.RemoveAllListeners();
            }
        }
        instance = null;

        yield return null;
    }
}
