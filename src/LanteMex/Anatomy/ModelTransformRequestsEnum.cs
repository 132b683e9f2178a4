namespace LanteMex.Anatomy
{
    // Network codes of model moves (handlers SetBodyPosition, SetBodyRotation, SetBodyScale).
    public enum ModelTransformRequestsEnum
    {
        SendPositionChange = 500,
        SendRotationChange = 600,
        SendScaleChange = 7300
    }
}
