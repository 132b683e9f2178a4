namespace LanteMex.Tools
{
    /// <summary>
    /// Direction of a step change to a setting.
    /// </summary>
    public enum IncrementAdjustment
    {
        Increase,
        Decrease
    }
}
