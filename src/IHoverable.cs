/// <summary>
/// An object that reacts while the pointer rests on it.
/// </summary>
public interface IHoverable
{
    bool _IsHovered { get; }
    void OnHover(bool isRPC = false);
    void OnHoverEnd();
    void WhileHovered();
}
