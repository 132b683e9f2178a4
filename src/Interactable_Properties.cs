// Sub-codes of network messages; ShadersMethod is the "ShadersFunction" value SetDicomShaders reads.
public static class Interactable_Properties
{
    public enum ShadersMethod
    {
        SetRenderingMode = 0
    }
}
