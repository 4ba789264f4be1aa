// Stand-in for the game's hand-held items: the base, buff items (injector, med kit) and food.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class HandItem : MonoBehaviour
{
    public Item item;
    public Hand hand;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Initialize(Item item, Hand hand)
    {
        this.item = item;
        this.hand = hand;
    }

    public virtual void Use() { }
}

// Heals the player and puts its buff containers on the player.
public class HandItem_Buff : HandItem
{
    public float healAmount;
    public BuffContainer buff;
    public List<BuffContainer> secondaryBuffs = new List<BuffContainer>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void Use()
    {
        ENT_Player player = ENT_Player.GetPlayer();
        if (player == null) return;
        player.health = Mathf.Min(player.maxHealth, player.health + healAmount);
        if (buff != null) player.curBuffs.AddOrResetBuff(buff.CopyBuffContainer());
        foreach (BuffContainer b in secondaryBuffs) player.curBuffs.AddOrResetBuff(b.CopyBuffContainer());
    }
}

// Eating: heals a little and tells the player's perks (the hunger meter) what was eaten.
public class HandItem_Food : HandItem
{
    public string consumeID;
    public float healAmount;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void Use()
    {
        ENT_Player player = ENT_Player.GetPlayer();
        if (player == null) return;
        player.health = Mathf.Min(player.maxHealth, player.health + healAmount);
        foreach (Perk perk in player.perks)
            foreach (PerkModule module in perk.modules) module.OnConsume(consumeID);
    }
}
