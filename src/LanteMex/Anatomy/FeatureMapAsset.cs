/*
 * Pairs a feature map id with an address in the same shape as AddressableItem, but without
 * inheriting from it.
 */
namespace LanteMex.Anatomy
{
    public class FeatureMapAsset
    {
        public string _Id;
        public string _Address;

        public FeatureMapAsset(string id, string address)
        {
            _Id = id;
            _Address = address;
        }
    }
}
