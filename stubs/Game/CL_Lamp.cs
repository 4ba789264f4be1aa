// Stand-in for the game's lamp: drives its light from lampActive / intensity.
using System.Runtime.CompilerServices;
using UnityEngine;

public class CL_Lamp : MonoBehaviour
{
    public bool lampActive = true;
    public float intensity = 1.5f;
    public float emissiveMult = 1f;
    public Light lampLight;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnEnable()
    {
        if (lampLight == null) lampLight = GetComponentInChildren<Light>(true);
        Apply();
    }

    public void Update() { Apply(); }

    void Apply()
    {
        if (lampLight == null) return;
        lampLight.intensity = lampActive ? intensity : 0f;
        if (!lampActive || intensity <= 0f) lampLight.enabled = false;
    }
}
