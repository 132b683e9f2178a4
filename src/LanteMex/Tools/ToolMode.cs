namespace LanteMex.Tools
{
    /// <summary>
    /// What pointer input does while a tool is in use.
    /// </summary>
    public enum ToolMode
    {
        NeutralMode,
        PinMode,
        DrawMode,
        DistanceMode,
        ScreenshotMode
    }
}
