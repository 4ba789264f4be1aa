// Stand-in for the Unity engine: AudioClip (sample storage) and AudioSource (remembers what it played; no sound output).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        float[] m_data = new float[0];
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (lengthSamples <= 0 || channels <= 0 || frequency <= 0) throw new ArgumentException("AudioClip.Create: length, channels and frequency must be positive.");
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, m_data = new float[(long)lengthSamples * channels] };
        }
        public bool SetData(float[] data, int offsetSamples)
        {
            if (data == null || offsetSamples < 0) return false;
            int start = offsetSamples * channels, n = Math.Min(data.Length, m_data.Length - start);
            if (n <= 0) return false;
            Array.Copy(data, 0, m_data, start, n);
            return true;
        }
    }

    public class AudioSource : Behaviour
    {
        // Not a Unity API: every clip passed to Play/PlayOneShot, in order, for callers to inspect.
        public readonly List<AudioClip> PlayedClips = new List<AudioClip>();
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;

        public void Play() { if (clip == null) return; PlayedClips.Add(clip); }
        /// <summary>
        /// The delay is ignored and the clip is recorded at once, where Unity starts playback after
        /// delay seconds.
        /// </summary>
        public void PlayDelayed(float delay) => Play();
        public void PlayOneShot(AudioClip clip, float volumeScale) { if (clip != null) PlayedClips.Add(clip); }
    }
}
