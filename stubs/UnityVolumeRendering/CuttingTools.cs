// Stand-in for the volume-rendering package's cutting tools (CutoutBox, SlicingPlane, CrossSectionPlane,
// CutoutType), with the project's room-sync additions that its scripts call on them: ...NetActive(bool) while a
// tool is held, ...NetMoveSync() once, and ...Listener(position, rotation, seconds) on the receiving side.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace UnityVolumeRendering
{
    public enum CutoutType { Inclusive, Exclusive }

    public class CrossSectionPlane : MonoBehaviour
    {
        public VolumeRenderedObject targetObject;
    }

    public class SlicingPlane : RoomSyncedTool
    {
        public Transform VolumeTranform;

        public void SlicePlaneNetActive(bool active) => SetNetActive(active);
        public void SlicePlaneNetMoveSync() => SendPose();
        public void SlicePlaneListener(Vector3 position, Quaternion rotation, float seconds) => MoveTo(position, rotation, seconds);

        // The message the project's slice handler (code 8700) reads for a moved plane.
        protected override void Send(Vector3 position, Quaternion rotation) => ProjectNetwork.Send(8700, new Dictionary<string, object>
        {
            { "PlaneActive", true }, { "SlicePlanePos", position }, { "SlicePlaneRot", rotation }, { "isReset", false },
        });

        // The slice shader maps the plane's vertices into the volume: plane to world, then world to volume.
        protected override void OnFrame()
        {
            Material material = GetComponent<MeshRenderer>()?.sharedMaterial;
            if (VolumeTranform != null && material != null)
            {
                material.SetMatrix("_parentInverseMat", VolumeTranform.worldToLocalMatrix);
                material.SetMatrix("_planeMat", Matrix4x4.TRS(transform.position, transform.rotation, transform.lossyScale));
            }
        }
    }

    public class CutoutBox : RoomSyncedTool
    {
        public VolumeRenderedObject targetObject;
        public CutoutType cutoutType;

        public void CutOffPlaneNetActive(bool active) => SetNetActive(active);
        public void CutOffPlaneNetMoveSync() => SendPose();
        public void CutOffPlaneListener(Vector3 position, Quaternion rotation, float seconds) => MoveTo(position, rotation, seconds);

        // The message the project's cut-off handler (code 8800, function 2) reads for a moved box.
        protected override void Send(Vector3 position, Quaternion rotation) => ProjectNetwork.Send(8800, new Dictionary<string, object>
        {
            { "CutOffFunction", 2 }, { "BoxPlanePos", position }, { "BoxPlaneRot", rotation },
        });

        // The volume shader gets the box as the matrix from volume space into box space, and the cut type
        // (1 keeps the inside, 2 the outside).
        protected override void OnFrame()
        {
            if (targetObject != null && targetObject._VolumeMaterial != null)
            {
                targetObject._VolumeMaterial.SetMatrix("_CrossSectionMatrix", transform.worldToLocalMatrix * targetObject.transform.localToWorldMatrix);
                targetObject._VolumeMaterial.SetInt("_CrossSectionType", cutoutType == CutoutType.Inclusive ? 1 : 2);
            }
        }
    }

    // Shared part of the synced tools: while held, every change of world pose is sent; a listener eases the tool
    // to a received world pose.
    public abstract class RoomSyncedTool : MonoBehaviour
    {
        private bool _netActive;
        private Vector3 _sentPosition;
        private Quaternion _sentRotation;
        private Coroutine _move;

        protected abstract void Send(Vector3 position, Quaternion rotation);
        protected abstract void OnFrame();

        protected void SetNetActive(bool active)
        {
            _netActive = active;
            SendPose();
        }

        protected void SendPose()
        {
            _sentPosition = transform.position;
            _sentRotation = transform.rotation;
            Send(_sentPosition, _sentRotation);
        }

        protected void MoveTo(Vector3 position, Quaternion rotation, float seconds)
        {
            if (_move != null)
            {
                StopCoroutine(_move);
            }
            _move = StartCoroutine(Move(position, rotation, seconds));
        }

        private IEnumerator Move(Vector3 position, Quaternion rotation, float seconds)
        {
            Vector3 startPosition = transform.position;
            Quaternion startRotation = transform.rotation;
            for (float t = 0; t < seconds; t += Time.deltaTime)
            {
                transform.position = Vector3.Lerp(startPosition, position, t / seconds);
                transform.rotation = Quaternion.Slerp(startRotation, rotation, t / seconds);
                yield return null;
            }
            transform.position = position;
            transform.rotation = rotation;
            _move = null;
        }

        private void Update()
        {
            if (_netActive && (transform.position != _sentPosition || transform.rotation != _sentRotation))
            {
                SendPose();
            }
            OnFrame();
        }
    }

    // Room messages go through the project's NetworkManager (OnModeAction, CheckNet, IncStateCounter), which this
    // library, built before the project, can only reach by name at run time. Nothing is sent while there is no such
    // manager or CheckNet refuses.
    internal static class ProjectNetwork
    {
        public static void Send(int code, Dictionary<string, object> data)
        {
            Type manager = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType("NetworkManager")).FirstOrDefault(t => t != null);
            object instance = manager?.GetProperty("Instance")?.GetValue(null);
            if (instance == null || !(bool)manager.GetMethod("CheckNet").Invoke(instance, new object[] { true }))
            {
                return;
            }
            data["Order"] = manager.GetMethod("IncStateCounter").Invoke(null, null);
            (manager.GetField("OnModeAction").GetValue(null) as Delegate)?.DynamicInvoke(code, data, null);
        }
    }
}
