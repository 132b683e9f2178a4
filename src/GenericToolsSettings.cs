/*
 * Applies a UITheme's colors to the generic tools settings panel: the tools background, the
 * adjust-value buttons, the recording window and the tool name header. SetUiTheme first runs
 * IntializeUITheme. Then, outside the Ultrasound module, it refreshes the colored elements and
 * background images held by the tools UI manager. Which parts get colored depends on AppManager's
 * current module and VR flag.
 */
using LanteMex;
using LanteMex.Anatomy;
using UnityEngine;
using UnityEngine.UI;

/*
This panel manages the user interface theme of the generic tools settings.
*/
public class GenericToolsSettings : PanelBase
{
    #region Variables

    [SerializeField] private Text _toolNameText;
    [SerializeField] private Image _toolNameTextPanel;
    public Text _ToolNameText => _toolNameText;
    public RectTransform _ClosePanelButtonRect;

    [SerializeField] private GameObject _colorPicker = null;
    public GameObject _ColorPicker => _colorPicker;
    public GameObject _AdjustValueLayout;
    public GameObject _ColorPreset;
    public GameObject _RecordingWindow;
    public RectTransform _StopRecordingRect;
    public Image _RecordMask;
    public Image _RecordBackground;
    [SerializeField] private WindowDragger _windowDragger = null;
    public WindowDragger _WindowDragger => _windowDragger;
    public GameObject _GenericTools;
    public Transform _ScreenNoteHolder;

    #endregion

    #region PanelBase Functions
    public override void IntializeUITheme(UITheme theme)
    {
        // In the Ultrasound module the generic tools background keeps whatever color it already
        // has.
        if (AppManager.Instance._AppModule != AppModule.Ultrasound)
        {
            _GenericTools.GetComponent<Image>().color = theme._PanelDefaultColor;
        }
        // The increase, decrease and value backgrounds of the adjust layout all take the theme's
        // normal button color.
        _AdjustValueLayout.GetComponent<AdjustToolSettingsLayout>()._IncreaseBackgroundMask.color = theme._ButtonColors.normalColor;
        _AdjustValueLayout.GetComponent<AdjustToolSettingsLayout>()._DecreaseBackgroundMask.color = theme._ButtonColors.normalColor;
        _AdjustValueLayout.GetComponent<AdjustToolSettingsLayout>()._AdjustValueBackground.color = theme._ButtonColors.normalColor;
        // The recording window, mask and background are themed only outside VR. The window and
        // mask take the panel color while the background takes the font color.
        if(!AppManager.Instance._IsVR)
        {
            _RecordingWindow.GetComponent<Image>().color = theme._PanelDefaultColor;
            _RecordMask.color = theme._PanelDefaultColor;
            _RecordBackground.color = theme._FontColor;
        }
        _toolNameTextPanel.color = theme._HeaderColor;
    }
    public override void SetUiTheme(UITheme theme)
    {
        IntializeUITheme(theme);
        if (AppManager.Instance._AppModule != AppModule.Ultrasound)
        {
            // Each colored element rebuilds its own colors through its theme callback; elements
            // without a callback are skipped by the null-conditional call.
            foreach (UIInfoBase item in ModelUIManager.s_Instance.ToolsUIManager._ToolsColoredElements)
            {
                item._OnChangeTheme?.Invoke();
            }
            foreach (Image image in ModelUIManager.s_Instance.ToolsUIManager._BackgroundImages)
            {
                image.color = theme._ButtonColors.normalColor;
            }
        }
    }
    #endregion
}
