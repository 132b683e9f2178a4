/*
 * Pooled object that logs each time it is enabled or disabled, showing pool reuse.
 */
using LanteMex.Tools.Poolables;
using UnityEngine;

public class SpurObj : Poolable
{
    private void OnEnable()
    {
        Tester.Log("SPUR OBJ ENABLED", "white");
    }
    private void OnDisable()
    {
        Tester.Log("SPUR OBJ DISABLED", "white");
    }
}
