// Stand-in for the Addressables package's IResourceLocation: where an addressable asset lives (here a path under Assets/).
namespace UnityEngine.ResourceManagement.ResourceLocations
{
    public interface IResourceLocation
    {
        string InternalId { get; }
        string PrimaryKey { get; }
    }
}
