// Stand-in for the namespace UnityEngine.Profiling: src/ names it in a using but uses none of its types, so it only has to exist.
namespace UnityEngine.Profiling
{
    internal static class NamespaceMarker { }
}
