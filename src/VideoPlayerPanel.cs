/*
 * Holds inspector-assigned references for the video player panel and its 360 video controls, and
 * applies UITheme colors to them. IntializeUITheme colors the header, the screen background, the
 * controls panel and the library background. It colors the divider and scroll parts only when they
 * are assigned. SetUiTheme runs that first, then asks each colored element registered with
 * ModelUIManager's Video360UIManager to recolor itself.
 */
using LanteMex.Anatomy;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// class that contain the links to the video player panel ui references
/// </summary>
public class VideoPlayerPanel : PanelBase
{
    #region VideoPlayerReferencies
    public GameObject _PanelHeader;
    public RectTransform _PanelTitleRect;
    public RectTransform _ClosePlayerButtonRect;
    public RectTransform _VideoPlayerWindow;
    public RectTransform _VideoPlayerScreen;
    public RectTransform _VideoPlayerScreenBackground;
    public RectTransform _PlayerControlsPanelRect;
    public RectTransform _MinimizeButtonRect;
    public CanvasGroup _MinimizeInteraction;
    public GameObject _MinimizeToggle;
    public Image _ControlsPanel;
    public Image _SliderFill;
    public Image _SliderBackground;
    public Image _SliderKnob;
    public Image _SliderKnobForeground;
    #endregion


    //360 references
    #region ColorReferencies
    public RectTransform _Video360ButtonHolder;
    public RectTransform _VideoPreviewRect;

    public RectTransform _Video360PlayTogglePosition;    
    public RectTransform _Video360StopTogglePosition;    
    public RectTransform _Video360LoopTogglePosition;     
    public RectTransform _Video360FullscreenTogglePosition;  
    public Slider _Video360Slider;

    public Image _Divider;
    public Image _ScrollViewPort;
    public Image _ScrollHandle;
    public Image _Video360LibraryBackground;


    #endregion

    /// <summary>
    /// Initialize the theme of the panel 
    /// </summary>
    /// <param name="theme"></param>
    public override void IntializeUITheme(UITheme theme)
    {
        // The header and screen background objects must carry an Image component, because the
        // color is set on the result of GetComponent directly.
        _PanelHeader.GetComponent<Image>().color = theme._HeaderColor;
        _VideoPlayerScreenBackground.GetComponent<Image>().color = theme._PanelDefaultColor;
        _ControlsPanel.color = theme._PanelDefaultColor;
        _Video360LibraryBackground.color = theme._PanelDefaultColor;
        
        // The divider is optional, so it is recolored only when assigned.
        if (_Divider != null)
        {
            _Divider.color = theme._SelectionColor;
        }

        // The handle and viewport are recolored only as a pair. If either one is unassigned,
        // neither is recolored.
        if (_ScrollHandle != null && _ScrollViewPort != null)
        {
            _ScrollHandle.color = theme._SelectionColor;
            _ScrollViewPort.color = theme._PanelDefaultColor;
        }

    }

    /// <summary>
    ///  set the theme on all elements in the panel
    /// </summary>
    /// <param name="theme">the theme to set</param>
    public override void SetUiTheme(UITheme theme)
    {
        IntializeUITheme(theme);
      
        // The elements to recolor come from the shared Video360UIManager, not from this panel's
        // fields, so its list must be filled before a theme change.
        foreach (var element in ModelUIManager.s_Instance.Video360UIManager._VideoPlayerColoredElements)
        {
            if (element!=null)
            {
                element._OnChangeTheme?.Invoke();
            }
            else
            {
                // A null entry is logged and skipped, so the remaining elements are still
                // recolored.
                Tester.Error("missing ui element", "red");
            }
        }
    }
}
