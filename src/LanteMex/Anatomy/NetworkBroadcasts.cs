namespace LanteMex.Anatomy
{
    // Network codes of the left-panel modes. The mode codes all reach handler 0 (SetMode); the
    // sender adds 1 for "on", so each mode keeps its own two keys below 100. ModeMisc is Reset.
    public enum NetworkBroadcasts
    {
        ModeSystems = 0,
        ModeTopographic = 2,
        ModeRegional = 4,
        ModeMicro = 6,
        ModeActions = 8,
        ModeMisc = 1100
    }
}
