/*
 * Holds one list entry's layout rects, its hidden text, button and image references, and a
 * DateTime. SetTheme recolors the download button and both texts from a UITheme.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ExamverseItem : UIInfoBase
{
    #pragma warning disable 
    public RectTransform _NameRect = null;

    public RectTransform _TimeRect = null;
    
    public RectTransform _StartButtonRect = null;
    
    public RectTransform _DownLoadRect = null;

    public RectTransform _BackgroundRect = null;

    [HideInInspector]
    public DescriptionTextInfo _NameText;
   
    [HideInInspector]
    public DescriptionTextInfo _TimeText;
   
    [HideInInspector]
    public ItemButtonInfo _StartButton;
   
    [HideInInspector]
    public ItemButtonInfo _DownloadButton;

    [HideInInspector]
    public ItemImageInfo _Background;
   
     [HideInInspector]
    public DateTime _dateTime;

    #pragma warning restore CS0108
   
    public void SetTheme(UITheme theme)
    {
        // Only the download button takes the theme's button colors; the start button and
        // background are left as they are. No reference is null-checked, so all four must be
        // assigned before a theme is applied.
        _DownloadButton._Button.colors = theme._ButtonColors;
        _DownloadButton._LabelText.color = theme._FontColor;

        _TimeText._LabelText.color = theme._FontColor;
        _NameText._LabelText.color = theme._FontColor;
    }    
}
