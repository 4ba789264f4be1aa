// Stand-in for the game's perk modules: the base and the hunger meter (restored by eating what it accepts).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class PerkModule
{
    public string name;

    public PerkModule Clone() { return (PerkModule)MemberwiseClone(); }

    public virtual void Initialize(Perk perk, bool loaded) { }

    public virtual void OnConsume(string type) { }

    public virtual string GetCounterText() { return null; }
}

[Serializable]
public class PerkModule_HungerMeter : PerkModule
{
    public List<string> consumeBuffIDs = new List<string>();
    public Image hungerMeterObject;
    public float hunger = 1f;

    // The meter gets its own list of accepted types and its HUD icon.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void Initialize(Perk perk, bool loaded)
    {
        consumeBuffIDs = new List<string>(consumeBuffIDs);
        if (hungerMeterObject == null) hungerMeterObject = new GameObject("HungerMeter").AddComponent<Image>();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void OnConsume(string type)
    {
        if (consumeBuffIDs.Contains(type)) hunger = 1f;
    }

    public override string GetCounterText() { return Mathf.RoundToInt(hunger * 100f) + "%"; }
}
