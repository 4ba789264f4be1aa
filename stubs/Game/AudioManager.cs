// Stand-in for the game's audio manager: plays a clip at a point on a one-shot source.
using System.Runtime.CompilerServices;
using UnityEngine;

public class AudioManager : MonoBehaviour
{
    public static AudioManager instance;

    public void Awake() { instance = this; }

    // Returns the source that plays the clip; it is removed when the clip ends.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static AudioSource PlaySound(AudioClip clip, Vector3 position, float volume = 1f, float pitch = 1f,
        float spatialBlend = 1f, float minDistance = 1f, float maxDistance = 50f, float delay = 0f, Transform parent = null)
    {
        if (clip == null) return null;
        GameObject go = new GameObject("OneShot_" + clip.name);
        if (parent == null && instance != null) parent = instance.transform;
        if (parent != null) go.transform.SetParent(parent, true);
        go.transform.position = position;
        AudioSource source = go.AddComponent<AudioSource>();
        source.clip = clip;
        source.volume = volume;
        source.pitch = pitch;
        source.spatialBlend = spatialBlend;
        source.minDistance = minDistance;
        source.maxDistance = maxDistance;
        source.PlayDelayed(delay);
        Destroy(go, delay + clip.length + 0.1f);
        return source;
    }
}
