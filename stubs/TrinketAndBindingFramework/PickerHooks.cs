// Stand-in for the framework mod's gameplay part: the game's picker offers the runtime trinkets,
// and the game's trinket lookup (used when a run starts from the save) finds them by name.
using HarmonyLib;

namespace TrinketAndBindingFramework.Gameplay
{
    public static class PickerHooks
    {
        static bool installed;

        public static void Install()
        {
            if (installed) return;
            installed = true;
            Harmony harmony = new Harmony("TrinketAndBindingFramework");
            harmony.Patch(AccessTools.Method(typeof(UI_TrinketPicker), "BuildTrinketList"),
                postfix: new HarmonyMethod(typeof(PickerHooks), nameof(AfterBuildTrinketList)));
            harmony.Patch(AccessTools.Method(typeof(CL_AssetManager), "GetTrinketAsset"),
                postfix: new HarmonyMethod(typeof(PickerHooks), nameof(AfterGetTrinketAsset)));
        }

        static void AfterBuildTrinketList(UI_TrinketPicker __instance)
        {
            foreach (TrinketRegistry.Entry e in TrinketRegistry.Entries)
                if (!__instance.trinkets.Contains(e.trinket)) __instance.trinkets.Add(e.trinket);
        }

        static void AfterGetTrinketAsset(string name, ref Trinket __result)
        {
            if (__result == null) __result = TrinketRegistry.GetRuntimeTrinket(name);
        }
    }
}
