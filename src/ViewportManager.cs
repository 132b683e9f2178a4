/*
 * Starts coroutines that ease an object's local rotation to given Euler angles, or its local
 * position to zero while the camera is reset.
 */
using LanteMex.Scheduling.Coroutines;

public static class ViewportManager
    {
        public static void ChangeObjectView(UnityEngine.Transform targetObject, UnityEngine.Vector3 targetFace)
        {
            CoroutineInvoker.Instance.StartCoroutine(LerpFunctions.LerpLocalRotation(targetObject, UnityEngine.Quaternion.Euler(targetFace.x, targetFace.y, targetFace.z), Consts.LERPING_SPEED));
        }

        public static void ResetObjectPositionAndZoom(UnityEngine.Transform targetObject)
        {
            CoroutineInvoker.Instance.StartCoroutine(LerpFunctions.LerpLocalPosition(targetObject, UnityEngine.Vector3.zero, Consts.LERPING_SPEED));
            // The camera reset runs right after the lerp starts, without waiting for it to finish.
            CameraController.s_Instance.ResetCamera();
        }
    }
