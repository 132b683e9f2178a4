namespace LanteMex.Anatomy
{
    /// <summary>
    /// The anatomy tools. Growth, Spur, Pain, Paint and Dissolve are 0 to 4: they index the tool
    /// profiles and the settings panel states.
    /// </summary>
    public enum ToolsIds
    {
        Growth = 0,
        Spur = 1,
        Pain = 2,
        Paint = 3,
        Dissolve = 4,
        Multiselect,
        Explode,
        ScreenNotes,
        Record,
        Web,
        Share,
        none
    }
}
