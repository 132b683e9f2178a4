namespace LanteMex.Anatomy
{
    /// <summary>
    /// The anatomy view a check applies to.
    /// </summary>
    public enum CheckModes
    {
        System,
        Regional,
        Topographic,
        Microscopic
    }
}
