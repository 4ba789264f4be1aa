/*
 * Static logging front for the plugin. Each call does nothing until Source is assigned, so
 * messages logged before that are lost.
 */
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace BrisaVio
{
    internal static class WKLog
    {
        internal static ManualLogSource Source;

        internal static void Info(string message) { if (Source != null) Source.LogInfo(message); }
        internal static void Warn(string message) { if (Source != null) Source.LogWarning(message); }
        internal static void Error(string message) { if (Source != null) Source.LogError(message); }
    }
}
