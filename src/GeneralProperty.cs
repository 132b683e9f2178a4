// Network code of DICOM tool changes (handler SetAdjustDicomTool).
public enum GeneralProperty
{
    DISTANCE_CHANGE = 9900
}
