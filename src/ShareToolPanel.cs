using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The share panel: a hash is typed or pasted and the shared asset is downloaded. The tools UI
/// builds its controls at the given positions and adds them to _ColoredElements.
/// </summary>
public class ShareToolPanel : PanelBase
{
    public Image _ShareToolPanel;
    public RectTransform _HeaderTextRect;
    public RectTransform _InputFieldRect;
    public RectTransform _DownloadButtonRect;
    public RectTransform _ExitButtonRect;
    public RectTransform _PasteButtonRect;
    public InputField _InputField;
    public List<UIInfoBase> _ColoredElements = new List<UIInfoBase>();

    public override void IntializeUITheme(UITheme theme)
    {
        _ShareToolPanel.color = theme._PanelDefaultColor;
    }

    public override void SetUiTheme(UITheme theme)
    {
        IntializeUITheme(theme);
        foreach (UIInfoBase element in _ColoredElements)
        {
            element._OnChangeTheme?.Invoke();
        }
    }
}
