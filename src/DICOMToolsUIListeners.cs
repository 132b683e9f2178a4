using System.Collections;
using System;
using System.Collections.Generic;
using UnityEngine;
using Debug = UnityEngine.Debug;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityVolumeRendering;
using LanteMex;
using LanteMex.Tools;
using LanteMex.Scheduling.Coroutines;
using LanteMex.Utilities.Web;
using TMPro;

/// <summary>
/// Singleton feature object, reached through Instance and brought up and torn down through the
/// IFeature methods InitializeFeature and DestroyFeature.
/// </summary>
public class DICOMToolsUIListeners : IFeature<DICOMToolsUIListeners>
{
    /// <summary>
    /// Created lazily by the Instance getter. DestroyFeature sets it back to null, so the next
    /// access builds a fresh object whose lists and dictionaries start empty.
    /// </summary>
    private static DICOMToolsUIListeners instance;
    public static DICOMToolsUIListeners Instance
    {
        get
        {
            if(instance == null)
                instance = new DICOMToolsUIListeners();
            return instance;
        }
    }

    /// <summary>
    /// Private, so the only way to get an object is the Instance getter.
    /// </summary>
    private DICOMToolsUIListeners()
    {
    }

    /// <summary>
    /// Held so SetCutoutType and the shared cutoff reset can switch a mode on from code. Both mode
    /// toggles are put into the same ToggleGroup, so turning one on turns the other off.
    /// </summary>
    private Toggle _CutoffInclusiveToggle;
    /// <summary>
    /// Assigned in the creation callback of the exclusive mode toggle, which also turns it on, so
    /// exclusive is the starting cutoff mode.
    /// </summary>
    private Toggle _CutoffExclusiveToggle;
    // Stores the reference to all the main panel tools for closing on modify or pin 
    public Dictionary<string, Toggle> _toolToggles;
    //------------------ Variables
    private DICOMCullingToolsManager DICOMCullingToolsManager;
    /// <summary>
    /// Target of the pin, paint and distance calls: visibility, deletion, colours, brush size and
    /// the active tool.
    /// </summary>
    private DICOMToolsManager DICOMToolsManager;

    /// <summary>
    /// Filled with Dictionary.Add for Pin, Paint and Distance in their VR setup methods. Running
    /// those setups a second time without DestroyFeature clearing the dictionary would throw on the
    /// duplicate key. UpdateValues and DicomToolHideNetListener read it to change toggle states
    /// without firing their listeners.
    /// </summary>
    private Dictionary<ToolType, MenuToggleInfo> _toolsVisibilityToggles = new Dictionary<ToolType, MenuToggleInfo>(); // Toggles for visibilty elements in panel

    /// <summary>
    /// Multicast action built from SetupResetSlice_Desktop or SetupResetSlice_VR. InitializeFeature
    /// subscribes it to DICOMCullingToolsManager.OnResetSlice, so the manager's reset drives the
    /// sliders back.
    /// </summary>
    private Action ResetSlicingTool;
    /// <summary>
    /// Composed from SetupResetCutoffTool plus the desktop or VR variant, then subscribed to
    /// DICOMCullingToolsManager.OnResetCutoff in InitializeFeature.
    /// </summary>
    private Action ResetCutoffTool;
    /// <summary>
    /// Each slice-view button and the VR axis view panel add a handler that copies the transfer
    /// function texture into their material's "_TFTex". Each grayscale toggle adds a handler that
    /// clears grayscale when the shading changes.
    /// </summary>
    public Action<DICOMTransferFunction> OnShadingUpdated;
    /// <summary>
    /// Handlers write the value into the "_MinVal" float of each slice-view material.
    /// </summary>
    public Action<float> OnMinFilterChanged;
    /// <summary>
    /// Handlers write the value into the "_MaxVal" float of each slice-view material.
    /// </summary>
    public Action<float> OnMaxFilterChanged;
    /// <summary>
    /// Invoked with the new state whenever a grayscale toggle changes, before the manager's
    /// SetGrayscale call.
    /// </summary>
    public Action<bool> ShowGreyScale;

    /// <summary>
    /// Collects the info objects of the controls created here. DestroyFeature clears it.
    /// </summary>
    public List<UIInfoBase> _ToolsColoredElements = new List<UIInfoBase>();
    /// <summary>
    /// Holds the paint brush-size background images added in SetupBrushSizeUI.
    /// </summary>
    public List<Image> _BackgroundImages = new List<Image>();
    //------------------ Panels
    private DICOMSlicingPanel _DICOMSlicingPanel;
    private DICOMCutoffPanel _DICOMCutoffPanel;
    private DICOMPinsPanel _DICOMPinsPanel;
    private DICOMPaintPanel _DICOMPaintPanel;
    private DICOMToolsPanel _DICOMToolsPanel;
    private DICOMDistancePanel _DICOMDistancePanel;
    private ShareToolPanel _shareToolPanel;
    private CadaverFullScreenPanel _sliceViewsFullscreenPanel;

    /// <summary>
    /// All of these Func fields are set to GetToggleToClose. They look up _toolToggles by a
    /// DICOMFunctionsIds name at call time and return null for a key that has not been registered.
    /// </summary>
    public Func<string, Toggle> SliceToggleToClose;
    public Func<string, Toggle> CutoffToggleToClose;
    private Func<string, Toggle> PinsToggleToClose;
    private Func<string, Toggle> PaintToggleToClose;
    private Func<string, Toggle> DistanceToggleToClose;
    private Func<string, Toggle> ShareToggleToClose;
    /// <summary>
    /// Set only in the creation callback of a grayscale toggle. UpdateValues calls it to restore
    /// the grayscale state stored with a scene.
    /// </summary>
    private Func<Toggle> GrayscaleToggle;

    /// <summary>
    /// These four Funcs resolve the manager from DICOMModuleManager.Instance on every call rather
    /// than caching it, so they return whatever the module manager holds at that moment.
    /// </summary>
    private Func<DICOMLibraryManager> DICOMLibraryManager;
    private Func<DICOMLibraryUIManager> DICOMLibraryUIManager;
    private Func<DICOMScenesManager> DICOMScenesManager;
    private Func<DICOMScenesUIListeners> DICOMScenesUIListeners;

    /// <summary>
    /// Set in SetupUI_Desktop to the manager's GetActiveVolume.
    /// </summary>
    private Func<VolumeRenderedObject> TargetVolume;
    /// <summary>
    /// Assigned only on desktop, in InitializeFeature before SetupUI_Desktop. Desktop cutoff
    /// sliders use it as a symmetric range from -limit to +limit. On VR it stays unassigned, which
    /// is why each caller checks _IsVR first.
    /// </summary>
    private Func<float> CutOffSliderLimit;
    public Button _decreaseSizeButton, _increaseSizeButton;
    public GameObject _screenshotFlashPanel;
    /// <summary>
    /// These three covers are the foreground images of the slice-view buttons. The matching slider
    /// listener shows a cover only while its slider sits at either end of its range.
    /// </summary>
    private Image _saggitalCover;
    private Image _transverseCover;
    private Image _frontalCover;
    private Text _fullscreenHeaderText;
    /// <summary>
    /// Shared by both grayscale toggles. It is cleared on shading updates so the toggle and the
    /// flag agree.
    /// </summary>
    private bool _grayscaleShowing;

