/*
 * Replaces one perk granted to the player with a random entry from the vanilla perk list every 30
 * s while the mutated-genes binding is active. Begin stores the player and starts a 30 s unscaled
 * timer. Each Update that reaches the timer rearms it, then rolls only in a level whose name
 * contains "break" and that has a live UT_PerkGiver. A roll removes the perk this component last
 * added, picks a new one, and adds it through a reflected AddPerk whose arguments are built to fit
 * its signature. End takes off the current perk and drops the player, after which Update does
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using TrinketAndBindingFramework;

namespace BrisaVio
{
    // Mutated Genes: every 30s swap the player's single perk for a random vanilla perk.
    internal class MutatedGenesEffect : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake, so the last component to wake is the one reachable here.
        /// </summary>
        internal static MutatedGenesEffect Instance;
        private const float Interval = 30f;
        private float _next;
        /// <summary>
        /// The perk object this component last added. Only this perk is ever removed, never perks
        /// from other sources.
        /// </summary>
        private object _current;
        private ENT_Player _player;
        private bool _loggedLocation;
        private bool _loggedNoConsole;

        void Awake() { Instance = this; }

        internal void Begin(ENT_Player player)
        {
            _player = player;
            // Clears the record without removing anything; taking off a perk from an earlier
            // session is End's job.
            _current = null;
            _next = Time.unscaledTime + Interval;
        }

        internal void End()
        {
            RemoveCurrent();
            _player = null;
        }

        void Update()
        {
            if (_player == null || !BindingState.IsActive("evrovia_mutated_genes")) return;
            if (Time.unscaledTime < _next) return;
            // The timer is rearmed before the location check, so outside a breakroom the next
            // attempt comes 30 s later.
            _next = Time.unscaledTime + Interval;
            if (!CanRerollHere()) return;
            try
            {
                System.Collections.IList vanilla = VanillaAssets.Perks();
                if (vanilla == null || vanilla.Count == 0) return;
                // The old perk is removed before the pick, so a null pick or a missing AddPerk
                // leaves the player without a rolled perk until a later roll succeeds.
                RemoveCurrent();
                // The int overload of Random.Range excludes its maximum, so the index falls in
                // 0..Count-1.
                object picked = vanilla[UnityEngine.Random.Range(0, vanilla.Count)];
                if (picked == null) return;
                MethodInfo add = FindAddPerk();
                if (add == null) return;
                object[] args = BuildArgs(add, picked);
                add.Invoke(_player, args);
                _current = picked;
                WKLog.Info("Mutated Genes: rolled vanilla perk " + ReadId(picked) + ".");
            }
            catch (Exception e) { WKLog.Warn("Mutated Genes failed: " + e.Message); }
        }

        // Perk upgrades live behind the breakroom's Upgrade Console (a UT_PerkGiver), so that
        // is where a swap belongs; anywhere else the current perk stays and the roll waits.
        private bool CanRerollHere()
        {
            string level = MassForms.CurrentLevelName();
            bool room = MassForms.InBreakroom() || (level != null && level.ToLowerInvariant().Contains("break"));
            if (!room)
            {
                // _loggedLocation is never reset, so this line logs only once. _loggedNoConsole is
                // reset on success, so its message can appear again in a later breakroom.
                if (!_loggedLocation) { _loggedLocation = true; WKLog.Info("Mutated Genes: not in a breakroom (level=" + (level ?? "?") + "), waiting."); }
                return false;
            }
            if (!HasUpgradeConsole())
            {
                if (!_loggedNoConsole) { _loggedNoConsole = true; WKLog.Info("Mutated Genes: breakroom without an upgrade console, perk stays unchanged."); }
                return false;
            }
            _loggedNoConsole = false;
            return true;
        }

        private static bool HasUpgradeConsole()
        {
            Type t = AccessTools.TypeByName("UT_PerkGiver");
            if (t == null) return false;
            UnityEngine.Object[] objs = Resources.FindObjectsOfTypeAll(t);
            for (int i = 0; i < objs.Length; i++)
            {
                Component c = objs[i] as Component;
                if (c != null && c.gameObject.scene.IsValid()) return true;
            }
            return false;
        }

        private void RemoveCurrent()
        {
            try
            {
                if (_current == null || _player == null) return;
                string id = ReadId(_current);
                // Needs the exact RemovePerk(string, bool) overload and passes true as the second
                // argument.
                MethodInfo remove = typeof(ENT_Player).GetMethod("RemovePerk", new Type[] { typeof(string), typeof(bool) });
                if (remove != null && id != null) remove.Invoke(_player, new object[] { id, true });
                _current = null;
            }
            catch { }
        }

        private static string ReadId(object perk)
        {
            // Reads an "id" field of any visibility. The result is null when the field is missing
            // or not a string, and then RemoveCurrent skips the removal.
            FieldInfo f = perk.GetType().GetField("id", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            return f == null ? null : f.GetValue(perk) as string;
        }

        private static MethodInfo FindAddPerk()
        {
            MethodInfo[] all = typeof(ENT_Player).GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            for (int i = 0; i < all.Length; i++)
                if (all[i].Name == "AddPerk" && all[i].GetParameters().Length > 0) return all[i];
            return null;
        }

        // Supplies whatever extra parameters AddPerk has.
        private static object[] BuildArgs(MethodInfo method, object perk)
        {
            // For example, AddPerk(perk, int, bool) receives {picked, 1, true}. Other value types
            // get their default, and reference parameters that do not accept the perk stay null.
            ParameterInfo[] ps = method.GetParameters();
            object[] args = new object[ps.Length];
            for (int i = 0; i < ps.Length; i++)
            {
                Type pt = ps[i].ParameterType;
                if (pt.IsInstanceOfType(perk)) args[i] = perk;
                else if (pt == typeof(int)) args[i] = 1;
                else if (pt == typeof(bool)) args[i] = true;
                else if (pt.IsValueType) args[i] = Activator.CreateInstance(pt);
            }
            return args;
        }
    }
}
