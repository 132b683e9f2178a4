/*
 * Pooled object that logs each enable and disable, making pool reuse visible.
 */
using LanteMex.Tools.Poolables;
using UnityEngine;

public class PainObj : Poolable
{
    private void OnEnable()
    {
        Tester.Log("PAIN OBJ ENABLED", "white");
    }
    private void OnDisable()
    {
        Tester.Log("PAIN OBJ DISABLED", "white");
    }
}
