// Stand-in for the game's denizen (creature) base class and its basic kinds.
using System.Runtime.CompilerServices;
using UnityEngine;

public class Denizen : GameEntity
{
    public float sightRange = 20f;
    public bool targetVisible;

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected virtual void OnEnable() { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected virtual void Start() { }

    protected virtual void Update() { targetVisible = CanSeeTarget(); }

    // Line of sight is not simulated: the player is seen within sight range.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool CanSeeTarget()
    {
        ENT_Player p = ENT_Player.GetPlayer();
        return p != null && !p.dead && Vector3.Distance(p.transform.position, transform.position) <= sightRange;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void Damage(float amount, string damageType = "")
    {
        base.Damage(amount, damageType);
        if (dead) Destroy(gameObject);
    }
}

// The basic kinds declare their own Start: the game's hooks patch it per kind.
public class DEN_BasicDenizen : Denizen
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void Start() { base.Start(); }
}

public class DEN_BasicNavigator : DEN_BasicDenizen
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void Start() { base.Start(); }
}

public class DEN_BasicFlier : DEN_BasicDenizen
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void Start() { base.Start(); }
}
