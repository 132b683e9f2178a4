// Stand-in for the namespace Unity.VisualScripting: src/ names it in a using but uses none of its types, so it only has to exist.
namespace Unity.VisualScripting
{
    internal static class NamespaceMarker { }
}
