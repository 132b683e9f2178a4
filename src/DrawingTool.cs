/*
 * Declares a MonoBehaviour component whose Start and Update callbacks have empty bodies.
 */
using UnityEngine;

public class DrawingTool : MonoBehaviour
{
    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
