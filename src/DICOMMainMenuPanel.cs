/*
 * Holds the DICOM main bar's layout references and themes its backgrounds, then triggers a repaint
 * of every element in the UI manager's global colored-element list.
 */
using UnityEngine;
using UnityEngine.UI;

public class DICOMMainMenuPanel : PanelBase
{
    public Transform _ToggleContainer;
    [SerializeField, UnityEngine.Tooltip("On Desktop leave Null")] private Transform _secondaryContainer;
    /// <summary>
    /// When no secondary container is assigned, the getter falls back to the toggle container and
    /// stores it in the field, so later reads return it directly; the secondary button rect below
    /// does the same with the toggle rect.
    /// </summary>
    public Transform _SecondaryContainer { get { return _secondaryContainer != null ? _secondaryContainer : (_secondaryContainer = _ToggleContainer); } }

    public RectTransform _MinimizeMainBarArrowPosition;

    public Image _HeaderBackground;

    public RectTransform _PanelTitleRect;
    public RectTransform _ToggleRect;
    [SerializeField, UnityEngine.Tooltip("On Desktop leave Null")] private RectTransform _secondaryButtonRect;
    public RectTransform _SecondaryButtonRect { get { return _secondaryButtonRect != null ? _secondaryButtonRect : (_secondaryButtonRect = _ToggleRect); } }

    public Image _ArrowBackground;
    public Image _PanelBackground;

    public GameObject _MainFunctionsVR;

    public override void IntializeUITheme(UITheme theme)
    {
        _PanelBackground.color = theme._PanelDefaultColor;
        // The arrow and header images are optional and are colored only when assigned.
        if (_ArrowBackground != null)
        {
            _ArrowBackground.color = theme._PanelDefaultColor;
        }

        if (_HeaderBackground != null)
        {
            _HeaderBackground.color = theme._HeaderColor;
        }
    }
    public override void SetUiTheme(UITheme theme)
    {
        IntializeUITheme(theme);
        foreach (var coloredElement in DICOMUIManager.instance._ColoredElements)
        {
            coloredElement._OnChangeTheme?.Invoke();
        }
    }
}
