// Stand-in for the namespace UnityEngine.Playables: src/ names it in a using but uses none of its types, so it only has to exist.
namespace UnityEngine.Playables
{
    internal static class NamespaceMarker { }
}
