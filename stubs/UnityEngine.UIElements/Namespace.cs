// Stand-in for the namespace UnityEngine.UIElements: src/ names it in a using but uses none of its types, so it only has to exist.
namespace UnityEngine.UIElements
{
    internal static class NamespaceMarker { }
}
