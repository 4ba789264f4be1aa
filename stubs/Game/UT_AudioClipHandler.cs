// Stand-in for the game's clip handler: a fixture's own source and its named clips.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class UT_AudioClipHandler : MonoBehaviour
{
    public AudioSource source;
    public List<AudioClip> clips = new List<AudioClip>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void PlaySound(string clipName, float volume)
    {
        if (source == null) source = GetComponent<AudioSource>();
        AudioClip clip = clips.Find(c => c != null && c.name == clipName);
        if (source == null || clip == null) return;
        source.clip = clip;
        source.volume = volume;
        source.Play();
    }
}
