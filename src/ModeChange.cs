/*
 * Holds a single source string set on the component.
 */
using UnityEngine;

public class ModeChange : MonoBehaviour
{
    public string msource;
}
