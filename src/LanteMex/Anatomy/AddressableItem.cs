/*
 * A base record that pairs an id with an address string, both set by the constructor.
 */
namespace LanteMex.Anatomy
{
    public class AddressableItem
    {
        public string _Id;
        public string _Address;

        public AddressableItem(string id, string address)
        {
            _Id = id;
            _Address = address;
        }
    }
}
