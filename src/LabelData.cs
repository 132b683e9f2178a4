/*
 * Serializable holder for a label's font style, alignment and size. The parameterless constructor
 * leaves style and alignment at their enum defaults and size at 14.
 */
using System;
using UnityEngine;

/*
Serializable text settings of a label.
*/
[Serializable]
public class LabelData
{
    #region Variables

    public FontStyle _FontStyle;
    public TextAnchor _Alignment;
    public int _FontSize = 14;

    #endregion

    public LabelData()
    {
    }

    public LabelData(FontStyle fontstyle, int fontsize, TextAnchor alignment)
    {
        _FontStyle = fontstyle;
        _FontSize = fontsize;
        _Alignment = alignment;
    }
}
