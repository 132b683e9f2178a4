/*
 * Moves a networked avatar's parts toward received target poses. SyncObjectMoveListener stores the
 * target positions, target rotations and duration, then starts one coroutine per entry in
 * AvatarObjects. Each coroutine interpolates its object from the pose it had at start toward the
 * target at the same index. The Net* classes only hold private values with a source string.
 */
using System.Collections;
using System.Collections.Generic;
using System.Numerics;
using UnityEngine;
using Quaternion = UnityEngine.Quaternion;
using Vector3 = UnityEngine.Vector3;

public class NetVector3 : NetData
{
    private Vector3 vvalue;
    private string source;
}

public class NetTransform : NetData
{
    private Vector3 Position;
    private Vector3 Rotation;
    private Vector3 Scale;
    private string source;
}

public class NetBoolean : NetData
{
    private bool status;
    private string source;

    public NetBoolean(bool _status, string _source)
    {
        status = _status;
        source = _source;
    }
}

public class NetData : MonoBehaviour
{
    private string source;
}

public class NetAvatar : MonoBehaviour
{
    public GameObject AvatarMainObj;
    public List<AvatarController.AvatarObj> AvatarObjects;
    public string AvatarID;

    public List<Vector3> TargetPos = new List<Vector3>();
    public List<Quaternion> TargetRot = new List<Quaternion>();
    public float OverTime;

    public NetAvatar()
    {
        AvatarObjects = new List<AvatarController.AvatarObj>();
    }

    bool corun = false;
    /// <summary>
    /// The target lists are indexed in step with AvatarObjects, so each needs at least
    /// AvatarObjects.Count entries. StopAllCoroutines halts the previous movement, and the new
    /// coroutines start from wherever the objects currently are.
    /// </summary>
    public void SyncObjectMoveListener(List<Vector3> targetpositions, List<Quaternion> targetrotations, float overtime,string userid)
    {
        TargetPos = targetpositions;
        TargetRot = targetrotations;
        OverTime = overtime;
        Tester.Log(AvatarMainObj.name);

        if (corun)
            StopAllCoroutines();

        for (int i = 0; i < AvatarObjects.Count; i++)
        {
            StartCoroutine(SyncObjectMoveListenerEnum(i,userid));
        }
    }

    public IEnumerator SyncObjectMoveListenerEnum(int index,string userid)
    {
        corun = true;
        // Progress is elapsed / OverTime. With OverTime 0.5, after 0.25 s the object is halfway.
        // If OverTime is zero or less, the loop is skipped and the object snaps at once.
        float startTime = Time.time;
        Vector3 PosSource = AvatarObjects[index].Obj.transform.position;
        Quaternion RotSource = AvatarObjects[index].Obj.transform.rotation;
        while (Time.time < startTime + OverTime)
        {
            // Ends this coroutine if AvatarObjects has shrunk since it started.
            if (index < 0 || index >= AvatarObjects.Count) 
            {  
                yield break; 
            }
            AvatarObjects[index].Obj.transform.position = Vector3.Lerp(PosSource, TargetPos[index], (Time.time - startTime) / OverTime);
            AvatarObjects[index].Obj.transform.rotation = Quaternion.Lerp(RotSource, TargetRot[index], (Time.time - startTime) / OverTime);
            yield return null;
        }
        // The last loop frame has progress below 1, so the pose is set exactly to the target here.
        AvatarObjects[index].Obj.transform.position = TargetPos[index];
        AvatarObjects[index].Obj.transform.rotation = TargetRot[index];
        yield return null;
        corun = false;
    }
}
