/*
 * Turns this object each frame toward the main camera, which is captured on enable. IsOnHand
 * chooses between pointing forward away from the camera and looking at a point one unit behind it.
 */
using UnityEngine;
using UnityEngine.UI;

public class FaceTarget : MonoBehaviour
{
    public Transform target;
    public bool IsOnHand;
    private float speed = 0;

    private void OnEnable() 
    {
        target = Camera.main.transform;
    }

    void Update()
    {
        if(IsOnHand)
        {
            transform.rotation = Quaternion.LookRotation(transform.position - target.position);
        }
        else
        {
            transform.LookAt(target.position - target.forward);
        }
    }
}
