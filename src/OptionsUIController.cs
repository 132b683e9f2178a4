/*
 * Builds an options panel at runtime and tracks the UI it creates. On initialization it stores a
 * fallback window size, applies the stored quality level, and asks the shared UI manager to create
 * labels, toggles and buttons at serialized anchor rects. Each creation callback adds the new
 * element to one shared list. SetUiTheme later recolors everything in that list, and
 * DestroyFeature destroys it and empties it. The quality handler switches vSync and texture mip
 * limits and saves level 0 or 1, and the fullscreen handler saves the windowed size before
 * switching. Small holder classes for part and tool entries follow.
 */
using LanteMex;
using LanteMex.Anatomy;
using LanteMex.Scheduling.Coroutines;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;


public class OptionsUIController : PanelBase, IFeature<OptionsUIController>
{
    /// <summary>
    /// Only elements added here are re-themed by SetUiTheme and destroyed by DestroyFeature, so
    /// anything created without adding it to this list is missed by both.
    /// </summary>
    private List<UIInfoBase> _optionsColoredElements = new();
    /// <summary>
    /// Holds the last value passed to SetQuality, where true means high quality (stored level 0).
    /// </summary>
    bool _quality = true;

    [SerializeField]
    Text _labelText;

    [SerializeField]
    RectTransform _fullScreenTogglePosition, _helpButtonPosition, _logoPosition, _copyrightPosition, _warningPosition, _versionPosition, 
        _logoutButtonPosition, _exitButtonPosition, _lowToggleRect, highToggleRect, _qualityTextRect;

    [SerializeField]
    GameObject _texturesettings;

    [SerializeField]
    private Image _ScrollBarVertical;
    [SerializeField]
    private Image _SliderHandle;

    public IEnumerator DestroyFeature(System.Action onComplete = null, System.Action onSuccess = null, System.Action onError = null)
    {
        // Null entries are skipped, and the list is cleared afterwards, so a second call finds
        // nothing to destroy.
        foreach (UIInfoBase element in _optionsColoredElements)
        {
            if (element != null)
            {
                Destroy(element.gameObject);
            }
        }
        _optionsColoredElements.Clear();
        yield return null;
    }

