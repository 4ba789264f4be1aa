// Stand-in for the game's base class of living things (player, denizens): health, buffs, damage and death.
using System.Runtime.CompilerServices;
using UnityEngine;

public class GameEntity : MonoBehaviour
{
    public float health = 100f;
    public float maxHealth = 100f;
    public bool dead;
    public EntityBuffs curBuffs = new EntityBuffs();

    // Like the engine's deep copy of serialized data: a spawned entity gets its own buff holder.
    protected virtual void Awake()
    {
        EntityBuffs own = new EntityBuffs();
        own.containers.AddRange(curBuffs.containers);
        curBuffs = own;
    }

    // damageResist is a buff: -0.6 makes every hit 1.6 times as hard.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void Damage(float amount, string damageType = "")
    {
        if (dead || amount <= 0f) return;
        health -= amount * Mathf.Max(0f, 1f - curBuffs.GetBuff("damageResist"));
        if (health <= 0f) Kill(damageType);
    }

    public virtual void Kill(string damageType)
    {
        health = 0f;
        dead = true;
    }
}
