// Stand-in for the game's camera control: each frame the camera takes the player's look pitch.
using System.Runtime.CompilerServices;
using UnityEngine;

public class CL_CameraControl : MonoBehaviour
{
    public float pitch;

    [MethodImpl(MethodImplOptions.NoInlining)]
    void LateUpdate()
    {
        transform.localRotation = Quaternion.Euler(pitch, 0f, 0f);
    }
}
