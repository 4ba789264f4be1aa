// Stand-in for the Unity engine: AudioClip (sample storage) and AudioSource (remembers what it played; no sound output).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AudioDataLoadState { Unloaded = 0, Loading = 1, Loaded = 2, Failed = 3 }

    public sealed class AudioClip : Object
    {
        float[] m_data = new float[0];
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? (float)samples / frequency : 0f;
        public bool loadInBackground => false;
        public AudioDataLoadState loadState => AudioDataLoadState.Loaded;
        public bool LoadAudioData() => true;
        public bool UnloadAudioData() => true;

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
        public bool GetData(float[] data, int offsetSamples)
        {
            if (data == null || offsetSamples < 0) return false;
            int start = offsetSamples * channels, n = Math.Min(data.Length, m_data.Length - start);
            if (n <= 0) return false;
            Array.Copy(m_data, start, data, 0, n);
            return true;
        }
    }

    public class AudioSource : Behaviour
    {
        bool m_playing;
        double m_start;
        // Not a Unity API: every clip passed to Play/PlayOneShot/PlayClipAtPoint, in order, for callers to inspect.
        public readonly List<AudioClip> PlayedClips = new List<AudioClip>();
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public float panStereo { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public int priority { get; set; } = 128;
        public float time { get => m_playing ? (float)(Time.s_unscaled - m_start) : 0f; set { } }
        public bool isPlaying => m_playing && clip != null && Alive && (loop || Time.s_unscaled - m_start < clip.length / Math.Max(0.01f, Math.Abs(pitch)));

        public void Play() { if (clip == null) return; PlayedClips.Add(clip); m_playing = true; m_start = Time.s_unscaled; }
        public void PlayDelayed(float delay) => Play();
        public void Stop() => m_playing = false;
        public void Pause() => m_playing = false;
        public void UnPause() { if (clip != null) m_playing = true; }
        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);
        public void PlayOneShot(AudioClip clip, float volumeScale) { if (clip != null) PlayedClips.Add(clip); }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) => PlayClipAtPoint(clip, position, 1f);
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
        {
            if (clip == null) return;
            var go = new GameObject("One shot audio");
            go.transform.position = position;
            var src = go.AddComponent<AudioSource>();
            src.clip = clip;
            src.volume = volume;
            src.Play();
            Object.Destroy(go, clip.length);
        }
    }
}
