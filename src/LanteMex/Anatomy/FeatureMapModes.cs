namespace LanteMex.Anatomy
{
    /// <summary>
    /// Feature map categories. Names equal the category keys of the feature map catalogue; the
    /// order is the order of the toggles and of saved values.
    /// </summary>
    public enum FeatureMapModes
    {
        Landmarks,
        Parts,
        Surfaces,
        Segments,
        Muscle_Attachments,
        Impression,
        Lobes_Sulci,
        Lobes,
        Areas,
        Gyri
    }
}