    #region SETUP UI
    /// <summary>
    /// Closes the slicing settings by switching off the tool toggle registered under the Slicing
    /// key, so whatever listens on that toggle does the closing.
    /// </summary>
    private void SetupCloseSliceToolSettingsButton_Desktop()
    {
        AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, _DICOMSlicingPanel._CloseSliceToolSettingsButtonPosition.parent, "I0120", "", ItemStatus.Active, () =>
        {
            SliceToggleToClose(DICOMFunctionsIds.Slicing.ToString()).isOn = false;
    }, _DICOMSlicingPanel._CloseSliceToolSettingsButtonPosition, (MenuButtonInfo buttonInfo) =>
        {
            _ToolsColoredElements.Add(buttonInfo);
        });
    }

    /// <summary>
    /// VR variant. After switching the Slicing toggle off, it also broadcasts an "isClose" message
    /// on the SlicingTool channel when the network check passes.
    /// </summary>
    private void SetupCloseSliceToolSettingsButton_VR()
    {
        AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, _DICOMSlicingPanel._CloseSliceToolSettingsButtonPosition.parent, "I0005", "", ItemStatus.Active, () =>
        {
            SliceToggleToClose(DICOMFunctionsIds.Slicing.ToString()).isOn = false;
            // The local toggle change has already happened at this point, so a failed network
            // check only skips the broadcast.
            if (!NetworkManager.Instance.CheckNet())
                return;
            // "Order" takes its value from NetworkManager.IncStateCounter each time a message is
            // built, the same way every message in this class is tagged.
            var data = new Dictionary<string, object>
            {
                {"isClose", true},
                {"Order", NetworkManager.IncStateCounter()}
            };
            NetworkManager.OnModeAction?.Invoke(NetworkMessageIDs.SlicingTool, data);
        }, _DICOMSlicingPanel._CloseSliceToolSettingsButtonPosition, (MenuButtonInfo buttonInfo) =>
        {
            _ToolsColoredElements.Add(buttonInfo);
        });
    }

    /// <summary>
    /// Built on both platforms. The reset goes through the manager's OnResetSlice event, which in
    /// turn runs the ResetSlicingTool handlers that InitializeFeature subscribed.
    /// </summary>
    private void SetupResetSliceToolSettingsButton()
    {
        AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, _DICOMSlicingPanel._ResetSliceToolSettingsButtonPosition.parent, "I0055", "", ItemStatus.Active, () =>
            {
                DICOMCullingToolsManager.OnResetSlice?.Invoke();
                // Only desktop sends the reset message. Axis 3 lies outside the 0 to 2 range that
                // the per-axis slider messages use.
                if(!NetworkManager.Instance.CheckNet() || AppManager.Instance._IsVR)
                    return;
                var data = new Dictionary<string, object>
                {
                    {"SlicingPlaneAxis", 3},
                    {"Order", NetworkManager.IncStateCounter()}
                };
                NetworkManager.OnModeAction?.Invoke(NetworkMessageIDs.SlicingTool, data);
            }, _DICOMSlicingPanel._ResetSliceToolSettingsButtonPosition, (MenuButtonInfo buttonInfo) =>
            {
                _ToolsColoredElements.Add(buttonInfo);
            });
    }

    /// <summary>
    /// Each axis block hooks the same way. A Select trigger makes the matching plane current, the
    /// range is set, the listener is added, and only then is the default value assigned, so that
    /// assignment can reach the listener and push the starting position to the manager and the
    /// network.
    /// </summary>
    private void SetupSliceToolMovingSliders()
    {
        if (_DICOMSlicingPanel._SliceMoveAxisX != null) // X Axis
        {
            // Reuses an existing EventTrigger on the slider if one is there, and adds one only
            // when it is missing.
            if (_DICOMSlicingPanel._SliceMoveAxisX.TryGetComponent(out EventTrigger slice))
                slice.AddPointerEventTrigger(EventTriggerType.Select, () => DICOMCullingToolsManager.SetCurrentSlicingPlane(DICOMCullingToolsManager.SlicingPlaneAngle.Sagittal));
            else
                _DICOMSlicingPanel._SliceMoveAxisX.gameObject.AddComponent<EventTrigger>().AddPointerEventTrigger(EventTriggerType.Select, () => DICOMCullingToolsManager.SetCurrentSlicingPlane(DICOMCullingToolsManager.SlicingPlaneAngle.Sagittal));

            // The range is set before the default value so the default is clamped into this range
            // and not into the prefab's range.
            _DICOMSlicingPanel._SliceMoveAxisX.minValue = DICOMConstants._SLICE_X_AXIS_MIN;
            _DICOMSlicingPanel._SliceMoveAxisX.maxValue = DICOMConstants._SLICE_X_AXIS_MAX;
            _DICOMSlicingPanel._SliceMoveAxisX.onValueChanged.AddListener((float sliderValue) =>
            {
                // The comparison is an exact float equality. The cover shows only when the value
                // is exactly the min or max constant, which a slider produces when dragged to an
                // end.
                if(_saggitalCover != null)
                    _saggitalCover.enabled = sliderValue == DICOMConstants._SLICE_X_AXIS_MIN || sliderValue == DICOMConstants._SLICE_X_AXIS_MAX;
                // The X slider value is negated on its way to the manager. Y is passed unchanged
                // and Z is negated too, and SetSlicePositionSlider applies the same signs in
                // reverse.
                DICOMCullingToolsManager.UpdateSlicePosition(DICOMCullingToolsManager.SlicingPlaneAngle.Sagittal, -sliderValue);
                if (!NetworkManager.Instance.CheckNet())
                    return;
                // The sliders send axis 0 for X (sagittal), 1 for Y (transverse) and 2 for Z
                // (frontal), along with the raw slider value rather than the negated one.
                var data = new Dictionary<string, object>
                {
                    {"SlicingPlaneAxis", 0},
                    {"PositionValue", sliderValue},
                    {"Order", NetworkManager.IncStateCounter()}
                };
                NetworkManager.OnModeAction?.Invoke(NetworkMessageIDs.SlicingTool, data);
            });
            _DICOMSlicingPanel._SliceMoveAxisX.value = DICOMConstants._SLICE_X_AXIS_DEFAULT;
        }

        if (_DICOMSlicingPanel._SliceMoveAxisY != null) // Y Axis
        {
            if (_DICOMSlicingPanel._SliceMoveAxisY.TryGetComponent(out EventTrigger slice))
                slice.AddPointerEventTrigger(EventTriggerType.Select, () => DICOMCullingToolsManager.SetCurrentSlicingPlane(DICOMCullingToolsManager.SlicingPlaneAngle.Transverse));
            else
                _DICOMSlicingPanel._SliceMoveAxisY.gameObject.AddComponent<EventTrigger>().AddPointerEventTrigger(EventTriggerType.Select, () => DICOMCullingToolsManager.SetCurrentSlicingPlane(DICOMCullingToolsManager.SlicingPlaneAngle.Transverse));

            _DICOMSlicingPanel._SliceMoveAxisY.minValue = DICOMConstants._SLICE_Y_AXIS_MIN;
            _DICOMSlicingPanel._SliceMoveAxisY.maxValue = DICOMConstants._SLICE_Y_AXIS_MAX;
            _DICOMSlicingPanel._SliceMoveAxisY.onValueChanged.AddListener((float sliderValue) =>
            {
                if(_transverseCover != null)
                    _transverseCover.enabled = sliderValue == DICOMConstants._SLICE_Y_AXIS_MIN || sliderValue == DICOMConstants._SLICE_Y_AXIS_MAX;
                DICOMCullingToolsManager.UpdateSlicePosition(DICOMCullingToolsManager.SlicingPlaneAngle.Transverse, sliderValue);
                if (!NetworkManager.Instance.CheckNet())
                    return;
                var data = new Dictionary<string, object>
                {
                    {"SlicingPlaneAxis", 1},
                    {"PositionValue", sliderValue},
                    {"Order", NetworkManager.IncStateCounter()}
                };
                NetworkManager.OnModeAction?.Invoke(NetworkMessageIDs.SlicingTool, data);
            });
            _DICOMSlicingPanel._SliceMoveAxisY.value = DICOMConstants._SLICE_Y_AXIS_DEFAULT;
        }

        if (_DICOMSlicingPanel._SliceMoveAxisZ != null) // Z Axis
        {
            if (_DICOMSlicingPanel._SliceMoveAxisZ.TryGetComponent(out EventTrigger slice))
                slice.AddPointerEventTrigger(EventTriggerType.Select, () => DICOMCullingToolsManager.SetCurrentSlicingPlane(DICOMCullingToolsManager.SlicingPlaneAngle.Frontal));
            else
                _DICOMSlicingPanel._SliceMoveAxisZ.gameObject.AddComponent<EventTrigger>().AddPointerEventTrigger(EventTriggerType.Select, () => DICOMCullingToolsManager.SetCurrentSlicingPlane(DICOMCullingToolsManager.SlicingPlaneAngle.Frontal));

            _DICOMSlicingPanel._SliceMoveAxisZ.minValue = DICOMConstants._SLICE_Z_AXIS_MIN;
            _DICOMSlicingPanel._SliceMoveAxisZ.maxValue = DICOMConstants._SLICE_Z_AXIS_MAX;
            _DICOMSlicingPanel._SliceMoveAxisZ.onValueChanged.AddListener((float sliderValue) =>
            {
                if(_frontalCover != null)
                    _frontalCover.enabled = sliderValue == DICOMConstants._SLICE_Z_AXIS_MIN || sliderValue == DICOMConstants._SLICE_Z_AXIS_MAX;
                DICOMCullingToolsManager.UpdateSlicePosition(DICOMCullingToolsManager.SlicingPlaneAngle.Frontal, -sliderValue);
                if (!NetworkManager.Instance.CheckNet())
                    return;
                var data = new Dictionary<string, object>
                {
                    {"SlicingPlaneAxis", 2},
                    {"PositionValue", sliderValue},
                    {"Order", NetworkManager.IncStateCounter()}
                };
                NetworkManager.OnModeAction?.Invoke(NetworkMessageIDs.SlicingTool, data);
            });
            _DICOMSlicingPanel._SliceMoveAxisZ.value = DICOMConstants._SLICE_Z_AXIS_DEFAULT;
        }

        // The container is activated only after all three sliders are configured.
        _DICOMSlicingPanel._SliceMovingSliders.SetActive(true);

    }
    /// <summary>
    /// Maps a plane position from the manager back into slider space. The angle indices here differ
    /// from the axis numbers in the slider messages: 0 is transverse (Y slider = z), 1 is sagittal
    /// (X slider = -x) and 2 is frontal (Z slider = -y). For example, angle 1 with a position of
    /// (0.3, -0.2, 0.5) sets the X slider to -0.3, and its listener negates that back to 0.3 for
    /// UpdateSlicePosition.
    /// </summary>
    public void SetSlicePositionSlider(int angle, Vector3 planePosition)
    {
        switch (angle)
        {
            case 0:
                // tranverse
                _DICOMSlicingPanel._SliceMoveAxisY.value = planePosition.z;
                break;
            case 1:
                // x sagital
                _DICOMSlicingPanel._SliceMoveAxisX.value = -planePosition.x;
                break;
            case 2:
                // z frontal
                _DICOMSlicingPanel._SliceMoveAxisZ.value = -planePosition.y;
                break;
            // Any other angle leaves every slider as it is.
            default:
                break;
        }
    }
    /// <summary>
    /// Assigns through .value, not SetValueWithoutNotify, so each slider whose value actually
    /// changes runs its listener and sends the default position to the manager and, when connected,
    /// to the network.
    /// </summary>
    private void SetupResetSlice_Desktop()
    {
        ResetSlicingTool += () =>
        {
            _DICOMSlicingPanel._SliceMoveAxisX.value = DICOMConstants._SLICE_X_AXIS_DEFAULT;
            _DICOMSlicingPanel._SliceMoveAxisY.value = DICOMConstants._SLICE_Y_AXIS_DEFAULT;
            _DICOMSlicingPanel._SliceMoveAxisZ.value = DICOMConstants._SLICE_Z_AXIS_DEFAULT;
        };
    }

    /// <summary>
    /// On VR the slice reset handler only logs and moves no control.
    /// </summary>
    private void SetupResetSlice_VR()
    {
        ResetSlicingTool += () => 
        {
            Tester.Log("RESET SLICE IN VR");
        };
    }
    /// <summary>
    /// Takes the plane enum and a value already in slider space, unlike SetSlicePositionSlider,
    /// which takes a raw plane position and applies the sign mapping itself.
    /// </summary>
    public void SetSliceMoveAxis(DICOMCullingToolsManager.SlicingPlaneAngle angle, float value)
    {
        switch (angle)
        { // value managed in ui to be negative or positive
            case DICOMCullingToolsManager.SlicingPlaneAngle.Transverse:
                _DICOMSlicingPanel._SliceMoveAxisY.value = value;
                break;
            case DICOMCullingToolsManager.SlicingPlaneAngle.Sagittal:
                _DICOMSlicingPanel._SliceMoveAxisX.value = value;
                break;
            case DICOMCullingToolsManager.SlicingPlaneAngle.Frontal:
                _DICOMSlicingPanel._SliceMoveAxisZ.value = value;
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Creates one item button per plane (sagittal, transverse, frontal), each drawing its plane
    /// through a material from _UIData. A click opens the fullscreen panel with that material and a
    /// translated header. The method also adds the fullscreen exit button, the header label and the
    /// grayscale toggle.
    /// </summary>
    private void SetupSliceViews()
    {
        GameObject saggitalView = AppUIManager.Instance.CreateItemButton(AppManager.Instance._UIData._ItemButtonPrefab, _DICOMSlicingPanel._SaggitalViewRect.parent, "", "MM0493", () =>
        {
            _sliceViewsFullscreenPanel.SetPanelActive(true);
            _sliceViewsFullscreenPanel.CadaverFullScreenImage.material = AppManager.Instance._UIData._DICOMSliceSaggitalMaterial;
            // _fullscreenHeaderText is assigned by the header label created further down this
            // method. The click lambda reads the field only when clicked, so the later assignment
            // is in place by then.
            _fullscreenHeaderText.text = Languages.LanguagesController.Instance.ReturnTranslationofId("MM0493");
        }, _DICOMSlicingPanel._SaggitalViewRect, (ItemButtonInfo itemInfo) =>
        {
            itemInfo.ActivateBorderOnHover();
            _ToolsColoredElements.Add(itemInfo);
            // The button draws with the material asset from _UIData, and the shading and filter
            // handlers write into that same material object, so anything else drawing with it
            // shows the same changes.
            itemInfo._Button.targetGraphic.material = AppManager.Instance._UIData._DICOMSliceSaggitalMaterial;
            // The foreground acts as the cover. It is added to the panel's cover list, tinted with
            // the current theme's normal button colour, and kept in _saggitalCover for the X
            // slider listener.
            _DICOMSlicingPanel._SliceViewsCovers.Add(itemInfo._Foreground);
            itemInfo._Foreground.color = AppManager.Instance._ThemeManager._CurrentTheme._ButtonColors.normalColor;
            _saggitalCover = itemInfo._Foreground;
            OnShadingUpdated += (DICOMTransferFunction transferFunction) => itemInfo._Button.targetGraphic.material.SetTexture("_TFTex", transferFunction.GetTexture());
            OnMinFilterChanged += (float minValue) => itemInfo._Button.targetGraphic.material.SetFloat("_MinVal", minValue);
            OnMaxFilterChanged += (float maxValue) => itemInfo._Button.targetGraphic.material.SetFloat("_MaxVal", maxValue);
            // Doubles the incoming scale until its width reaches the view rect's width. For
            // example, newScale (60, 40) against a width of 200 goes to (120, 80), then (240,
            // 160), and stops. newScale.x must be positive for the loop to end.
            DICOMCullingToolsManager.DICOMScaleChanged += (Vector2 newScale) =>
            {
                Vector2 temp = newScale;
                while(temp.x < _DICOMSlicingPanel._SaggitalViewRect.sizeDelta.x)
                    temp*=2;
                itemInfo._Button.GetComponent<RectTransform>().sizeDelta = temp;
            };
        });
        // Same doubling, applied to the created GameObject. It then anchors the view to the left
        // by half its width plus 20, so a width of 240 gives an x of -140, and keeps the view
        // rect's y.
        DICOMCullingToolsManager.DICOMScaleChanged += (Vector2 newScale) =>
        {
            Vector2 temp = newScale;
            while(temp.x < _DICOMSlicingPanel._SaggitalViewRect.sizeDelta.x)
                temp*=2;
            saggitalView.GetComponent<RectTransform>().sizeDelta = temp;
            saggitalView.GetComponent<RectTransform>().anchoredPosition = new Vector2(-temp.x/2 - 20, _DICOMSlicingPanel._SaggitalViewRect.anchoredPosition.y);
        };


        // Same setup as the sagittal view, but the click also clears the fullscreen image's
        // rotation before showing the transverse material.
        GameObject transverseView = AppUIManager.Instance.CreateItemButton(AppManager.Instance._UIData._ItemButtonPrefab, _DICOMSlicingPanel._TransverseViewRect.parent, "", "MM0494", () =>
        {
            _sliceViewsFullscreenPanel.SetPanelActive(true);
            _sliceViewsFullscreenPanel.CadaverFullScreenImage.transform.localEulerAngles = new Vector3(0, 0, 0);
            _sliceViewsFullscreenPanel.CadaverFullScreenImage.material = AppManager.Instance._UIData._DICOMSliceTransverseMaterial;
            _fullscreenHeaderText.text = Languages.LanguagesController.Instance.ReturnTranslationofId("MM0494");
        }, _DICOMSlicingPanel._TransverseViewRect, (ItemButtonInfo itemInfo) =>
        {
            itemInfo.ActivateBorderOnHover();
            _ToolsColoredElements.Add(itemInfo);
            itemInfo._Button.targetGraphic.material = AppManager.Instance._UIData._DICOMSliceTransverseMaterial;
            _DICOMSlicingPanel._SliceViewsCovers.Add(itemInfo._Foreground);
            itemInfo._Foreground.color = AppManager.Instance._ThemeManager._CurrentTheme._ButtonColors.normalColor;
            _transverseCover = itemInfo._Foreground;
            OnShadingUpdated += (DICOMTransferFunction transferFunction) => itemInfo._Button.targetGraphic.material.SetTexture("_TFTex", transferFunction.GetTexture());
            OnMinFilterChanged += (float minValue) => itemInfo._Button.targetGraphic.material.SetFloat("_MinVal", minValue);
            OnMaxFilterChanged += (float maxValue) => itemInfo._Button.targetGraphic.material.SetFloat("_MaxVal", maxValue);
            DICOMCullingToolsManager.DICOMScaleChanged += (Vector2 newScale) =>
            {
                Vector2 temp = newScale;
                while(temp.x < _DICOMSlicingPanel._TransverseViewRect.sizeDelta.x)
                    temp*=2;
                itemInfo._Button.GetComponent<RectTransform>().sizeDelta = temp;
            };
        });
        // Resizes and positions the transverse view the same way as the sagittal view, measuring
        // against the transverse rect.
        DICOMCullingToolsManager.DICOMScaleChanged += (Vector2 newScale) =>
        {
            Vector2 temp = newScale;
            while(temp.x < _DICOMSlicingPanel._TransverseViewRect.sizeDelta.x)
                temp*=2;
            transverseView.GetComponent<RectTransform>().sizeDelta = temp;
            transverseView.GetComponent<RectTransform>().anchoredPosition = new Vector2(-temp.x/2 - 20, _DICOMSlicingPanel._TransverseViewRect.anchoredPosition.y);
        };

        // Frontal view, built the same way. Its click also clears the fullscreen image's rotation.
        GameObject frontalView = AppUIManager.Instance.CreateItemButton(AppManager.Instance._UIData._ItemButtonPrefab, _DICOMSlicingPanel._FrontalViewRect.parent, "", "MM0495", () =>
        {
            _sliceViewsFullscreenPanel.SetPanelActive(true);
            _sliceViewsFullscreenPanel.CadaverFullScreenImage.transform.localEulerAngles = new Vector3(0, 0, 0);
            _sliceViewsFullscreenPanel.CadaverFullScreenImage.material = AppManager.Instance._UIData._DICOMSliceFrontalMaterial;
            _fullscreenHeaderText.text = Languages.LanguagesController.Instance.ReturnTranslationofId("MM0495");
        }, _DICOMSlicingPanel._FrontalViewRect, (ItemButtonInfo itemInfo) =>
        {
            itemInfo.ActivateBorderOnHover();
            _ToolsColoredElements.Add(itemInfo);
            itemInfo._Button.targetGraphic.material = AppManager.Instance._UIData._DICOMSliceFrontalMaterial;
            _DICOMSlicingPanel._SliceViewsCovers.Add(itemInfo._Foreground);
            itemInfo._Foreground.color = AppManager.Instance._ThemeManager._CurrentTheme._ButtonColors.normalColor;
            _frontalCover = itemInfo._Foreground;
            OnShadingUpdated += (DICOMTransferFunction transferFunction) => itemInfo._Button.targetGraphic.material.SetTexture("_TFTex", transferFunction.GetTexture());
            OnMinFilterChanged += (float minValue) => itemInfo._Button.targetGraphic.material.SetFloat("_MinVal", minValue);
            OnMaxFilterChanged += (float maxValue) => itemInfo._Button.targetGraphic.material.SetFloat("_MaxVal", maxValue);
            DICOMCullingToolsManager.DICOMScaleChanged += (Vector2 newScale) =>
            {
                Vector2 temp = newScale;
                while(temp.x < _DICOMSlicingPanel._FrontalViewRect.sizeDelta.x)
                    temp*=2;
                itemInfo._Button.GetComponent<RectTransform>().sizeDelta = temp;
            };
        });
        // Only this frontal handler also sizes the fullscreen image, at three times the doubled
        // view size. A frontal size of (240, 160) makes the fullscreen image (720, 480).
        DICOMCullingToolsManager.DICOMScaleChanged += (Vector2 newScale) =>
        {
            Vector2 temp = newScale;
            while(temp.x < _DICOMSlicingPanel._FrontalViewRect.sizeDelta.x)
                temp*=2;
            frontalView.GetComponent<RectTransform>().sizeDelta = temp;
            frontalView.GetComponent<RectTransform>().anchoredPosition = new Vector2(-temp.x/2 - 20, _DICOMSlicingPanel._FrontalViewRect.anchoredPosition.y);
            _sliceViewsFullscreenPanel.CadaverFullScreenImage.GetComponent<RectTransform>().sizeDelta = 3*temp;
        };


        // Closing the fullscreen panel also sets its image material to null, so the image no
        // longer holds the last slice material.
        AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, _sliceViewsFullscreenPanel._ExitCadaverButtonRect.parent, "I0120", "", ItemStatus.Active,() =>
        {
            _sliceViewsFullscreenPanel.SetPanelActive(false);
            _sliceViewsFullscreenPanel.CadaverFullScreenImage.material = null;
        }, _sliceViewsFullscreenPanel._ExitCadaverButtonRect, (MenuButtonInfo menubuttoninfo) => 
        {
            _sliceViewsFullscreenPanel._ColoredElements.Add(menubuttoninfo);
        });

        // The label's text component is kept in _fullscreenHeaderText so the view click handlers
        // can write the translated plane name into it.
        AppUIManager.Instance.CreateTextLabel(AppManager.Instance._UIData._LabelPrefab, _sliceViewsFullscreenPanel._CadaverFullScreenHeader.transform.parent, "", AppManager.Instance._UIData._HeaderTextSettings, _sliceViewsFullscreenPanel._CadaverFullScreenHeaderRect, "", (ItemTextInfo textinfo) => 
        {
            _sliceViewsFullscreenPanel._ColoredElements.Add(textinfo);
            _fullscreenHeaderText = textinfo._LabelText;
        });

        // Desktop grayscale toggle. It raises ShowGreyScale, records the state and passes it to
        // the manager's SetGrayscale.
        AppUIManager.Instance.CreateMenuToggle(AppManager.Instance._UIData._MenuTogglePrefab, _DICOMSlicingPanel._ToggleColorsRect.parent, "I0134", "", ItemStatus.Active,(bool status) =>
        {
            ShowGreyScale?.Invoke(status);
            _grayscaleShowing = status;
            DICOMCullingToolsManager.SetGrayscale(_grayscaleShowing);
        }, _DICOMSlicingPanel._ToggleColorsRect, (MenuToggleInfo menuToggleInfo) =>
        {
            // The toggle is exposed through a Func so UpdateValues can reach it without holding it
            // in a separate field.
            GrayscaleToggle = () => {return menuToggleInfo._Toggle;};
            // When the shading changes while grayscale is on, the flag is cleared and the toggle
            // is switched off without notification, so ShowGreyScale and SetGrayscale are not
            // called again from here.
            OnShadingUpdated += (DICOMTransferFunction transferFunction) =>
            {
                if (_grayscaleShowing)
                {
                    _grayscaleShowing = false;
                    menuToggleInfo.SetIsOnWithoutNotify(false);
                }
            };
            _ToolsColoredElements.Add(menuToggleInfo);
        });
    }

    /// <summary>
    /// Runs when a drag of the slicing window begins. The axis view panel moves up to the slicing
    /// panel's parent, keeping its world position, so it stays in place while the settings window
    /// is dragged.
    /// </summary>
    private void DettachAxisViewsPanel()
    {
        _DICOMSlicingPanel._SliceAxisViewPanel.transform.SetParent(_DICOMSlicingPanel.transform.parent, true);
    }

    /// <summary>
    /// Runs on release and puts the axis view panel back under the slicing panel, again keeping its
    /// world position.
    /// </summary>
    private void AttachAxisViewsPanel()
    {
        _DICOMSlicingPanel._SliceAxisViewPanel.transform.SetParent(_DICOMSlicingPanel.transform, true);
    }

    /// <summary>
    /// Desktop close for the cutoff settings, done by switching off the toggle registered under the
    /// Cutoff key.
    /// </summary>
    private void SetupCloseCutoffToolSettingsButton_Desktop()
    {
        AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, _DICOMCutoffPanel._CloseCutoffToolSettingsButtonPosition.parent, "I0120", "", ItemStatus.Active,() =>
        {
            CutoffToggleToClose(DICOMFunctionsIds.Cutoff.ToString()).isOn = false;
        }, _DICOMCutoffPanel._CloseCutoffToolSettingsButtonPosition, (MenuButtonInfo buttonInfo) =>
        {
            _ToolsColoredElements.Add(buttonInfo);
        });
    }

    /// <summary>
    /// VR variant. After the toggle is switched off, it broadcasts a CutoffTool message carrying
    /// function 4 and "isClose" when the network check passes.
    /// </summary>
    private void SetupCloseCutoffToolSettingsButton_VR()
    {
        AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, _DICOMCutoffPanel._CloseCutoffToolSettingsButtonPosition.parent, "I0005", "", ItemStatus.Active, () =>
        {
            CutoffToggleToClose(DICOMFunctionsIds.Cutoff.ToString()).isOn = false;
            if (!NetworkManager.Instance.CheckNet())
                return;
            var data = new Dictionary<string, object>
            {
                {"CutOffFunction", 4},
                {"isClose", true},
                {"Order", NetworkManager.IncStateCounter()}
            };
            NetworkManager.OnModeAction?.Invoke(NetworkMessageIDs.CutoffTool, data);
        }, _DICOMCutoffPanel._CloseCutoffToolSettingsButtonPosition, (MenuButtonInfo buttonInfo) =>
        {
            _ToolsColoredElements.Add(buttonInfo);
        });
    }

    /// <summary>
    /// Built on both platforms. It raises OnResetCutoff on the manager, which runs the
    /// ResetCutoffTool handlers; this button sends no network message.
    /// </summary>
    private void SetupResetCutoffToolSettingsButton()
    {
        AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, _DICOMCutoffPanel._ResetCutoffToolSettingsButtonPosition.parent, "I0055", "", ItemStatus.Active,() =>
        {
            DICOMCullingToolsManager.OnResetCutoff?.Invoke();
        }, _DICOMCutoffPanel._ResetCutoffToolSettingsButtonPosition, (MenuButtonInfo buttonInfo) =>
        {
            _ToolsColoredElements.Add(buttonInfo);
        });
    }

    /// <summary>
    /// Both mode toggles join the ToggleGroup on the settings window. Their listeners ignore the
    /// bool, so a toggle switched off by the group still calls ChangeCutoffMode with its own mode.
    /// Unity's ToggleGroup switches the other toggles off before the chosen one reports, so the
    /// mode of the toggle turned on is the last call made.
    /// </summary>
    private void SetupCutoffToolModeButtons()
    {
        AppUIManager.Instance.CreateMenuToggle(AppManager.Instance._UIData._MenuTogglePrefab, _DICOMCutoffPanel._CutoffExclusiveTogglePosition.parent, "I0114", "", ItemStatus.Active, (bool value) =>
        {
            DICOMCullingToolsManager.ChangeCutoffMode(CutoutType.Exclusive);
        }, _DICOMCutoffPanel._CutoffExclusiveTogglePosition, (MenuToggleInfo toggleinfo) =>
        {
            toggleinfo._Toggle.group = _DICOMCutoffPanel._CutoffToolSettingsWindow.GetComponent<ToggleGroup>();
            _CutoffExclusiveToggle = toggleinfo._Toggle;
            _ToolsColoredElements.Add(toggleinfo);
            // Turned on inside the creation callback, after its listener was attached, so the
            // exclusive mode can reach the manager at startup.
            toggleinfo._Toggle.isOn = true;
        });
        AppUIManager.Instance.CreateMenuToggle(AppManager.Instance._UIData._MenuTogglePrefab, _DICOMCutoffPanel._CutoffInclusiveTogglePosition.parent, "I0115", "", ItemStatus.Active,(bool value) =>
        {
            DICOMCullingToolsManager.ChangeCutoffMode(CutoutType.Inclusive);
        }, _DICOMCutoffPanel._CutoffInclusiveTogglePosition, (MenuToggleInfo toggleinfo) =>
        {
            toggleinfo._Toggle.group = _DICOMCutoffPanel._CutoffToolSettingsWindow.GetComponent<ToggleGroup>();
            _CutoffInclusiveToggle = toggleinfo._Toggle;
            _ToolsColoredElements.Add(toggleinfo);
        });    }

    /// <summary>
    /// Desktop only, because it needs CutOffSliderLimit. Each axis gets a symmetric range around
    /// zero, forwards its raw value to UpdateCutoffPosition, and is then centred at 0.
    /// </summary>
    private void SetupCutoffToolMovingSliders()
    {
        if (_DICOMCutoffPanel._CutoffMoveAxisX != null) // X Axis
        {
            _DICOMCutoffPanel._CutoffMoveAxisX.minValue = -CutOffSliderLimit();
            _DICOMCutoffPanel._CutoffMoveAxisX.maxValue = CutOffSliderLimit();
            _DICOMCutoffPanel._CutoffMoveAxisX.onValueChanged.AddListener((float sliderValue) =>
            {
                DICOMCullingToolsManager.UpdateCutoffPosition(DICOMCullingToolsManager.CutoffBoxAxis.X, sliderValue);
            });
            _DICOMCutoffPanel._CutoffMoveAxisX.value = 0f;
        }

        if (_DICOMCutoffPanel._CutoffMoveAxisY != null) // Y Axis
        {
            _DICOMCutoffPanel._CutoffMoveAxisY.minValue = -CutOffSliderLimit();
            _DICOMCutoffPanel._CutoffMoveAxisY.maxValue = CutOffSliderLimit();
            _DICOMCutoffPanel._CutoffMoveAxisY.onValueChanged.AddListener((float sliderValue) =>
            {
                DICOMCullingToolsManager.UpdateCutoffPosition(DICOMCullingToolsManager.CutoffBoxAxis.Y, sliderValue);
            });
            _DICOMCutoffPanel._CutoffMoveAxisY.value = 0f;
        }

        if (_DICOMCutoffPanel._CutoffMoveAxisZ != null) // Z Axis
        {
            _DICOMCutoffPanel._CutoffMoveAxisZ.minValue = -CutOffSliderLimit();
            _DICOMCutoffPanel._CutoffMoveAxisZ.maxValue = CutOffSliderLimit();
            _DICOMCutoffPanel._CutoffMoveAxisZ.onValueChanged.AddListener((float sliderValue) =>
            {
                DICOMCullingToolsManager.UpdateCutoffPosition(DICOMCullingToolsManager.CutoffBoxAxis.Z, sliderValue);
            });
            _DICOMCutoffPanel._CutoffMoveAxisZ.value = 0f;
        }
        // The container is activated only after the three sliders are configured.
        _DICOMCutoffPanel._MovingSlidersContainer.SetActive(true);

    }

    /// <summary>
    /// Shared by both platforms and called from SetupUI. The range comes from the cutoff scale
    /// constants, and assigning the default after adding the listener lets the starting scale reach
    /// UpdateCutoffScale.
    /// </summary>
    private void SetupCutoffToolScaleSlider()
    {
        if (_DICOMCutoffPanel._CutoffToolScale != null)
        {
            _DICOMCutoffPanel._CutoffToolScale.minValue = DICOMConstants._CUTOFF_SCALE_MIN;
            _DICOMCutoffPanel._CutoffToolScale.maxValue = DICOMConstants._CUTOFF_SCALE_MAX;
            _DICOMCutoffPanel._CutoffToolScale.onValueChanged.AddListener((float sliderValue) =>
            {
                DICOMCullingToolsManager.UpdateCutoffScale(sliderValue);
            });
            _DICOMCutoffPanel._CutoffToolScale.value = DICOMConstants._CUTOFF_SCALE_DEFAULT;
        }
    }

    /// <summary>
    /// Runs in response to the manager's own reset, so the sliders are moved with
    /// SetValueWithoutNotify and do not call UpdateCutoffPosition back. Y is placed at its minimum:
    /// with a limit of 0.5 it goes to -0.5, while X and Z return to 0.
    /// </summary>
    private void SetupResetCutoffTool_Desktop()
    {
        ResetCutoffTool += () =>
        {
            _DICOMCutoffPanel._CutoffMoveAxisX.SetValueWithoutNotify(0f);
            _DICOMCutoffPanel._CutoffMoveAxisY.SetValueWithoutNotify(-_DICOMCutoffPanel._CutoffMoveAxisY.maxValue);
            _DICOMCutoffPanel._CutoffMoveAxisZ.SetValueWithoutNotify(0f);
            Tester.Error("LIMIT " + CutOffSliderLimit());
        };
    }

    /// <summary>
    /// Reads CutOffSliderLimit again for every bound, so the ranges follow the currently loaded
    /// volume. When the new range excludes a slider's current value, the slider clamps it and
    /// notifies its listener, which moves the cutoff box.
    /// </summary>
    private void UpdateSliderLimits()
    {
        _DICOMCutoffPanel._CutoffMoveAxisX.minValue = -CutOffSliderLimit();
        _DICOMCutoffPanel._CutoffMoveAxisX.maxValue = CutOffSliderLimit();

        _DICOMCutoffPanel._CutoffMoveAxisY.minValue = -CutOffSliderLimit();
        _DICOMCutoffPanel._CutoffMoveAxisY.maxValue = CutOffSliderLimit();

        _DICOMCutoffPanel._CutoffMoveAxisZ.minValue = -CutOffSliderLimit();
        _DICOMCutoffPanel._CutoffMoveAxisZ.maxValue = CutOffSliderLimit();
    }

    /// <summary>
    /// On VR the cutoff reset handler only logs.
    /// </summary>
    private void SetupResetCutoffTool_VR()
    {
        ResetCutoffTool += () =>
        {
            Tester.Log("RESET CUTOFF TOOL IN VR");
        };
    }

    /// <summary>
    /// Handler shared by both platforms. The scale returns to its default silently, but the
    /// exclusive toggle is set through isOn, so if it was off its listener calls
    /// ChangeCutoffMode(Exclusive) on the manager.
    /// </summary>
    private void SetupResetCutoffTool()
    {
        ResetCutoffTool += () =>
        {
            _DICOMCutoffPanel._CutoffToolScale.SetValueWithoutNotify(DICOMConstants._CUTOFF_SCALE_DEFAULT);
            _CutoffExclusiveToggle.isOn = true;
        };
    }

    /// <summary>
    /// This uses the same remapping as the slice sliders. X follows the negated box x, Y follows
    /// box z, and Z follows the negated box y. A box at (0.2, 0.1, -0.4) sets the sliders to X
    /// -0.2, Y -0.4 and Z -0.1. On desktop the sliders take the current limits first, so the
    /// values are not clamped to the previous range.
    /// </summary>
    public void SetCutoffPositionSlider(Vector3 boxPosition)
    {
        // CutOffSliderLimit exists only on desktop, so the limits are refreshed only there. VR
        // sliders keep their configured range.
        if (!AppManager.Instance._IsVR)
            UpdateSliderLimits();
        _DICOMCutoffPanel._CutoffMoveAxisX.value = -boxPosition.x;
        _DICOMCutoffPanel._CutoffMoveAxisY.value = boxPosition.z;
        _DICOMCutoffPanel._CutoffMoveAxisZ.value = -boxPosition.y;
    }

    /// <summary>
    /// Only the x component drives the single uniform scale slider. A box scale of (0.8, 0.8, 0.8)
    /// sets it to 0.8, clamped to the scale range, and the change reaches UpdateCutoffScale through
    /// the listener.
    /// </summary>
    public void SetCutoffScaleSlider(Vector3 boxScale)
    {
        _DICOMCutoffPanel._CutoffToolScale.value = boxScale.x;
    }

    /// <summary>
    /// Any type other than Exclusive selects the inclusive toggle. Going through isOn runs the
    /// group's listeners, so the manager receives the mode again.
    /// </summary>
    public void SetCutoutType(CutoutType cutoutType)
    {
        if (cutoutType == CutoutType.Exclusive)
            _CutoffExclusiveToggle.isOn = true;
        else
            _CutoffInclusiveToggle.isOn = true;
    }

    /// <summary>
    /// Builds the pins panel controls (close, visibility, delete and title). The visibility toggle
    /// starts on and is registered under ToolType.Pin so saved scenes and network messages can
    /// change it later.
    /// </summary>
    private void SetupPins()
    {
        AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, _DICOMPinsPanel._ClosePinsToolSettingsButtonRect.parent, "I0005", "", ItemStatus.Active, () =>
        {
            PinsToggleToClose(DICOMFunctionsIds.Pins.ToString()).isOn = false;
        },_DICOMPinsPanel._ClosePinsToolSettingsButtonRect, (MenuButtonInfo buttonInfo) =>
        {
            _ToolsColoredElements.Add(buttonInfo);
        });
        AppUIManager.Instance.CreateMenuToggle(AppManager.Instance._UIData._MenuTogglePrefab, _DICOMPinsPanel._HidePinsToggleRect.parent, "I0027", "", ItemStatus.Active,(bool status) =>
        {
            // Passes the toggle's new state straight on as the visibility of every pin instance.
            DICOMToolsManager.ToggleToolInstancesVisibility(ToolType.Pin, status);
        }, _DICOMPinsPanel._HidePinsToggleRect, (MenuToggleInfo toggleinfo) =>
        {
            toggleinfo._Toggle.isOn = true;
            _ToolsColoredElements.Add(toggleinfo);
            _toolsVisibilityToggles.Add(ToolType.Pin, toggleinfo);
        });
        AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, _DICOMPinsPanel._DeletePinsButtonRect.parent, "I0116", "", ItemStatus.Active,() =>
        {
            DICOMToolsManager.DeleteToolInstances(ToolType.Pin);
        }, _DICOMPinsPanel._DeletePinsButtonRect, (MenuButtonInfo toggleinfo) =>
        {
            _ToolsColoredElements.Add(toggleinfo);
        });
        AppUIManager.Instance.CreateTextLabel(AppManager.Instance._UIData._LabelPrefab, _DICOMPinsPanel._PanelTitleRect.parent, "Pins", AppManager.Instance._UIData._HeaderTextSettings, _DICOMPinsPanel._PanelTitleRect, "MM0501", (ItemTextInfo textInfo) =>
        {
            _ToolsColoredElements.Add(textInfo);
        });
    }
    /// <summary>
    /// Each preset toggle is made by tinting the hidden template's graphic and then cloning it, so
    /// the clone takes the tint the template has at that moment. The template ends up carrying the
    /// last tint (_PaintColor). The listeners act only when a toggle turns on, so a toggle turning
    /// off never changes the pin colour.
    /// </summary>
    private void SetupPinsColorPicker()
    {
        foreach (Color color in AppManager.Instance._UIData._ColorPresets)
        {
            _DICOMPinsPanel._ColorPreset.GetComponent<Toggle>().targetGraphic.color = color;
            // Copied into a local so each listener keeps its own colour.
            Color colorPreset = color;
            GameObject newTogglePreset = GameObject.Instantiate(_DICOMPinsPanel._ColorPreset, _DICOMPinsPanel._ColorContainter);
            newTogglePreset.SetActive(true);
            newTogglePreset.GetComponent<Toggle>().onValueChanged.AddListener((bool status) =>
            {
                if (status)
                {
                    DICOMToolsManager.SetPinColor(colorPreset);
                }
            });
        }

        // After the configured presets, three fixed colours from _UIData are added in the same
        // way.
        _DICOMPinsPanel._ColorPreset.GetComponent<Toggle>().targetGraphic.color = AppManager.Instance._UIData._GrowthColor;
        GameObject newTogglePreset2 = GameObject.Instantiate(_DICOMPinsPanel._ColorPreset, _DICOMPinsPanel._ColorContainter);
        Color colorPreset2 = AppManager.Instance._UIData._GrowthColor;
        newTogglePreset2.SetActive(true);
        newTogglePreset2.GetComponent<Toggle>().onValueChanged.AddListener((bool status) =>
        {
            if (status)
            {
                DICOMToolsManager.SetPinColor(colorPreset2);
            }
        });

        _DICOMPinsPanel._ColorPreset.GetComponent<Toggle>().targetGraphic.color = AppManager.Instance._UIData._PainColor;
        GameObject newTogglePreset3 = GameObject.Instantiate(_DICOMPinsPanel._ColorPreset, _DICOMPinsPanel._ColorContainter);
        Color colorPreset3 = AppManager.Instance._UIData._PainColor;
        newTogglePreset3.SetActive(true);
        newTogglePreset3.GetComponent<Toggle>().onValueChanged.AddListener((bool status) =>
        {
            if (status)
            {
                DICOMToolsManager.SetPinColor(colorPreset3);
            }
        });

        _DICOMPinsPanel._ColorPreset.GetComponent<Toggle>().targetGraphic.color = AppManager.Instance._UIData._PaintColor;
        GameObject newTogglePreset4 = GameObject.Instantiate(_DICOMPinsPanel._ColorPreset, _DICOMPinsPanel._ColorContainter);
        Color colorPreset4 = AppManager.Instance._UIData._PaintColor;
        newTogglePreset4.SetActive(true);
        newTogglePreset4.GetComponent<Toggle>().onValueChanged.AddListener((bool status) =>
        {
            if (status)
            {
                DICOMToolsManager.SetPinColor(colorPreset4);
            }
        });
    }
    /// <summary>
    /// Builds the paint panel controls the same way as the pins panel, registering the visibility
    /// toggle under ToolType.Paint.
    /// </summary>
    private void SetupPaint()
    {
        AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, _DICOMPaintPanel._ClosePaintToolSettingsButtonRect.parent, "I0005", "", ItemStatus.Active, () =>
        {
            PaintToggleToClose(DICOMFunctionsIds.Paint.ToString()).isOn = false;
        }, _DICOMPaintPanel._ClosePaintToolSettingsButtonRect, (MenuButtonInfo buttonInfo) =>
        {
            _ToolsColoredElements.Add(buttonInfo);
        });
        AppUIManager.Instance.CreateTextLabel(AppManager.Instance._UIData._LabelPrefab, _DICOMPaintPanel._PanelTitleRect.parent, "Draw", AppManager.Instance._UIData._HeaderTextSettings, _DICOMPaintPanel._PanelTitleRect, "MM214", (ItemTextInfo textInfo) =>
        {
            _ToolsColoredElements.Add(textInfo);
        });
        AppUIManager.Instance.CreateMenuToggle(AppManager.Instance._UIData._MenuTogglePrefab, _DICOMPaintPanel._HidePaintToggleRect.parent, "I0027", "", ItemStatus.Active,(bool status) =>
        {
            DICOMToolsManager.ToggleToolInstancesVisibility(ToolType.Paint, status);
        }, _DICOMPaintPanel._HidePaintToggleRect, (MenuToggleInfo toggleinfo) =>
        {
            toggleinfo._Toggle.isOn = true;
            _ToolsColoredElements.Add(toggleinfo);
            _toolsVisibilityToggles.Add(ToolType.Paint, toggleinfo);
        });
        AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, _DICOMPaintPanel._DeletePaintButtonRect.parent, "I0116", "", ItemStatus.Active, () =>
        {
            DICOMToolsManager.DeleteToolInstances(ToolType.Paint);
        }, _DICOMPaintPanel._DeletePaintButtonRect, (MenuButtonInfo toggleinfo) =>
        {
            _ToolsColoredElements.Add(toggleinfo);
        });
    }

    /// <summary>
    /// Builds the brush size controls: a decrease button, a value label and an increase button,
    /// each drawn over the background masks collected in _BackgroundImages.
    /// </summary>
    private void SetupBrushSizeUI()
    {
        _BackgroundImages.Add(_DICOMPaintPanel._PaintSettings._AdjustValueBackground);
        _BackgroundImages.Add(_DICOMPaintPanel._PaintSettings._IncreaseBackgroundMask);
        _BackgroundImages.Add(_DICOMPaintPanel._PaintSettings._DecreaseBackgroundMask);

        GameObject decreaseBrush = AppUIManager.Instance.CreateIconButton(AppManager.Instance._UIData._MenuButtonPrefab, _DICOMPaintPanel._PaintSettings._ReduceValuePosition.parent, "I0004", "", ItemStatus.Active, () =>
        {
            // Both buttons are enabled before the adjustment, then each is set from the Paint
            // tool's CanDecreaseBrushSize or CanIncreaseBrushSize, so a button greys out once the
            // size reaches its limit. The readout shows the normalized size rounded to a whole
            // number, so 3.6 shows as 4.
            _decreaseSizeButton.interactable = true;
            _increaseSizeButton.interactable = true;
            DICOMToolsManager.GetTool<Paint>().AdjustBrushSize(-1);
            _decreaseSizeButton.interactable = DICOMToolsManager.GetTool<Paint>().CanDecreaseBrushSize();
            _increaseSizeButton.interactable = DICOMToolsManager.GetTool<Paint>().CanIncreaseBrushSize();
            _DICOMPaintPanel._PaintSettings._AdjustValueText.text = DICOMToolsManager.GetTool<Paint>().GetCurrentBrushSizeNormalized().ToString("0.");
            if(!NetworkManager.Instance.CheckNet())
                return;
            // The message carries the step (-1 here, 1 on the increase button) rather than the
            // resulting size, under ToolType.Paint on the SetToolDataUpdate channel.
            var data = new Dictionary<string, object>
            {
                {"Change", 1},
                {"BrushChange", -1},
                {"ToolType", ToolType.Paint},
                {"Order", NetworkManager.IncStateCounter()}
            };
            NetworkManager.OnModeAction?.Invoke(NetworkMessageIDs.SetToolDataUpdate, data);
        }, _DICOMPaintPanel._PaintSettings._ReduceValuePosition, (MenuButtonInfo buttonInfo) =>
        {
            _decreaseSizeButton = buttonInfo._Button;
            _ToolsColoredElements.Add(buttonInfo);
        }, null, null, _DICOMPaintPanel._PaintSettings._DecreaseBackgroundMask);

        // The decrease button reuses the increase icon. Centring the pivot and flipping the x
        // scale to -1 mirrors it in place.
        decreaseBrush.GetComponent<RectTransform>().SetPivot(new Vector2(0.5f, 0.5f));
        decreaseBrush.transform.localScale = new Vector3(-1, 1, 1);

        AppUIManager.Instance.CreateTextLabel(AppManager.Instance._UIData._LabelPrefab, _DICOMPaintPanel._PaintSettings._AdjustValueRect.parent, "0", AppManager.Instance._UIData._HeaderTextSettings, _DICOMPaintPanel._PaintSettings._AdjustValueRect, "", (ItemTextInfo textInfo) =>
        {
            _DICOMPaintPanel._PaintSettings._AdjustValueText = textInfo._LabelText;
            _ToolsColoredElements.Add(textInfo);
        });

        AppUIManager.Instance.CreateIconButton(AppManager.Instance._UIData._MenuButtonPrefab, _DICOMPaintPanel._PaintSettings._IncreaseValuePosition.parent, "I0004", "", ItemStatus.Active, () =>
        {
            _decreaseSizeButton.interactable = true;
            _increaseSizeButton.interactable = true;
            DICOMToolsManager.GetTool<Paint>().AdjustBrushSize(1);
            _decreaseSizeButton.interactable = DICOMToolsManager.GetTool<Paint>().CanDecreaseBrushSize();
            _increaseSizeButton.interactable = DICOMToolsManager.GetTool<Paint>().CanIncreaseBrushSize();
            _DICOMPaintPanel._PaintSettings._AdjustValueText.text = DICOMToolsManager.GetTool<Paint>().GetCurrentBrushSizeNormalized().ToString("0.");
            if(!NetworkManager.Instance.CheckNet())
                return;
            var data = new Dictionary<string, object>
            {
                {"Change", 1},
                {"BrushChange", 1},
                {"ToolType", ToolType.Paint},
                {"Order", NetworkManager.IncStateCounter()}
            };
            NetworkManager.OnModeAction?.Invoke(NetworkMessageIDs.SetToolDataUpdate, data);
        }, _DICOMPaintPanel._PaintSettings._IncreaseValuePosition, (MenuButtonInfo buttonInfo) =>
        {
            _increaseSizeButton = buttonInfo._Button;
            _ToolsColoredElements.Add(buttonInfo);
        }, null, null, _DICOMPaintPanel._PaintSettings._IncreaseBackgroundMask);

        // Registering the title with the languages controller lets later language changes update
        // it, and the next statement writes the current translation right away.
        TranslatedText translated = new TranslatedText();
        translated._LabelText = _DICOMPaintPanel._PaintSettings._AdjustValueTitle;
        translated._TextId = "MM193";
        Languages.LanguagesController.Instance._TextsToTranslate.Add(translated);

        _DICOMPaintPanel._PaintSettings._AdjustValueTitle.text = Languages.LanguagesController.Instance.ReturnTranslationofId("MM193");
        // Sets the initial readout and button states from the tool's current brush size, so a size
        // already at a limit starts with that button disabled.
        _DICOMPaintPanel._PaintSettings._AdjustValueText.text = DICOMToolsManager.GetTool<Paint>().GetCurrentBrushSizeNormalized().ToString("0.");

        _decreaseSizeButton.interactable = DICOMToolsManager.GetTool<Paint>().CanDecreaseBrushSize();
        _increaseSizeButton.interactable = DICOMToolsManager.GetTool<Paint>().CanIncreaseBrushSize();

    }
    /// <summary>
    /// Same preset scheme as the pins picker, but the listeners set the paint colour.
    /// </summary>
    private void SetupPaintColorPicker()
    {
        foreach (Color color in AppManager.Instance._UIData._ColorPresets)
        {
            _DICOMPaintPanel._ColorPreset.GetComponent<Toggle>().targetGraphic.color = color;
            Color colorPreset = color;
            GameObject newTogglePreset = GameObject.Instantiate(_DICOMPaintPanel._ColorPreset, _DICOMPaintPanel._ColorContainter);
            newTogglePreset.SetActive(true);
            newTogglePreset.GetComponent<Toggle>().onValueChanged.AddListener((bool status) =>
            {
                if (status)
                {
                    DICOMToolsManager.SetPaintColor(colorPreset);
                }
            });
        }

        _DICOMPaintPanel._ColorPreset.GetComponent<Toggle>().targetGraphic.color = AppManager.Instance._UIData._GrowthColor;
        GameObject newTogglePreset2 = GameObject.Instantiate(_DICOMPaintPanel._ColorPreset, _DICOMPaintPanel._ColorContainter);
        Color colorPreset2 = AppManager.Instance._UIData._GrowthColor;
        newTogglePreset2.SetActive(true);
        newTogglePreset2.GetComponent<Toggle>().onValueChanged.AddListener((bool status) =>
        {
            if (status)
            {
                DICOMToolsManager.SetPaintColor(colorPreset2);
            }
        });

        _DICOMPaintPanel._ColorPreset.GetComponent<Toggle>().targetGraphic.color = AppManager.Instance._UIData._PainColor;
        GameObject newTogglePreset3 = GameObject.Instantiate(_DICOMPaintPanel._ColorPreset, _DICOMPaintPanel._ColorContainter);
        Color colorPreset3 = AppManager.Instance._UIData._PainColor;
        newTogglePreset3.SetActive(true);
        newTogglePreset3.GetComponent<Toggle>().onValueChanged.AddListener((bool status) =>
        {
            if (status)
            {
                DICOMToolsManager.SetPaintColor(colorPreset3);
            }
        });

        _DICOMPaintPanel._ColorPreset.GetComponent<Toggle>().targetGraphic.color = AppManager.Instance._UIData._PaintColor;
        GameObject newTogglePreset4 = GameObject.Instantiate(_DICOMPaintPanel._ColorPreset, _DICOMPaintPanel._ColorContainter);
        Color colorPreset4 = AppManager.Instance._UIData._PaintColor;
        newTogglePreset4.SetActive(true);
        newTogglePreset4.GetComponent<Toggle>().onValueChanged.AddListener((bool status) =>
        {
            if (status)
            {
                DICOMToolsManager.SetPaintColor(colorPreset4);
            }
        });
    }
    /// <summary>
    /// Builds the distance panel controls the same way as the pins panel, registering the
    /// visibility toggle under ToolType.Distance.
    /// </summary>
    private void SetupDistance()
    {
        AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, _DICOMDistancePanel._CloseDistanceToolSettingsButtonRect.parent, "I0005", "", ItemStatus.Active, () =>
        {
            DistanceToggleToClose(DICOMFunctionsIds.Distance.ToString()).isOn = false;
        }, _DICOMDistancePanel._CloseDistanceToolSettingsButtonRect, (MenuButtonInfo buttonInfo) =>
        {
            _ToolsColoredElements.Add(buttonInfo);
        });
        AppUIManager.Instance.CreateTextLabel(AppManager.Instance._UIData._LabelPrefab, _DICOMDistancePanel._PanelTitleRect.parent, "Measurement Settings", AppManager.Instance._UIData._HeaderTextSettings, _DICOMDistancePanel._PanelTitleRect, "MM0502", (ItemTextInfo textInfo) =>
        {
            _ToolsColoredElements.Add(textInfo);
        });
        AppUIManager.Instance.CreateMenuToggle(AppManager.Instance._UIData._MenuTogglePrefab, _DICOMDistancePanel._HideDistanceToggleRect.parent, "I0027", "", ItemStatus.Active, (bool status) =>
        {
            DICOMToolsManager.ToggleToolInstancesVisibility(ToolType.Distance, status);
        }, _DICOMDistancePanel._HideDistanceToggleRect, (MenuToggleInfo toggleinfo) =>
        {
            toggleinfo._Toggle.isOn = true;
            _ToolsColoredElements.Add(toggleinfo);
            _toolsVisibilityToggles.Add(ToolType.Distance, toggleinfo);
        });
        AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, _DICOMDistancePanel._DeleteDistanceButtonRect.parent, "I0116", "", ItemStatus.Active,() =>
        {
            DICOMToolsManager.DeleteToolInstances(ToolType.Distance);
        }, _DICOMDistancePanel._DeleteDistanceButtonRect, (MenuButtonInfo toggleinfo) =>
        {
            _ToolsColoredElements.Add(toggleinfo);
        });
    }
    /// <summary>
    /// Same preset scheme as the pins picker, but the listeners set the distance colour.
    /// </summary>
    private void SetupDistanceColorPicker()
    {
        foreach (Color color in AppManager.Instance._UIData._ColorPresets)
        {
            _DICOMDistancePanel._ColorPreset.GetComponent<Toggle>().targetGraphic.color = color;
            Color colorPreset = color;
            GameObject newTogglePreset = GameObject.Instantiate(_DICOMDistancePanel._ColorPreset, _DICOMDistancePanel._ColorContainter);
            newTogglePreset.SetActive(true);
            newTogglePreset.GetComponent<Toggle>().onValueChanged.AddListener((bool status) =>
            {
                if (status)
                {
                    DICOMToolsManager.SetDistanceColor(colorPreset);
                }
            });
        }

        _DICOMDistancePanel._ColorPreset.GetComponent<Toggle>().targetGraphic.color = AppManager.Instance._UIData._GrowthColor;
        GameObject newTogglePreset2 = GameObject.Instantiate(_DICOMDistancePanel._ColorPreset, _DICOMDistancePanel._ColorContainter);
        Color colorPreset2 = AppManager.Instance._UIData._GrowthColor;
        newTogglePreset2.SetActive(true);
        newTogglePreset2.GetComponent<Toggle>().onValueChanged.AddListener((bool status) =>
        {
            if (status)
            {
                DICOMToolsManager.SetDistanceColor(colorPreset2);
            }
        });

        _DICOMDistancePanel._ColorPreset.GetComponent<Toggle>().targetGraphic.color = AppManager.Instance._UIData._PainColor;
        GameObject newTogglePreset3 = GameObject.Instantiate(_DICOMDistancePanel._ColorPreset, _DICOMDistancePanel._ColorContainter);
        Color colorPreset3 = AppManager.Instance._UIData._PainColor;
        newTogglePreset3.SetActive(true);
        newTogglePreset3.GetComponent<Toggle>().onValueChanged.AddListener((bool status) =>
        {
            if (status)
            {
                DICOMToolsManager.SetDistanceColor(colorPreset3);
            }
        });

        _DICOMDistancePanel._ColorPreset.GetComponent<Toggle>().targetGraphic.color = AppManager.Instance._UIData._PaintColor;
        GameObject newTogglePreset4 = GameObject.Instantiate(_DICOMDistancePanel._ColorPreset, _DICOMDistancePanel._ColorContainter);
        Color colorPreset4 = AppManager.Instance._UIData._PaintColor;
        newTogglePreset4.SetActive(true);
        newTogglePreset4.GetComponent<Toggle>().onValueChanged.AddListener((bool status) =>
        {
            if (status)
            {
                DICOMToolsManager.SetDistanceColor(colorPreset4);
            }
        });
    }

    /// <summary>
    /// The share toggle shows the share panel and hides the tools holder while it is on. It joins
    /// the tools panel's ToggleGroup and is stored under the Share key, which is the entry
    /// ShareToggleToClose reads.
    /// </summary>
    private void SetUpShareToolPanelVR()
    {
        AppUIManager.Instance.CreateMenuToggle(AppManager.Instance._UIData._MenuTogglePrefab, _DICOMToolsPanel._ToolsToggleContentHolder, "I0096", "Share", ItemStatus.Active, (bool status) =>
        {
            _shareToolPanel.SetPanelActive(status);
            _DICOMToolsPanel._ToolsHolder.SetActive(!status);
        }, _DICOMToolsPanel._ToolsToggleRect, (MenuToggleInfo toggleInfo) =>
        {
            toggleInfo._Toggle.group = _DICOMToolsPanel.GetComponent<ToggleGroup>();
            _toolToggles[DICOMFunctionsIds.Share.ToString()] = toggleInfo._Toggle;
            _ToolsColoredElements.Add(toggleInfo);
        });
    }

    /// <summary>
    /// Desktop layout. The cutoff sliders need CutOffSliderLimit, which InitializeFeature assigns
    /// just before this call. The slicing panel's dragger moves the settings window (dragObject)
    /// and detaches the axis views during a drag.
    /// </summary>
    private void SetupUI_Desktop()
    {
        SetupCloseSliceToolSettingsButton_Desktop();
        SetupCloseCutoffToolSettingsButton_Desktop();
        SetupResetSlice_Desktop();
        SetupResetCutoffTool_Desktop();
        SetupCutoffToolMovingSliders();
        SetupSliceToolMovingSliders();
        SetupSliceViews();
        _DICOMCutoffPanel._CutoffToolSettingsWindow.AddComponent<WindowDragger>().InitializeOnSelf(DICOMModuleManager.Instance.DICOMUIManager.GetComponent<RectTransform>(), true);
        _DICOMSlicingPanel.gameObject.AddComponent<WindowDragger>().InitializeOnSelf(DICOMModuleManager.Instance.DICOMUIManager.GetComponent<RectTransform>(), true);
        _DICOMSlicingPanel.gameObject.GetComponent<WindowDragger>().dragObject = _DICOMSlicingPanel._SliceToolSettingsWindow.GetComponent<RectTransform>();
        _DICOMSlicingPanel.gameObject.GetComponent<WindowDragger>()._OnBeginDragAction += DettachAxisViewsPanel;
        _DICOMSlicingPanel.gameObject.GetComponent<WindowDragger>()._OnReleaseAction += AttachAxisViewsPanel;

        // Points TargetVolume at the manager's GetActiveVolume.
        TargetVolume = DICOMCullingToolsManager.GetActiveVolume;
    }

    /// <summary>
    /// Takes parameters 3, 4 and 5 as the paint, pins and distance panels. SetupUI has already used
    /// 0, 1, 2, 6, 7 and 8, so the array needs at least nine entries here.
    /// </summary>
    private void SetupUI_VR(object[] parameters = null)
    {
        _DICOMToolsPanel = DICOMUIManager.instance._DICOMToolsPanel;
        _DICOMPinsPanel = (DICOMPinsPanel)parameters[4];
        PinsToggleToClose = GetToggleToClose;
        _DICOMPaintPanel = (DICOMPaintPanel)parameters[3];
        PaintToggleToClose = GetToggleToClose;
        _DICOMDistancePanel = (DICOMDistancePanel)parameters[5];
        DistanceToggleToClose = GetToggleToClose;

        // The menu toggle and the tools toggle share the ToggleGroup on this parent. The menu
        // toggle is created hidden and moved to the first sibling position.
        ToggleGroup toolsMenuToggleGroup = _DICOMToolsPanel._VrToolsTogglePosition.parent.GetComponent<ToggleGroup>();
        var toolsMenuToggle = AppUIManager.Instance.CreateMenuToggle(AppManager.Instance._UIData._MenuTogglePrefab, _DICOMToolsPanel._VrToolsTogglePosition.parent, "?", "Menu", ItemStatus.Active, (bool value) =>
        {
            _DICOMToolsPanel._VrPinedPanelsHolder.SetActive(value);
        }, _DICOMToolsPanel._VrToolsTogglePosition, (MenuToggleInfo toggleinfo) =>
        {
            _ToolsColoredElements.Add(toggleinfo);
            toggleinfo._Toggle.group = toolsMenuToggleGroup;
            _DICOMToolsPanel._VrMainPanelToggle = toggleinfo._Toggle;
        });
        toolsMenuToggle.SetActive(false);
        toolsMenuToggle.transform.SetAsFirstSibling();

        // In VR, opening or closing the tools panel first force-closes every hand panel next to
        // it, then sets the tools panel and the spawner visuals to the new state. Outside VR it
        // only sets the panel.
        AppUIManager.Instance.CreateMenuToggle(AppManager.Instance._UIData._MenuTogglePrefab, _DICOMToolsPanel._VrToolsTogglePosition, "I0077", "", ItemStatus.Active, (bool value) =>
        {
            if(AppManager.Instance._IsVR)
            {
                ResetAllHandPanels();
                _DICOMToolsPanel.SetPanelActive(value, true);
                DICOMToolsManager.EnableSpawnerVisuals(value);
            }
            else
                _DICOMToolsPanel.SetPanelActive(value);
        }, _DICOMToolsPanel._VrToolsTogglePosition, (MenuToggleInfo toggleinfo) =>
        {
            _DICOMToolsPanel._ToolsToggle = toggleinfo._Toggle;
            _ToolsColoredElements.Add(toggleinfo);
            toggleinfo._Toggle.group = toolsMenuToggleGroup;
        });
        // The tools toggle is moved to the origin of its parent, the position rect it was created
        // under.
        _DICOMToolsPanel._ToolsToggle.transform.localPosition = Vector3.zero;
        AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, _DICOMToolsPanel._SwitchHandsToggleRect, "I0111", "", ItemStatus.Active,() =>
        {
            VrOnHandUiPanelsController.ChangeToolsPanelHand();
        }, _DICOMToolsPanel._SwitchHandsToggleRect, (MenuButtonInfo buttonInfo) =>
        {
            _ToolsColoredElements.Add(buttonInfo);
        }).transform.localPosition = Vector3.zero;
        AppUIManager.Instance.CreateTextLabel(AppManager.Instance._UIData._LabelPrefab, _DICOMToolsPanel._ToolsTitleRect.parent, "XR Imaging Tools", AppManager.Instance._UIData._HeaderTextSettings, _DICOMToolsPanel._ToolsTitleRect, "MM0490" , (ItemTextInfo textInfo) =>
        {
            _ToolsColoredElements.Add(textInfo);
        });
        // The close buttons and colour pickers built after this look toggles up in _toolToggles
        // only when clicked, so the order of these calls does not change which toggles they find.
        // The screenshot callback is replaced so a finished capture triggers the flash.
        SetupToolsButtons_VR();
        SetupCloseSliceToolSettingsButton_VR();
        SetupCloseCutoffToolSettingsButton_VR();
        SetupPins();
        SetupPinsColorPicker();
        SetupPaint();
        SetupPaintColorPicker();
        SetupBrushSizeUI();
        SetupDistance();
        SetupDistanceColorPicker();
        SetUpShareToolPanelVR();
        DICOMToolsManager.ScreenshotCompleted = FlashScreenForScreenShot;
    }
    /// <summary>
    /// The VR tool toggles all sit in the tools panel's ToggleGroup, so opening one tool switches
    /// off the others. Opening a tool hides the tools holder, and closing it shows the holder
    /// again.
    /// </summary>
    private void SetupToolsButtons_VR()
    {
        //slice tool
        AppUIManager.Instance.CreateMenuToggle(AppManager.Instance._UIData._MenuTogglePrefab, _DICOMToolsPanel._ToolsToggleContentHolder, "I0113", "MM0268", ItemStatus.Active, (bool status) =>
        {
            // Opening records an analytics entry, shows the settings and axis view panels,
            // switches the manager's slice mode, and sends the pose of the slice holder's first
            // child as the starting plane.
            if (status)
                AnalyticsManager.RegisterEntry("Dicom/Tools/Slice");
            _DICOMSlicingPanel.SetPanelActive(status);
            _DICOMSlicingPanel._SliceAxisViewPanel.SetActive(status);
            _DICOMToolsPanel._ToolsHolder.SetActive(!status);
            DICOMCullingToolsManager.ToggleSliceToolMode(status);
            Tester.Log(status);
            if(!NetworkManager.Instance.CheckNet())
                return;
            var data = new Dictionary<string, object>
            {
                {"PlaneActive", status},
                {"SlicePlanePos", DICOMInfoHolder.instance._SliceHolder.transform.GetChild(0).position},
                {"SlicePlaneRot", DICOMInfoHolder.instance._SliceHolder.transform.GetChild(0).rotation},
                {"isReset", false},
                {"isOpen", status},
                {"Order", NetworkManager.IncStateCounter()}
            };
            NetworkManager.OnModeAction?.Invoke(NetworkMessageIDs.SlicingTool, data);
            
        }, _DICOMToolsPanel._ToolsToggleRect, (MenuToggleInfo toggleInfo) =>
        {
            toggleInfo._Toggle.group = _DICOMToolsPanel.GetComponent<ToggleGroup>();
            _toolToggles[DICOMFunctionsIds.Slicing.ToString()] = toggleInfo._Toggle;

            // The axis view panel takes the same shading and filter updates as the desktop slice
            // views, through its Image material.
            OnShadingUpdated += (DICOMTransferFunction transferFunction) => _DICOMSlicingPanel._SliceAxisViewPanel.GetComponent<Image>().material.SetTexture("_TFTex", transferFunction.GetTexture());
            OnMinFilterChanged += (float minValue) => _DICOMSlicingPanel._SliceAxisViewPanel.GetComponent<Image>().material.SetFloat("_MinVal", minValue);
            OnMaxFilterChanged += (float maxValue) => _DICOMSlicingPanel._SliceAxisViewPanel.GetComponent<Image>().material.SetFloat("_MaxVal", maxValue);
            // Doubles like the desktop views, then halves the result. With newScale (60, 40) and a
            // width of 200 the loop reaches (240, 160) and the panel becomes (120, 80). Because
            // the panel's size is replaced, the next change is measured against 120.
            DICOMCullingToolsManager.DICOMScaleChanged += (Vector2 newScale) =>
            {
                Vector2 temp = newScale;
                var rectTransform = _DICOMSlicingPanel._SliceAxisViewPanel.GetComponent<RectTransform>();
                while (temp.x < rectTransform.sizeDelta.x)
                    temp *= 2;
                rectTransform.sizeDelta = temp / 2;
            };

            _ToolsColoredElements.Add(toggleInfo);
        });

        // VR grayscale toggle. It behaves like the desktop one but is placed at the slice reset
        // button's rect.
        AppUIManager.Instance.CreateMenuToggle(AppManager.Instance._UIData._MenuTogglePrefab, _DICOMSlicingPanel._ResetSliceToolSettingsButtonPosition.parent, "I0134", "", ItemStatus.Active, (bool status) =>
        {
            ShowGreyScale?.Invoke(status);
            _grayscaleShowing = status;
            DICOMCullingToolsManager.SetGrayscale(_grayscaleShowing);
        }, _DICOMSlicingPanel._ResetSliceToolSettingsButtonPosition, (MenuToggleInfo menuToggleInfo) =>
        {
            GrayscaleToggle = () => {return menuToggleInfo._Toggle;};
            OnShadingUpdated += (DICOMTransferFunction transferFunction) => 
            {
                if (_grayscaleShowing)
                {
                    _grayscaleShowing = false;
                    menuToggleInfo.SetIsOnWithoutNotify(false);
                }
            };
            _ToolsColoredElements.Add(menuToggleInfo);
        });

        //culling tool

        AppUIManager.Instance.CreateMenuToggle(AppManager.Instance._UIData._MenuTogglePrefab, _DICOMToolsPanel._ToolsToggleContentHolder, "I0093", "MM0269", ItemStatus.Active, (bool status) =>
        {
            // Opening records analytics, shows the cutoff panel and switches the manager's cutoff
            // mode. The message carries function 4 with the enabled flag and the pose of the
            // cutoff box holder's first child.
            if (status)
                AnalyticsManager.RegisterEntry("Dicom/Tools/Cutoff");
            _DICOMCutoffPanel.SetPanelActive(status);
            _DICOMToolsPanel._ToolsHolder.SetActive(!status);
            DICOMCullingToolsManager.ToggleCutoffToolMode(status);
            if(!NetworkManager.Instance.CheckNet())
                return;
            var data = new Dictionary<string, object>
            {
                {"CutOffFunction", 4},
                {"CutOffEnabled", status},
                {"BoxPlanePos", DICOMInfoHolder.instance._CutoffBoxHolder.transform.GetChild(0).position},
                {"BoxPlaneRot", DICOMInfoHolder.instance._CutoffBoxHolder.transform.GetChild(0).rotation},
                {"isOpen", status},
                {"Order", NetworkManager.IncStateCounter()}
            };
            NetworkManager.OnModeAction?.Invoke(NetworkMessageIDs.CutoffTool, data);
        }, _DICOMToolsPanel._ToolsToggleRect, (MenuToggleInfo toggleInfo) =>
        {
            toggleInfo._Toggle.group = _DICOMToolsPanel.GetComponent<ToggleGroup>();
            _toolToggles[DICOMFunctionsIds.Cutoff.ToString()] = toggleInfo._Toggle;
            _ToolsColoredElements.Add(toggleInfo);
        });
        // Paint opens only when the product includes the tool or the client has privileges.
        // Otherwise a dialogue opens and nothing else changes. The SetTool message carries the new
        // tool, or None when closing, with function id 8; pins use 9 and distance 10.
        AppUIManager.Instance.CreateMenuToggle(AppManager.Instance._UIData._MenuTogglePrefab, _DICOMToolsPanel._ToolsToggleContentHolder, "I0014", "MM214", ItemStatus.Active, (bool status) =>
        {
            if (status)
                AnalyticsManager.RegisterEntry("Dicom/Tools/Paint");
            if(AppManager.Instance.DICOMProductHasTool(ToolType.Paint) || NetworkManager.ClientWithPrivileges)
            {
                _DICOMPaintPanel.SetPanelActive(status);
                DICOMToolsManager.SetActiveTool(status ? ToolType.Paint : ToolType.None);
                if(!NetworkManager.Instance.CheckNet())
                    return;
                var data = new Dictionary<string, object>
                {
                    {"ToolType", status ? ToolType.Paint : ToolType.None},
                    {"FuncID", 8},
                    {"Order", NetworkManager.IncStateCounter()}
                };
                NetworkManager.OnModeAction?.Invoke(NetworkMessageIDs.SetTool, data);
            }
            else 
                DialogueUIManager.Instance.OpenOkDialogue("MM0524");
            
        }, _DICOMToolsPanel._ToolsToggleRect, (MenuToggleInfo toggleInfo) =>
        {
            toggleInfo._Toggle.group = _DICOMToolsPanel.GetComponent<ToggleGroup>();
            _toolToggles[DICOMFunctionsIds.Paint.ToString()] = toggleInfo._Toggle;
            _ToolsColoredElements.Add(toggleInfo);
            // Checked once when the toggle is created. For a product without Paint and an
            // unprivileged client, an extra listener switches the toggle back off without
            // notification, re-checking the privilege at each change, so the toggle never stays
            // on.
            if(!AppManager.Instance.DICOMProductHasTool(ToolType.Paint) && !NetworkManager.ClientWithPrivileges)
                toggleInfo._Toggle.onValueChanged.AddListener((bool status) =>
                {
                    if(!NetworkManager.ClientWithPrivileges)
                        toggleInfo.SetIsOnWithoutNotify(false);
                });
        });
        AppUIManager.Instance.CreateMenuToggle(AppManager.Instance._UIData._MenuTogglePrefab, _DICOMToolsPanel._ToolsToggleContentHolder, "I0129", "Pins", ItemStatus.Active, (bool status) =>
        {
            if (status)
                AnalyticsManager.RegisterEntry("Dicom/Tools/Pins");

            // Same gate as paint, for pins.
            if(AppManager.Instance.DICOMProductHasTool(ToolType.Pin) || NetworkManager.ClientWithPrivileges)
            {
                _DICOMPinsPanel.SetPanelActive(status);
                DICOMToolsManager.SetActiveTool(status ? ToolType.Pin : ToolType.None);
                if(!NetworkManager.Instance.CheckNet())
                    return;
                var data = new Dictionary<string, object>
                {
                    {"ToolType", status ? ToolType.Pin : ToolType.None},
                    {"FuncID", 9},
                    {"Order", NetworkManager.IncStateCounter()}
                };
                NetworkManager.OnModeAction?.Invoke(NetworkMessageIDs.SetTool, data);
            }
            else 
                DialogueUIManager.Instance.OpenOkDialogue("MM0524");
            }, _DICOMToolsPanel._ToolsToggleRect, (MenuToggleInfo toggleInfo) =>
            {
                toggleInfo._Toggle.group = _DICOMToolsPanel.GetComponent<ToggleGroup>();
                _toolToggles[DICOMFunctionsIds.Pins.ToString()] = toggleInfo._Toggle;
                _ToolsColoredElements.Add(toggleInfo);
                // Same snap-back listener as paint, for pins.
                if(!AppManager.Instance.DICOMProductHasTool(ToolType.Pin) && !NetworkManager.ClientWithPrivileges)
                    toggleInfo._Toggle.onValueChanged.AddListener((bool status) =>
                    {
                        if(!NetworkManager.ClientWithPrivileges)
                            toggleInfo.SetIsOnWithoutNotify(false);
                    });
            });
        AppUIManager.Instance.CreateMenuToggle(AppManager.Instance._UIData._MenuTogglePrefab, _DICOMToolsPanel._ToolsToggleContentHolder, "I0130", "Distance", ItemStatus.Active, (bool status) =>
        {
            Tester.Log("TOGGLE CALLED: " + status.ToString());
            if (status)
                AnalyticsManager.RegisterEntry("Dicom/Tools/Distance");
            // Same gate as paint, for distance.
            if(AppManager.Instance.DICOMProductHasTool(ToolType.Distance) || NetworkManager.ClientWithPrivileges)
            {
                _DICOMDistancePanel.SetPanelActive(status);
                DICOMToolsManager.SetActiveTool(status ? ToolType.Distance : ToolType.None);
                if(!NetworkManager.Instance.CheckNet())
                    return;
                var data = new Dictionary<string, object>
                {
                    {"ToolType", status ? ToolType.Distance : ToolType.None},
                    {"FuncID", 10},
                    {"Order", NetworkManager.IncStateCounter()}
                };
                NetworkManager.OnModeAction?.Invoke(NetworkMessageIDs.SetTool, data);
            }
            
            else 
                DialogueUIManager.Instance.OpenOkDialogue("MM0524");
        }, _DICOMToolsPanel._ToolsToggleRect, (MenuToggleInfo toggleInfo) =>
        {
            toggleInfo._Toggle.group = _DICOMToolsPanel.GetComponent<ToggleGroup>();
            _toolToggles[DICOMFunctionsIds.Distance.ToString()] = toggleInfo._Toggle;
            _ToolsColoredElements.Add(toggleInfo);
            // Here the snap-back listener is added whenever the product lacks Distance, and the
            // privilege check is made only inside the listener.
            if(!AppManager.Instance.DICOMProductHasTool(ToolType.Distance))
                toggleInfo._Toggle.onValueChanged.AddListener((bool status) =>
                {
                    if(!NetworkManager.ClientWithPrivileges)
                        toggleInfo.SetIsOnWithoutNotify(false);
                });
        });

        // A plain button rather than a toggle. It activates the screenshot tool only when the
        // product includes it, and sends no network message.
        AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, _DICOMToolsPanel._ToolsToggleContentHolder, "I0060", "MM0010", ItemStatus.Active, () =>
        {
            AnalyticsManager.RegisterEntry("Dicom/Tools/Screenshot");
            if (AppManager.Instance.DICOMProductHasTool(ToolType.Screenshot))
                DICOMToolsManager.SetActiveTool(ToolType.Screenshot);
            else 
                DialogueUIManager.Instance.OpenOkDialogue("MM0524");
        }, _DICOMToolsPanel._ToolsToggleRect, (MenuButtonInfo buttonInfo) =>
        {
            _ToolsColoredElements.Add(buttonInfo);
        });
    }
    /// <summary>
    /// Force-closes every sibling under the tools panel's parent that has a PanelBase, the tools
    /// panel included. The tools toggle listener reopens the tools panel right after calling this.
    /// </summary>
    public void ResetAllHandPanels()
    {
        foreach (Transform child in _DICOMToolsPanel.transform.parent)
        {
            if(child.GetComponent<PanelBase>())
            {
                Tester.Log(child.name);
                child.GetComponent<PanelBase>().ForceClosePanel(true);
            }
        }
    }
    #endregion

    #region INIT FEATURE
    /// <summary>
    /// SetupUI runs first because both platform setups rely on the panels, managers and toggle
    /// dictionary it fills from parameters. After that, the manager hooks are installed, the caller
    /// gets this object, and the coroutine yields once.
    /// </summary>
    public IEnumerator InitializeFeature(Action<DICOMToolsUIListeners> actionOnSelf = null, Action onComplete = null, Action onSuccess = null, Action onError = null, params object[] parameters)
    {
        SetupUI(parameters);
        if (!AppManager.Instance._IsVR)
        {
            CutOffSliderLimit = DICOMCullingToolsManager.GetCutOffLimit;
            SetupUI_Desktop();
        }
        else
            SetupUI_VR(parameters);

        // A delegate is copied when it is subscribed, so every handler added to ResetSlicingTool
        // and ResetCutoffTool must already be in place. Handlers added later would not run on the
        // manager's reset.
        DICOMCullingToolsManager.OnResetSlice += ResetSlicingTool;
        DICOMCullingToolsManager.OnResetCutoff += ResetCutoffTool;
        // Plain assignment, so these replace any setter the manager already had and let
        // manager-side changes reposition the sliders and toggles.
        DICOMCullingToolsManager.SetSlicePosition = SetSlicePositionSlider;
        DICOMCullingToolsManager.SetCutoffPosition = SetCutoffPositionSlider;
        DICOMCullingToolsManager.SetCutoffScale = SetCutoffScaleSlider;
        DICOMCullingToolsManager.SetCutoutTypeButton = SetCutoutType;

        actionOnSelf?.Invoke(this);
        Tester.Log("EVENT SET UP");
        yield return null;
    }

    /// <summary>
    /// Returns null for a key not yet registered in _toolToggles. The close buttons,
    /// ResetAllToolsUIVR and UpdateValues set isOn on the result directly.
    /// </summary>
    public Toggle GetToggleToClose(string key)
    {
        if (_toolToggles.TryGetValue(key, out Toggle toggle))
        {
            return toggle;
        }
        return null;
    }

    /// <summary>
    /// parameters holds, in order: 0 the tool toggle dictionary, 1 the slicing panel, 2 the cutoff
    /// panel, 6 the flash panel, 7 the share panel and 8 the fullscreen panel (3 to 5 are read by
    /// SetupUI_VR). A wrong type at any index fails the cast.
    /// </summary>
    private void SetupUI(object[] parameters)
    {
        DICOMCullingToolsManager = DICOMModuleManager.Instance.DICOMCullingToolsManager;
        DICOMToolsManager = DICOMModuleManager.Instance.DICOMToolsManager;
        DICOMLibraryManager = () => DICOMModuleManager.Instance.DICOMLibraryManager;
        DICOMLibraryUIManager = () => DICOMModuleManager.Instance.DICOMUIManager.DICOM_LibraryUIManager;
        DICOMScenesManager = () => DICOMModuleManager.Instance.DICOMScenesManager;
        DICOMScenesUIListeners = () => DICOMModuleManager.Instance.DICOMUIManager.DICOM_ScenesUIListeners;

        // The dictionary is used as passed in, so toggles registered here also appear to whoever
        // supplied it.
        _toolToggles = (Dictionary<string, Toggle>)parameters[0];
        _DICOMSlicingPanel = (DICOMSlicingPanel)parameters[1];
        SliceToggleToClose = GetToggleToClose;
        _DICOMCutoffPanel = (DICOMCutoffPanel)parameters[2];
        CutoffToggleToClose = GetToggleToClose;
        _screenshotFlashPanel = (GameObject)parameters[6];
        _shareToolPanel = (ShareToolPanel)parameters[7];
        _sliceViewsFullscreenPanel = (CadaverFullScreenPanel)parameters[8];
        ShareToggleToClose = GetToggleToClose;

        AppUIManager.Instance.CreateTextLabel(AppManager.Instance._UIData._LabelPrefab, _DICOMSlicingPanel._PanelTitleRect.parent, "Slice Settings", AppManager.Instance._UIData._HeaderTextSettings, _DICOMSlicingPanel._PanelTitleRect, "MM0426", (ItemTextInfo textInfo) =>
        {
            _ToolsColoredElements.Add(textInfo);
        });
        AppUIManager.Instance.CreateTextLabel(AppManager.Instance._UIData._LabelPrefab, _DICOMCutoffPanel._PanelTitleRect.parent, "CutOff Settings", AppManager.Instance._UIData._HeaderTextSettings, _DICOMCutoffPanel._PanelTitleRect, "MM0427", (ItemTextInfo textInfo) =>
        {
            _ToolsColoredElements.Add(textInfo);
        });
        AppUIManager.Instance.CreateTextLabel(AppManager.Instance._UIData._LabelPrefab, _DICOMCutoffPanel._ScaleTitleRect.parent, "MM0312", AppManager.Instance._UIData._HeaderTextSettings, _DICOMCutoffPanel._ScaleTitleRect, "MM0312", (ItemTextInfo textInfo) =>
        {
            _ToolsColoredElements.Add(textInfo);
        });
        AppUIManager.Instance.CreateTextLabel(AppManager.Instance._UIData._LabelPrefab, _shareToolPanel._HeaderTextRect.parent, "MM0476", AppManager.Instance._UIData._HeaderTextSettings, _shareToolPanel._HeaderTextRect, "MM0476", (ItemTextInfo textInfo) =>
        {
            _shareToolPanel._ColoredElements.Add(textInfo);
        });
        AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, _shareToolPanel._ExitButtonRect.parent, "I0120", "", ItemStatus.Active, () =>
        {
            ShareToggleToClose(DICOMFunctionsIds.Share.ToString()).isOn = false;
        }, _shareToolPanel._ExitButtonRect, (MenuButtonInfo menubuttoninfo) => 
        {
            _shareToolPanel._ColoredElements.Add(menubuttoninfo);
        });

        // Only desktop makes the share panel draggable within the DICOM UI's RectTransform.
        if(AppManager.Instance._IsDesktop)
            _shareToolPanel.gameObject.AddComponent<WindowDragger>().InitializeOnSelf(DICOMModuleManager.Instance.DICOMUIManager.GetComponent<RectTransform>(), true);

        // The change handler does nothing. The hash is read from the field when the download
        // button is pressed.
        AppUIManager.Instance.CreateInputfieldItem(AppManager.Instance._UIData._InputfieldPrefab, _shareToolPanel._InputFieldRect.parent, "Enter Hash ", (string text) => {}, 
        _shareToolPanel._InputFieldRect, (InputFieldInfo inputfieldinfo) => 
        {
            _shareToolPanel._InputField = inputfieldinfo._InputField;
            _shareToolPanel._ColoredElements.Add(inputfieldinfo);
        }, "MM0477");
        // On success, the share toggle is switched off and the field is cleared. On error, the
        // loading screen closes and the error string is shown in an OK dialogue.
        AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, _shareToolPanel._DownloadButtonRect.parent, "I0096", "", ItemStatus.Active, () =>
        {
            DownloadFromHash(() => 
            {
                ShareToggleToClose(DICOMFunctionsIds.Share.ToString()).isOn = false;
                _shareToolPanel._InputField.text = "";
            }, (string error) => 
            {
                LoadingUIManager.Instance.CloseLoadingScreen();
                DialogueUIManager.Instance.OpenOkDialogue(error);
            });
        }, _shareToolPanel._DownloadButtonRect, (MenuButtonInfo menubuttoninfo) => 
        {
            _shareToolPanel._ColoredElements.Add(menubuttoninfo);
        });
        // VR only. Copies the system clipboard into the hash field, but only when the clipboard is
        // not empty, so an empty clipboard leaves the field as it is.
        if(AppManager.Instance._IsVR)
            AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, _shareToolPanel._PasteButtonRect.parent, "I0133", "", ItemStatus.Active, () => 
            {
                if(!string.IsNullOrEmpty(GUIUtility.systemCopyBuffer))
                {
                    string hash = GUIUtility.systemCopyBuffer;
                    _shareToolPanel._InputField.text = hash;
                }
            }, _shareToolPanel._PasteButtonRect, (MenuButtonInfo menubuttoninfo) => 
            {
                _shareToolPanel._ColoredElements.Add(menubuttoninfo);
            });
        // SetupResetCutoffTool reads _CutoffExclusiveToggle only when a reset runs, so the toggle
        // created by the next call exists by then.
        SetupCutoffToolScaleSlider();
        SetupResetCutoffTool();
        SetupCutoffToolModeButtons();
        SetupResetSliceToolSettingsButton();
        SetupResetCutoffToolSettingsButton(); 
    }

    /// <summary>
    /// Opens a loading screen and asks the tools manager for the asset behind the typed hash. A
    /// fresh download goes to LoadAfterDownload. An existing local file closes the loading screen
    /// and asks for confirmation: yes leads to OverwriteDownload, while declining does nothing
    /// further. Unsupported and server errors both go to OnError.
    /// </summary>
    private void DownloadFromHash(Action OnComplete, Action<string> OnError)
    {
        LoadingUIManager.Instance.OpenLoadingScreen(false, "", Languages.LanguagesController.Instance.ReturnTranslationofId("MM0341"));
        DICOMToolsManager.DownloadAssetFromHash(_shareToolPanel._InputField.text, (AssetFile assetFile) =>
        {
            LoadAfterDownload(assetFile, OnComplete, OnError);
        }, (ResultGetFileData fileExists) =>
        {
            LoadingUIManager.Instance.CloseLoadingScreen();
            DialogueUIManager.Instance.OpenYesNoDialogue("MM0303", () =>
            {
                OverwriteDownload(fileExists, OnComplete, OnError);
            });
        }, (string unsupportedError) => 
        {
            OnError?.Invoke(unsupportedError);
        }, (string serverError) => 
        {
            OnError?.Invoke(serverError);
        });
    }

    /// <summary>
    /// Routes the downloaded asset by _FileType, recording an analytics entry with the type
    /// appended. OnComplete runs as soon as the load has been started, or after the dialogue for an
    /// unknown type, without waiting for the load callbacks.
    /// </summary>
    private void LoadAfterDownload(AssetFile assetFile, Action OnComplete, Action<string> OnError = null)
    {
        LoadingUIManager.Instance.OpenLoadingScreen(false, "", Languages.LanguagesController.Instance.ReturnTranslationofId("MM0340"));
        AnalyticsManager.RegisterEntry("Dicom/Tools/Share/" + assetFile._FileType);
        switch (assetFile._FileType)
        {
            case "dicom_file":
                // The flag is set on DICOMLoader before LoadDICOMFile is called.
                DICOMLoader.HashLoad = true;
                DICOMLibraryManager?.Invoke().LoadDICOMFile(assetFile._FilePath, () =>
                {
                    // The network coordinator hears of the file only when the loaded asset's name
                    // equals the dataset name of the volume the info holder now has.
                    if (assetFile._Name == DICOMModuleManager.Instance.DICOMInfoHolder._Volume._GlobalDataset.DatasetName)
                        DicomNetCoordinator.UpdatePlayerLoadedDicom(assetFile);
                });
                break;
            case "dicom_scene":
            case "dicom_sceneVR":
                // Scenes for both platforms take the same path: the metadata JSON is parsed into
                // VolumeDatasetMetaData, a scene button is created, and the scene file is loaded.
                var tempSceneMeta = JsonUtility.FromJson<VolumeDatasetMetaData>(assetFile.GetMetaDataString());
                DICOMScenesUIListeners?.Invoke().CreateNewSceneButton(assetFile, false, tempSceneMeta, true);
                DICOMScenesManager?.Invoke().LoadSceneFile(assetFile._FilePath);
                break;
            case "dicom_preset":
                // A preset also gets a button built from its metadata, and CheckAndLoadPreset then
                // applies it.
                var tempPresetMeta = JsonUtility.FromJson<VolumeDatasetMetaData>(assetFile.GetMetaDataString());
                DICOMScenesUIListeners?.Invoke().CreateNewPresetButton(assetFile, false, tempPresetMeta, true);
                DICOMScenesUIListeners?.Invoke().CheckAndLoadPreset(assetFile);
                break;
            default:
                // An unknown type closes the loading screen and shows a dialogue.
                LoadingUIManager.Instance.CloseLoadingScreen();
                DialogueUIManager.Instance.OpenOkDialogue("MM0469");
                break;
        }

        OnComplete?.Invoke();
    }

    /// <summary>
    /// Removes the local copy by its file type: DICOM files through the library UI, scenes and
    /// presets through the scenes UI, anything else through the user assets manager. It then
    /// repeats the download from the hash still in the input field.
    /// </summary>
    private void OverwriteDownload(ResultGetFileData responseData, Action onComplete, Action<string> OnError)
    {
        switch (responseData.file_type)
        {
            case "dicom_file":
                DICOMLibraryUIManager?.Invoke().DeleteUIFiles(responseData.name);
                break;
            case "dicom_scene":
            case "dicom_sceneVR":
                DICOMScenesUIListeners?.Invoke().DeleteScenesUIFiles(responseData.name);
                break;
            case "dicom_preset":
                DICOMScenesUIListeners?.Invoke().DeletePresetsUIFiles(responseData.name);
                break;
            default:
                AppManager.Instance._UserAssetsManager.DeleteLocalAssetFile(responseData.name, responseData.file_type);
                break;
        }
        DownloadFromHash(onComplete, OnError);
    }
    /// <summary>
    /// Called when a volume is loaded. Switches off the share toggle, restores the per-tool
    /// visibility toggles and the grayscale toggle from the scene data, and on desktop refreshes
    /// the cutoff slider limits for the new volume.
    /// </summary>
    public IEnumerator UpdateValues(VolumeRenderedObject volume = null, DICOMInformation information = null)
    {
        ShareToggleToClose(DICOMFunctionsIds.Share.ToString()).isOn = false;
        if(information != null)
        {
            if(!string.IsNullOrEmpty(information._VolumeScene._SceneTools))
            {
                // _SceneTools is a JSON array whose "_ID" entries name ToolType values. For
                // example, [{"_ID":"Pin","_ToolIsVisible":false}] switches the Pin visibility
                // toggle off without notification. A name that is not a ToolType makes Enum.Parse
                // throw, and tools without a visibility toggle are skipped.
                JArray tempArray = AppManager.Instance.CustomSerializer.Deserialize<JArray>(information._VolumeScene._SceneTools);
                foreach (JObject obj in tempArray)
                {   
                    ToolType tempTool = (ToolType)System.Enum.Parse(typeof(ToolType), obj["_ID"].ToString());
                    if(_toolsVisibilityToggles.ContainsKey(tempTool))
                    {
                        Tester.Log("CONTAINS TOOLS: " + tempTool.ToString());
                        _toolsVisibilityToggles[tempTool].SetIsOnWithoutNotify((bool)obj["_ToolIsVisible"].ToObject(typeof(bool)));
                    }
                }
            }
            // Set through isOn, so the grayscale listener runs and pushes the saved state to
            // ShowGreyScale and SetGrayscale.
            if(GrayscaleToggle() != null)
                GrayscaleToggle().isOn = information._VolumeScene._GrayscaleEnabled;
        }
        // The new volume can change CutOffSliderLimit, so the desktop slider ranges are refreshed.
        if (!AppManager.Instance._IsVR)
            UpdateSliderLimits();
        yield return null;
    }

    /// <summary>
    /// Applies a visibility change received over the network. The toggle is flipped from its
    /// current state rather than set from visibility, and without notification so the visibility
    /// call is not made a second time.
    /// </summary>
    public void DicomToolHideNetListener(ToolType tooltype, bool visibility = true)
    {
        DICOMToolsManager.ToggleToolInstancesVisibility(tooltype, visibility);
        if (_toolsVisibilityToggles.ContainsKey(tooltype))
            _toolsVisibilityToggles[tooltype].SetIsOnWithoutNotify(!_toolsVisibilityToggles[tooltype]._Toggle.isOn);
    }

    /// <summary>
    /// Does nothing when no flash panel is set. In VR, the panel is moved under the dialogue UI's
    /// parent at the main camera's position. The image alpha then goes from 0 up to 0.4 and back
    /// down, each leg a LerpFloat with 0.1 as its third argument. At the end the panel is hidden
    /// and a toast shows the saved path.
    /// </summary>
    private void FlashScreenForScreenShot(string path)
    {
        if (_screenshotFlashPanel != null)
        {
            if(AppManager.Instance._IsVR)
            {
                _screenshotFlashPanel.transform.SetParent(DialogueUIManager.Instance.transform.parent.transform);
                _screenshotFlashPanel.transform.position = Camera.main.transform.position;
                _screenshotFlashPanel.transform.localRotation = Quaternion.identity;
                _screenshotFlashPanel.transform.localScale = new Vector3(1f, 1f, 1f);
            }
            _screenshotFlashPanel.SetActive(true);

            Image flashImage = _screenshotFlashPanel.GetComponent<Image>();
            Color tempColor = flashImage.color;
            // The fade starts from fully transparent and keeps the image's own RGB.
            flashImage.color = new Color(tempColor.r, tempColor.g, tempColor.b, 0f);
            CoroutineInvoker.Instance.StartCoroutine(LerpFunctions.LerpFloat(0f, 0.4f, 0.1f, (alpha) =>
            {
                flashImage.color = new Color(tempColor.r, tempColor.g, tempColor.b, alpha);
            }, () =>
            {
                CoroutineInvoker.Instance.StartCoroutine(LerpFunctions.LerpFloat(0.4f, 0f, 0.1f, (alpha) =>
                {
                    flashImage.color = new Color(tempColor.r, tempColor.g, tempColor.b, alpha);
                }, () =>
                {
                    _screenshotFlashPanel.SetActive(false);
                    ToastMessageUIManager.Instance.ShowToastMessage("Saved at: " + path, 1f);
                }));
            }));
        }
    }

    /// <summary>
    /// VR only. Closes the slicing, cutoff, paint, pins and distance toggles through the close
    /// lookups, sets the active tool to None, and clears the manager's slicing and cutoff enabled
    /// flags directly.
    /// </summary>
    public void ResetAllToolsUIVR()
    {
        if (AppManager.Instance._IsVR)
        {
            if (_toolToggles[DICOMFunctionsIds.Slicing.ToString()].isOn)
                SliceToggleToClose(DICOMFunctionsIds.Slicing.ToString()).isOn = false;
            if (_toolToggles[DICOMFunctionsIds.Cutoff.ToString()])
                CutoffToggleToClose(DICOMFunctionsIds.Cutoff.ToString()).isOn = false;
            PaintToggleToClose(DICOMFunctionsIds.Paint.ToString()).isOn = false;
            PinsToggleToClose(DICOMFunctionsIds.Pins.ToString()).isOn = false;
            DistanceToggleToClose(DICOMFunctionsIds.Distance.ToString()).isOn = false;

            DICOMToolsManager.SetActiveTool(ToolType.None);
            DICOMCullingToolsManager.Instance._EnabledSlicingTool = false;
            DICOMCullingToolsManager.Instance._EnabledCutoffTool = false;
        }
    }
    #endregion
    
    #region DESTROY FEATURE
    /// <summary>
    /// Clears the collected controls and visibility toggles. On desktop it also removes the drag
    /// handlers added in SetupUI_Desktop. Setting instance to null lets the next Instance access
    /// start over with fresh state.
    /// </summary>
    public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
    {
        _ToolsColoredElements.Clear();
        _toolsVisibilityToggles.Clear();
        if (!AppManager.Instance._IsVR)
        {
            _DICOMSlicingPanel.gameObject.GetComponent<WindowDragger>()._OnBeginDragAction -= DettachAxisViewsPanel;
            _DICOMSlicingPanel.gameObject.GetComponent<WindowDragger>()._OnReleaseAction -= AttachAxisViewsPanel;
        }
        instance = null;
       
        onComplete?.Invoke();
        yield return null;
    }
    #endregion
}
