/*
 * Shows four directional icons for one VR controller's thumbstick, coloring the pushed direction
 * with the current theme's pressed color and the others with its normal color. Start subscribes to
 * the app manager's module change event and applies the current module at once. Anatomy, Quiz,
 * Ultrasound and Dicom show the icons and bind thumbstick start and stop callbacks for the hand
 * chosen by IsRight, while Lobby and None hide them. _controlsAreSet keeps SetControls from
 * registering twice until Lobby or None clears it, and OnDestroy undoes the subscriptions.
 */
using LanteMex.Input;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// Controller UI for VR controllers, visual cues for when to do actions with controllers to make them visible to the user.
/// </summary>
public class VRControllerUIController : PanelBase
{
    /// <summary>
    /// Every highlight and reset method writes all four icons, so each must be assigned in the
    /// inspector.
    /// </summary>
    [SerializeField] Image UpIcon, LeftIcon, RightIcon, DownIcon;
    /// <summary>
    /// Chooses in SetControls whether the right or the left thumbstick callbacks are bound.
    /// </summary>
    [SerializeField] bool IsRight;
    bool _controlsAreSet;

    /// <summary>
    /// Elements asked to re-apply the theme in SetUiTheme; null entries are pruned there.
    /// </summary>
    public List<UIInfoBase> _GesturesColoredElements = new List<UIInfoBase>();

