/*
 * Attaches Harmony postfixes to three methods of the game's M_Subregion type, so that generating,
 * force-spawning and entering a subregion each write a log line describing it. Apply resolves each
 * target by name and attaches the matching private static method from this class. A missing method
 * or a failed patch is logged and does not stop the other patches. Each postfix reads the
 * subregion's name and the sizes of its level lists through reflection, so it relies only on those
 * field names and not on compile-time access to the type.
 */
using System;
using System.Collections;
using System.Reflection;
using HarmonyLib;

namespace BrisaVio
{
    // Logs what is actually generated in a subregion, so the placement chain can be
    // diagnosed from the log instead of guessed.
    internal static class SubregionDiagnosticsPatch
    {
        internal static void Apply(Harmony harmony)
        {
            Patch(harmony, "GetGenerationLevels", "AfterGenerate", true);
            Patch(harmony, "ForceSpawn", "AfterForceSpawn", false);
            Patch(harmony, "EnterSubregion", "AfterEnter", false);
        }

        private static void Patch(Harmony harmony, string methodName, string postfixName, bool postfix)
        {
            try
            {
                // Builds the "Type:Method" string that AccessTools accepts. A null result means
                // the type or method is absent, which is logged and skipped instead of thrown.
                MethodInfo target = AccessTools.Method("M_Subregion:" + methodName);
                if (target == null)
                {
                    WKLog.Warn("Subregion diagnostics: M_Subregion." + methodName + " not found.");
                    return;
                }
                // The postfix is found by name among this class's private static methods, so
                // renaming AfterGenerate, AfterForceSpawn or AfterEnter without changing Apply
                // leaves it unresolved.
                MethodInfo replacement = typeof(SubregionDiagnosticsPatch).GetMethod(
                    postfixName,
                    BindingFlags.Static | BindingFlags.NonPublic);
                harmony.Patch(
                    target,
                    postfix: new HarmonyMethod(replacement));
                WKLog.Info("Subregion diagnostics: patched M_Subregion." + methodName + ".");
            }
            catch (Exception exception)
            {
                // Any exception is reduced to a warning, so Apply's remaining Patch calls still
                // run.
                WKLog.Warn("Subregion diagnostics " + methodName + " failed: " + exception.Message);
            }
        }

        /// <summary>
        /// Returns text such as "name refs=4 groups=2". A list field that is missing or is not an
        /// IList is reported as -1, and a missing name field as "?". Any reflection failure turns
        /// the whole result into "?".
        /// </summary>
        private static string Describe(object subregion)
        {
            try
            {
                Type type = subregion.GetType();
                // Both public and non-public instance fields are searched. Private fields declared
                // on a base type are still not found by GetField.
                FieldInfo nameField = type.GetField("subregionName", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                FieldInfo referencesField = type.GetField("levelReferences", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                FieldInfo groupsField = type.GetField("levelGroups", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

                IList references = referencesField == null ? null : referencesField.GetValue(subregion) as IList;
                IList groups = groupsField == null ? null : groupsField.GetValue(subregion) as IList;
                string name = nameField == null ? "?" : nameField.GetValue(subregion) as string;
                return name + " refs=" + (references == null ? -1 : references.Count)
                    + " groups=" + (groups == null ? -1 : groups.Count);
            }
            catch
            {
                return "?";
            }
        }

        /// <summary>
        /// Harmony fills __instance by parameter name. It is typed as object so this class needs no
        /// reference to M_Subregion, and the null check covers a static target.
        /// </summary>
        private static void AfterGenerate(object __instance)
        {
            if (__instance == null) { return; }
            WKLog.Info("Subregion: generated levels for " + Describe(__instance) + ".");
        }

        private static void AfterForceSpawn(object __instance)
        {
            if (__instance == null) { return; }
            WKLog.Info("Subregion: FORCED spawn of " + Describe(__instance) + ".");
        }

        private static void AfterEnter(object __instance)
        {
            if (__instance == null) { return; }
            WKLog.Info("Subregion: entered " + Describe(__instance) + ".");
        }
    }
}
