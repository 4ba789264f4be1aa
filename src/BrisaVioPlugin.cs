/*
 * Start-up runs once from Awake in a fixed order. Icons are decoded into the shared IconSprites
 * map before registration reads it, then the bindings are registered and the Harmony hooks
 * installed. Last, one persistent object receives the effect components. Each icon load, each
 * registration and each hook made through the helper sits in its own try/catch, so a failure is
 * logged as a warning and the remaining items still go ahead. The counts logged after each loop
 * show how many BindingDefs.All entries succeeded.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using HarmonyLib;
using TrinketAndBindingFramework;
using UnityEngine;

namespace BrisaVio
{
    // The plug-in: registers every binding, installs the patches and adds the effect components.
    [BepInPlugin(PluginInfo.Guid, PluginInfo.Name, PluginInfo.Version)]
    [BepInDependency("TrinketAndBindingFramework")]
    public class BrisaVioPlugin : BaseUnityPlugin
    {
        /// <summary>Binding id -> icon sprite, loaded from the embedded images.</summary>
        internal static readonly Dictionary<string, Sprite> IconSprites = new Dictionary<string, Sprite>();

        private void Awake()
        {
            // Assigned first, since every later step reports through WKLog.
            WKLog.Source = Logger;
            WKLog.Info(PluginInfo.Name + " " + PluginInfo.Version + " starting.");
            // Must stay ahead of RegisterBindings, because registration reads IconSprites; run
            // after it, every binding would get a null icon.
            LoadIcons();
            BindingState.Init();
            AssetService.Resolve();
            SpecAudit.LogStartup();
            RegisterBindings();
            ApplyPatches(new Harmony(PluginInfo.Guid));
            AddComponents();
            WKLog.Info(PluginInfo.Name + " ready.");
        }

        private static void LoadIcons()
        {
            // A null texture is skipped with continue and an exception is caught. Either way that
            // binding gets no sprite and the loop moves on.
            for (int i = 0; i < BindingDefs.All.Length; i++)
            {
                BindingDef def = BindingDefs.All[i];
                try
                {
                    // The resource name is the prefix plus IconFile, so an IconFile of "a.png"
                    // gives "BrisaVio.images.a.png".
                    Texture2D tex = VioletOrb.LoadEmbeddedTexture("BrisaVio.images." + def.IconFile);
                    if (tex == null) { WKLog.Warn("Icon missing or unreadable: " + def.IconFile); continue; }
                    tex.name = def.Id;
                    Sprite sprite = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                    sprite.name = def.Id;
                    // The indexer overwrites, so if two defs shared an Id the later sprite would
                    // replace the earlier one.
                    IconSprites[def.Id] = sprite;
                }
                catch (Exception ex) { WKLog.Warn("Icon " + def.IconFile + " failed: " + ex.Message); }
            }
            WKLog.Info("Icons: loaded " + IconSprites.Count + "/" + BindingDefs.All.Length + ".");
        }

        private static void RegisterBindings()
        {
            // Counts only calls that returned without throwing, so the final log compares
            // successes with BindingDefs.All.Length, for example 9/10 when one throws.
            int done = 0;
            for (int i = 0; i < BindingDefs.All.Length; i++)
            {
                BindingDef def = BindingDefs.All[i];
                try
                {
                    Sprite icon;
                    // On a miss TryGetValue leaves icon null, and the binding is still registered,
                    // just without a sprite.
                    IconSprites.TryGetValue(def.Id, out icon);
                    TrinketRegistry.RegisterBinding(def.Id, def.Title, def.Description, def.Flavor, def.Info, def.Weight, icon);
                    done++;
                }
                catch (Exception ex) { WKLog.Warn("Register " + def.Id + " failed: " + ex.Message); }
            }
            WKLog.Info("Registered " + done + "/" + BindingDefs.All.Length + " bindings.");
        }

        /// <summary>
        /// The first three hooks go through the Postfix helper, which finds each handler by name.
        /// The remaining classes install their own patches through their Apply methods in this
        /// order, and LambdaCatalog's preload starts last, after its spawn hook.
        /// </summary>
        private static void ApplyPatches(Harmony harmony)
        {
            // AccessTools.Method with "Type:Method" resolves the type by name and gives null when
            // nothing matches; Postfix logs that as a missing target.
            Postfix(harmony, AccessTools.Method("ENT_Player:Start"), "AfterPlayerStart", typeof(Effects));
            // DeclaredMethod only matches an OnDestroy declared on ENT_Player itself, not one it
            // inherits.
            Postfix(harmony, AccessTools.DeclaredMethod(typeof(ENT_Player), "OnDestroy"), "AfterPlayerDestroy", typeof(Effects));
            Postfix(harmony, AccessTools.Method("UI_TrinketPicker:OnDisable"), "RefreshFromPicker", typeof(BindingState));

            BackflipEffect.Apply(harmony);
            BadSupplyPatch.Apply(harmony);
            BalancedDietEffect.Apply(harmony);
            ClimbSpeedPatch.Apply(harmony);
            CounterPatch.Apply(harmony);
            DarknessPatches.Apply(harmony);
            DelusionsSpawnPatch.Apply(harmony);
            EchoPatch.Apply(harmony);
            FragileScriptedDeathPatch.Apply(harmony);
            FrostbiteHungerPatch.Apply(harmony);
            GoldRushPatch.Apply(harmony);
            HostilityPatch.Apply(harmony);
            InjectorPatch.Apply(harmony);
            ItemFilterPatch.Apply(harmony);
            JackpotPatch.Apply(harmony);
            MassAuraPatch.Apply(harmony);
            MyopiaPatch.Apply(harmony);
            NerotmesisPatch.Apply(harmony);
            PauseState.Apply(harmony);
            PickerSelectionPatch.Apply(harmony);
            SubregionDiagnosticsPatch.Apply(harmony);
            TakeASliceFoodPatch.Apply(harmony);
            UnstablePatch.Apply(harmony);
            VanillaItemGrant.Apply(harmony);
            LambdaCatalog.HookDenizenSpawns(harmony);
            LambdaCatalog.PreloadAsync();
        }

        /// <summary>
        /// Handlers must be static methods of owner, public or not, because the lookup flags leave
        /// instance methods out. Any exception during lookup or patching is caught and logged, so
        /// one failed hook never stops the ones after it.
        /// </summary>
        private static void Postfix(Harmony harmony, MethodInfo target, string handler, Type owner)
        {
            try
            {
                if (target == null) { WKLog.Warn("Hook target for " + handler + " not found."); return; }
                MethodInfo post = owner.GetMethod(handler, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
                harmony.Patch(target, postfix: new HarmonyMethod(post));
                WKLog.Info("Hooked " + target.DeclaringType.Name + "." + target.Name + " -> " + owner.Name + "." + handler + ".");
            }
            catch (Exception ex) { WKLog.Warn("Hook " + handler + " failed: " + ex.Message); }
        }

        /// <summary>
        /// Each AddComponent on this active object runs that component's Awake at once;
        /// RunTimers.Instance, for example, stays null until this method has added RunTimers.
        /// </summary>
        private static void AddComponents()
        {
            // One object for the whole game; ItemGrantRunner stays off, VanillaItemGrant already grants.
            GameObject host = new GameObject("Evrovia_Bindings");
            // Kept across scene loads, so the components below survive every level change.
            DontDestroyOnLoad(host);
            host.AddComponent<DarknessEffect>();
            host.AddComponent<VioletOrb>();
            host.AddComponent<DelusionsEffect>();
            host.AddComponent<OneHandEffect>();
            host.AddComponent<MutatedGenesEffect>();
            host.AddComponent<WheelEffect>();
            host.AddComponent<BackflipEffect>();
            host.AddComponent<MyopiaTeleportEffect>();
            host.AddComponent<EchoInvisibilityEffect>();
            host.AddComponent<FaceSpawner>();
            host.AddComponent<NerotmesisEffect>();
            host.AddComponent<SpookySpawner>();
            host.AddComponent<HostilitySpawner>();
            host.AddComponent<ItemGrantRetry>();
            host.AddComponent<HudOverlay>();
            host.AddComponent<RunTimers>();
            host.AddComponent<RuntimeEffects>();
        }
    }
}
