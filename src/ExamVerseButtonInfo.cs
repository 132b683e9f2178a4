/*
 * Holds inspector references to a button, its background image, its label text and one
 * RectTransform.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class ExamVerseButtonInfo : UIInfoBase
{
#pragma warning disable 
    public Image _Background = null;

    public Button _Button = null;

    public Text _LabelText = null;
    
    public RectTransform _ImagePositionRect = null;

    #pragma warning restore CS0108
}
