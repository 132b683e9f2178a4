/*
 * References the DICOM library window, its embedded file browser and its cloud storage indicator,
 * and recolors them from a UITheme. SetUiTheme applies the theme to the panel's own images, then
 * walks the library manager's colored-element list. It repaints live entries and drops null ones,
 * and finally repaints every button held in the manager's string-keyed button dictionary.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SimpleFileBrowser;

public class DICOMLibraryPanel : PanelBase
{
    public GameObject _Filebrowser;

    public Image _FilebrowserHeaderBackground;
    public FileBrowser _FileBrowserSettings;
    public Image _LibraryWindowBackground;

    public Image _HeaderBackground;

    public RectTransform _WindowTitleRect;
    public Image _ScrollbarBackground;
    public RectTransform _CloseLibraryButtonPosition;
    public RectTransform _OpenBrowserButtonPosition;
    public RectTransform _FetchFilesButtonPosition;
    public Transform _DICOMButtonsContainer;
    public RectTransform _DICOMButtonRect;
    byte[] testRESOURCE;

    public RectTransform _InputFieldHashRect;
    public RectTransform DownloadHashRect;


    public RectTransform _CloudStorageImageRect;

    public Image _CloudStorageFill;
    public Image _CloudStorageBackground;
    public Slider _CloudStorageImage;
    public Text _CurrentCloudStorageText;

    public override void IntializeUITheme(UITheme theme)
    {
        _LibraryWindowBackground.color = theme._PanelDefaultColor;
        _HeaderBackground.color = theme._HeaderColor;
        _ScrollbarBackground.color = theme._SelectionColor;
        _FilebrowserHeaderBackground.color = theme._HeaderColor;
        // The storage label takes the font color, while the bar's background reuses the panel
        // color, so its backdrop matches the window background.
        _CurrentCloudStorageText.color = theme._FontColor;
        _CloudStorageBackground.color = theme._PanelDefaultColor;
    }
    public override void SetUiTheme(UITheme theme)
    {
        IntializeUITheme(theme);
        if (DICOMUIManager.instance.DICOM_LibraryUIManager._DICOMLibraryColoredElements.Count != 0)
        {
            // Walking from the end lets RemoveAt drop a null entry without shifting any index not
            // yet visited. With three entries and index 1 null, the removal still leaves index 0
            // to be processed next.
            for (int i = DICOMUIManager.instance.DICOM_LibraryUIManager._DICOMLibraryColoredElements.Count - 1; i >= 0; i--)
            {
                if (DICOMUIManager.instance.DICOM_LibraryUIManager._DICOMLibraryColoredElements[i] != null)
                {
                    DICOMUIManager.instance.DICOM_LibraryUIManager._DICOMLibraryColoredElements[i]._OnChangeTheme?.Invoke();
                }
                else
                {
                    DICOMUIManager.instance.DICOM_LibraryUIManager._DICOMLibraryColoredElements.RemoveAt(i);
                }
            }
        }
        foreach (KeyValuePair<string, UIInfoBase> element in DICOMUIManager.instance.DICOM_LibraryUIManager._ColoredDICOMButtons)
        {
            element.Value._OnChangeTheme?.Invoke();
        }
    }
}
