// Stand-in for AR Foundation's UnityEngine.XR.ARSubsystems (src/ names the namespace in a using line): trackable kinds; nothing is tracked.
namespace UnityEngine.XR.ARSubsystems
{
    public enum TrackableType
    {
        None = 0
    }
}
