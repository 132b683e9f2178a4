// Stand-in for Unity's UnityEngine.Component, Behaviour and MonoBehaviour: component access, enabled state, script messages,
// coroutines and Invoke driven by UnityPlayer.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        GameObject _gameObject;

        public Component() { _gameObject = GameObject._constructing; }

        internal void Attach(GameObject go) { _gameObject = go; }

        public GameObject gameObject => _gameObject;
        public Transform transform => _gameObject?.transform;
        public override string name
        {
            get => _gameObject != null ? _gameObject.name : base.name;
            set { if (_gameObject != null) _gameObject.name = value; else base.name = value; }
        }
        public string tag { get => _gameObject.tag; set => _gameObject.tag = value; }
        public bool CompareTag(string t) => _gameObject.CompareTag(t);

        public Component GetComponent(Type type) => _gameObject.GetComponent(type);
        public T GetComponent<T>() => _gameObject.GetComponent<T>();
        public Component GetComponent(string type) => _gameObject.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => _gameObject.TryGetComponent(out component);
        public bool TryGetComponent(Type type, out Component component) => _gameObject.TryGetComponent(type, out component);
        public Component[] GetComponents(Type type) => _gameObject.GetComponents(type);
        public T[] GetComponents<T>() => _gameObject.GetComponents<T>();
        public void GetComponents<T>(List<T> results) => _gameObject.GetComponents(results);
        public Component GetComponentInChildren(Type t) => _gameObject.GetComponentInChildren(t);
        public Component GetComponentInChildren(Type t, bool includeInactive) => _gameObject.GetComponentInChildren(t, includeInactive);
        public T GetComponentInChildren<T>() => _gameObject.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => _gameObject.GetComponentInChildren<T>(includeInactive);
        public Component[] GetComponentsInChildren(Type t) => _gameObject.GetComponentsInChildren(t);
        public Component[] GetComponentsInChildren(Type t, bool includeInactive) => _gameObject.GetComponentsInChildren(t, includeInactive);
        public T[] GetComponentsInChildren<T>() => _gameObject.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => _gameObject.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(List<T> results) => _gameObject.GetComponentsInChildren(results);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) => _gameObject.GetComponentsInChildren(includeInactive, results);
        public Component GetComponentInParent(Type t) => _gameObject.GetComponentInParent(t);
        public Component GetComponentInParent(Type t, bool includeInactive) => _gameObject.GetComponentInParent(t, includeInactive);
        public T GetComponentInParent<T>() => _gameObject.GetComponentInParent<T>();
        public T GetComponentInParent<T>(bool includeInactive) => _gameObject.GetComponentInParent<T>(includeInactive);
        public Component[] GetComponentsInParent(Type t, bool includeInactive = false) => _gameObject.GetComponentsInParent(t, includeInactive);
        public T[] GetComponentsInParent<T>() => _gameObject.GetComponentsInParent<T>();
        public T[] GetComponentsInParent<T>(bool includeInactive) => _gameObject.GetComponentsInParent<T>(includeInactive);

        internal override void DestroyNow()
        {
            if (_destroyed) return;
            if (this is Transform)
            {
                Debug.LogError("Destroying the transform component is not allowed.");
                return;
            }
            DestroyComponent();
        }

        internal virtual void DestroyComponent()
        {
            _destroyed = true;
            _gameObject?._components.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        internal bool _enabled = true;
        internal bool _awoken, _enabledDelivered;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                UpdateEnabled();
            }
        }

        public bool isActiveAndEnabled => _enabledDelivered && !_destroyed;

        internal void OnGameObjectActivated()
        {
            if (!_awoken)
            {
                _awoken = true;
                if (this is MonoBehaviour mb) UnityPlayer.Register(mb);
                UnityPlayer.CallMessage(this, "Awake");
                if (_destroyed) return;
            }
            UpdateEnabled();
        }

        internal void OnGameObjectDeactivated()
        {
            UpdateEnabled();
            if (this is MonoBehaviour mb) UnityPlayer.StopCoroutines(mb, null);
        }

        void UpdateEnabled()
        {
            var go = gameObject;
            bool want = _enabled && _awoken && !_destroyed && go != null && go._activeDelivered;
            if (want == _enabledDelivered) return;
            _enabledDelivered = want;
            UnityPlayer.CallMessage(this, want ? "OnEnable" : "OnDisable");
        }

        internal override void DestroyComponent()
        {
            if (_enabledDelivered)
            {
                _enabledDelivered = false;
                UnityPlayer.CallMessage(this, "OnDisable");
            }
            if (_awoken) UnityPlayer.CallMessage(this, "OnDestroy");
            if (this is MonoBehaviour mb) UnityPlayer.Unregister(mb);
            base.DestroyComponent();
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool _started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            return UnityPlayer.StartCoroutine(this, routine, null);
        }
        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
        public Coroutine StartCoroutine(string methodName, object value)
        {
            var m = UnityPlayer.FindMethod(GetType(), methodName, value == null ? 0 : 1);
            if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            var e = (IEnumerator)m.Invoke(this, value == null ? null : new[] { value });
            return UnityPlayer.StartCoroutine(this, e, methodName);
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null) UnityPlayer.StopCoroutine(this, routine); }
        public void StopCoroutine(IEnumerator routine) { if (routine != null) UnityPlayer.StopCoroutine(this, routine); }
        public void StopCoroutine(string methodName) => UnityPlayer.StopCoroutines(this, methodName);
        public void StopAllCoroutines() => UnityPlayer.StopCoroutines(this, null);

        public void Invoke(string methodName, float time) => UnityPlayer.AddInvoke(this, methodName, time, -1);
        /// <summary>
        /// No check is made here on repeatRate. Unity throws a UnityException when repeatRate is
        /// above 0 but no more than 0.00001.
        /// </summary>
        public void InvokeRepeating(string methodName, float time, float repeatRate) => UnityPlayer.AddInvoke(this, methodName, time, repeatRate);
        public void CancelInvoke() => UnityPlayer.CancelInvoke(this, null);
        public void CancelInvoke(string methodName) => UnityPlayer.CancelInvoke(this, methodName);
        public bool IsInvoking() => UnityPlayer.IsInvoking(this, null);
        public bool IsInvoking(string methodName) => UnityPlayer.IsInvoking(this, methodName);

        public static void print(object message) => Debug.Log(message);
    }
}
