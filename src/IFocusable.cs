/// <summary>
/// An object the camera can focus on.
/// </summary>
public interface IFocusable
{
    bool _IsFocused { get; }
    void ToggleFocus(bool value);
}
