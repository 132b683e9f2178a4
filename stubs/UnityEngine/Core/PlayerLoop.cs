// Stand-in for the Unity player loop and UnityEngine.Time, Coroutine, YieldInstruction and its kinds, AsyncOperation:
// UnityPlayer runs simulated frames (Start, FixedUpdate, Update, coroutines, Invoke, LateUpdate, end of frame, destroys).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class UnityPlayer
    {
        /// <summary>
        /// Each frame advances by exactly this step times timeScale, not by measured wall-clock
        /// time as in Unity, so a run of frames is reproducible. For example, 60 frames at
        /// timeScale 1 move Time.time forward by about 1.
        /// </summary>
        public const float FrameStep = 1f / 60f;

        static readonly List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> _invokes = new List<InvokeEntry>();
        static readonly List<(Object obj, float time)> _destroys = new List<(Object, float)>();
        static readonly ConcurrentQueue<Action> _posted = new ConcurrentQueue<Action>();
        static readonly Dictionary<(Type, string, int), MethodInfo> _methods = new Dictionary<(Type, string, int), MethodInfo>();

        internal static event Action FrameStarted;
        internal static event Action Resetting;

        public static int Frame => Time.frameCount;
        public static bool HasQuit { get; private set; }

        class InvokeEntry
        {
            public MonoBehaviour Owner;
            public string Method;
            public float Due, Rate;
        }

        internal static void Post(Action a) => _posted.Enqueue(a);
        internal static bool HasPosted => !_posted.IsEmpty;

        // As in the player, an await in the project's code resumes on the main loop (the next frame).
        sealed class MainThreadContext : System.Threading.SynchronizationContext
        {
            public override void Post(System.Threading.SendOrPostCallback d, object state) => UnityPlayer.Post(() => d(state));
        }
        static readonly MainThreadContext _context = new MainThreadContext();

        public static void RunFrames(int count)
        {
            for (int i = 0; i < count && !HasQuit; i++) Step();
        }

        public static bool RunUntil(Func<bool> done, int maxFrames)
        {
            for (int i = 0; ; i++)
            {
                if (done()) return true;
                if (i >= maxFrames || HasQuit) return false;
                Step();
            }
        }

        public static void Quit()
        {
            if (HasQuit) return;
            foreach (var mb in _behaviours.ToArray())
                if (!mb._destroyed && mb.gameObject != null && mb.gameObject.activeInHierarchy) CallMessage(mb, "OnApplicationQuit");
            HasQuit = true;
        }

        public static void Reset()
        {
            foreach (var h in Resetting?.GetInvocationList() ?? new Delegate[0]) Safe((Action)h);
            foreach (var go in GameObject.AllObjects())
                if (!go._destroyed && go.transform.parent == null) Safe(go.DestroyNow);
            GameObject.ClearAll();
            _behaviours.Clear();
            _coroutines.Clear();
            _invokes.Clear();
            _destroys.Clear();
            while (_posted.TryDequeue(out _)) { }
            Time.ResetClock();
            StandIn.ResetSettings();
            Random.Reset();
            PlayerPrefs.Unload();
            StandInAssets.ClearCache();
            ScriptableObject.ClearLive();
            HasQuit = false;
        }

        static void Safe(Action a)
        {
            try { a(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        static void Step()
        {
            System.Threading.SynchronizationContext.SetSynchronizationContext(_context);
            Time.Advance();
            for (int n = _posted.Count; n > 0 && _posted.TryDequeue(out var a); n--) Safe(a);
            foreach (var h in FrameStarted?.GetInvocationList() ?? new Delegate[0]) Safe((Action)h);
            RunStarts();
            // FixedUpdate runs exactly once per frame here, whatever fixedDeltaTime holds. Unity
            // runs it zero or more times per frame to catch up with elapsed time in fixedDeltaTime
            // steps.
            Time._inFixed = true;
            ForEachStarted("FixedUpdate");
            Time._inFixed = false;
            StepCoroutines(Wait.Fixed);
            RunStarts();
            ForEachStarted("Update");
            RunInvokes();
            StepCoroutines(Wait.Frame);
            ForEachStarted("LateUpdate");
            StepCoroutines(Wait.EndOfFrame);
            RunDestroys();
        }

        static void RunStarts()
        {
            for (int guard = 0; guard < 100; guard++)
            {
                var pending = _behaviours.Where(mb => !mb._started && mb.isActiveAndEnabled).ToList();
                if (pending.Count == 0) return;
                foreach (var mb in pending)
                {
                    if (mb._started || !mb.isActiveAndEnabled) continue;
                    mb._started = true;
                    var r = CallMessageResult(mb, "Start");
                    if (r is IEnumerator e && !mb._destroyed) StartCoroutine(mb, e, null);
                }
            }
        }

        static void ForEachStarted(string message)
        {
            foreach (var mb in _behaviours.ToArray())
                if (mb._started && mb.isActiveAndEnabled && FindMethod(mb.GetType(), message, 0) != null)
                    CallMessage(mb, message);
        }

        // ---- messages ----
        internal static MethodInfo FindMethod(Type type, string name, int args)
        {
            lock (_methods)
            {
                if (_methods.TryGetValue((type, name, args), out var m)) return m;
                for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && m == null; t = t.BaseType)
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args && !x.IsGenericMethodDefinition);
                return _methods[(type, name, args)] = m;
            }
        }

        static object CallMessageResult(Object target, string name)
        {
            var m = FindMethod(target.GetType(), name, 0);
            if (m == null) return null;
            try { return m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, null, null); }
            catch (Exception e) { Debug.LogException(e, target); return null; }
        }

        internal static void CallMessage(Object target, string name)
        {
            if (target is MonoBehaviour || target is ScriptableObject) CallMessageResult(target, name);
        }

        internal static void Register(MonoBehaviour mb) { if (!_behaviours.Contains(mb)) _behaviours.Add(mb); }
        internal static void Unregister(MonoBehaviour mb)
        {
            _behaviours.Remove(mb);
            StopCoroutines(mb, null);
            _invokes.RemoveAll(i => i.Owner == (object)mb);
        }

        // ---- destroy ----
        internal static void ScheduleDestroy(Object obj, float delay)
        {
            if (_destroys.Any(d => ReferenceEquals(d.obj, obj))) return;
            _destroys.Add((obj, Time.time + delay));
        }

        static void RunDestroys()
        {
            var due = _destroys.Where(d => d.time <= Time.time + 1e-6f).ToList();
            _destroys.RemoveAll(d => d.time <= Time.time + 1e-6f);
            foreach (var d in due)
                if (!d.obj._destroyed) Safe(d.obj.DestroyNow);
        }

        // ---- invoke ----
        internal static void AddInvoke(MonoBehaviour mb, string method, float time, float rate)
        {
            if (FindMethod(mb.GetType(), method, 0) == null)
            {
                Debug.LogError("Trying to Invoke method: " + mb.GetType().Name + "." + method + " couldn't be called.");
                return;
            }
            _invokes.Add(new InvokeEntry { Owner = mb, Method = method, Due = Time.time + Math.Max(0, time), Rate = rate });
        }

        internal static void CancelInvoke(MonoBehaviour mb, string method) =>
            _invokes.RemoveAll(i => ReferenceEquals(i.Owner, mb) && (method == null || i.Method == method));

        internal static bool IsInvoking(MonoBehaviour mb, string method) =>
            _invokes.Any(i => ReferenceEquals(i.Owner, mb) && (method == null || i.Method == method));

        static void RunInvokes()
        {
            foreach (var inv in _invokes.ToArray())
            {
                if (inv.Due > Time.time + 1e-6f || !_invokes.Contains(inv)) continue;
                if (inv.Owner._destroyed) { _invokes.Remove(inv); continue; }
                if (inv.Rate > 0) inv.Due += inv.Rate;
                else _invokes.Remove(inv);
                CallMessage(inv.Owner, inv.Method);
            }
        }

        // ---- coroutines ----
        internal enum Wait { None, Frame, Fixed, EndOfFrame }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (owner.gameObject == null || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { Owner = owner, Routine = routine, MethodName = methodName };
            co.Stack.Push(routine);
            _coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutine(MonoBehaviour owner, object routine)
        {
            foreach (var co in _coroutines.ToArray())
                if (ReferenceEquals(co.Owner, owner) && (ReferenceEquals(co, routine) || ReferenceEquals(co.Routine, routine))) Finish(co);
        }

        internal static void StopCoroutines(MonoBehaviour owner, string methodName)
        {
            foreach (var co in _coroutines.ToArray())
                if (ReferenceEquals(co.Owner, owner) && (methodName == null || co.MethodName == methodName)) Finish(co);
        }

        static void Finish(Coroutine co)
        {
            co.Done = true;
            co.Stack.Clear();
            _coroutines.Remove(co);
        }

        static bool Ready(Coroutine co, Wait phase)
        {
            var w = co.Waiting;
            switch (w)
            {
                case null: return phase == Wait.Frame && co.YieldFrame < Time.frameCount;
                case WaitForEndOfFrame _: return phase == Wait.EndOfFrame;
                case WaitForFixedUpdate _: return phase == Wait.Fixed;
                case WaitForSeconds s: return phase == Wait.Frame && co.YieldFrame < Time.frameCount && Time.time >= co.YieldTime + s.Seconds - 1e-6f;
                case WaitForSecondsRealtime r: return phase == Wait.Frame && co.YieldFrame < Time.frameCount && Time.unscaledTime >= co.YieldUnscaled + r.waitTime - 1e-6f;
                case Coroutine c: return c.Done;
                case AsyncOperation op: return op.isDone;
                case CustomYieldInstruction ci: return phase == Wait.Frame && !ci.keepWaiting;
                default: return phase == Wait.Frame && co.YieldFrame < Time.frameCount;
            }
        }

        static void StepCoroutines(Wait phase)
        {
            foreach (var co in _coroutines.ToArray())
            {
                if (co.Done || !_coroutines.Contains(co)) continue;
                if (co.Owner._destroyed) { Finish(co); continue; }
                if (Ready(co, phase)) Advance(co);
            }
        }

        static void Advance(Coroutine co)
        {
            while (co.Stack.Count > 0 && !co.Done)
            {
                var top = co.Stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e, co.Owner);
                    Finish(co);
                    return;
                }
                if (co.Done) return;
                if (!more)
                {
                    co.Stack.Pop();
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator nested && !(y is CustomYieldInstruction))
                {
                    co.Stack.Push(nested);
                    continue;
                }
                if (y is Coroutine c && c.Done) continue;
                if (y is AsyncOperation op && op.isDone) { co.Waiting = y; co.YieldFrame = Time.frameCount; return; }
                co.Waiting = y;
                co.YieldFrame = Time.frameCount;
                co.YieldTime = Time.time;
                co.YieldUnscaled = Time.unscaledTime;
                return;
            }
            Finish(co);
        }
    }

    public static class Time
    {
        static float _timeScale = 1f;
        internal static bool _inFixed;

        public static int frameCount { get; private set; }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        /// <summary>
        /// Both follow the simulated clock. realtimeSinceStartup is simulated unscaled time rather
        /// than wall-clock time, and timeSinceLevelLoad always equals Time.time, never restarting
        /// on a scene load as it does in Unity.
        /// </summary>
        public static float realtimeSinceStartup => unscaledTime;
        public static float timeSinceLevelLoad => time;
        public static float deltaTime => _inFixed ? fixedDeltaTime : UnityPlayer.FrameStep * _timeScale;
        /// <summary>
        /// This is always the fixed frame step, unlike Unity, which reports the measured duration
        /// of the frame.
        /// </summary>
        public static float unscaledDeltaTime => UnityPlayer.FrameStep;
        public static float fixedDeltaTime { get; set; } = UnityPlayer.FrameStep;
        public static float timeScale
        {
            get => _timeScale;
            set => _timeScale = Math.Max(0, value);
        }

        internal static void Advance()
        {
            frameCount++;
            time += UnityPlayer.FrameStep * _timeScale;
            unscaledTime += UnityPlayer.FrameStep;
        }

        internal static void ResetClock()
        {
            frameCount = 0;
            time = 0;
            unscaledTime = 0;
            _timeScale = 1;
            fixedDeltaTime = UnityPlayer.FrameStep;
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour Owner;
        internal IEnumerator Routine;
        internal string MethodName;
        internal readonly Stack<IEnumerator> Stack = new Stack<IEnumerator>();
        internal object Waiting;
        internal int YieldFrame;
        internal float YieldTime, YieldUnscaled;
        internal bool Done;
        internal Coroutine() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;
        public WaitForSeconds(float seconds) { Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float _until = -1;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (_until < 0) _until = Time.unscaledTime + waitTime;
                if (Time.unscaledTime < _until - 1e-6f) return true;
                _until = -1;
                return false;
            }
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> _predicate;
        public WaitUntil(Func<bool> predicate) { _predicate = predicate; }
        public override bool keepWaiting => !_predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> _predicate;
        public WaitWhile(Func<bool> predicate) { _predicate = predicate; }
        public override bool keepWaiting => _predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        Action<AsyncOperation> _completed;
        float _progress;

        public bool isDone { get; private set; }
        public float progress { get => isDone ? 1f : _progress; internal set => _progress = value; }
        public bool allowSceneActivation { get; set; } = true;
        public int priority { get; set; }

        public event Action<AsyncOperation> completed
        {
            add
            {
                if (isDone) value?.Invoke(this);
                else _completed += value;
            }
            remove => _completed -= value;
        }

        internal void Complete()
        {
            if (isDone) return;
            isDone = true;
            var c = _completed;
            _completed = null;
            if (c == null) return;
            try { c(this); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }
}
