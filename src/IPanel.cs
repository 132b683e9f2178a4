/// <summary>
/// A UI panel that takes the theme and opens and closes.
/// </summary>
public interface IPanel
{
    void SetUiTheme(UITheme theme);
    void IntializeUITheme(UITheme theme);
    void SetPanelActive(bool value, bool ChangeGameObject = false);
}
