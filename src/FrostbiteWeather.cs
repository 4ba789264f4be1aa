/*
 * Brings the snow of the game's weather module onto the player for Frostbite. Begin finds
 * SessionEventModule_Weather by name and takes the first non-null instance that
 * Resources.FindObjectsOfTypeAll returns. It passes that module to SpawnSnow, which parents a copy
 * of the module's weatherObjectAsset to the player, and to ApplyDebuff, which copies the ids and
 * maxAmounts of the module's debuff buffs into one BuffService call. The spawned object is kept in
 * a static field so End can destroy it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using Object = UnityEngine.Object;

namespace BrisaVio
{
    // Frostbite's weather half: the snow object of the game's weather
    // module (SessionEventModule_Weather) is spawned on the player and
    // the buffs of its weather debuff are applied. End() removes the
    // snow object.
    internal static class FrostbiteWeather
    {
        /// <summary>
        /// Holds the single spawned snow object; End destroys it and clears the field, and it stays
        /// null when no asset was found.
        /// </summary>
        static GameObject _weatherObject;

        internal static void Begin(ENT_Player player)
        {
            try
            {
                Type weatherType = AccessTools.TypeByName("SessionEventModule_Weather");
                if (weatherType == null)
                {
                    WKLog.Warn("Frostbite: SessionEventModule_Weather not found.");
                    return;
                }
                // FindObjectsOfTypeAll also returns inactive objects and loaded assets, not only
                // objects in the scene.
                Object[] modules = Resources.FindObjectsOfTypeAll(weatherType);
                WKLog.Info("Frostbite: found " + modules.Length + " weather module(s).");
                // only the first weather module is used
                for (int i = 0; i < modules.Length; i++)
                {
                    Object module = modules[i];
                    if (module == null) continue;
                    // Snow and debuff are independent: each has its own try block, so a failure in
                    // one still lets the other run.
                    SpawnSnow(weatherType, module, player);
                    ApplyDebuff(weatherType, module, player);
                    break;
                }
            }
            catch (Exception e)
            {
                WKLog.Warn("Frostbite failed: " + e.Message);
            }
        }

        internal static void End()
        {
            if (_weatherObject != null)
            {
                Object.Destroy(_weatherObject);
                _weatherObject = null;
            }
        }

        static void SpawnSnow(Type type, Object module, ENT_Player player)
        {
            try
            {
                FieldInfo f = type.GetField("weatherObjectAsset", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                GameObject asset = f == null ? null : f.GetValue(module) as GameObject;
                if (asset == null)
                {
                    WKLog.Info("Frostbite: weather module has no snow object.");
                    return;
                }
                // Placed three units above the player and parented to the player's transform, so
                // the snow follows the player.
                _weatherObject = Object.Instantiate(asset, player.transform.position + Vector3.up * 3f,
                    Quaternion.identity, player.transform);
                WKLog.Info("Frostbite: spawned snow object " + asset.name + ".");
            }
            catch (Exception e)
            {
                WKLog.Warn("Frostbite snow failed: " + e.Message);
            }
        }

        // The buffs are read from the debuff's own buff list (id and
        // maxAmount of each) and applied straight to the player.
        static void ApplyDebuff(Type type, Object module, ENT_Player player)
        {
            try
            {
                FieldInfo f = type.GetField("weatherDebuff", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                object debuff = f == null ? null : f.GetValue(module);
                if (debuff == null)
                {
                    WKLog.Info("Frostbite: weather module has no debuff container.");
                    return;
                }
                FieldInfo buffsF = debuff.GetType().GetField("buffs", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                IList buffs = buffsF == null ? null : buffsF.GetValue(debuff) as IList;
                if (buffs == null || buffs.Count == 0) return;
                List<string> ids = new List<string>();
                List<float> amounts = new List<float>();
                for (int i = 0; i < buffs.Count; i++)
                {
                    object def = buffs[i];
                    if (def == null) continue;
                    Type defType = def.GetType();
                    // GetField without binding flags finds only public fields, so non-public id or
                    // maxAmount fields count as missing.
                    FieldInfo idF = defType.GetField("id");
                    FieldInfo amF = defType.GetField("maxAmount");
                    string id = idF == null ? null : idF.GetValue(def) as string;
                    if (string.IsNullOrEmpty(id)) continue;
                    // A missing maxAmount gives 0. A maxAmount that is not a float throws on the
                    // cast, and the outer catch then drops the whole debuff.
                    float amount = amF == null ? 0f : (float)amF.GetValue(def);
                    ids.Add(id);
                    amounts.Add(amount);
                }
                if (ids.Count > 0)
                {
                    // The two arrays line up by index, since each entry is added to both or to
                    // neither. The batch is applied under the key "evrovia_frostbite_weather" with
                    // 99999 as its final argument.
                    BuffService.Apply(player, "evrovia_frostbite_weather", ids.ToArray(), amounts.ToArray(), 99999f);
                    WKLog.Info("Frostbite: applied weather debuff (" + ids.Count + " buff ids).");
                }
            }
            catch (Exception e)
            {
                WKLog.Warn("Frostbite debuff failed: " + e.Message);
            }
        }
    }
}
