// Stand-in for the Igloo Toolkit (Igloo.Common): the player rig built in code (a PlayerManager object with a camera
// child tagged MainCamera) and the mouse pointer's ray into the scene. No displays, warping or movement.
using UnityEngine;

namespace Igloo.Common
{
    public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        static T _instance;

        public static T instance
        {
            get
            {
                if (_instance == null) _instance = FindObjectOfType<T>();
                if (_instance == null) _instance = new GameObject(typeof(T).Name).AddComponent<T>();
                return _instance;
            }
        }

        protected void Awake()
        {
            if (_instance == null) _instance = this as T;
            AwakeInternal();
        }

        protected virtual void AwakeInternal() { }
    }

    public class IglooManager : Singleton<IglooManager>
    {
        public PlayerManager PlayerManager;

        // Builds the rig once; a given parent holds it, a given camera becomes its camera.
        public void CreateIgloo(Transform parent, Camera camera)
        {
            if (PlayerManager != null) return;
            var rig = new GameObject("IglooPlayer");
            rig.transform.SetParent(parent, false);
            PlayerManager = rig.AddComponent<PlayerManager>();
            if (camera == null)
            {
                var head = new GameObject("Head") { tag = "MainCamera" };
                head.transform.SetParent(rig.transform, false);
                camera = head.AddComponent<Camera>();
            }
            PlayerManager.m_Camera = camera;
        }
    }

    public class PlayerManager : MonoBehaviour
    {
        public bool UsePlayer;
        public Camera m_Camera;
    }

    // The desktop pointer: a ray from the main camera through the mouse position.
    public class PlayerPointer : Singleton<PlayerPointer>
    {
        public bool CastRay(int layerMask, out RaycastHit hit)
        {
            hit = default;
            var camera = Camera.main;
            return camera != null && Physics.Raycast(camera.ScreenPointToRay(Input.mousePosition), out hit, Mathf.Infinity, layerMask);
        }

        public bool CastRay(LayerMask layerMask, ref RaycastHit hit) => CastRay((int)layerMask, out hit);

        public bool CastRayForDefaultLayer(out RaycastHit hit) => CastRay(LayerMask.GetMask("Default"), out hit);
    }
}
