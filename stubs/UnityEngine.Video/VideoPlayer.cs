// Stand-in for Unity's UnityEngine.Video.VideoPlayer and VideoClip (VideoModule): no decoder, so a video has no frames or length; Prepare completes on the next frame, play/pause/stop and the clock are kept.
using System;

namespace UnityEngine.Video
{
    public enum VideoSource { VideoClip, Url }
    public enum VideoRenderMode { CameraFarPlane, CameraNearPlane, RenderTexture, MaterialOverride, APIOnly }
    public enum VideoAudioOutputMode { None, AudioSource, Direct, APIOnly }
    public enum VideoAspectRatio { NoScaling, FitVertically, FitHorizontally, FitInside, FitOutside, Stretch }

    public class VideoClip : Object
    {
        public double length { get; internal set; }
        public ulong frameCount { get; internal set; }
        public double frameRate { get; internal set; } = 30;
    }

    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);

        private string _url = "";
        private VideoClip _clip;
        private bool _preparing, _playing, _paused;
        private double _start, _pausedAt;

        public event EventHandler prepareCompleted;
        public event EventHandler loopPointReached;
        public event ErrorEventHandler errorReceived;

        public VideoSource source { get; set; }
        public VideoRenderMode renderMode { get; set; } = VideoRenderMode.MaterialOverride;
        public VideoAudioOutputMode audioOutputMode { get; set; } = VideoAudioOutputMode.Direct;
        public VideoAspectRatio aspectRatio { get; set; } = VideoAspectRatio.FitHorizontally;
        public RenderTexture targetTexture { get; set; }
        public bool isLooping { get; set; }

        // Changing the source drops the prepared state, as Unity's.
        public string url { get => _url; set { _url = value ?? ""; Unprepare(); } }
        public VideoClip clip { get => _clip; set { _clip = value; Unprepare(); } }

        public bool isPrepared { get; private set; }
        public bool isPlaying => _playing && !_paused && !Ended();
        public double length => _clip != null ? _clip.length : 0;
        public ulong frameCount => _clip != null ? _clip.frameCount : 0;
        public float frameRate => _clip != null ? (float)_clip.frameRate : 30f;
        public long frame => (long)(time * frameRate);

        public double time
        {
            get => !_playing ? 0 : _paused ? _pausedAt : Math.Max(0, (double)Time.time - _start);
            set { _start = (double)Time.time - value; _pausedAt = value; }
        }

        private bool HasSource => source == VideoSource.Url ? _url.Length > 0 : _clip != null || _url.Length > 0;

        private void Unprepare() { isPrepared = false; _playing = false; _paused = false; }

        // The end is reached only by a clip of known length; the loop point restarts or stops the player.
        private bool Ended()
        {
            // The end is checked only when isPlaying is read, so loopPointReached fires then, not
            // on its own as Unity's player does.
            if (length <= 0 || time < length) return false;
            if (isLooping) _start += length * Math.Floor(time / length);
            else _playing = false;
            loopPointReached?.Invoke(this);
            return !isLooping;
        }

        public void Prepare()
        {
            if (isPrepared || _preparing) return;
            _preparing = true;
            UnityPlayer.Post(() =>
            {
                _preparing = false;
                if (!HasSource) { errorReceived?.Invoke(this, "No video source set"); return; }
                isPrepared = true;
                prepareCompleted?.Invoke(this);
            });
        }

        public void Play()
        {
            if (!isPrepared)
            {
                prepareCompleted += StartWhenPrepared;
                Prepare();
                return;
            }
            if (_paused) { _start = (double)Time.time - _pausedAt; _paused = false; return; }
            if (_playing) return;
            _playing = true;
            _start = Time.time;
        }

        private void StartWhenPrepared(VideoPlayer source)
        {
            prepareCompleted -= StartWhenPrepared;
            Play();
        }

        public void Pause()
        {
            if (!_playing || _paused) return;
            _pausedAt = time;
            _paused = true;
        }

        public void Stop()
        {
            prepareCompleted -= StartWhenPrepared;
            Unprepare();
        }

        /// <summary>
        /// These bodies are empty, so track choices and volumes are dropped, where Unity applies
        /// them to the audio output.
        /// </summary>
        public void EnableAudioTrack(ushort trackIndex, bool enabled) { }
        public void SetDirectAudioVolume(ushort trackIndex, float volume) { }
    }
}
