/*
 * Builds and themes the main menu panel, which hosts the options, theme and language subpanels.
 * InitializeFeature creates the header label, a close button outside VR, a window dragger on
 * desktop-style platforms and tab toggles on phones. It then registers the panel under a theme
 * category and initializes the VR keyboard and the three subpanels in sequence. Each created
 * element whose creation callback fires is kept in _menuColoredElements so SetUiTheme can recolor
 * it later. DestroyFeature clears the theme category keyed by the module id that InitializeFeature
 * stored, tears the subpanels down in the same order, and clears the singleton.
 */
using Languages;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using LanteMex;
using VRKeyboard.Utils;
using LanteMex.Scheduling.Coroutines;

/// <summary>
/// Controls the main menu panel and its tabs.
/// </summary>
public class MenuUIController : InactivableGOPanel, IFeature<MenuUIController>
{
    public Vector3 VRPos;

    /// <summary>
    /// The headerbackground used to color the panel's header in its current theme.
    /// </summary>
    public Image _PanelHeaderBackground;

    /// <summary>
    /// The header title label is created under this rect's parent and placed at this rect.
    /// </summary>
    public RectTransform _PanelHeaderTitlePosition;

    /// <summary>
    /// The close buttons postion in the panel.
    /// </summary>
    public RectTransform _CloseButtonPosition;

    /// <summary>
    /// A list of the scrollbars backgrounds that occur withing this panel.
    /// </summary>
    public List<Image> _ScrollbarsBackground;

    /// <summary>
    /// Raised by the close button, which is only created outside VR; DestroyFeature drops all
    /// subscribers.
    /// </summary>
    public Action OnCloseButtonClicked;

    public Text _CopyrightText;
    public Text _RightsText;

    [SerializeField] private LanguageUIController _LanguageUIController;
    [SerializeField] private OptionsUIController _OptionsUIController;
    [SerializeField] private ThemeUIController _ThemeUIController;

    /// <summary>
    /// Module id taken from parameters[0]; it is the key of the theme category this panel joins in
    /// InitializeFeature and empties in DestroyFeature.
    /// </summary>
    string _currentModule;

    /// <summary>
    /// Parent of the phone tab toggles; the ToggleGroup on this holder links the three toggles so
    /// they act as tabs.
    /// </summary>
    public Transform _MobileTabsHolder;

    /// <summary>
    /// Placement rect passed for each phone tab toggle.
    /// </summary>
    public RectTransform _MenuTabRect;

    public static MenuUIController Instance { get; private set; }

