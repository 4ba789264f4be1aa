/*
 * Maps each binding id to a text naming the modules that implement it, and uses the map for
 * logging. LogStartup checks every id in BindingDefs.All against the map and warns about each one
 * with no entry; ids that are in the map but not in BindingDefs are not reported. LogEffect writes
 * one line per id naming its owner, and Owner falls back to "<unmapped>" for unknown ids.
 */
using System.Collections.Generic;

namespace BrisaVio
{
    // Every binding has to land on an owning module. This table records
    // that, and a missing entry is logged at startup.
    internal static class SpecAudit
    {
        /// <summary>
        /// Keys have to match the binding ids exactly, since the default string comparer is
        /// case-sensitive; values are free text, only written to the log.
        /// </summary>
        private static readonly Dictionary<string, string> Owners = new Dictionary<string, string>
        {
            { "evrovia_face_to_face",             "MassForms + FaceSpawner + VanillaItemGrant" },
            { "evrovia_run_away",                 "MassForms + MassAuraPatch" },
            { "evrovia_frostbite",                "FrostbiteWeather + FrostbiteFood + FrostbiteHungerPatch" },
            { "evrovia_old_bones",                "BuffService(addSpeed/addGroundedSpeed/addJump/addClimb)" },
            { "evrovia_myopia",                   "MyopiaPatch + MyopiaFocus + MyopiaTeleportEffect" },
            { "evrovia_one_hand",                 "OneHandEffect" },
            { "evrovia_timeflies",                "BuffService(slowTime)" },
            { "evrovia_take_a_slice",             "BuffService + TakeASliceFoodPatch" },
            { "evrovia_mutated_genes",            "MutatedGenesEffect" },
            { "evrovia_darkness",                 "DarknessEffect + VanillaItemGrant" },
            { "evrovia_unstable",                 "UnstablePatch" },
            { "evrovia_pacifism",                 "ItemFilterPatch" },
            { "evrovia_infected",                 "SpawnInjector + InjectorPatch" },
            { "evrovia_fragile",                  "BuffService(damageResist)" },
            { "evrovia_gold_rush",                "GoldRushPatch" },
            { "evrovia_wheel_of_fortunate",       "WheelEffect" },
            { "evrovia_echo",                     "EchoPatch + EchoInvisibilityEffect + VanillaItemGrant" },
            { "evrovia_have_rest",                "RuntimeEffects (stamina drain)" },
            { "evrovia_balanced_diet",            "BalancedDietEffect (hunger module)" },
            { "evrovia_take_five",                "VanillaAssets.GrantTrinketContent" },
            { "evrovia_spooky_time",              "SpookySpawner" },
            { "evrovia_close_behind",             "Effects.SpawnRemains" },
            { "evrovia_jackpot",                  "JackpotPatch" },
            { "evrovia_backflip",                 "BackflipEffect" },
            { "evrovia_delusions",                "DelusionsEffect" },
            { "evrovia_bad_supply",               "BadSupplyPatch" },
            { "evrovia_nerotmesis",               "NerotmesisPatch (icy handholds)" },
            { "evrovia_hostility_from_periphery", "HostilityPatch + HostilitySpawner" },
            { "evrovia_light_from_the_violet",    "VioletOrb" },
            { "evrovia_holly",                    "VioletOrb (Holly visuals + sound)" },
            { "evrovia_euclid_space",             "Effects.ShuffleRegionOrder + WorldLoader.regions" },
            { "evrovia_trinity",                  "MassForms + VanillaItemGrant" },
            { "evrovia_candle_queen",             "RunTimers + CounterPatch + InjectorPatch + VanillaItemGrant" },
            { "evrovia_the_day_we_died",          "RunTimers + CounterPatch + BuffService(addGravity)" },
        };

        /// <summary>
        /// Ids already logged by LogEffect; it is never cleared, so each effect is logged at most
        /// once for the life of the process.
        /// </summary>
        private static readonly HashSet<string> Logged = new HashSet<string>();

        /// <summary>
        /// Example: if BindingDefs.All held 36 ids and 2 had no entry, two warnings are followed by
        /// "34/36 bindings mapped to an owning module, missing=2."
        /// </summary>
        internal static void LogStartup()
        {
            int missing = 0;
            for (int i = 0; i < BindingDefs.All.Length; i++)
            {
                var id = BindingDefs.All[i].Id;
                if (!Owners.ContainsKey(id))
                {
                    missing++;
                    WKLog.Warn("Spec audit: no owner registered for " + id + ".");
                }
            }
            WKLog.Info("Spec audit: " + (BindingDefs.All.Length - missing) + "/" + BindingDefs.All.Length
                + " bindings mapped to an owning module, missing=" + missing + ".");
        }

        internal static void LogEffect(string id)
        {
            // HashSet.Add returns false when the id is already present, which skips the repeat.
            if (!Logged.Add(id)) return;
            WKLog.Info("Effect: " + id + " via " + Owner(id) + ".");
        }

        /// <summary>
        /// A null id throws from the dictionary lookup, since Dictionary does not accept null keys.
        /// </summary>
        internal static string Owner(string id)
        {
            string owner;
            return Owners.TryGetValue(id, out owner) ? owner : "<unmapped>";
        }
    }
}
