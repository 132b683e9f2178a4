// Stand-in for Unity's UnityEngine.Animator, Animation (legacy), AnimationClip, AnimationState, RuntimeAnimatorController and AnimatorOverrideController: parameters, clips and state time are kept; no pose is sampled.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

    public class AnimationClip : Object
    {
        /// <summary>
        /// length can be set here, while in Unity it is read-only and comes from the clip's own
        /// curves.
        /// </summary>
        public float length { get; set; }
        public float frameRate { get; set; } = 60f;
        public WrapMode wrapMode { get; set; }
        public bool legacy { get; set; }
    }

    public class RuntimeAnimatorController : Object
    {
        /// <summary>
        /// The base controller here lists no clips, where a Unity controller gives the clips its
        /// states use.
        /// </summary>
        public virtual AnimationClip[] animationClips => new AnimationClip[0];
    }

    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        private readonly Dictionary<string, AnimationClip> _overrides = new Dictionary<string, AnimationClip>();

        public AnimatorOverrideController() { }
        public AnimatorOverrideController(RuntimeAnimatorController controller) { runtimeAnimatorController = controller; }

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public AnimationClip this[string name]
        {
            get => _overrides.TryGetValue(name, out AnimationClip c) ? c : runtimeAnimatorController?.animationClips.FirstOrDefault(a => a != null && a.name == name);
            set => _overrides[name] = value;
        }

        public override AnimationClip[] animationClips => _overrides.Values.Where(c => c != null).ToArray();
    }

    public struct AnimatorStateInfo
    {
        internal int _hash;
        public float normalizedTime { get; internal set; }
        public float length { get; internal set; }
        public bool IsName(string name) => Animator.StringToHash(name) == _hash;
    }

    public class Animator : Behaviour
    {
        private readonly Dictionary<string, object> _params = new Dictionary<string, object>();
        private RuntimeAnimatorController _controller;
        private int _state;
        private float _stateTime, _stamp, _speed = 1f;

        public static int StringToHash(string name) => name == null ? 0 : name.Aggregate(17, (h, c) => unchecked(h * 31 + c));

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get => _controller;
            set { _controller = value; _state = 0; _stateTime = 0; _stamp = Time.time; }
        }

        // The state's clip: the longest clip of the controller (length 1 s without clips).
        private float ClipLength => _controller?.animationClips.Where(c => c != null).Select(c => c.length).DefaultIfEmpty(0f).Max() is float l && l > 0 ? l : 1f;

        private float NormalizedTime => _stateTime + (Time.time - _stamp) * _speed / ClipLength;

        public float speed
        {
            get => _speed;
            set { _stateTime = NormalizedTime; _stamp = Time.time; _speed = value; }
        }

        /// <summary>
        /// layer is ignored in this stub, which keeps a single state for all layers.
        /// </summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            int hash = StringToHash(stateName);
            float t = float.IsNegativeInfinity(normalizedTime) ? (hash == _state ? NormalizedTime : 0f) : normalizedTime;
            _state = hash;
            _stateTime = t;
            _stamp = Time.time;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) =>
            new AnimatorStateInfo { _hash = _state, normalizedTime = NormalizedTime, length = ClipLength };

        /// <summary>
        /// Parameters here drive no transitions, and a set trigger stays true until ResetTrigger,
        /// whereas Unity consumes it when a transition fires. Any name is stored, without Unity's
        /// warning for a parameter the controller does not declare.
        /// </summary>
        public void SetTrigger(string name) => _params[name] = true;
        public void ResetTrigger(string name) => _params[name] = false;
        public void SetBool(string name, bool value) => _params[name] = value;
        public bool GetBool(string name) => _params.TryGetValue(name, out object v) && v is bool b && b;
        public void SetFloat(string name, float value) => _params[name] = value;
        public float GetFloat(string name) => _params.TryGetValue(name, out object v) && v is float f ? f : 0f;
        public void SetInteger(string name, int value) => _params[name] = value;
        public int GetInteger(string name) => _params.TryGetValue(name, out object v) && v is int i ? i : 0;
    }

    public class AnimationState
    {
        internal float _start;
        public string name { get; internal set; }
        public AnimationClip clip { get; internal set; }
        public float speed { get; set; } = 1f;
        /// <summary>
        /// time is not advanced here while the state plays, while Unity moves it on each frame.
        /// </summary>
        public float time { get; set; }
        public WrapMode wrapMode { get; set; }
        public bool enabled { get; set; }
    }

    public class Animation : Behaviour, IEnumerable
    {
        private readonly List<AnimationState> _states = new List<AnimationState>();

        public AnimationClip clip { get; set; }
        // A played state runs until Stop, or, unless it loops, until its clip's length has passed.
        public bool isPlaying => _states.Any(s => s.enabled && (s.wrapMode == WrapMode.Loop || s.wrapMode == WrapMode.PingPong || s.wrapMode == WrapMode.ClampForever
            || Time.time - s._start < (s.clip != null ? s.clip.length : 0f) / Mathf.Max(Mathf.Abs(s.speed), 1e-6f)));

        public AnimationState this[string name] => _states.FirstOrDefault(s => s.name == name);

        public void AddClip(AnimationClip clip, string newName)
        {
            _states.RemoveAll(s => s.name == newName);
            _states.Add(new AnimationState { name = newName, clip = clip, wrapMode = clip != null ? clip.wrapMode : WrapMode.Default });
        }

        public bool Play() => clip != null && Play(this[clip.name] != null ? clip.name : AddDefault());

        public bool Play(string animation)
        {
            AnimationState s = this[animation];
            if (s == null) return false;
            foreach (var o in _states) o.enabled = false;
            s.enabled = true;
            s.time = 0;
            s._start = Time.time;
            return true;
        }

        private string AddDefault() { AddClip(clip, clip.name); return clip.name; }

        public void Stop() { foreach (var s in _states) { s.enabled = false; s.time = 0; } }

        public IEnumerator GetEnumerator() => _states.GetEnumerator();
    }
}
