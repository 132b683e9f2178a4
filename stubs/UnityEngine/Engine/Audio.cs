// Stand-in for Unity's UnityEngine.AudioSource and AudioClip (AudioModule): clips keep their samples; a source plays by the simulated clock; no sound device.
using System;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        private float[] _data = new float[0];

        private AudioClip() { }

        public int samples { get; private set; }
        public int channels { get; private set; } = 1;
        public int frequency { get; private set; } = 44100;
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, _data = new float[lengthSamples * channels] };
        }

        public bool GetData(float[] data, int offsetSamples)
        {
            int start = offsetSamples * channels, n = Math.Min(data.Length, _data.Length - start);
            if (n < 0) return false;
            Array.Copy(_data, start, data, 0, n);
            return true;
        }

        public bool SetData(float[] data, int offsetSamples)
        {
            int start = offsetSamples * channels, n = Math.Min(data.Length, _data.Length - start);
            if (n < 0) return false;
            Array.Copy(data, 0, _data, start, n);
            return true;
        }
    }

    public class AudioSource : Behaviour
    {
        private float _start, _pausedAt = -1f;
        private bool _playing;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }

        private float Elapsed => _pausedAt >= 0 ? _pausedAt : Time.time - _start;
        private float Length => clip != null ? clip.length : 0f;

        public bool isPlaying => _playing && _pausedAt < 0 && (loop ? Length > 0 : Elapsed < Length);

        public float time
        {
            get => !_playing ? 0f : loop && Length > 0 ? Elapsed % Length : Math.Min(Elapsed, Length);
            set { _start = Time.time - value; if (_pausedAt >= 0) _pausedAt = value; }
        }

        public void Play() { _playing = true; _pausedAt = -1f; _start = Time.time; }
        public void Stop() { _playing = false; _pausedAt = -1f; }
        public void Pause() { if (_playing && _pausedAt < 0) _pausedAt = Elapsed; }
        /// <summary>
        /// Does nothing in this stub, where Unity plays the clip once on top of the source.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f) { }
    }
}
