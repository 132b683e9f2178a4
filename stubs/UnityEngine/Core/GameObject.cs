// Stand-in for Unity's UnityEngine.GameObject: components, activation (Awake/OnEnable/OnDisable in order), tag, layer, Find.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        static readonly List<GameObject> _all = new List<GameObject>();
        [ThreadStatic] internal static GameObject _constructing;

        internal readonly List<Component> _components = new List<Component>();
        internal bool _activeSelf = true;
        internal bool _activeDelivered;
        internal bool _limbo;
        internal bool _dontDestroyOnLoad;
        Transform _transform;
        string _tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { RefreshActive(); }
        public GameObject(string name, params Type[] components) : this(name, false)
        {
            foreach (var t in components)
            {
                if (t == typeof(Transform)) continue;
                if (t == typeof(RectTransform)) ReplaceTransform();
                else AddComponent(t);
            }
            RefreshActive();
        }

        internal GameObject(string name, bool limbo)
        {
            this.name = name;
            _limbo = limbo;
            var prev = _constructing;
            _constructing = this;
            try { _transform = new Transform(); }
            finally { _constructing = prev; }
            _transform.Attach(this);
            _components.Add(_transform);
            lock (_all) _all.Add(this);
        }

        internal static List<GameObject> SceneObjects()
        {
            lock (_all) return _all.Where(g => !g._destroyed && !g._limbo).ToList();
        }

        internal static List<GameObject> AllObjects()
        {
            lock (_all) return _all.ToList();
        }

        internal static void ClearAll()
        {
            lock (_all) _all.Clear();
        }

        public Transform transform => _transform;
        public GameObject gameObject => this;
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => !_limbo && !_destroyed && ActiveChain;
        internal bool ActiveChain => _activeSelf && (_transform.parent == null || _transform.parent.gameObject.ActiveChain);
        /// <summary>
        /// Any int is stored with no check; Unity accepts only layers 0 to 31 and logs an error for
        /// other values.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is stored here with no check against defined tags; Unity throws for a tag
        /// that is not defined in the Tag Manager.
        /// </summary>
        public string tag { get => _tag; set => _tag = value ?? "Untagged"; }
        public bool CompareTag(string t) => _tag == t;

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            _activeSelf = value;
            RefreshActive();
        }

        // Delivers the activation messages to every object in this subtree whose activeInHierarchy changed.
        internal void RefreshActive()
        {
            if (_destroyed) return;
            bool now = activeInHierarchy;
            if (now != _activeDelivered)
            {
                _activeDelivered = now;
                foreach (var c in _components.ToArray())
                {
                    if (c._destroyed || !(c is Behaviour b)) continue;
                    if (now) b.OnGameObjectActivated();
                    else b.OnGameObjectDeactivated();
                    if (_activeDelivered != now) return;
                }
            }
            var t = _transform;
            for (int i = 0; i < t.childCount; i++) t.GetChild(i).gameObject.RefreshActive();
        }

        // ---- components ----
        internal Transform ReplaceTransform()
        {
            if (_transform is RectTransform r) return r;
            var old = _transform;
            RectTransform rt;
            var prev = _constructing;
            _constructing = this;
            try { rt = new RectTransform(); }
            finally { _constructing = prev; }
            rt.Attach(this);
            rt.TakeOver(old);
            _components[_components.IndexOf(old)] = rt;
            old._destroyed = true;
            _transform = rt;
            return rt;
        }

        internal Component AttachNew(Type type)
        {
            if (type == typeof(RectTransform)) return ReplaceTransform();
            Component c;
            var prev = _constructing;
            _constructing = this;
            try { c = (Component)Activator.CreateInstance(type, true); }
            catch (TargetInvocationException e) { throw e.InnerException ?? e; }
            finally { _constructing = prev; }
            c.Attach(this);
            _components.Add(c);
            return c;
        }

        public Component AddComponent(Type type)
        {
            if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
            {
                Debug.LogError("AddComponent: '" + type + "' is not a concrete Component type");
                return null;
            }
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (req != null && GetComponent(req) == null && !req.IsAbstract) AddComponent(req);
            var c = AttachNew(type);
            if (c is Behaviour b && _activeDelivered) b.OnGameObjectActivated();
            return c;
        }
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component GetComponent(Type type)
        {
            foreach (var c in _components)
                if (!c._destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(string type) => _components.FirstOrDefault(c => !c._destroyed && c.GetType().Name == type);
        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }
        public bool TryGetComponent(Type type, out Component component)
        {
            component = GetComponent(type);
            return component != null;
        }

        public Component[] GetComponents(Type type) => _components.Where(c => !c._destroyed && type.IsInstanceOfType(c)).ToArray();
        public T[] GetComponents<T>() => _components.Where(c => !c._destroyed && c is T).Cast<T>().ToArray();
        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponents<T>());
        }

        bool SearchActive(bool includeInactive) => includeInactive || (_activeSelf && !_destroyed && ActiveChain);

        internal void CollectInChildren(Type type, bool includeInactive, List<Component> into, bool firstOnly)
        {
            if (!SearchActive(includeInactive)) return;
            foreach (var c in _components)
            {
                if (c._destroyed || !type.IsInstanceOfType(c)) continue;
                into.Add(c);
                if (firstOnly) return;
            }
            var t = _transform;
            for (int i = 0; i < t.childCount; i++)
            {
                t.GetChild(i).gameObject.CollectInChildren(type, includeInactive, into, firstOnly);
                if (firstOnly && into.Count > 0) return;
            }
        }

        public Component GetComponentInChildren(Type type) => GetComponentInChildren(type, false);
        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            var l = new List<Component>();
            CollectInChildren(type, includeInactive, l, true);
            return l.FirstOrDefault();
        }
        public T GetComponentInChildren<T>() => (T)(object)GetComponentInChildren(typeof(T), false);
        public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        public Component[] GetComponentsInChildren(Type type) => GetComponentsInChildren(type, false);
        public Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            var l = new List<Component>();
            CollectInChildren(type, includeInactive, l, false);
            return l.ToArray();
        }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();
        public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponentsInChildren<T>(includeInactive));
        }

        public Component[] GetComponentsInParent(Type type, bool includeInactive = false)
        {
            var l = new List<Component>();
            for (var t = _transform; t != null; t = t.parent)
            {
                var g = t.gameObject;
                if (!includeInactive && !(g._activeSelf && g.ActiveChain)) continue;
                l.AddRange(g.GetComponents(type));
            }
            return l.ToArray();
        }
        public Component GetComponentInParent(Type type) => GetComponentInParent(type, false);
        public Component GetComponentInParent(Type type, bool includeInactive) => GetComponentsInParent(type, includeInactive).FirstOrDefault();
        public T GetComponentInParent<T>() => (T)(object)GetComponentInParent(typeof(T), false);
        public T GetComponentInParent<T>(bool includeInactive) => (T)(object)GetComponentInParent(typeof(T), includeInactive);
        public T[] GetComponentsInParent<T>() => GetComponentsInParent<T>(false);
        public T[] GetComponentsInParent<T>(bool includeInactive) => GetComponentsInParent(typeof(T), includeInactive).Cast<T>().ToArray();

        // ---- find ----
        public static GameObject Find(string name)
        {
            if (name == null) return null;
            var path = name.TrimStart('/').Split('/');
            foreach (var go in SceneObjects())
            {
                if (!go.activeInHierarchy || go.name != path[0]) continue;
                if (path.Length == 1)
                {
                    if (name.Contains("/") && go.transform.parent != null) continue;
                    return go;
                }
                if (go.transform.parent != null) continue;
                var t = go.transform.Find(string.Join("/", path, 1, path.Length - 1));
                if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
            }
            return null;
        }
        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);
        /// <summary>
        /// A tag that is not defined simply matches nothing in this stub, giving null here and an
        /// empty array below, unlike Unity, which throws for a tag not defined in the Tag Manager.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) => SceneObjects().FirstOrDefault(g => g.activeInHierarchy && g._tag == tag);
        public static GameObject[] FindGameObjectsWithTag(string tag) => SceneObjects().Where(g => g.activeInHierarchy && g._tag == tag).ToArray();

        // ---- destroy ----
        internal override void DestroyNow()
        {
            if (_destroyed) return;
            var t = _transform;
            foreach (var c in t._children.ToArray()) c.gameObject.DestroyNow();
            if (_activeDelivered)
            {
                _activeDelivered = false;
                foreach (var c in _components.ToArray())
                    if (c is Behaviour b && !c._destroyed) b.OnGameObjectDeactivated();
            }
            foreach (var c in _components.ToArray())
                if (!c._destroyed) c.DestroyComponent();
            t.DetachFromParent();
            _destroyed = true;
            lock (_all) _all.Remove(this);
        }
    }
}
