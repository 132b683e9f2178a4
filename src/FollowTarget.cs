/*
 * Each frame, copies the target's rotation and its position plus a fixed offset; does nothing
 * while no target is set.
 */
using UnityEngine;

public class FollowTarget : MonoBehaviour
{
    public Transform _Target;
    public Vector3 _Correction;

    void Update()
    {
        if (_Target != null)
        {
            transform.position = _Target.position + _Correction;
            transform.eulerAngles = _Target.eulerAngles;
        }
    }
}
