namespace LanteMex.Anatomy
{
    /// <summary>
    /// What the anatomy model shows. Saved with scenes and sent as its int value.
    /// </summary>
    public enum ModelModes
    {
        None,
        Model,
        Action,
        Micro,
        Diagram,
        Regional,
        Scene,
        Dissolve,
        Anatomy
    }
}