    public IEnumerator InitializeFeature(System.Action<OptionsUIController> actionOnSelf = null, System.Action onComplete = null,
        System.Action onSuccess = null, System.Action onError = null, object[] parameters = null)
    {
        // This runs on every initialization, so leaving fullscreen before it has ever been entered
        // restores a 1280x720 window.
        SetupScreenRegistry();
        // Only a stored level of 0 selects high quality. Any other value selects low, and
        // SetQuality then saves it back as 1, so a stored 2 becomes 1.
        SetQuality(PlayerRegistry.GetQualityLevel() == 0);

        //Set examiname
        AppUIManager.Instance.CreateTextLabel(AppManager.Instance._UIData._LabelPrefab, _labelText.transform.parent, "MM217",
            AppManager.Instance._UIData._HeaderTextSettings, _labelText.GetComponent<RectTransform>(), "MM217",
            (textInfo) =>
            {
                _optionsColoredElements.Add(textInfo);
            }, false);

        if (AppManager.Instance._IsDesktop || AppManager.Instance._IsWebGL)
        {
            // This toggle is created only on desktop and WebGL, and its callback starts it in the
            // current Screen.fullScreen state.
            AppUIManager.Instance.CreateLabelToggle(AppManager.Instance._UIData._ItemTogglePrefab, this.transform, "MM0030", (status) =>
            {
                ToggleFullScreenMode(status);
            },18, _fullScreenTogglePosition, (toggle) =>
            {
                toggle._Toggle.isOn = Screen.fullScreen;
                _optionsColoredElements.Add(toggle);
            }, null, true);
        }

        if (!AppManager.Instance._IsVR)
        {
            // SetQuality is passed straight in as the handler, so a checked toggle means high
            // quality.
            AppUIManager.Instance.CreateLabelToggle(AppManager.Instance._UIData._ItemTogglePrefab, highToggleRect.transform.parent, "MM0435", SetQuality, AppManager.Instance._UIData._VerticalItemSize, highToggleRect, (toggleinfo) =>
            {
                toggleinfo._Toggle.group = _texturesettings.GetComponent<ToggleGroup>();
                _optionsColoredElements.Add(toggleinfo);
                // Setting the state without notifying keeps setup from running SetQuality again.
                toggleinfo.SetIsOnWithoutNotify(_quality);
            }, null, false);

            // In Unity UI later siblings draw on top, so the texture settings group is drawn over
            // the toggle that was just created.
            _texturesettings.transform.SetAsLastSibling();
        }


        AppUIManager.Instance.CreateLabelButton(AppManager.Instance._UIData._ItemButtonPrefab, _helpButtonPosition.transform.parent, "MM0033", () =>

        {
            // In VR, help opens in the in-app web tool. Any exception, such as an empty controller
            // list making First throw, is caught and only logged.
            if (AppManager.Instance._IsVR)
            {
                try
                {
                    ModelUIManager.s_Instance.ToolsUIManager._WebToggle.isOn = true;
                    AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager._WebViewManager.webViewControllers.First().isHelp = true;
                }
                catch
                {
                    TesterLogger.LogError("Missing web tool", "red");
                }
            } else
            {
                Application.OpenURL(AppManager.Instance._UIData.HELP_URL);
            }
        },AppManager.Instance._UIData._VerticalItemSize,_helpButtonPosition,(buttoninfo) => _optionsColoredElements.Add(buttoninfo));

        //Logo
        var panel = _logoPosition.gameObject;
        // The logo is set up in place rather than created, so it is neither in the tracked list
        // nor destroyed with the feature.
        panel.GetComponent<Image>().sprite = AppManager.Instance._UIData._StaticLogo;
        panel.GetComponent<Image>().preserveAspect = true;
        panel.transform.SetAsLastSibling();
        // Copyright message

        LabelData labelData = new LabelData
        {
            _Alignment = TextAnchor.MiddleCenter,
            _FontSize = AppManager.Instance._IsPhone ? 30 : 16,
            _FontStyle = FontStyle.Bold
        };

        AppUIManager.Instance.CreateDescriptionText(AppManager.Instance._UIData._DescriptionPrefab, _copyrightPosition.parent, labelData, _copyrightPosition, "MM0080", (textinfo) =>
        {
            _optionsColoredElements.Add(textinfo);
        }, false);

        // Warning message
        LabelData warningLabel = new LabelData
        {
            _Alignment = TextAnchor.MiddleCenter,
            _FontSize = AppManager.Instance._IsPhone ? 25 : 14,
            _FontStyle = FontStyle.Normal
        };

        AppUIManager.Instance.CreateDescriptionText(AppManager.Instance._UIData._DescriptionPrefab, _warningPosition.parent, warningLabel, _warningPosition, "MM0081", (textinfo) =>
        {
            _optionsColoredElements.Add(textinfo);
        }, false);

        // The version text is built from Application.version, and the ContentSizeFitter lets the
        // label grow to its preferred height.
        AppUIManager.Instance.CreateTextLabel(AppManager.Instance._UIData._LabelPrefab, _versionPosition.parent, "Version " + Application.version,
            AppManager.Instance._UIData._BodyTextSettings, _versionPosition, "", (textinfo) =>
        {
            textinfo._LabelText.alignment = TextAnchor.MiddleCenter;
            textinfo._LabelText.fontSize = 20;
            textinfo._LabelText.gameObject.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            _optionsColoredElements.Add(textinfo);
        },false);

        // Logout and quit are not offered on WebGL.
        if (!AppManager.Instance._IsWebGL)
        {
            //Logout
            AppUIManager.Instance.CreateLabelButton(AppManager.Instance._UIData._ItemButtonPrefab, _logoutButtonPosition.parent, "MM220", () =>
            {
                // Both actions need confirmation, and they run only from the dialog's yes
                // callback.
                DialogueUIManager.Instance.OpenYesNoDialogue("MM220", () =>
                {
                    AppManager.Instance.LogoutFromModule();
                });
            }, AppManager.Instance._UIData._VerticalItemSize, _logoutButtonPosition, (buttoninfo) => _optionsColoredElements.Add(buttoninfo));

            //Quit Button
            AppUIManager.Instance.CreateLabelButton(AppManager.Instance._UIData._ItemButtonPrefab, _exitButtonPosition.parent, "MM0034", () =>
            {
                DialogueUIManager.Instance.OpenYesNoDialogue("MM0034", () =>
                {
                    Application.Quit();
                });
            }, AppManager.Instance._UIData._VerticalItemSize, _exitButtonPosition, (buttoninfo) => _optionsColoredElements.Add(buttoninfo));
        }
        yield return null;
    }

