/*
 * References the presets window, its list container and its cloud storage indicator. Theming
 * colors the header, background, scrollbar and storage display. SetUiTheme then repaints each
 * preset button stored in the scenes listener's string-keyed dictionary.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DICOMPresetsPanel : PanelBase
{
    public GameObject _PresetsWindow;

    public Image _HeaderBackground;

    public Image _PresetPanelBackground;
    public Image _ScrollbarBackground;

    public RectTransform _WindowTitleRect;
    public RectTransform _PresetButtonRect;
    public RectTransform _ClosePresetsButtonPosition;
    public RectTransform _SavePresetsButtonPosition;
    public RectTransform _FetchPresetsButtonPosition;
    public Transform _PresetsButtonsContainer;

    public RectTransform _NewPresetNameInputfieldPosition;

    public RectTransform _CloudStorageImageRect;

    public Image _CloudStorageFill;
    public Image _CloudStorageBackground;
    public Slider _CloudStorageImage;
    public Text _CurrentCloudStorageText;

    public override void IntializeUITheme(UITheme theme)
    {
        _HeaderBackground.color = theme._HeaderColor;
        _PresetPanelBackground.color = theme._PanelDefaultColor;
        _ScrollbarBackground.color = theme._SelectionColor;
        // The storage text takes the font color and its bar background takes the panel color,
        // matching the library and scenes panels.
        _CurrentCloudStorageText.color = theme._FontColor;
        _CloudStorageBackground.color = theme._PanelDefaultColor;
    }
    public override void SetUiTheme(UITheme theme)
    {
        IntializeUITheme(theme);
        // Each dictionary value is dereferenced as it is; the null-conditional only guards a value
        // whose callback is unset.
        foreach (KeyValuePair<string, UIInfoBase> element in DICOMUIManager.instance.DICOM_ScenesUIListeners._PresetColoredButtons)
        {
            element.Value._OnChangeTheme?.Invoke();
        }
    }
}
