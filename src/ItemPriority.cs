/// <summary>
/// Which menu row a function goes in.
/// </summary>
public enum ItemPriority
{
    Main,
    Secondary
}