    private void SetQuality(bool status)
    {
        // High quality syncs to every vertical blank and keeps full-size textures. Low quality
        // syncs to every second blank, so a 60 Hz display is capped at 30 fps, and drops the top
        // mip level, which halves texture width and height.
        if (status)
        {
            QualitySettings.vSyncCount = 1;
            QualitySettings.globalTextureMipmapLimit = 0;
            PlayerRegistry.SetQualityLevel(0);
        }
        else
        {
            QualitySettings.vSyncCount = 2;
            QualitySettings.globalTextureMipmapLimit = 1;
            PlayerRegistry.SetQualityLevel(1);
        }

        _quality = status;
    }

    private void SetupScreenRegistry()
    {
        PlayerRegistry.SetScreenSize(1280, 720);
    }

    private void ToggleFullScreenMode(bool status)
    {
        if (status)
        {
            // The windowed size is saved before switching, and the fullscreen resolution is the
            // monitor's current resolution. For example, a 1600x900 window is saved and the screen
            // goes fullscreen at 1920x1080, then returns to 1600x900 when the toggle is switched
            // off.
            PlayerRegistry.SetScreenSize(Screen.width, Screen.height);
            Screen.SetResolution(Screen.currentResolution.width, Screen.currentResolution.height, true);
        }
        else
        {
            // This size is either the one saved on entering fullscreen or the 1280x720 written
            // during initialization.
            Screen.SetResolution(PlayerRegistry.GetScreenWidth(), PlayerRegistry.GetScreenHeight(), false);
        }
        Screen.fullScreen = status;

    }

    public override void IntializeUITheme(UITheme theme)
    {
        // Only phones recolor the scroll bar and slider handle. Other platforms leave these two as
        // they are.
        if (AppManager.Instance._IsPhone)
        {
            _ScrollBarVertical.color = theme._PanelDefaultColor;
            _SliderHandle.color = theme._SelectionColor;
        }
    }

    public override void SetUiTheme(UITheme theme)
    {
        // The panel's own colors are applied first. Then each tracked element runs its theme
        // callback, and elements without one are skipped by the null-conditional.
        IntializeUITheme(theme);
        foreach (UIInfoBase element in _optionsColoredElements)
        {
            element._OnChangeTheme?.Invoke();
        }
    }
}

public class PartSelectableInfo : UIInfoBase
{
    public Image _Background;
    public Text _LabelText;

    public RectTransform _ImagePositionRect;
    public RectTransform _SecondImagePositionRect;


    /// <summary>
    /// This is the gap above and below the icon, assuming the icon is centered vertically. A
    /// 60-high row with a 40-high icon gives 10.
    /// </summary>
    public float _ImagePadding => (GetComponent<RectTransform>().rect.height - _ImagePositionRect.rect.height)/2;
    public float _ImageWidth => _ImagePositionRect.rect.width;
    public void SetPaddingForTwoIcons()
    {
        // The label's left edge moves right past padding, icon, padding, icon and padding. With a
        // padding of 10 and an icon width of 40, that is 3*10+2*40=110, and the bottom offset
        // stays the same.
        _LabelText.GetComponent<RectTransform>().offsetMin = new Vector2(3* _ImagePadding + 2*_ImageWidth, _LabelText.GetComponent<RectTransform>().offsetMin.y);
    }
}

public class PartButtonInfo : PartSelectableInfo
{
    public Button _Button;
}

/// <summary>
/// Unlike the classes above, this is a plain class rather than a component, and it only groups a
/// toggle, its scroll view and a label.
/// </summary>
public class PartToolInfo
{
    public Toggle _Toggle;
    public GameObject _ScrollView;
    public string _Label;
}
