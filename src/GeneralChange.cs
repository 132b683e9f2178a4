// The "Change" value of a DICOM tool change message, as SetAdjustDicomTool reads it.
public enum GeneralChange
{
    DISTANCE_POINT_POSITION = 3
}
