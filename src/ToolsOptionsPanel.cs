/*
 * Colors the Image on its own GameObject with the theme's panel default color, the same way on the
 * first theming and on later theme changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToolsOptionsPanel : PanelBase
{
    public override void IntializeUITheme(UITheme theme)
    {
        this.gameObject.GetComponent<Image>().color = theme._PanelDefaultColor;

    }

    public override void SetUiTheme (UITheme theme)
    {
        this.gameObject.GetComponent<Image>().color = theme._PanelDefaultColor;
    }
}
