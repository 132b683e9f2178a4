/*
 * Counts direct children whose own activeSelf is true, ignoring deeper descendants.
 */
using UnityEngine;

public static class TransformExtensions
{
    public static int ChildCountActive(this Transform t)
    {
        var activeKids = 0;
        foreach (Transform child in t)
            if (child.gameObject.activeSelf)
                ++activeKids;
        return activeKids;
    }
}
