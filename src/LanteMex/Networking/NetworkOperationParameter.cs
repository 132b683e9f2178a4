/*
 * String keys of network message payloads; each value equals its constant's name, and
 * ShadersFunction carries a ShadersOperationsDefinition code.
 */
namespace LanteMex.Networking
{
    // Keys of network message payloads.
    public static class NetworkOperationParameter
    {
        public const string ShadersFunction = "ShadersFunction";
        public const string QualityValue = "QualityValue";
        public const string Layer = "Layer";
        public const string Value = "Value";
        public const string Order = "Order";
    }
}