    public override void SetUiTheme(UITheme theme)
    {
        IntializeUITheme(theme);
        if (_GesturesColoredElements.Count > 0)
        {
            // Walks backwards so that RemoveAt on a null entry does not shift entries not yet
            // visited.
            for (int i = _GesturesColoredElements.Count - 1; i >= 0; i--)
            {
                if (_GesturesColoredElements[i] != null)
                    _GesturesColoredElements[i]._OnChangeTheme?.Invoke();
                else
                    _GesturesColoredElements.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Each highlight method gives exactly one icon the pressed color and the other three the
    /// normal color, reading the theme at call time.
    /// </summary>
    public void HighLightUpIcon()
    {
        UpIcon.color = LanteMex.AppManager.Instance._ThemeManager._CurrentTheme._ButtonColors.pressedColor;
        LeftIcon.color = LanteMex.AppManager.Instance._ThemeManager._CurrentTheme._ButtonColors.normalColor;
        RightIcon.color = LanteMex.AppManager.Instance._ThemeManager._CurrentTheme._ButtonColors.normalColor;
        DownIcon.color = LanteMex.AppManager.Instance._ThemeManager._CurrentTheme._ButtonColors.normalColor;
    }

    public void HighLightLeftIcon()
    {
        UpIcon.color = LanteMex.AppManager.Instance._ThemeManager._CurrentTheme._ButtonColors.normalColor;
        LeftIcon.color = LanteMex.AppManager.Instance._ThemeManager._CurrentTheme._ButtonColors.pressedColor;
        RightIcon.color = LanteMex.AppManager.Instance._ThemeManager._CurrentTheme._ButtonColors.normalColor;
        DownIcon.color = LanteMex.AppManager.Instance._ThemeManager._CurrentTheme._ButtonColors.normalColor;
    }

    public void HighLightRightIcon()
    {
        UpIcon.color = LanteMex.AppManager.Instance._ThemeManager._CurrentTheme._ButtonColors.normalColor;
        LeftIcon.color = LanteMex.AppManager.Instance._ThemeManager._CurrentTheme._ButtonColors.normalColor;
        RightIcon.color = LanteMex.AppManager.Instance._ThemeManager._CurrentTheme._ButtonColors.pressedColor;
        DownIcon.color = LanteMex.AppManager.Instance._ThemeManager._CurrentTheme._ButtonColors.normalColor;
        Tester.Log("CALLED RIGHT", RightIcon);
    }

    public void HighLightDownIcon()
    {
        UpIcon.color = LanteMex.AppManager.Instance._ThemeManager._CurrentTheme._ButtonColors.normalColor;
        LeftIcon.color = LanteMex.AppManager.Instance._ThemeManager._CurrentTheme._ButtonColors.normalColor;
        RightIcon.color = LanteMex.AppManager.Instance._ThemeManager._CurrentTheme._ButtonColors.normalColor;
        DownIcon.color = LanteMex.AppManager.Instance._ThemeManager._CurrentTheme._ButtonColors.pressedColor;
    }

    public void ResetIcons()
    {
        UpIcon.color = LanteMex.AppManager.Instance._ThemeManager._CurrentTheme._ButtonColors.normalColor;
        LeftIcon.color = LanteMex.AppManager.Instance._ThemeManager._CurrentTheme._ButtonColors.normalColor;
        RightIcon.color = LanteMex.AppManager.Instance._ThemeManager._CurrentTheme._ButtonColors.normalColor;
        DownIcon.color = LanteMex.AppManager.Instance._ThemeManager._CurrentTheme._ButtonColors.normalColor;
    }

    /// <summary>
    /// Same as ResetIcons but takes its colors from the given theme instead of the theme manager's
    /// current one.
    /// </summary>
    void ResetIcons(UITheme uITheme)
    {
        UpIcon.color = uITheme._ButtonColors.normalColor;
        LeftIcon.color = uITheme._ButtonColors.normalColor;
        RightIcon.color = uITheme._ButtonColors.normalColor;
        DownIcon.color = uITheme._ButtonColors.normalColor;
    }


    /// <summary>
    /// Toggles the four icon game objects, not this panel's own object.
    /// </summary>
    public void SetControllerVisible(bool visible)
    {
        if (LanteMex.AppManager.Instance._AppModule == LanteMex.AppModule.Dicom)
        {
            Tester.Log("DICOM " + visible, UpIcon.gameObject);
        }
        UpIcon.gameObject.SetActive(visible);
        LeftIcon.gameObject.SetActive(visible);
        RightIcon.gameObject.SetActive(visible);
        DownIcon.gameObject.SetActive(visible);
    }

    /// <summary>
    /// Every axis past 0.5 in magnitude triggers a highlight, checked in order down, up, left,
    /// right, and each call repaints all four icons, so the last match wins. For (0.7, 0.7), up is
    /// highlighted, then right resets it, leaving only right pressed. A vector within 0.5 on both
    /// axes leaves the colors unchanged.
    /// </summary>
    void OnStartedPressing(InputAction.CallbackContext context)
    {
        if (context.ReadValue<Vector2>().y < -0.5f)
            HighLightDownIcon();
        if (context.ReadValue<Vector2>().y > 0.5f)
            HighLightUpIcon();
        if (context.ReadValue<Vector2>().x < -0.5f)
            HighLightLeftIcon();
        if (context.ReadValue<Vector2>().x > 0.5f)
            HighLightRightIcon();
    }

    void OnStopPressing(InputAction.CallbackContext context)
    {
        ResetIcons();
    }


    void OnModuleChanged(LanteMex.AppModule appModule)
    {
        Tester.Log("On changed " + appModule, "white");
        switch (appModule)
        {
            case LanteMex.AppModule.Anatomy:
            case LanteMex.AppModule.Quiz:
            case LanteMex.AppModule.Ultrasound:
                SetControllerVisible(true);
                SetControls();
                break;
            case LanteMex.AppModule.Dicom:
                Tester.Log("Missing implementation for DICOM", gameObject);
                SetControllerVisible(true);
                SetControls();
                break;

            // Clearing the flag lets the next content module run SetControls again.
            case LanteMex.AppModule.Lobby:
            case LanteMex.AppModule.None:
                _controlsAreSet = false;
                SetControllerVisible(false);
                break;
            // Unlisted modules hide the icons and log an error but leave _controlsAreSet
            // untouched.
            default:
                SetControllerVisible(false);
                Tester.Error($"Invalid appmodule: {appModule}");
                break;
        }
    }


    void SetControls()
    {
        // Early return keeps the thumbstick callbacks and the theme action from being registered
        // more than once.
        if (_controlsAreSet)
            return;

        if (IsRight)
        {
            InputManager.SetThumbStickRightStartedAction(OnStartedPressing);
            InputManager.SetThumbStickRightStopedAction(OnStopPressing);

        }
        else
        {
            InputManager.SetThumbStickLeftStartedAction(OnStartedPressing);
            InputManager.SetThumbStickLeftStopedAction(OnStopPressing);
        }

        // Registers ResetIcons with the theme manager; OnDestroy removes the same method group.
        LanteMex.AppManager.Instance._ThemeManager.AddThemeAction(ResetIcons);

        _controlsAreSet = true;
    }

    private void OnEnable()
    {
    }

    // Start is called before the first frame update
    void Start()
    {
        _controlsAreSet = false;
        Tester.Log("STARTED UI", gameObject);
        // If no app manager instance exists yet, nothing is subscribed and the icons keep their
        // scene state.
        if (LanteMex.AppManager.Instance)
        {
            LanteMex.AppManager.Instance.OnModuleChanged += OnModuleChanged;
            // Calls the handler directly so the current module is applied without waiting for a
            // change event.
            OnModuleChanged(LanteMex.AppManager.Instance._AppModule);
        }
    }


    private void OnDestroy()
    {
        if (LanteMex.AppManager.Instance)
        {
            LanteMex.AppManager.Instance.OnModuleChanged -= OnModuleChanged;
            // The null-conditional skips removal when the theme manager is already gone.
            LanteMex.AppManager.Instance._ThemeManager?.RemoveThemeAction(ResetIcons);
        }
    }
}
