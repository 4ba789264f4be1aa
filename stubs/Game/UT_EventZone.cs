// Stand-in for the game's event zone: a trigger volume that fires when the player enters it.
using System.Runtime.CompilerServices;
using UnityEngine;

public class UT_EventZone : MonoBehaviour
{
    public float radius = 2f;
    public bool triggered;
    bool inside;

    // No physics here: the zone checks the player's distance each frame and raises the trigger on entry.
    public void Update()
    {
        ENT_Player p = ENT_Player.GetPlayer();
        bool now = p != null && Vector3.Distance(p.transform.position, transform.position) <= radius;
        if (now && !inside) OnTriggerEnter(p.GetComponent<Collider>());
        inside = now;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnTriggerEnter(Collider other)
    {
        triggered = true;
    }
}
