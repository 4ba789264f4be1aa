// Stand-in for HarmonyX's six-argument Harmony.Patch; Lib.Harmony does the real patching.
using System.Reflection;

namespace HarmonyLib
{
    public static class HarmonyXPatch
    {
        public static MethodInfo Patch(this Harmony harmony, MethodBase original, HarmonyMethod prefix, HarmonyMethod postfix,
            HarmonyMethod transpiler, HarmonyMethod finalizer, HarmonyMethod ilmanipulator)
        {
            return harmony.Patch(original, prefix, postfix, transpiler, finalizer);
        }
    }
}
