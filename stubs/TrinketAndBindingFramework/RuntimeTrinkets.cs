// Stand-in for the framework mod's content part: builds the runtime trinket of a registered binding.
using UnityEngine;

namespace TrinketAndBindingFramework.Content
{
    public static class RuntimeTrinkets
    {
        // The trinket is named by the binding id, so the save stores the id.
        public static Trinket Build(Trinket trinket, string id, string title, string description, Sprite icon)
        {
            if (trinket == null) trinket = ScriptableObject.CreateInstance<Trinket>();
            trinket.name = id;
            trinket.title = title;
            trinket.description = description;
            trinket.icon = icon;
            trinket.isBinding = true;
            trinket.hideFlags = HideFlags.DontUnloadUnusedAsset;
            return trinket;
        }
    }
}
