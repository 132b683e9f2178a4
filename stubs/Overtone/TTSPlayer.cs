// Stand-in for LeastSquares Overtone's TTSPlayer: no speech is synthesised. Speak puts a silent clip on the
// player's AudioSource, as long as the text would take to say at about 150 words a minute.
using System;
using System.Threading.Tasks;
using UnityEngine;

namespace LeastSquares.Overtone
{
    public class TTSPlayer : MonoBehaviour
    {
        const int Frequency = 22050;

        public AudioSource source;

        public Task Speak(string text)
        {
            if (source == null) source = GetComponent<AudioSource>() ?? gameObject.AddComponent<AudioSource>();
            int words = text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Length;
            source.clip = AudioClip.Create("Speech", Math.Max(1, (int)(words / 2.5f * Frequency)), 1, Frequency, false);
            return Task.CompletedTask;
        }
    }
}
