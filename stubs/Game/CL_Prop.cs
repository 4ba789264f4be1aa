// Stand-in for the game's breakable prop (crates, boxes, barrels...).
using System.Runtime.CompilerServices;
using UnityEngine;

public class CL_Prop : MonoBehaviour
{
    public bool dead;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Kill()
    {
        if (dead) return;
        dead = true;
        Destroy(gameObject);
    }
}
