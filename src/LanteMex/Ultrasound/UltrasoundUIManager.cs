/*
 * Builds and wires the ultrasound control panel: probe buttons, depth, noise and attenuation
 * sliders, linear camera sliders, menu buttons, a gender toggle, probe-position management and the
 * paint tools (brush size and colour presets). InitializeFeature registers the singleton, builds
 * the controls through AppUIManager and then hands three further setup coroutines to
 * CoroutineInvoker. Most handlers apply a change locally through UltrasoundManager first. When
 * NetworkManager allows it, they then send a numeric code and a dictionary that carries an "Order"
 * value from NetworkManager.IncStateCounter. Every created element's info object goes into
 * _ColoredElements so that SetUiTheme can recolour it later.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Languages;
using LanteMex.Scheduling.Coroutines;
using LanteMex.Tools;

namespace LanteMex.Ultrasound
{
    /// <summary>
    /// Panel component reached through the static Instance. Many of its public Toggle and Button
    /// fields are replaced at runtime by controls that InitializeFeature creates, so values
    /// assigned in the inspector do not survive initialization.
    /// </summary>
    public class UltrasoundUIManager : PanelBase
    {
        public GameObject Usview;
        public GameObject ClipView;
        public GameObject CurvedUSView;
        public GameObject LinearUSView;
        public GameObject CardiacUSView;
        public Text OrganSelectionText;
        public Button UsOn;
        public Slider DepthSlider;
        public Slider NoiseOpactiySlider;
        public Slider AttenuationSlider;
        public Slider LinearCamSlide;
        public Slider LinearCamRect;
        public Button ResetBtn;
        public Toggle CurvedTggl;
        public Toggle LinearTggl;
        public Toggle CardiacTggl;
        public RectTransform ResetBtnRect;
        public RectTransform CurvedTglRect;
        public RectTransform LinearTglRect;
        public RectTransform CardiacTglRect;
        public RectTransform ProbePosBtnRect;
        public RectTransform NetworkTgglRect;
        public GameObject SecondaryFunctionsHolder;
        public RectTransform SecondaryFunctionsRect;
        public RectTransform DepthLabelRect;
        public RectTransform NoiseLabelRect;
        public RectTransform AttenuationLabelRect;

        /// <summary>
        /// Layout cloned from the generic tools panel's adjust-value template in
        /// InitializePaintSettingsPanel; it holds the brush-size title, value text and background
        /// masks.
        /// </summary>
        private AdjustToolSettingsLayout _brushSizeSettings;
        private Toggle _paintCurrentToggle;
        /// <summary>
        /// Brush-size step handler, assigned near the end of InitializePaintSettingsPanel; the plus
        /// and minus buttons call it with +1 or -1 through ?.Invoke, so clicks before it is
        /// assigned do nothing.
        /// </summary>
        private Action<int> AdjustValueBrushSize;
        public Toggle NetTggl;
        public ItemToggleInfo Lineartgglinfo;
        public ItemToggleInfo Cardiactgglinfo;
        public ItemToggleInfo Curvedtgglinfo;
        public ItemToggleInfo NetTgglInfo;
        public GameObject LoadingVRPos;
        public Toggle _CurvedToggleInst;
        public Image _ultrasoundPanelHeader;
        /// <summary>
        /// Images recoloured to the theme's normal button colour in SetUiTheme; filled with the
        /// brush-size backgrounds.
        /// </summary>
        public List<Image> _BackgroundImages = new List<Image>();
        /// <summary>
        /// Every info object created by this panel's creation callbacks is collected here so
        /// SetUiTheme can invoke its _OnChangeTheme; the list only grows, including one entry per
        /// probe-position row.
        /// </summary>
        public List<UIInfoBase> _ColoredElements = new List<UIInfoBase>();
        /// <summary>
        /// Set at the start of InitializeFeature and cleared in DestroyFeature; Instance returns
        /// null outside that window.
        /// </summary>
        private static UltrasoundUIManager _instance;
        public UltrasoundUIReferencies _ultrasoundReferencies;
        /// <summary>
        /// Filled by the plus and minus button creation callbacks and read by AdjustValueBrushSize
        /// to toggle interactability. Dictionary.Add throws on a repeated key, so the paint
        /// settings panel can be built only once per instance.
        /// </summary>
        private Dictionary<IncrementAdjustment, Button> _brushSizeButtons = new Dictionary<IncrementAdjustment, Button>();
        public static UltrasoundUIManager Instance
        {
            get { return _instance; }
        }

        #region initializers

        /// <summary>
        /// Coroutine that builds the main panel; the three optional callbacks are not used in its
        /// body. It yields on _ultrasoundReferencies.InitializeFeature and then initializes the
        /// theme.
        /// </summary>
        public IEnumerator InitializeFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
        {
            Tester.Log("init usui", "white");
            // Assigned first so that Instance is already valid for anything the UI callbacks below
            // reach during construction.
            _instance = this;
            // Hides the On button after the body is spawned and the views are shown, so it cannot
            // be pressed again unless something re-enables it.
            UsOn.onClick.AddListener(() =>
            {
                Tester.Log("SPAWN BODY", "white");
                UltrasoundManager.Instance.SpawnUSBody();
                Usview.SetActive(true);
                ClipView.SetActive(true);
                UsOn.gameObject.SetActive(false);
            });
            // Each of the three probe sliders follows the same pattern: the value is applied
            // locally, and then, only if CheckNet(false) passes, code 8600 is sent with
            // ProbeSetting 0, 1 or 2 to say which slider changed. Order is incremented only when a
            // message is actually sent.
            DepthSlider.onValueChanged.AddListener((float Value) =>
            {
                UltrasoundManager.Instance.ChangeDepth(Value);

                if (!NetworkManager.Instance.CheckNet(false))
                    return;

                Dictionary<string, object> channeldata = new Dictionary<string, object>
                {
                    {"ProbeSetting", 0},
                    {"Value", Value},
                    {"Order", NetworkManager.IncStateCounter()}
                };

                NetworkManager.OnModeAction?.Invoke(8600, channeldata, null);
            });

            // Creates a size-15 caption next to the slider in the slider's parent, positioned by
            // DepthLabelRect, and registers it for theme changes.
            AppUIManager.Instance.CreateDescriptionText(AppManager.Instance._UIData._DescriptionPrefab, DepthSlider.transform.parent, new LabelData(AppManager.Instance._UIData._HeaderTextSettings._FontStyle, 15, AppManager.Instance._UIData._HeaderTextSettings._Alignment), DepthLabelRect, "MM250", (DescriptionTextInfo descriptiontextinfo) =>
            {
                _ColoredElements.Add(descriptiontextinfo);
            });

            NoiseOpactiySlider.onValueChanged.AddListener((float Value) =>
            {
                UltrasoundManager.Instance.ChangeNoiseOpactiy(Value);

                if (!NetworkManager.Instance.CheckNet(false))
                    return;

                Dictionary<string, object> channeldata = new Dictionary<string, object>
                {
                    {"ProbeSetting", 1},
                    {"Value", Value},
                    {"Order", NetworkManager.IncStateCounter()}
                };

                NetworkManager.OnModeAction?.Invoke(8600, channeldata, null);
            });

            AppUIManager.Instance.CreateDescriptionText(AppManager.Instance._UIData._DescriptionPrefab, NoiseOpactiySlider.transform.parent, new LabelData(AppManager.Instance._UIData._HeaderTextSettings._FontStyle, 15, AppManager.Instance._UIData._HeaderTextSettings._Alignment), NoiseLabelRect, "MM253", (DescriptionTextInfo descriptiontextinfo) =>
            {
                _ColoredElements.Add(descriptiontextinfo);
            });

            AttenuationSlider.onValueChanged.AddListener((float Value) =>
            {
                UltrasoundManager.Instance.ChangeAttenuation(Value);

                if (!NetworkManager.Instance.CheckNet(false))
                    return;

                Dictionary<string, object> channeldata = new Dictionary<string, object>
                {
                    {"ProbeSetting", 2},
                    {"Value", Value},
                    {"Order", NetworkManager.IncStateCounter()}
                };

                NetworkManager.OnModeAction?.Invoke(8600, channeldata, null);
            });

            AppUIManager.Instance.CreateDescriptionText(AppManager.Instance._UIData._DescriptionPrefab, AttenuationSlider.transform.parent, new LabelData(AppManager.Instance._UIData._HeaderTextSettings._FontStyle, 15, AppManager.Instance._UIData._HeaderTextSettings._Alignment), AttenuationLabelRect, "Attenuation", (DescriptionTextInfo descriptiontextinfo) =>
            {
                _ColoredElements.Add(descriptiontextinfo);
            });

            // Moving the camera slide first snaps LinearCamRect back to its minimum. If that
            // changes its value, Unity fires LinearCamRect's listener, so ChangeLinearCamRect runs
            // before ChangeLinearCamSlide.
            LinearCamSlide.onValueChanged.AddListener((float Value) =>
            {
                LinearCamRect.value = LinearCamRect.minValue;
                UltrasoundManager.Instance.ChangeLinearCamSlide(Value);
            });

            LinearCamRect.onValueChanged.AddListener((float Value) =>
            {
                UltrasoundManager.Instance.ChangeLinearCamRect(Value);
            });


            // The three probe toggles are created from the same prefab, and each is put into the
            // ToggleGroup found on its rect's parent. The created Toggle replaces the field.
            CurvedTggl = AppUIManager.Instance.CreateLabelToggle(AppManager.Instance._UIData._ItemTogglePrefab, CurvedTglRect.parent, "MM246", (bool Value) =>
            {

                // Runs on both on and off events. Within a Unity ToggleGroup, switching probes
                // turns the old toggle off (value false) before the new one fires true, so one
                // switch resets the probe settings twice and loads a probe only once. The reset
                // reads UltrasoundManager.CurrentProbeSettings before LoadProbe runs.
                ResetProbeSettings();

                if (Value)
                    UltrasoundManager.Instance.LoadProbe(USProbesIDs.Curved);

            }, 25, null, (ItemToggleInfo toggleinfo) =>
            {
                // Kept in _CurvedToggleInst as well as Curvedtgglinfo; neither the linear nor the
                // cardiac toggle has an equivalent extra field.
                toggleinfo._Toggle.group = CurvedTglRect.transform.parent.GetComponent<ToggleGroup>();
                _CurvedToggleInst = toggleinfo._Toggle;
                Curvedtgglinfo = toggleinfo;

                _ColoredElements.Add(toggleinfo);
            }).GetComponent<Toggle>();

            LinearTggl = AppUIManager.Instance.CreateLabelToggle(AppManager.Instance._UIData._ItemTogglePrefab, LinearTglRect.parent, "MM248", (bool Value) =>
            {

                ResetProbeSettings();

                if (Value)
                    UltrasoundManager.Instance.LoadProbe(USProbesIDs.Linear);

            }, 25, null, (ItemToggleInfo toggleinfo) =>
            {
                toggleinfo._Toggle.group = LinearTglRect.transform.parent.GetComponent<ToggleGroup>();

                _ColoredElements.Add(toggleinfo);
                Lineartgglinfo = toggleinfo;
            }).GetComponent<Toggle>();

            CardiacTggl = AppUIManager.Instance.CreateLabelToggle(AppManager.Instance._UIData._ItemTogglePrefab, CardiacTglRect.parent, "MM247", (bool Value) =>
            {
                ResetProbeSettings();

                if (Value)
                    UltrasoundManager.Instance.LoadProbe(USProbesIDs.Cardiac);

            }, 25, null, (ItemToggleInfo toggleinfo) =>
            {
                toggleinfo._Toggle.group = CardiacTglRect.transform.parent.GetComponent<ToggleGroup>();

                _ColoredElements.Add(toggleinfo);
                Cardiactgglinfo = toggleinfo;
            }).GetComponent<Toggle>();

            ResetBtn = AppUIManager.Instance.CreateLabelButton(AppManager.Instance._UIData._ItemButtonPrefab, ResetBtnRect.transform.parent, "MM0001", () =>
            {
                ResetProbeSettings();

            }, 25, ResetBtnRect, (ItemButtonInfo buttoninfo) =>
            {
                _ColoredElements.Add(buttoninfo);
            }).GetComponent<Button>();


            // Opening the probe positions panel disables the ultrasound panel's mesh colliders;
            // the exit button built in InitializeProbePositionsPanel enables them again.
            AppUIManager.Instance.CreateLabelButton(AppManager.Instance._UIData._ItemButtonPrefab, ProbePosBtnRect.transform.parent, "Probe Positions", () =>
            {
                _ultrasoundReferencies.UltraProbePositionsPanel.SetPanelActive(true);
                ActivateUIMeshColliders(false);

            }, 25, ResetBtnRect, (ItemButtonInfo buttoninfo) =>
            {
                _ColoredElements.Add(buttoninfo);
            });

            // The toggle state drives the network panel's visibility directly, with no message
            // sent.
            NetTggl = AppUIManager.Instance.CreateLabelToggle(AppManager.Instance._UIData._ItemTogglePrefab, NetworkTgglRect.parent, "Network", (bool Value) =>
                {
                    _ultrasoundReferencies._NetworkPanel.SetPanelActive(Value);
                }, 25, ResetBtnRect, (ItemToggleInfo toggleinfo) =>
                {
                    NetTgglInfo = toggleinfo;
                    _ColoredElements.Add(toggleinfo);
                }).GetComponent<Toggle>();

            // The environment-cycling button exists only in VR standalone mode.
            if (AppManager.Instance._IsVRStandAlone)
            {
                AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, SecondaryFunctionsHolder.transform, "I0067", "", ItemStatus.Active, () =>
                  {
                      UltrasoundManager.Instance.EnvironmentManager.CycleEnvironmets();
                  }, SecondaryFunctionsRect, (MenuButtonInfo buttoninfo) =>
                  {
                      _ColoredElements.Add(buttoninfo);
                  });

            }

            AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, SecondaryFunctionsHolder.transform, "I0092", "", ItemStatus.Active, () =>
            {
                // On confirmation, the app leaves the Photon room (if it is in one) before closing
                // the ultrasound app.
                DialogueUIManager.Instance.OpenYesNoDialogue("Exit to Lobby?", () =>
                {
                    if (PhotonNetwork.inRoom)
                    {
                        NetworkManager.Instance.LeaveRoom();
                    }
                    AppManager.Instance.CloseUltrasound();
                });
            }, SecondaryFunctionsRect, (MenuButtonInfo buttoninfo) =>
            {
                _ColoredElements.Add(buttoninfo);
            });

            AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, SecondaryFunctionsHolder.transform, "I0065", "MM0116", ItemStatus.Active, () =>
            {
                // An exception while clearing paint is logged and swallowed, so the panel hide,
                // collider disable and menu open below still run.
                try
                {
                    if (_ultrasoundReferencies.UltrasoundUIToolsPanel)
                    {
                        _ultrasoundReferencies.UltrasoundUIToolsPanel.ClearAllPaint();
                    }
                }
                catch
                {
                    TesterLogger.LogError("Broken ultrasound draw", "red");
                }
                _ultrasoundReferencies.UltrasoundUIToolsPanel.SetPanelActive(false);
                ActivateUIMeshColliders(false);
                MenuUIController.Instance.SetPanelActive(true);

            }, SecondaryFunctionsRect, (MenuButtonInfo buttoninfo) =>
            {
                _ColoredElements.Add(buttoninfo);
            });

            // This close button sits on the shared menu panel and reverses the tools button above:
            // it hides the menu, re-enables the mesh colliders and clears paint.
            AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, MenuUIController.Instance._CloseButtonPosition.parent, "I0120", "", ItemStatus.Active, () =>
            {
                MenuUIController.Instance.SetPanelActive(false);
                ActivateUIMeshColliders(true);
                if (_ultrasoundReferencies.UltrasoundUIToolsPanel)
                {
                    _ultrasoundReferencies.UltrasoundUIToolsPanel.ClearAllPaint();
                }

            }, MenuUIController.Instance._CloseButtonPosition, (MenuButtonInfo buttonInfo) =>
            {
                _ColoredElements.Add(buttonInfo);
            });

            // Looks up the "Gender" entry in the additional system functions; its icon IDs, label
            // and status configure the toggle below.
            var AdditionalFunction = AppManager.Instance._UIData._AdditionalSystemFunctions.Find((FunctionData x) => x._FunctionID == "Gender");
            AppUIManager.Instance.CreateMenuToggle(AppManager.Instance._UIData._MenuTogglePrefab, _ultrasoundReferencies.GenderToglHolder.transform, AdditionalFunction._SecondaryIconID, AdditionalFunction._Label, AdditionalFunction._FunctionStatus,
                (bool state) =>
            {
                // An on state selects the male model and an off state the female model; the shader
                // is refreshed after the swap, and code 700 is sent with the state when networking
                // allows.
                UltrasoundManager.Instance._systemsManager.ChangeModelGender(state ? LanteMex.Anatomy.Gender.MALE : LanteMex.Anatomy.Gender.FEMALE);
                UltrasoundManager.Instance.ChangeShader();

                if (!NetworkManager.Instance.CheckNet(false))
                    return;

                Dictionary<string, object> channeldata = new Dictionary<string, object>
                {
                    {"GenderState", state},
                    {"Order", NetworkManager.IncStateCounter()}
                };

                NetworkManager.OnModeAction?.Invoke(700, channeldata, null);
            }, _ultrasoundReferencies.GenderToglRect, (MenuToggleInfo toggleinfo) =>
                {
                    // This extra listener resets the checkmark colour to the toggle's own normal
                    // colour on every change, replacing the theme colour set below.
                    toggleinfo._Toggle.onValueChanged.AddListener((bool toggleValue) =>
                    {
                        toggleinfo._Checkmark.color = toggleinfo._Toggle.colors.normalColor;
                    });
                    // The toggle starts on, without notification, so the model gender is not
                    // changed and no network message is sent at startup.
                    toggleinfo.SetIsOnWithoutNotify(true);
                    toggleinfo._Checkmark.color = ThemeManager.Instance._CurrentTheme._ButtonColors.normalColor;

                    _ColoredElements.Add(toggleinfo);
                }, null, AdditionalFunction._IconID);


            AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, _ultrasoundReferencies.ScreenshotToglHolder.transform, "I0060", "MM0010", ItemStatus.Active, () =>
            {
                _ultrasoundReferencies.UltrasoundUIToolsPanel.OpenToolsUI(true);

            }, _ultrasoundReferencies.ScreenshotToglRect, (MenuButtonInfo buttonInfo) =>
            {
                _ColoredElements.Add(buttonInfo);
            });

            // These three setup coroutines are queued on CoroutineInvoker rather than run here,
            // and this method does not yield on them. The probe positions panel is paired with
            // UltrasoundManager.Instance.LoadAllProbePositions.
            CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(InitializeProbePositionsPanel(), UltrasoundManager.Instance.LoadAllProbePositions));
            CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(InitializeToolsUIPanel()));
            CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(InitializePaintSettingsPanel()));
            yield return _ultrasoundReferencies.InitializeFeature();


            // Initialized after the referenced panels, so elements collected up to this point are
            // in _ColoredElements.
            AppManager.Instance._ThemeManager.InitializeTheme();
            yield return null;
        }


        /// <summary>
        /// Builds the probe positions panel: an exit button, Save and Clear All buttons, and the
        /// title text. The callback parameters are unused.
        /// </summary>
        public IEnumerator InitializeProbePositionsPanel(Action onComplete = null, Action onSuccess = null, Action onError = null)
        {
            Tester.Log("INIT PROBE FUNCS", "white");
            // Waits until the end of the frame before creating the buttons.
            yield return new WaitForEndOfFrame();
            AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, _ultrasoundReferencies.ProbePosPanelTitle.transform.parent, "I0120", "", ItemStatus.Active, () =>
            {
                _ultrasoundReferencies.UltraProbePositionsPanel.SetPanelActive(false);
                ActivateUIMeshColliders(true);

            }, _ultrasoundReferencies.ProbePosPanelExitBtn, (MenuButtonInfo buttonInfo) =>
            {
                _ColoredElements.Add(buttonInfo);
            });

            AppUIManager.Instance.CreateLabelButton(AppManager.Instance._UIData._ItemButtonPrefab, _ultrasoundReferencies.ProbeFuncsBtnsHolder, "Save", () =>
            {
                SaveProbePositionDialogue();

            }, 40, _ultrasoundReferencies.SaveBtnRect, (ItemButtonInfo buttoninfo) =>
            {
                _ColoredElements.Add(buttoninfo);
            });

            AppUIManager.Instance.CreateLabelButton(AppManager.Instance._UIData._ItemButtonPrefab, _ultrasoundReferencies.ProbeFuncsBtnsHolder, "Clear All", () =>
            {
                // Unity's Destroy is deferred to the end of the frame, so destroying children
                // while enumerating the transform does not disturb the loop. The stored positions
                // are then cleared in UltrasoundManager.
                foreach (Transform child in _ultrasoundReferencies.ProbePosContent.transform)
                {
                    Destroy(child.gameObject);
                }

                UltrasoundManager.Instance.ClearAllProbePositions();

            }, 40, _ultrasoundReferencies.SaveBtnRect, (ItemButtonInfo buttoninfo) =>
            {
                _ColoredElements.Add(buttoninfo);
            });

            _ultrasoundReferencies.ProbePosPanelTitle.GetComponent<Text>().text = "Save Probe Position";

            yield return null;
        }
        /// <summary>
        /// Adds the screenshot save and close buttons to the tools UI; the callback parameters are
        /// unused.
        /// </summary>
        public IEnumerator InitializeToolsUIPanel(Action onComplete = null, Action onSuccess = null, Action onError = null)
        {
            AppUIManager.Instance.CreateLabelButton(AppManager.Instance._UIData._ItemButtonPrefab, _ultrasoundReferencies.SaveScreenshotBtnRect.transform.parent, "Save Screenshot", () =>
            {
                _ultrasoundReferencies.UltrasoundUIToolsPanel.SaveScreenshot();
            }, 25, _ultrasoundReferencies.SaveScreenshotBtnRect, (ItemButtonInfo buttoninfo) =>
            {
                _ColoredElements.Add(buttoninfo);
            });

            AppUIManager.Instance.CreateLabelButton(AppManager.Instance._UIData._ItemButtonPrefab, _ultrasoundReferencies.CloseScreenshotBtnRect.transform.parent, "Close", () =>
            {
                _ultrasoundReferencies.UltrasoundUIToolsPanel.OpenToolsUI(false);
            }, 25, _ultrasoundReferencies.CloseScreenshotBtnRect, (ItemButtonInfo buttoninfo) =>
            {
                _ColoredElements.Add(buttoninfo);
            });


            yield return null;
        }

        #endregion

        #region Ultrasound Tools

        /// <summary>
        /// Builds the brush-size control and the colour picker for the paint tools. The value
        /// handler is assigned only after both step buttons exist, because it indexes
        /// _brushSizeButtons by both keys.
        /// </summary>
        public IEnumerator InitializePaintSettingsPanel(Action onComplete = null, Action onSuccess = null, Action onError = null)
        {
            // Clones the template into the same parent, so the copy sits beside the template in
            // the same layout.
            GameObject PaintSettings = GameObject.Instantiate(_ultrasoundReferencies._GenericToolsPanel._AdjustValueLayout, _ultrasoundReferencies._GenericToolsPanel._AdjustValueLayout.transform.parent);
            _brushSizeSettings = PaintSettings.GetComponent<AdjustToolSettingsLayout>();

            // These backgrounds are recoloured by SetUiTheme instead of by an element callback.
            _BackgroundImages.Add(_brushSizeSettings._AdjustValueBackground);
            _BackgroundImages.Add(_brushSizeSettings._IncreaseBackgroundMask);
            _BackgroundImages.Add(_brushSizeSettings._DecreaseBackgroundMask);

            // Both step buttons use the same icon ID; the decrease button is mirrored after
            // creation.
            GameObject reduceValueButton = AppUIManager.Instance.CreateIconButton(AppManager.Instance._UIData._MenuButtonPrefab, _brushSizeSettings._ReduceValuePosition.parent, "I0004", "", ItemStatus.Active, () =>
            {
                AdjustValueBrushSize?.Invoke(-1);

            }, _brushSizeSettings._ReduceValuePosition, (MenuButtonInfo buttonInfo) =>
            {
                _brushSizeButtons.Add(IncrementAdjustment.Decrease, buttonInfo._Button);
                _ColoredElements.Add(buttonInfo);
            }, default(Color?), null, _brushSizeSettings._DecreaseBackgroundMask);
            // Centring the pivot before setting the x scale to -1 flips the icon in place instead
            // of around its edge.
            reduceValueButton.GetComponent<RectTransform>().SetPivot(new Vector2(0.5f, 0.5f));
            reduceValueButton.transform.localScale = new Vector3(-1, 1, 1);

            // Starts with "0" until the first adjustment. The callback stores the created Text so
            // AdjustValueBrushSize can update it.
            AppUIManager.Instance.CreateTextLabel(AppManager.Instance._UIData._LabelPrefab, _brushSizeSettings._AdjustValueRect.parent, "0", AppManager.Instance._UIData._HeaderTextSettings, _brushSizeSettings._AdjustValueRect, "", (ItemTextInfo textInfo) =>
            {
                _brushSizeSettings._AdjustValueText = textInfo._LabelText;
                _ColoredElements.Add(textInfo);
            });

            AppUIManager.Instance.CreateIconButton(AppManager.Instance._UIData._MenuButtonPrefab, _brushSizeSettings._IncreaseValuePosition.parent, "I0004", "", ItemStatus.Active, () =>
            {
                AdjustValueBrushSize?.Invoke(1);

            }, _brushSizeSettings._IncreaseValuePosition, (MenuButtonInfo buttonInfo) =>
            {
                _brushSizeButtons.Add(IncrementAdjustment.Increase, buttonInfo._Button);
                _ColoredElements.Add(buttonInfo);
            }, default(Color?), null, _brushSizeSettings._IncreaseBackgroundMask);

            // Registers the title with LanguagesController so it is retranslated later, and also
            // sets the current translation now.
            TranslatedText TrText = new TranslatedText();
            TrText._LabelText = _brushSizeSettings._AdjustValueTitle;
            TrText._TextId = "MM193";
            LanguagesController.Instance._TextsToTranslate.Add(TrText);
            _brushSizeSettings._AdjustValueTitle.text = LanguagesController.Instance.ReturnTranslationofId("MM193");


            PaintSettings.SetActive(true);
            // Re-enables both buttons, steps the width by 10 per click, clamps it to 10..100 and
            // disables the button at the limit reached. For example, at 90 a +1 click gives 100,
            // which is kept and disables Increase; at 20 a -1 click gives 10, which disables
            // Decrease.
            AdjustValueBrushSize = (int value) =>
            {
                _brushSizeButtons[IncrementAdjustment.Increase].interactable = true;
                _brushSizeButtons[IncrementAdjustment.Decrease].interactable = true;

                UltrasoundUITools.CurrentLineWidth += value * 10;
                if (UltrasoundUITools.CurrentLineWidth >= 100)
                {
                    UltrasoundUITools.CurrentLineWidth = 100;
                    _brushSizeButtons[IncrementAdjustment.Increase].interactable = false;
                }
                if (UltrasoundUITools.CurrentLineWidth <= 10)
                {
                    UltrasoundUITools.CurrentLineWidth = 10;
                    _brushSizeButtons[IncrementAdjustment.Decrease].interactable = false;
                }

                // Maps the width to a 1..10 display value: 10 shows 1, 50 shows 5 and 100 shows
                // 10.
                _brushSizeSettings._AdjustValueText.text = ((UltrasoundUITools.CurrentLineWidth - 10) / 10 + 1).ToString("0.");

                // The clamped width, not the step, is sent with code 3200, so receivers get the
                // absolute value.
                if (!NetworkManager.Instance.CheckNet(false))
                    return;

                Dictionary<string, object> channeldata = new Dictionary<string, object>
                {
                    {"value",UltrasoundUITools.CurrentLineWidth },
                    {"Order", NetworkManager.IncStateCounter()}
                };

                NetworkManager.OnModeAction?.Invoke(3200, channeldata, null);

            };

            // Colour presets are built after the brush-size control, in the same tools panel.
            SetupColorPicker();

            AppUIManager.Instance.CreateLabelButton(AppManager.Instance._UIData._ItemButtonPrefab, _ultrasoundReferencies.ClearPaintBtnRect.transform.parent, "Clear All", () =>
            {
                _ultrasoundReferencies.UltrasoundUIToolsPanel.ClearAllPaint();
            }, 25, _ultrasoundReferencies.ClearPaintBtnRect, (ItemButtonInfo buttoninfo) =>
            {
                _ColoredElements.Add(buttoninfo);
            });

            yield return null;
        }

        /// <summary>
        /// Creates one toggle per configured colour preset, followed by three fixed toggles for the
        /// growth, pain and paint colours. All are clones of one template; before each clone, the
        /// template's graphic is tinted so the copy inherits that colour. A selected toggle changes
        /// the line colour and sends code 3300 with the RGB as a Vector3, so alpha is not sent.
        /// </summary>
        private void SetupColorPicker()
        {

            foreach (var color in AppManager.Instance._UIData._ColorPresets)
            {
                Tester.Log(color, "white");
                // A per-iteration copy, so each listener closure keeps its own colour.
                Color _color = color;
                // Tinting the template before Instantiate is what colours the clone; after the
                // method finishes, the template keeps the last tint, which is the paint colour.
                _ultrasoundReferencies._GenericToolsPanel._ColorPreset.GetComponent<Toggle>().targetGraphic.color = _color;
                GameObject newColorPreset = Instantiate(_ultrasoundReferencies._GenericToolsPanel._ColorPreset, _ultrasoundReferencies._GenericToolsPanel._ColorPicker.transform);
                newColorPreset.SetActive(true);
                newColorPreset.GetComponent<Toggle>().onValueChanged.AddListener((bool status) =>
                {
                    if (status)
                    {
                        Tester.Log("TOGGLED", newColorPreset, "white");

                        _ultrasoundReferencies.UltrasoundUIToolsPanel.ChangeLineColor(_color);

                        _paintCurrentToggle = newColorPreset.GetComponent<Toggle>();
                        if (!NetworkManager.Instance.CheckNet(false))
                            return;

                        Dictionary<string, object> channeldata = new Dictionary<string, object>
                        {
                            {"value",new Vector3(_color.r,_color.g,_color.b) },
                            {"Order", NetworkManager.IncStateCounter()}
                        };

                        NetworkManager.OnModeAction?.Invoke(3300, channeldata, null);

                    }
                });
            }
            _ultrasoundReferencies._GenericToolsPanel._ColorPreset.GetComponent<Toggle>().targetGraphic.color = AppManager.Instance._UIData._GrowthColor;
            GameObject defaultColorPreset = Instantiate(_ultrasoundReferencies._GenericToolsPanel._ColorPreset, _ultrasoundReferencies._GenericToolsPanel._ColorPicker.transform);
            Color _defaultColorPreset = AppManager.Instance._UIData._GrowthColor;
            defaultColorPreset.SetActive(true);
            defaultColorPreset.GetComponent<Toggle>().onValueChanged.AddListener((bool status) =>
            {
                if (status)
                {
                    _ultrasoundReferencies.UltrasoundUIToolsPanel.ChangeLineColor(_defaultColorPreset);

                    // These fixed toggles gate the broadcast differently from the presets: inside
                    // a Photon room only the master client sends, and outside any room the message
                    // is still passed to OnModeAction.
                    if (PhotonNetwork.inRoom && !PhotonNetwork.isMasterClient)
                        return;

                    Dictionary<string, object> channeldata = new Dictionary<string, object>
                        {
                            {"value",new Vector3(_defaultColorPreset.r,_defaultColorPreset.g,_defaultColorPreset.b) },
                            {"Order", NetworkManager.IncStateCounter()}
                        };

                    NetworkManager.OnModeAction?.Invoke(3300, channeldata, null);
                }
            });


            _ultrasoundReferencies._GenericToolsPanel._ColorPreset.GetComponent<Toggle>().targetGraphic.color = AppManager.Instance._UIData._PainColor;
            GameObject painColorToggle = Instantiate(_ultrasoundReferencies._GenericToolsPanel._ColorPreset, _ultrasoundReferencies._GenericToolsPanel._ColorPicker.transform);
            Color painColor = AppManager.Instance._UIData._PainColor;
            painColorToggle.SetActive(true);
            painColorToggle.GetComponent<Toggle>().onValueChanged.AddListener((bool status) =>
            {
                if (status)
                {
                    _ultrasoundReferencies.UltrasoundUIToolsPanel.ChangeLineColor(painColor);
                    if (PhotonNetwork.inRoom && !PhotonNetwork.isMasterClient)
                        return;

                    Dictionary<string, object> channeldata = new Dictionary<string, object>
                        {
                            {"value",new Vector3(painColor.r,painColor.g,painColor.b) },
                            {"Order", NetworkManager.IncStateCounter()}
                        };

                    NetworkManager.OnModeAction?.Invoke(3300, channeldata, null);
                }
            });


            _ultrasoundReferencies._GenericToolsPanel._ColorPreset.GetComponent<Toggle>().targetGraphic.color = AppManager.Instance._UIData._PaintColor;
            GameObject paintColorToggle = Instantiate(_ultrasoundReferencies._GenericToolsPanel._ColorPreset, _ultrasoundReferencies._GenericToolsPanel._ColorPicker.transform);
            Color paintColor = AppManager.Instance._UIData._PaintColor;
            paintColorToggle.SetActive(true);
            paintColorToggle.GetComponent<Toggle>().onValueChanged.AddListener((bool status) =>
            {
                if (status)
                {
                    _ultrasoundReferencies.UltrasoundUIToolsPanel.ChangeLineColor(paintColor);

                    _paintCurrentToggle = paintColorToggle.GetComponent<Toggle>();
                    if (PhotonNetwork.inRoom && !PhotonNetwork.isMasterClient)
                        return;

                    Dictionary<string, object> channeldata = new Dictionary<string, object>
                        {
                            {"value",new Vector3(paintColor.r,paintColor.g,paintColor.b) },
                            {"Order", NetworkManager.IncStateCounter()}
                        };

                    NetworkManager.OnModeAction?.Invoke(3300, channeldata, null);
                }
            });

            // Makes the paint-colour toggle the recorded current toggle before any selection is
            // made.
            _paintCurrentToggle = paintColorToggle.GetComponent<Toggle>();

            _ultrasoundReferencies._GenericToolsPanel._ColorPicker.SetActive(true);
            // Moving the picker to the last sibling places it after the other children of its
            // parent, so it is laid out last and drawn on top.
            _ultrasoundReferencies._GenericToolsPanel._ColorPicker.transform.SetAsLastSibling();
        }


        public void ChangePainBrushSize()
        {

        }
        #endregion
        /// <summary>
        /// Applies a probe's ranges and defaults to the three sliders. Each value assignment that
        /// changes a slider fires its listener, so the new value also reaches UltrasoundManager
        /// and, if allowed, the network.
        /// </summary>
        public void LoadProbeSettings(USProbeSet CurrentSettings)
        {
            DepthSlider.minValue = CurrentSettings.MinDepth;
            DepthSlider.maxValue = CurrentSettings.MaxDepth;
            DepthSlider.value = CurrentSettings.DefaultDepth;

            NoiseOpactiySlider.minValue = CurrentSettings.MinNoiseOpacity;
            NoiseOpactiySlider.maxValue = CurrentSettings.MaxNoiseOpacity;
            NoiseOpactiySlider.value = CurrentSettings.DefaultNoiseOpacity;

            AttenuationSlider.minValue = CurrentSettings.MinShadowIntensity;
            AttenuationSlider.maxValue = CurrentSettings.MaxShadowIntensity;
            AttenuationSlider.value = CurrentSettings.DefaultShadowIntensity;

        }
        /// <summary>
        /// Returns the three sliders to the current probe's defaults. Each one that changes
        /// triggers its own 8600 message through its listener, before this method sends its own
        /// code 1100.
        /// </summary>
        public void ResetProbeSettings()
        {
            DepthSlider.value = UltrasoundManager.CurrentProbeSettings.DefaultDepth;
            NoiseOpactiySlider.value = UltrasoundManager.CurrentProbeSettings.DefaultNoiseOpacity;
            AttenuationSlider.value = UltrasoundManager.CurrentProbeSettings.DefaultShadowIntensity;

            if (!NetworkManager.Instance.CheckNet(false))
                return;

            Dictionary<string, object> channeldata = new Dictionary<string, object>
                {
                    {"Order", NetworkManager.IncStateCounter()}
                };

            NetworkManager.OnModeAction?.Invoke(1100, channeldata, null);
        }

        /// <summary>
        /// Sets the camera slide range and moves it to the maximum. A zero-width range (min == max)
        /// hides both linear sliders. Otherwise only the slide is shown and the rect slider stays
        /// hidden.
        /// </summary>
        public void ChangeLinearSliderValues(float min, float max)
        {
            LinearCamSlide.minValue = min;
            LinearCamSlide.maxValue = max;
            // If this assignment changes the value, the slide listener runs, which also resets
            // LinearCamRect to its minimum.
            LinearCamSlide.value = max;
            if (min == max)
            {
                LinearCamSlide.gameObject.SetActive(false);
                LinearCamRect.gameObject.SetActive(false);
                return;
            }

            LinearCamSlide.gameObject.SetActive(true);
            LinearCamRect.gameObject.SetActive(false);
        }

        /// <summary>
        /// The rect slider range runs from the current probe's minimum depth up to the given depth.
        /// </summary>
        public void ChangeLinearRectSliderValues(float depth)
        {
            LinearCamRect.minValue = UltrasoundManager.CurrentProbeSettings.MinDepth;
            LinearCamRect.maxValue = depth;
        }
        #region destroyers

        /// <summary>
        /// Clears the singleton before destroying the object; Unity's Destroy takes effect at the
        /// end of the frame.
        /// </summary>
        public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
        {
            _instance = null;
            Destroy(this.gameObject);
            yield return null;
        }

        #endregion



        #region Ultrasound app Functions


        /// <summary>
        /// Adds a row to the probe positions list. Clicking the row loads that position, and an
        /// attached delete icon removes it from UltrasoundManager by PosID and destroys the row.
        /// The closures capture pps, so each row acts on its own position.
        /// </summary>
        public void CreateProbePositionButton(ProbePosition pps)
        {
            GameObject ProbePositionButton = AppUIManager.Instance.CreateLabelButton(AppManager.Instance._UIData._ItemButtonPrefab, _ultrasoundReferencies.ProbePosContent.transform, pps.Name, () =>
            {
                Tester.Log("LOADED: " + pps.PosID, "white");
                UltrasoundManager.Instance.LoadProbePosition(pps);

            }, 21, null, (ItemButtonInfo buttoninfo) =>
            {
                _ColoredElements.Add(buttoninfo);
            });

            // The delete icon is placed inside the row's buttons layout, at the row's button
            // position.
            AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, ProbePositionButton.GetComponent<ItemButtonInfo>()._ButtonsLayout, "I0116", "", ItemStatus.Active, () =>
            {
                Tester.Log("DELETE THIS POS", "white");
                UltrasoundManager.Instance.RemoveProbePosition(pps.PosID);
                Destroy(ProbePositionButton);

            }, ProbePositionButton.GetComponent<ItemButtonInfo>()._ButtonPosition);
            // Resets the buttons layout to a fixed 20 by 18.5 box with no right or top padding,
            // and lets the vertical layout size the icon to fit.
            ProbePositionButton.GetComponent<ItemButtonInfo>()._ButtonsLayout.GetComponent<RectTransform>().anchoredPosition = Vector3.zero;
            ProbePositionButton.GetComponent<ItemButtonInfo>()._ButtonsLayout.GetComponent<RectTransform>().sizeDelta = new Vector2(20, 18.5f);
            ProbePositionButton.GetComponent<ItemButtonInfo>()._ButtonsLayout.GetComponent<VerticalLayoutGroup>().padding.right = 0;
            ProbePositionButton.GetComponent<ItemButtonInfo>()._ButtonsLayout.GetComponent<VerticalLayoutGroup>().padding.top = 0;
            ProbePositionButton.GetComponent<ItemButtonInfo>()._ButtonsLayout.GetComponent<VerticalLayoutGroup>().childControlHeight = true;
            ProbePositionButton.GetComponent<ItemButtonInfo>()._ButtonsLayout.GetComponent<VerticalLayoutGroup>().childControlWidth = true;

        }

        /// <summary>
        /// Asks for a name and passes it unchanged to SaveProbePosition as the position's name;
        /// cancelling only logs.
        /// </summary>
        public void SaveProbePositionDialogue()
        {
            Debug.LogError("Open Dialogue");
            DialogueUIManager.Instance.OpenUserInputDialogue("Enter Probe Position name", (string userInput) =>
            {
                Tester.Log(userInput);
                UltrasoundManager.Instance.SaveProbePosition(userInput);
            }, "Enter", "Cancel", "Ok", null, "", () =>
            {
                Tester.Log("Canceled");
            }, "Name....");
        }

        /// <summary>
        /// Turns the ultrasound panel's MeshColliders on or off; it is used to block interaction
        /// with the panel while another panel or the menu is open.
        /// </summary>
        public void ActivateUIMeshColliders(bool activate)
        {
            // GetComponentsInChildren without includeInactive returns only colliders on active
            // objects, so colliders under inactive children keep their current state.
            var uiElementsToInteractTo = _ultrasoundReferencies._ultrasoundPanel.GetComponentsInChildren<MeshCollider>();

            foreach (var UiElem in uiElementsToInteractTo)
            {
                UiElem.enabled = activate;
            }
        }
        #endregion

        /// <summary>
        /// Applies the panel default colour to this panel, the probe positions panel, the tools
        /// panel and the generic tools panel, and the header colour to the header image.
        /// </summary>
        public override void IntializeUITheme(UITheme theme)
        {
            this.GetComponent<Image>().color = theme._PanelDefaultColor;
            _ultrasoundReferencies.UltraProbePositionsPanel.GetComponent<Image>().color = theme._PanelDefaultColor;
            _ultrasoundReferencies.UltrasoundUIToolsPanel.GetComponent<Image>().color = theme._PanelDefaultColor;
            _ultrasoundReferencies._GenericToolsPanel.GetComponent<Image>().color = theme._PanelDefaultColor;
            _ultrasoundPanelHeader.color = theme._HeaderColor;
        }
        /// <summary>
        /// Recolours the panels first, then lets each collected element restyle itself, and finally
        /// sets the brush-size backgrounds to the normal button colour.
        /// </summary>
        public override void SetUiTheme(UITheme theme)
        {
            IntializeUITheme(theme);

            foreach (var uiElement in _ColoredElements)
            {
                // Null entries in the list are skipped.
                if (uiElement != null)
                    uiElement._OnChangeTheme?.Invoke();
            }

            // No null check is made here, so every image in the list must still exist.
            foreach (var image in _BackgroundImages)
            {
                image.color = theme._ButtonColors.normalColor;
            }
        }
    }
}
