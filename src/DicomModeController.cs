// Network codes of the DICOM volume's moves.
public static class DicomModeController
{
    public enum TransformRequestsEnum
    {
        SendTransformChange = 9500
    }
}
