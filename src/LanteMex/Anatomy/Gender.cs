namespace LanteMex.Anatomy
{
    /// <summary>
    /// Gender of a part or model. Saved in scene XML and sent as its int value.
    /// </summary>
    public enum Gender
    {
        MALE = 0,
        FEMALE = 1,
        SHARED = 2
    }
}
