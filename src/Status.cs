/*
 * Sorts ids into two fixed sets, one for ids whose effect is complete and one for ids with a
 * partial effect, and turns that into a bracketed label or a set size. Both sets are filled once
 * by static initializers and nothing here changes them, so the same id always gets the same
 * answer.
 */
using System.Collections.Generic;

namespace BrisaVio
{
    internal static class Status
    {
        /// <summary>
        /// Mark tests this set before Partial, so an id listed here is labelled "[done]" even if it
        /// also appears in Partial.
        /// </summary>
        private static readonly HashSet<string> Full = new HashSet<string>
        {
            "evrovia_old_bones",
            "evrovia_fragile",
            "evrovia_timeflies",
        };

        private static readonly HashSet<string> Partial = new HashSet<string>
        {
            "evrovia_take_a_slice",
            "evrovia_the_day_we_died",
            "evrovia_candle_queen",
            "evrovia_echo",
            "evrovia_darkness",
            "evrovia_light_from_the_violet",
            "evrovia_have_rest",
            "evrovia_nerotmesis",
            "evrovia_gold_rush",
            "evrovia_pacifism",
            "evrovia_bad_supply",
            "evrovia_infected",
            "evrovia_spooky_time",
            "evrovia_close_behind",
            "evrovia_face_to_face",
            "evrovia_run_away",
            "evrovia_trinity",
            "evrovia_take_five",
            "evrovia_unstable",
            "evrovia_frostbite",
            "evrovia_delusions",
            "evrovia_myopia",
            "evrovia_euclid_space",
            "evrovia_wheel_of_fortunate",
            "evrovia_jackpot",
            "evrovia_backflip",
            "evrovia_hostility_from_periphery",
            "evrovia_mutated_genes",
        };

        internal static bool IsFull(string id)
        {
            // Uses the default string comparer, so the match is exact and case-sensitive:
            // "Evrovia_Fragile" returns false.
            return Full.Contains(id);
        }

        internal static bool IsPartial(string id)
        {
            return Partial.Contains(id);
        }

        /// <summary>
        /// Example: "evrovia_echo" gives "[partial]" and "evrovia_fragile" gives "[done]". Any
        /// other id, including null, gives "[no effect yet]".
        /// </summary>
        internal static string Mark(string id)
        {
            if (Full.Contains(id)) { return "[done]"; }
            if (Partial.Contains(id)) { return "[partial]"; }
            return "[no effect yet]";
        }

        internal static int CountFull()
        {
            // Returns the size of the fixed set, which is 3 with the entries shown.
            return Full.Count;
        }

        internal static int CountPartial()
        {
            return Partial.Count;
        }
    }
}
