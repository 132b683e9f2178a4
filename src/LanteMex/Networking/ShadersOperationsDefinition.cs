namespace LanteMex.Networking
{
    // "ShadersFunction" values of the shader message; the receiver unboxes them as int.
    public static class ShadersOperationsDefinition
    {
        public const int Reset = 1;
        public const int QualityDensity = 2;
        public const int QualityMinimumLayer = 3;
    }
}
