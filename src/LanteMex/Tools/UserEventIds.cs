namespace LanteMex.Tools
{
    // Network codes of the paint tool.
    public enum UserEventIds
    {
        SetPaintStatus = 2100,
        AddPaintLine = 3600,
        AddPaintPoint = 3700,
        ClearPaint = 6100
    }
}
