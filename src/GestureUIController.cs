/*
 * Shows four directional gesture icons (up, left, right, down) and highlights one at a time.
 * Initialize builds the icons once through AppUIManager, rotating them for the left or right hand,
 * and leaves the object active with the icons hidden. Each HighLight method shows all four icons,
 * giving the chosen one the current theme's selection color and the rest its font color.
 * ClosePanel hides them and resets them to the font color. Created icons are kept in
 * _GesturesColoredElements so SetUiTheme can recolor them.
 */
using System.Collections.Generic;
using LanteMex;
using UnityEngine;
using UnityEngine.UI;
/*
This panel provides the user interface for the gesture menu.
*/

public class GestureUIController : PanelBase
{
    #region Variables

    [SerializeField] private Image UpIcon;
    [SerializeField] private Image LeftIcon;
    [SerializeField] private Image RightIcon;
    [SerializeField] private Image DownIcon;

    [SerializeField] private RectTransform UpIconRect;
    [SerializeField] private RectTransform LeftIconRect;
    [SerializeField] private RectTransform RightIconRect;
    [SerializeField] private RectTransform DownIconRect;

    /// <summary>
    /// Set at the end of Initialize, so later calls skip icon creation and only reset visibility.
    /// </summary>
    private bool _initialized = false;

    #endregion

    #region PanelBase Functions

    public override void SetUiTheme(UITheme theme)
    {
        IntializeUITheme(theme);
        if (_GesturesColoredElements.Count != 0)
        {
            // Walks backwards so removing an entry doesn't shift the entries still to be visited.
            // Destroyed Unity objects also compare equal to null here and are dropped.
            for (int i = _GesturesColoredElements.Count - 1; i >= 0; i--)
            {
                if (_GesturesColoredElements[i] != null)
                {
                    _GesturesColoredElements[i]._OnChangeTheme?.Invoke();
                }
                else
                {
                    _GesturesColoredElements.RemoveAt(i);
                }
            }
        }

    }
    #endregion

