/*
 * Themes the share panel's header and background. On SetUiTheme it also refreshes the scene preset
 * elements held by DICOMUIManager.instance and removes null entries as it goes.
 */
using UnityEngine;
using UnityEngine.UI;

public class SharePanel : PanelBase
{
    public Image _HeaderBackground;
    public Image _SharePanelBackground;
    public RectTransform _WindowTitleRect;
    public RectTransform _DownloadButtonRect;
    public RectTransform _PasteButtonRect;
    public RectTransform _CloseShareButtonPosition;
    public RectTransform _HashInputfieldRect;


    public override void IntializeUITheme(UITheme theme)
    {
        _HeaderBackground.color = theme._HeaderColor;
        _SharePanelBackground.color = theme._PanelDefaultColor;
    }

    /// <summary>
    /// Calls IntializeUITheme first, so the header and background are also recolored on every theme
    /// change.
    /// </summary>
    public override void SetUiTheme(UITheme theme)
    {

        IntializeUITheme(theme);
        if(DICOMUIManager.instance.DICOM_ScenesUIListeners._ScenePresetsColoredElements.Count != 0)
        {
            // Backward iteration keeps RemoveAt from skipping entries: removing index i only moves
            // later indices, and those have already been processed.
            for(int i = DICOMUIManager.instance.DICOM_ScenesUIListeners._ScenePresetsColoredElements.Count - 1; i >= 0; i--)
            {
                if(DICOMUIManager.instance.DICOM_ScenesUIListeners._ScenePresetsColoredElements[i] != null)
                {
                    DICOMUIManager.instance.DICOM_ScenesUIListeners._ScenePresetsColoredElements[i]._OnChangeTheme?.Invoke();
                }
                else
                {
                    DICOMUIManager.instance.DICOM_ScenesUIListeners._ScenePresetsColoredElements.RemoveAt(i);
                }
            }

        }

    }
}
