// Stand-in for the game's buff containers (a named set of stat buffs) and an entity's buff holder.
using System;
using System.Collections.Generic;

[Serializable]
public class BuffContainer
{
    [Serializable]
    public class Buff
    {
        public string id;
        public float amount;
        public float maxAmount;
    }

    public string id;
    public string desc;
    public float buffTime;
    public bool loseOverTime;
    public float multiplier = 1f;
    public List<Buff> buffs = new List<Buff>();

    public BuffContainer CopyBuffContainer()
    {
        BuffContainer copy = (BuffContainer)MemberwiseClone();
        copy.buffs = new List<Buff>();
        foreach (Buff b in buffs) copy.buffs.Add(new Buff { id = b.id, amount = b.amount, maxAmount = b.maxAmount });
        return copy;
    }
}

// What GameEntity.curBuffs holds: the containers on the entity, summed per stat id.
[Serializable]
public class EntityBuffs
{
    public List<BuffContainer> containers = new List<BuffContainer>();

    // A container with the same id is replaced, so applying it again resets it.
    public void AddOrResetBuff(BuffContainer container)
    {
        if (container == null) return;
        RemoveBuffContainer(container.id);
        containers.Add(container);
    }

    public void RemoveBuffContainer(string id)
    {
        containers.RemoveAll(c => c.id == id);
    }

    public float GetBuff(string id)
    {
        float total = 0f;
        foreach (BuffContainer c in containers)
            foreach (BuffContainer.Buff b in c.buffs)
                if (b.id == id) total += b.amount * c.multiplier;
        return total;
    }
}
