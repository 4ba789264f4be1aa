// Stand-in for the game's CRT screen effect on the camera: its blur grows as the player is hurt.
using System.Runtime.CompilerServices;
using UnityEngine;

public class BaseCRTEffect : MonoBehaviour
{
    public float blurWeight;

    void Update() { blurWeight = CalculateBlurWeight(); }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public float CalculateBlurWeight()
    {
        ENT_Player player = ENT_Player.GetPlayer();
        return player == null ? 0f : Mathf.Clamp01(1f - player.health / player.maxHealth) * 0.5f;
    }
}
