/*
 * Copies the parent renderer's material color into this object's material _BaseColor once, at
 * Start.
 */
using UnityEngine;

public class ParentColor : MonoBehaviour
{
    private void Start()
    {
        GetComponent<Renderer>().material.SetColor("_BaseColor", transform.parent.GetComponent<Renderer>().material.color);
    }
}
