// Stand-in for the game's heater: heats the player who stands within its radius.
using System.Runtime.CompilerServices;
using UnityEngine;

public class UT_Heater : MonoBehaviour
{
    public float radius = 4f;
    public ENT_Player player;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void FixedUpdate()
    {
        ENT_Player p = ENT_Player.GetPlayer();
        player = p != null && Vector3.Distance(p.transform.position, transform.position) <= radius ? p : null;
    }
}
