/// <summary>
/// State of a menu item; Active is 0, the default.
/// </summary>
public enum ItemStatus
{
    Active = 0,
    Inactive,
    Purchase,
    Locked,
    NotPossible,
    Paused,
    CloseSoon
}
