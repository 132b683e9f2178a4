// Network codes of the DICOM tools, passed as int.
public static class NetworkMessageIDs
{
    public const int SlicingTool = 8700;
    public const int CutoffTool = 8800;
    public const int SetTool = 9600;
    public const int SetToolDataUpdate = 9900;
}
