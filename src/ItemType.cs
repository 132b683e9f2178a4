/// <summary>
/// The control a menu function is shown as.
/// </summary>
public enum ItemType
{
    Toggle,
    Button
}
