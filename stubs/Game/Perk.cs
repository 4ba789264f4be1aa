// Stand-in for the game's perk asset: what the run UI shows, and the modules that do its work.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public enum PerkType { Standard }

public class Perk : ScriptableObject
{
    public string id;
    public string title;
    public string description;
    public string flavorText;
    public Sprite icon;
    public PerkType perkType;
    public List<PerkModule> modules = new List<PerkModule>();

    // The counter the perk shows in the run UI: the first module that has one.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetPerkModuleCounterText()
    {
        foreach (PerkModule m in modules)
        {
            string text = m.GetCounterText();
            if (!string.IsNullOrEmpty(text)) return text;
        }
        return "";
    }
}
