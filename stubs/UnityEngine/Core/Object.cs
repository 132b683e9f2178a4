// Stand-in for Unity's UnityEngine.Object and ScriptableObject: identity, fake null after Destroy, Instantiate (tree clone with
// reference remapping, Unity's serialization rule for fields), Destroy at end of frame, FindObjectsOfType.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

    public class Object
    {
        static int _nextId;
        int _instanceId = -(++_nextId) * 2;
        string _name = "";
        internal bool _destroyed;

        public HideFlags hideFlags { get; set; }

        public virtual string name
        {
            get => _name;
            set => _name = value;
        }

        public int GetInstanceID() => _instanceId;
        public override int GetHashCode() => _instanceId;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && _destroyed;
        public override string ToString() => (_destroyed ? "null" : name) + " (" + GetType().FullName + ")";

        static bool IsNull(Object o) => o is null || o._destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);

        // ---- Destroy ----
        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            UnityPlayer.ScheduleDestroy(obj, t);
        }
        public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);
        /// <summary>
        /// allowDestroyingAssets is ignored, and any object is marked destroyed at once. Unity
        /// refuses to destroy an asset unless this argument is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (IsNull(obj)) return;
            obj.DestroyNow();
        }

        internal virtual void DestroyNow() { _destroyed = true; }

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject._dontDestroyOnLoad = true;
        }

        // ---- Find ----
        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T), false);
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object => (T)FindObjectOfType(typeof(T), includeInactive);
        public static Object FindObjectOfType(Type type) => FindObjectOfType(type, false);
        public static Object FindObjectOfType(Type type, bool includeInactive) => Enumerate(type, includeInactive).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => Enumerate(typeof(T), false).Cast<T>().ToArray();
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object => Enumerate(typeof(T), includeInactive).Cast<T>().ToArray();
        public static Object[] FindObjectsOfType(Type type) => FindObjectsOfType(type, false);
        // As in Unity, the array is of the asked type, so callers may cast it.
        public static Object[] FindObjectsOfType(Type type, bool includeInactive)
        {
            var found = Enumerate(type, includeInactive).ToArray();
            var typed = (Object[])Array.CreateInstance(typeof(Object).IsAssignableFrom(type) ? type : typeof(Object), found.Length);
            Array.Copy(found, typed, found.Length);
            return typed;
        }

        static IEnumerable<Object> Enumerate(Type type, bool includeInactive)
        {
            foreach (var go in GameObject.SceneObjects())
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (var c in go._components)
                {
                    if (!c._destroyed && type.IsInstanceOfType(c)) yield return c;
                }
            }
            if (typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAssignableFrom(typeof(ScriptableObject)))
                foreach (var so in ScriptableObject.Live())
                    if (type.IsInstanceOfType(so)) yield return so;
        }

        // ---- Instantiate ----
        public static Object Instantiate(Object original) => CloneObject(original, null, false, null, null);
        public static Object Instantiate(Object original, Transform parent) => CloneObject(original, parent, false, null, null);
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => CloneObject(original, parent, instantiateInWorldSpace, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => CloneObject(original, null, false, position, rotation);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => CloneObject(original, parent, false, position, rotation);
        public static T Instantiate<T>(T original) where T : Object => (T)CloneObject(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)CloneObject(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)CloneObject(original, parent, worldPositionStays, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)CloneObject(original, null, false, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)CloneObject(original, parent, false, position, rotation);

        static Object CloneObject(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null)
            {
                Object copy;
                if (original.GetType().Assembly == typeof(Object).Assembly)
                {
                    copy = (Object)original.MemberwiseClone();
                    copy._instanceId = -(++_nextId) * 2;
                    Cloner.CopyCollections(copy);
                }
                else
                {
                    copy = (Object)Cloner.NewInstance(original.GetType());
                    Cloner.CopyFields(original, copy, null);
                }
                copy.name = original.name + "(Clone)";
                UnityPlayer.CallMessage(copy, "Awake");
                UnityPlayer.CallMessage(copy, "OnEnable");
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            var root = Cloner.CloneTree(srcGo, map);
            root.name = srcGo.name + "(Clone)";
            foreach (var pair in map.ToList())
                if (pair.Key is Component sc && !(sc is Transform))
                    Cloner.CopyFields(sc, pair.Value, map);
            var t = root.transform;
            if (parent != null)
            {
                t.SetParentRaw(parent);
                // With worldStays, only world position and rotation are copied back from the
                // source, and scale stays local. Unity also keeps the world scale when
                // instantiating in world space.
                if (worldStays && pos == null)
                {
                    t.position = srcGo.transform.position;
                    t.rotation = srcGo.transform.rotation;
                }
            }
            if (pos != null)
            {
                t.position = pos.Value;
                t.rotation = rot.Value;
            }
            foreach (var o in map.Values)
                if (o is GameObject g) g._limbo = false;
            root.RefreshActive();
            return map[original];
        }
    }

    public class ScriptableObject : Object
    {
        static readonly List<WeakReference<ScriptableObject>> _live = new List<WeakReference<ScriptableObject>>();

        public ScriptableObject()
        {
            lock (_live) _live.Add(new WeakReference<ScriptableObject>(this));
        }

        internal static void ClearLive() { lock (_live) _live.Clear(); }

        internal static IEnumerable<ScriptableObject> Live()
        {
            lock (_live)
            {
                _live.RemoveAll(w => !w.TryGetTarget(out var s) || s._destroyed);
                return _live.Select(w => { w.TryGetTarget(out var s); return s; }).Where(s => s != null).ToList();
            }
        }

        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            UnityPlayer.CallMessage(so, "Awake");
            UnityPlayer.CallMessage(so, "OnEnable");
            return so;
        }
        public static ScriptableObject CreateInstance(string className) => CreateInstance(StandInAssets.FindType(className));

        internal override void DestroyNow()
        {
            if (_destroyed) return;
            UnityPlayer.CallMessage(this, "OnDisable");
            UnityPlayer.CallMessage(this, "OnDestroy");
            base.DestroyNow();
        }
    }

    // Copies serialized state the way Unity's serializer sees it (public or [SerializeField] fields; all fields of the
    // stand-in components), deep for lists, arrays and [Serializable] classes; UnityEngine.Object references are remapped
    // through `map` when they point inside the cloned tree.
    internal static class Cloner
    {
        static readonly Dictionary<Type, FieldInfo[]> _fields = new Dictionary<Type, FieldInfo[]>();
        static readonly Assembly _stubs = typeof(Object).Assembly;

        internal static object NewInstance(Type t)
        {
            try { return Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { return System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t); }
        }

        static bool IsBase(Type t) => t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
            || t == typeof(ScriptableObject) || t == typeof(GameObject) || t == typeof(Transform) || t == typeof(object);

        internal static FieldInfo[] SerializedFields(Type type)
        {
            lock (_fields)
            {
                if (_fields.TryGetValue(type, out var f)) return f;
                var list = new List<FieldInfo>();
                for (var t = type; t != null && !IsBase(t); t = t.BaseType)
                {
                    bool stubComponent = t.Assembly == _stubs && typeof(Component).IsAssignableFrom(t);
                    foreach (var fi in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (fi.IsInitOnly || fi.IsNotSerialized) continue;
                        if (!(fi.IsPublic || fi.IsDefined(typeof(SerializeField), true) || stubComponent)) continue;
                        if (!IsSerializableType(fi.FieldType)) continue;
                        list.Add(fi);
                    }
                }
                return _fields[type] = list.ToArray();
            }
        }

        internal static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsPointer || t == typeof(object) || t.IsAbstract && !t.IsArray) return false;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0]);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Nullable<>)) return false;
            if (t.IsValueType) return t.Assembly == _stubs || t.IsSerializable || t == typeof(decimal);
            return t.IsSerializable && !typeof(IEnumerable).IsAssignableFrom(t);
        }

        // After a memberwise copy of a stand-in object (Material, Texture2D...): its own collections are copied, not shared.
        internal static void CopyCollections(object o)
        {
            for (var t = o.GetType(); t != null && !IsBase(t); t = t.BaseType)
                foreach (var fi in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var v = fi.GetValue(o);
                    if (v is Array a) fi.SetValue(o, a.Clone());
                    else if (v is ICollection && v.GetType().IsGenericType)
                    {
                        var vt = v.GetType();
                        var ctor = vt.GetConstructors().FirstOrDefault(c => c.GetParameters().Length == 1
                            && c.GetParameters()[0].ParameterType != typeof(object) && c.GetParameters()[0].ParameterType.IsAssignableFrom(vt));
                        if (ctor != null) fi.SetValue(o, ctor.Invoke(new[] { v }));
                    }
                }
        }

        internal static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
        {
            foreach (var fi in SerializedFields(src.GetType()))
                fi.SetValue(dst, CopyValue(fi.GetValue(src), fi.FieldType, map));
        }

        static object CopyValue(object v, Type declared, Dictionary<Object, Object> map)
        {
            // Null stays null for every kind of field. After Unity's Instantiate, a null string
            // becomes empty, a null array or List becomes an empty one, and a null [Serializable]
            // class field becomes a new default instance.
            if (v == null) return null;
            if (v is Object o)
                return map != null && map.TryGetValue(o, out var m) ? m : o;
            // The copy takes the value's runtime type, so a subclass instance held in a field of a
            // base [Serializable] type keeps its subclass and its extra fields. Unity serializes
            // by the declared type and drops that subclass data.
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string) return v;
            if (v is Array arr)
            {
                var et = t.GetElementType();
                var na = Array.CreateInstance(et, arr.Length);
                for (int i = 0; i < arr.Length; i++) na.SetValue(CopyValue(arr.GetValue(i), et, map), i);
                return na;
            }
            if (v is IList list && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var et = t.GetGenericArguments()[0];
                var nl = (IList)Activator.CreateInstance(t);
                foreach (var e in list) nl.Add(CopyValue(e, et, map));
                return nl;
            }
            if (t.IsValueType && SerializedFields(t).Length == 0) return v;
            var copy = t.IsValueType ? v : NewInstance(t);
            if (t.IsValueType)
            {
                var boxed = copy;
                CopyFields(v, boxed, map);
                return boxed;
            }
            CopyFields(v, copy, map);
            return copy;
        }

        internal static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name, true);
            go.tag = src.tag;
            go.layer = src.layer;
            go.hideFlags = src.hideFlags;
            go._activeSelf = src._activeSelf;
            map[src] = go;
            var st = src.transform;
            var tt = go.transform;
            if (st is RectTransform srt) ((RectTransform)go.ReplaceTransform()).CopyRectFrom(srt);
            else tt.localPosition = st.localPosition;
            tt = go.transform;
            tt.localRotation = st.localRotation;
            tt.localScale = st.localScale;
            map[st] = tt;
            foreach (var c in src._components)
            {
                if (c is Transform || c._destroyed) continue;
                var nc = go.AttachNew(c.GetType());
                if (c is Behaviour b) ((Behaviour)nc)._enabled = b._enabled;
                map[c] = nc;
            }
            for (int i = 0; i < st.childCount; i++)
            {
                var child = st.GetChild(i).gameObject;
                if (child._destroyed) continue;
                CloneTree(child, map).transform.SetParentRaw(tt);
            }
            return go;
        }
    }
}
