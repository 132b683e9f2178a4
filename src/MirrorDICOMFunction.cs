// Network codes of DICOM functions, passed as int.
public static class MirrorDICOMFunction
{
    public const int DICOM_TF1_COLOR = 9200;
}
