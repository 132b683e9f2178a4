namespace LanteMex.Tools
{
    /// <summary>
    /// Tool kinds. Saved tool data holds the name; the network sends the int value.
    /// </summary>
    public enum ToolType
    {
        None,
        Growth,
        Spur,
        Pain,
        Dissolve,
        Paint,
        Explode,
        Notes,
        Video,
        Screenshot,
        Web,
        Pin,
        Distance,
        Multiselect,
        Recording,
        Ruler,
        Tape
    }
}