    public void Initialize(bool isLeftHand)
    {
        if (!_initialized)
        {
            // Each callback replaces the serialized Image field with the created item's image, so
            // the highlight and close methods act on the new icons. For the right hand all four
            // use I0057: up at -90 on z, left and right at 0, down at 180 on x and -90 on z. For
            // the left hand, up and down use I0047 at 0, left uses I0059 at 180, and right uses
            // I0059 at 0.
            AppUIManager.Instance.CreateImageItem(AppManager.Instance._UIData._ItemImagePrefab,UpIconRect.parent, isLeftHand ? "I0047" : "I0057", UpIconRect,
                 imageInfo =>
                     {
                     UpIcon = imageInfo._ItemImage;
                     imageInfo.GetComponent<RectTransform>().localEulerAngles = new Vector3(0f, 0f, isLeftHand ? 0f : -90f);
                     _GesturesColoredElements.Add(imageInfo);
                     });

            AppUIManager.Instance.CreateImageItem(AppManager.Instance._UIData._ItemImagePrefab,LeftIconRect.parent, isLeftHand ? "I0059" : "I0057", LeftIconRect,
                 imageInfo =>
                     {
                     LeftIcon = imageInfo._ItemImage;
                     imageInfo.GetComponent<RectTransform>().localEulerAngles = new Vector3(0f, 0f, isLeftHand ? 180f : 0f);
                     _GesturesColoredElements.Add(imageInfo);
                     });

            AppUIManager.Instance.CreateImageItem(AppManager.Instance._UIData._ItemImagePrefab,RightIconRect.parent, isLeftHand ? "I0059" : "I0057", RightIconRect,
                 imageInfo =>
                     {
                     RightIcon = imageInfo._ItemImage;
                     imageInfo.GetComponent<RectTransform>().localEulerAngles = new Vector3(0f, 0f, 0f);
                     _GesturesColoredElements.Add(imageInfo);
                     });

            AppUIManager.Instance.CreateImageItem(AppManager.Instance._UIData._ItemImagePrefab,DownIconRect.parent, isLeftHand ? "I0047" : "I0057", DownIconRect,
                 imageInfo =>
                     {
                         DownIcon = imageInfo._ItemImage;
                         imageInfo.GetComponent<RectTransform>().localEulerAngles = new Vector3(isLeftHand ? 0f : 180f, 0f, isLeftHand ? 0f : -90f);
                         _GesturesColoredElements.Add(imageInfo);
                     });
        }

        // Activates the game object but hides the icons, so the controller starts visible with no
        // direction shown until a highlight call.
        SetControllerVisible(true);
        ClosePanel();
        _initialized = true;
    }
    /// <summary>
    /// Shows the icons and marks up with the selection color. The other three take the font color,
    /// which clears any earlier highlight.
    /// </summary>
    public void HighLightUpIcon()
    {
        OpenPanel();
        UpIcon.color = AppManager.Instance._ThemeManager._CurrentTheme._SelectionColor;
        LeftIcon.color = AppManager.Instance._ThemeManager._CurrentTheme._FontColor;
        RightIcon.color = AppManager.Instance._ThemeManager._CurrentTheme._FontColor;
        DownIcon.color = AppManager.Instance._ThemeManager._CurrentTheme._FontColor;
    }
    /// <summary>
    /// Same pattern as HighLightUpIcon, with the left icon selected.
    /// </summary>
    public void HighLightLeftIcon()
    {
        OpenPanel();
        UpIcon.color = AppManager.Instance._ThemeManager._CurrentTheme._FontColor;
        LeftIcon.color = AppManager.Instance._ThemeManager._CurrentTheme._SelectionColor;
        RightIcon.color = AppManager.Instance._ThemeManager._CurrentTheme._FontColor;
        DownIcon.color = AppManager.Instance._ThemeManager._CurrentTheme._FontColor;
    }
    /// <summary>
    /// Same pattern as HighLightUpIcon, with the right icon selected.
    /// </summary>
    public void HighLightRightIcon()
    {
        OpenPanel();
        UpIcon.color = AppManager.Instance._ThemeManager._CurrentTheme._FontColor;
        LeftIcon.color = AppManager.Instance._ThemeManager._CurrentTheme._FontColor;
        RightIcon.color = AppManager.Instance._ThemeManager._CurrentTheme._SelectionColor;
        DownIcon.color = AppManager.Instance._ThemeManager._CurrentTheme._FontColor;
    }
    /// <summary>
    /// Same pattern as HighLightUpIcon, with the down icon selected.
    /// </summary>
    public void HighLightDownIcon()
    {
        OpenPanel();
        UpIcon.color = AppManager.Instance._ThemeManager._CurrentTheme._FontColor;
        LeftIcon.color = AppManager.Instance._ThemeManager._CurrentTheme._FontColor;
        RightIcon.color = AppManager.Instance._ThemeManager._CurrentTheme._FontColor;
        DownIcon.color = AppManager.Instance._ThemeManager._CurrentTheme._SelectionColor;
    }
    /// <summary>
    /// Only enables the four Image components; colors are left to the calling highlight method.
    /// </summary>
    private void OpenPanel()
    {
        UpIcon.enabled = true;
        LeftIcon.enabled = true;
        RightIcon.enabled = true;
        DownIcon.enabled = true;
    }
    /// <summary>
    /// Hides the icons and resets all four to the font color, so the next open starts with no icon
    /// selected.
    /// </summary>
    public void ClosePanel()
    {
        UpIcon.enabled = false;
        LeftIcon.enabled = false;
        RightIcon.enabled = false;
        DownIcon.enabled = false;
        UpIcon.color = AppManager.Instance._ThemeManager._CurrentTheme._FontColor;
        LeftIcon.color = AppManager.Instance._ThemeManager._CurrentTheme._FontColor;
        RightIcon.color = AppManager.Instance._ThemeManager._CurrentTheme._FontColor;
        DownIcon.color = AppManager.Instance._ThemeManager._CurrentTheme._FontColor;


    }
    /// <summary>
    /// Switches the whole game object, unlike OpenPanel and ClosePanel, which only switch the icon
    /// images.
    /// </summary>
    public void SetControllerVisible(bool visible)
    {
        gameObject.SetActive(visible);
    }
    /// <summary>
    /// Filled by Initialize and pruned of null entries by SetUiTheme.
    /// </summary>
    public List<UIInfoBase> _GesturesColoredElements = new List<UIInfoBase>();
}
