/*
 * References the saved-scenes window, its button list and its cloud storage indicator, and
 * recolors them from a UITheme. SetUiTheme themes the panel's own images and repaints the scenes
 * listener's preset colored-element list, pruning null entries as it goes. It then repaints every
 * scene button in the listener's string-keyed dictionary.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DICOMScenesPanel : PanelBase
{
    public GameObject _ScenesWindow;

    public Image _HeaderBackground;

    public Image _ScenePanelBackground;
    public Image _ScrollbarBackground;

    public RectTransform _WindowTitleRect;
    public RectTransform _SceneButtonRect;
    public RectTransform _CloseScenesButtonPosition;
    public RectTransform _SaveSceneButtonPosition;
    public RectTransform _FetchScenesButtonPosition;
    public Transform _ScenesButtonsContainer;

    public RectTransform _NewSceneNameInputfieldPosition;

    public RectTransform _CloudStorageImageRect;

    public Image _CloudStorageFill;
    public Image _CloudStorageBackground;
    public Slider _CloudStorageImage;
    public Text _CurrentCloudStorageText;

    public override void IntializeUITheme(UITheme theme)
    {
        _HeaderBackground.color = theme._HeaderColor;
        _ScenePanelBackground.color = theme._PanelDefaultColor;
        _ScrollbarBackground.color = theme._SelectionColor;
        _CurrentCloudStorageText.color = theme._FontColor;
        _CloudStorageBackground.color = theme._PanelDefaultColor;
    }
    public override void SetUiTheme(UITheme theme)
    {
        IntializeUITheme(theme);
        // The count check only skips the loop for an empty list; the loop bound alone would
        // already do nothing in that case.
        if (DICOMUIManager.instance.DICOM_ScenesUIListeners._ScenePresetsColoredElements.Count != 0)
        {
            // Iterating backwards keeps RemoveAt from shifting entries not yet visited. A null
            // found at index 2 of 4 is removed, and indices 1 and 0 stay intact for the next
            // steps.
            for (int i = DICOMUIManager.instance.DICOM_ScenesUIListeners._ScenePresetsColoredElements.Count - 1; i >= 0; i--)
            {
                if (DICOMUIManager.instance.DICOM_ScenesUIListeners._ScenePresetsColoredElements[i] != null)
                {
                    DICOMUIManager.instance.DICOM_ScenesUIListeners._ScenePresetsColoredElements[i]._OnChangeTheme?.Invoke();
                }
                else
                {
                    DICOMUIManager.instance.DICOM_ScenesUIListeners._ScenePresetsColoredElements.RemoveAt(i);
                }
            }
        }
        foreach (KeyValuePair<string, UIInfoBase> element in DICOMUIManager.instance.DICOM_ScenesUIListeners._SceneColoredButtons)
        {
            element.Value._OnChangeTheme?.Invoke();
        }
    }
}