    /// <summary>
    /// Keeps the first instance as the singleton; a later one removes only this component
    /// (Destroy(this)), not its GameObject, and still runs the base Awake.
    /// </summary>
    public override void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(this);
        }
        base.Awake();
    }

    /// <summary>
    /// Filled by the creation callbacks in InitializeFeature; SetUiTheme invokes each element's
    /// _OnChangeTheme.
    /// </summary>
    List<UIInfoBase> _menuColoredElements = new List<UIInfoBase>();

    public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
    {
        // Subscribers are dropped first, then the theme category registered under _currentModule
        // is emptied.
        OnCloseButtonClicked = null;
        ThemeManager.Instance.ClearThemeCategory(_currentModule);
        yield return _OptionsUIController.DestroyFeature();
        yield return _ThemeUIController.DestroyFeature();
        yield return _LanguageUIController.DestroyFeature();
        // The keyboard is only initialized in VR, so it is only destroyed there.
        if (AppManager.Instance._IsVR)
        {
            yield return KeyboardManager.instance.DestroyFeature();
        }
        // Clearing the singleton lets the Awake of a later menu register itself.
        Instance = null;
        yield return null;
    }

    /// <summary>
    /// Initializes its subpanels and their content accordingly.
    /// </summary>
    /// <param name="parameters">0 will be a string with the id of the module, and 1 will be the rect transform of the parent canvas.</param>
    public IEnumerator InitializeFeature(Action<MenuUIController> actionOnSelf = null, Action onComplete = null, Action onSuccess = null, Action onError = null, params object[] parameters)
    {
        // Gives the caller a handle to this controller before any UI is built.
        actionOnSelf?.Invoke(this);

        AppUIManager.Instance.CreateTextLabel(
            AppManager.Instance._UIData._LabelPrefab,
            _PanelHeaderTitlePosition.parent,
            "HN19",
            AppManager.Instance._UIData._HeaderTextSettings,
            _PanelHeaderTitlePosition,
            "HN19",
            (textInfo) =>
            {
                _menuColoredElements.Add(textInfo);
            });

        // Only builds that are neither VR nor phone get a dragger. parameters[1] is read only
        // here, as the canvas rect the window moves within. The panel is then moved last among its
        // siblings so it draws on top.
        if (!AppManager.Instance._IsVR && !AppManager.Instance._IsPhone)
        {
            gameObject.AddComponent<WindowDragger>().Initialize(((RectTransform)parameters[1]), gameObject.GetComponent<RectTransform>(), true, true);
            transform.SetAsLastSibling();
        }

        if (!AppManager.Instance._IsVR)
        {
            AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, _CloseButtonPosition.parent, "I0120", "", ItemStatus.Active,
                () =>
                {
                    OnCloseButtonClicked?.Invoke();
                }, _CloseButtonPosition,
                (button) =>
                {
                    // ignoreLayout takes the button out of any layout group on its parent, so it
                    // keeps its own placement.
                    button.gameObject.AddComponent<LayoutElement>().ignoreLayout = true;
                    _menuColoredElements.Add(button);
                });
        }

        // On phones each toggle shows or hides its subpanel from its on/off status. The three
        // toggles share the holder's ToggleGroup, and the options tab starts switched on.
        if (AppManager.Instance._IsPhone)
        {
            AppUIManager.Instance.CreateLabelToggle(AppManager.Instance._UIData._ItemTogglePrefab, _MobileTabsHolder, "MM217", (status) =>
            {
                _OptionsUIController.gameObject.SetActive(status);
            }, 15f, _MenuTabRect, (toggleInfo) =>
            {
                toggleInfo._Toggle.group = _MobileTabsHolder.GetComponent<ToggleGroup>();
                toggleInfo._Toggle.isOn = true;
                _menuColoredElements.Add(toggleInfo);
            });
            AppUIManager.Instance.CreateLabelToggle(AppManager.Instance._UIData._ItemTogglePrefab, _MobileTabsHolder, "MM0412", (status) =>
            {
                _ThemeUIController.gameObject.SetActive(status);
            }, 15f, _MenuTabRect, (toggleInfo) =>
            {
                toggleInfo._Toggle.group = _MobileTabsHolder.GetComponent<ToggleGroup>();
                _menuColoredElements.Add(toggleInfo);
            });
            AppUIManager.Instance.CreateLabelToggle(AppManager.Instance._UIData._ItemTogglePrefab, _MobileTabsHolder, "MM0396", (status) =>
            {
                _LanguageUIController.gameObject.SetActive(status);
            }, 15f, _MenuTabRect, (toggleInfo) =>
            {
                toggleInfo._Toggle.group = _MobileTabsHolder.GetComponent<ToggleGroup>();
                _menuColoredElements.Add(toggleInfo);
            });
        }

        // parameters[0] must be the module id string; the cast throws for any other type.
        _currentModule = (string)parameters[0];
        ThemeManager.Instance.AddPanelToThemeCategory(_currentModule,this);

        // The keyboard is brought up before the theme is applied, because IntializeUITheme passes
        // the theme to it in VR.
        if (AppManager.Instance._IsVR)
        {
            yield return KeyboardManager.instance.InitializeFeature();
        }

        // The current theme reaches the subpanels before their own InitializeFeature runs.
        IntializeUITheme(ThemeManager.Instance._CurrentTheme);

        // Subpanels are set up in the order options, theme, language; DestroyFeature repeats this
        // order.
        yield return _OptionsUIController.InitializeFeature();
        yield return _ThemeUIController.InitializeFeature();
        yield return _LanguageUIController.InitializeFeature();

        // Each legal text is added to the translation list with its id and given the selected
        // language's translation at once.
        if (_CopyrightText != null)
        {
            TranslatedText t = new TranslatedText();
            t._LabelText = _CopyrightText;
            t._TextId = "MM0080";
            LanguagesController.Instance._TextsToTranslate.Add(t);
            _CopyrightText.text = LanguagesController.Instance.ReturnTranslationofId("MM0080",LanguagesController.Instance._SelectedLanguage);
        }

        if (_RightsText != null)
        {
            TranslatedText t = new TranslatedText();
            t._LabelText = _RightsText;
            t._TextId = "MM0081";
            LanguagesController.Instance._TextsToTranslate.Add(t);
            _RightsText.text = LanguagesController.Instance.ReturnTranslationofId("MM0081", LanguagesController.Instance._SelectedLanguage);
        }

        // Set only after all three subpanels have been set up.
        _ThemeUIController.IsInitialized = true;

        yield return null;
    }

    /// <summary>
    /// Colors the header and the panel's own Image, then passes the theme to each subpanel, to the
    /// keyboard in VR, and to every scrollbar background using the selection color.
    /// </summary>
    public override void IntializeUITheme(UITheme theme)
    {
        _PanelHeaderBackground.color = theme._HeaderColor;
        GetComponent<Image>().color = theme._PanelDefaultColor;
        _OptionsUIController.IntializeUITheme(theme);
        _ThemeUIController.IntializeUITheme(theme);
        _LanguageUIController.IntializeUITheme(theme);

        if (AppManager.Instance._IsVR)
        {           
            KeyboardManager.instance.IntializeUITheme(theme);
        }

        foreach (var item in _ScrollbarsBackground)
        {
            item.color = theme._SelectionColor;
        }
    }

    /// <summary>
    /// A full theme change reapplies the base colors and lets each subpanel and the VR keyboard
    /// update. It then runs the recolor callback of every element collected during
    /// InitializeFeature.
    /// </summary>
    public override void SetUiTheme(UITheme theme)
    {
        IntializeUITheme(theme);
        _OptionsUIController.SetUiTheme(theme);
        _ThemeUIController.SetUiTheme(theme);
        _LanguageUIController.SetUiTheme(theme);

        if (AppManager.Instance._IsVR)
        {
           
            KeyboardManager.instance.SetUiTheme(theme);
        }

        foreach (var item in _menuColoredElements)
        {
            item._OnChangeTheme?.Invoke();
        }
    }

}
