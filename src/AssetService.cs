/*
 * Looks up a few static lookup methods on the game's CL_AssetManager by name, caches them as
 * MethodInfo fields, and exposes typed getters that all call them through one Invoke helper.
 * Resolve must run before any getter is useful: a getter passes in the cached field's current
 * value, which stays null until Resolve fills it. A getter returns null when its method is
 * missing, when the call throws, or when the result is not of the requested type.
 */
using System;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace BrisaVio
{
    // Thin wrapper over the game's own asset manager, looked up by reflection.
    internal static class AssetService
    {
        private static MethodInfo _getPerk;
        private static MethodInfo _getItem;
        private static MethodInfo _getPrefab;
        private static MethodInfo _getTrinket;
        private static MethodInfo _getSprite;

        /// <summary>
        /// Counts as resolved when any one of the perk, item or prefab lookups exists; the trinket
        /// and sprite lookups play no part in this test. When none of those three is found, each
        /// later call searches again.
        /// </summary>
        internal static bool Resolve()
        {
            if (_getPerk != null || _getItem != null || _getPrefab != null)
                return true;

            Type manager = AccessTools.TypeByName("CL_AssetManager");
            if (manager == null)
            {
                WKLog.Warn("AssetService: CL_AssetManager not found.");
                return false;
            }

            _getPerk = manager.GetMethod("GetPerkAsset", BindingFlags.Static | BindingFlags.Public);
            _getItem = manager.GetMethod("GetItemObjectPrefab", BindingFlags.Static | BindingFlags.Public);
            _getPrefab = manager.GetMethod("GetAssetGameObject", BindingFlags.Static | BindingFlags.Public);
            _getTrinket = manager.GetMethod("GetTrinketAsset", BindingFlags.Static | BindingFlags.Public);
            _getSprite = manager.GetMethod("GetSpriteAsset", BindingFlags.Static | BindingFlags.Public);
            WKLog.Info("AssetService: perk=" + (_getPerk != null) + " item=" + (_getItem != null)
                       + " prefab=" + (_getPrefab != null) + " trinket=" + (_getTrinket != null));
            return _getPerk != null || _getItem != null || _getPrefab != null;
        }

        internal static GameObject GetPrefab(string name)
        {
            return Invoke(_getPrefab, name) as GameObject;
        }

        internal static UnityEngine.Object GetItem(string name)
        {
            return Invoke(_getItem, name) as UnityEngine.Object;
        }

        internal static UnityEngine.Object GetPerk(string name)
        {
            return Invoke(_getPerk, name) as UnityEngine.Object;
        }

        internal static Sprite GetSprite(string name)
        {
            return Invoke(_getSprite, name) as Sprite;
        }

        private static object Invoke(MethodInfo method, string name)
        {
            // A null method returns at once, before Resolve could fill the field, so a getter
            // called before Resolve yields null.
            if (method == null || !Resolve())
                return null;
            try
            {
                // Fills parameters without knowing the signature: the asset name goes only into
                // the last parameter, and only if it is a string. Other strings get string.Empty,
                // value types get their default and references get null. Example: (string, string)
                // receives ("", name), while (string, bool) receives ("", false) and never sees
                // the name.
                ParameterInfo[] parameters = method.GetParameters();
                object[] args = new object[parameters.Length];
                for (int i = 0; i < parameters.Length; i++)
                {
                    if (parameters[i].ParameterType == typeof(string))
                        args[i] = (i == parameters.Length - 1) ? name : string.Empty;
                    else
                        args[i] = parameters[i].ParameterType.IsValueType
                            ? Activator.CreateInstance(parameters[i].ParameterType) : null;
                }
                return method.Invoke(null, args);
            }
            catch (Exception ex)
            {
                // Failures are logged with the method and asset name and become null.
                WKLog.Warn("AssetService: " + method.Name + "(" + name + ") failed: " + ex.Message);
                return null;
            }
        }
    }
}
