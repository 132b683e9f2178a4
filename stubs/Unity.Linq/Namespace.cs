// Stand-in for the namespace Unity.Linq: src/ names it in a using but uses none of its types, so it only has to exist.
namespace Unity.Linq
{
    internal static class NamespaceMarker { }
}
