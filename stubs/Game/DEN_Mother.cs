// Stand-in for the game's Mother: kills the player who comes within reach.
using System.Runtime.CompilerServices;
using UnityEngine;

public class DEN_Mother : Denizen
{
    public float killRange = 3f;

    protected override void Update()
    {
        base.Update();
        ENT_Player p = ENT_Player.GetPlayer();
        if (p != null && !p.dead && Vector3.Distance(p.transform.position, transform.position) <= killRange) KillPlayer();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void KillPlayer()
    {
        ENT_Player p = ENT_Player.GetPlayer();
        if (p != null) p.Kill("mother");
    }
}
