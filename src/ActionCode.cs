// Network codes of generic actions.
public enum ActionCode
{
    VIEWPORT_BUTTONS = 5900
}
