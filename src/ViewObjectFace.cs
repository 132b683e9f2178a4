/// <summary>
/// The faces a model can be turned to; the six faces come first (values below 6), then Center.
/// The network sends the int value.
/// </summary>
public enum ViewObjectFace
{
    Front,
    Back,
    Left,
    Right,
    Top,
    Bottom,
    Center
}
