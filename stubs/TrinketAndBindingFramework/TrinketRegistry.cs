// Stand-in for the trinket/binding framework mod: the registry of mod bindings and their runtime trinkets.
using System.Collections.Generic;
using TrinketAndBindingFramework.Content;
using TrinketAndBindingFramework.Gameplay;
using UnityEngine;

namespace TrinketAndBindingFramework
{
    public static class TrinketRegistry
    {
        public class Entry
        {
            public string id;
            public string title;
            public string description;
            public string flavorText;
            public string info;
            public float weight;
            public Trinket trinket;
        }

        static readonly List<Entry> entries = new List<Entry>();

        internal static List<Entry> Entries { get { return entries; } }

        // A binding becomes a runtime trinket that the game's picker offers; registering an id again updates it.
        public static Entry RegisterBinding(string id, string title, string description, string flavorText, string info, float weight, Sprite icon)
        {
            Entry entry = Find(id);
            if (entry == null)
            {
                entry = new Entry { id = id };
                entries.Add(entry);
            }
            entry.title = title;
            entry.description = description;
            entry.flavorText = flavorText;
            entry.info = info;
            entry.weight = weight;
            entry.trinket = RuntimeTrinkets.Build(entry.trinket, id, title, description, icon);
            PickerHooks.Install();
            return entry;
        }

        public static bool IsSelected(UI_TrinketPicker picker, string id)
        {
            Entry entry = Find(id);
            return picker != null && entry != null && picker.selectedTrinkets.Contains(entry.trinket);
        }

        public static Entry FindEntryForTrinket(Trinket trinket)
        {
            foreach (Entry e in entries)
                if (trinket != null && e.trinket == trinket) return e;
            return null;
        }

        public static Trinket GetRuntimeTrinket(string id)
        {
            Entry entry = Find(id);
            return entry == null ? null : entry.trinket;
        }

        static Entry Find(string id)
        {
            foreach (Entry e in entries)
                if (e.id == id) return e;
            return null;
        }
    }
}
