/*
 * Applies the mod's binding effects when a player starts a run and removes them when that player
 * is destroyed, and holds the reflection helpers those effects use. AfterPlayerStart marks the run
 * active and uses _appliedTo to skip a repeated call on the same instance. It then runs a fixed
 * sequence: item grant and retry, diagnostics, icon repair, per-binding stat buffs, Begin on each
 * effect singleton that exists, and finally one UI perk per active binding. AfterPlayerDestroy
 * clears the run flag and _appliedTo, calls End on the same singletons and puts Time.timeScale
 * back to 1. Game types such as Perk, M_Region and WorldLoader are reached by name through
 * reflection, and a missing type, field or method leads to a logged warning or a silent return
 * instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using HarmonyLib;
using TrinketAndBindingFramework;
using UnityEngine;

namespace BrisaVio
{
    /// <summary>
    /// All state here is static and lives across runs: _appliedTo and PerkKeepAlive are reset only
    /// by AfterPlayerDestroy and AddBindingPerks.
    /// </summary>
    internal static class Effects
    {
        // The player instance effects were last applied to, so a repeated
        // Start on the same instance does not apply them twice.
        private static ENT_Player _appliedTo;

        /// <summary>
        /// __instance is the parameter name Harmony uses to inject the patched object. The outer
        /// try catches whatever the unwrapped steps throw, such as the BuffService.Apply calls; a
        /// throw there skips every later step, while steps wrapped in Safe only log.
        /// </summary>
        internal static void AfterPlayerStart(ENT_Player __instance)
        {
            try
            {
                ENT_Player player = __instance;
                // InRun is set before the duplicate check, so a repeated Start on the same
                // instance still leaves the run flagged active.
                RunContext.InRun = true;

                // A reference comparison: a new player object always passes, and so does the same
                // object once AfterPlayerDestroy has nulled the field.
                if (_appliedTo == player)
                {
                    WKLog.Info("ENT_Player.Start called again for the same instance; effects already applied, skipping.");
                    return;
                }
                // Recorded before any effect runs, so if a later step throws, a second Start on
                // this instance still skips everything instead of retrying.
                _appliedTo = player;

                WKLog.Info("Run started, selected bindings: " + BindingState.Describe());

                // Grant a real vanilla item into a hand.
                VanillaItemGrant.GrantForActive(player);
                // The retry helper starts only when its singleton exists; without it the run gets
                // just the one grant attempt made above.
                if (ItemGrantRetry.Instance != null)
                {
                    ItemGrantRetry.Instance.Begin(player);
                }

                // Diagnostics: log the effect of every active binding.
                for (int i = 0; i < BindingDefs.All.Length; i++)
                {
                    // Ids are visited in BindingDefs.All order, so the audit log follows that
                    // table and not the order in which the player picked the bindings.
                    if (BindingState.IsActive(BindingDefs.All[i].Id))
                    {
                        SpecAudit.LogEffect(BindingDefs.All[i].Id);
                    }
                }

                WKLog.Info("Effects armed: " + BindingState.Describe() + ".");
                SpawnAudit.LogPools();

                // Runs before AddBindingPerks, which reads the same BrisaVioPlugin.IconSprites
                // table for the perk icons.
                ReattachIcons();

                // Stat effects: real vanilla buffs (walk, jump,
                // climb, stamina, grip, gravity).
                if (BindingState.IsActive("evrovia_old_bones"))
                {
                    // Each Apply gets a buff key, a stat-name array and an amount array matched by
                    // index, plus 99999f as the last argument; the two arrays must stay the same
                    // length. Here addGroundedSpeed gets -0.25, addJump -0.15 and addClimb +0.10.
                    BuffService.Apply(
                        player,
                        "evrovia_old_bones",
                        new[] { "addGroundedSpeed", "addJump", "addClimb" },
                        new float[] { -0.25f, -0.15f, +0.10f },
                        99999f);
                }

                if (BindingState.IsActive("evrovia_take_a_slice"))
                {
                    // Six stats are matched pair by pair: five at -0.10 and addGravity at +0.10.
                    BuffService.Apply(
                        player,
                        "evrovia_take_a_slice",
                        new[] { "addSpeed", "addJump", "addClimb", "addStamina", "addGripStrength", "addGravity" },
                        new float[] { -0.10f, -0.10f, -0.10f, -0.10f, -0.10f, +0.10f },
                        99999f);
                }

                // The active check uses the binding id evrovia_the_day_we_died, and BuffService
                // receives the different string evrovia_day_we_died as its key. The first must
                // match a BindingDefs id; the second is only what is passed to Apply.
                if (BindingState.IsActive("evrovia_the_day_we_died"))
                {
                    BuffService.Apply(
                        player,
                        "evrovia_day_we_died",
                        new[] { "addGravity" },
                        new float[] { -0.05f },
                        99999f);
                }

                if (BindingState.IsActive("evrovia_fragile"))
                {
                    // damageResist gets -0.6 under the evrovia_fragile key.
                    BuffService.Apply(
                        player,
                        "evrovia_fragile",
                        new[] { "damageResist" },
                        new float[] { -0.6f },
                        99999f);
                }

                if (BindingState.IsActive("evrovia_timeflies"))
                {
                    // The amount -(1f / 6f) is about -0.1667. It is the only buff amount here
                    // written as an expression rather than a literal.
                    BuffService.Apply(
                        player,
                        "evrovia_timeflies",
                        new[] { "slowTime" },
                        new float[] { -(1f / 6f) },
                        99999f);
                }

                if (BindingState.IsActive("evrovia_have_rest"))
                {
                    // One stat goes down (addStaminaRegen -0.30) and one goes up (divideStamina
                    // +0.20).
                    BuffService.Apply(
                        player,
                        "evrovia_have_rest",
                        new[] { "addStaminaRegen", "divideStamina" },
                        new float[] { -0.30f, +0.20f },
                        99999f);
                }

                // No BindingState check is made for the effect singletons: each one is begun
                // whenever its instance exists. The instance is copied into a local before being
                // captured by the lambda that Safe runs at once.
                if (DelusionsEffect.Instance != null)
                {
                    DelusionsEffect delusions = DelusionsEffect.Instance;
                    Safe("delusions", () => delusions.Begin(player));
                }

                // One Hand.
                if (BindingState.IsActive("evrovia_one_hand"))
                {
                    // The One Hand buff (+0.30 stamina, +0.20 climb) is applied before
                    // OneHandEffect.Begin, and only when that binding is active.
                    BuffService.Apply(
                        player,
                        "evrovia_one_hand",
                        new[] { "addStamina", "addClimb" },
                        new float[] { +0.30f, +0.20f },
                        99999f);
                }

                if (OneHandEffect.Instance != null)
                {
                    OneHandEffect oneHand = OneHandEffect.Instance;
                    Safe("one hand", () => oneHand.Begin(player));
                }

                if (BindingState.IsActive("evrovia_candle_queen"))
                {
                    // The Candle Queen buff adds 0.1 to reach; the same binding also gets an
                    // injector from GrantItems.
                    BuffService.Apply(
                        player,
                        "evrovia_candle_queen",
                        new[] { "addReach" },
                        new float[] { +0.1f },
                        99999f);
                }

                if (BindingState.IsActive("evrovia_frostbite"))
                {
                    // Weather and the asset probe are each isolated by Safe. The freezing buff
                    // after them is not, so a throw there ends the whole start sequence through
                    // the outer catch.
                    Safe("frostbite weather", () => FrostbiteWeather.Begin(player));
                    Safe("frostbite probe", delegate() { ProbeFrostbiteAssets(); });
                    BuffService.Apply(
                        player,
                        "evrovia_frostbite",
                        new[] { "freezing" },
                        new float[] { 0.35f },
                        99999f);
                }

                if (BindingState.IsActive("evrovia_close_behind"))
                {
                    // SpawnRemains already catches and logs its own failures, so this Safe only
                    // adds a second safety layer.
                    Safe("close behind", () => SpawnRemains(player));
                }

                // The reset runs after Close Behind and before Take Five, so the trinket content
                // that GrantTakeFive grants through VanillaAssets is granted after the reset.
                VanillaAssets.ResetGrants();

                if (BindingState.IsActive("evrovia_take_five"))
                {
                    // Up to five random vanilla bindings are granted; see GrantTakeFive.
                    Safe("take five", () => GrantTakeFive(player));
                }

                if (MutatedGenesEffect.Instance != null)
                {
                    MutatedGenesEffect effect = MutatedGenesEffect.Instance;
                    Safe("mutated genes", () => effect.Begin(player));
                }

                // Runs on every run start, whether or not Take a Slice is active.
                Safe("take a slice reset", () => TakeASliceFoodPatch.Reset());

                if (RunTimers.Instance != null)
                {
                    RunTimers timer = RunTimers.Instance;
                    // RunTimers begins with no player argument, unlike the other singletons.
                    Safe("run timers", () => timer.BeginRun());
                }

                if (DarknessEffect.Instance != null)
                {
                    DarknessEffect dark = DarknessEffect.Instance;
                    Safe("darkness", () => dark.Begin(player));
                }
                if (VioletOrb.Instance != null)
                {
                    VioletOrb orb = VioletOrb.Instance;
                    Safe("violet orb", () => orb.Begin(player));
                }
                if (RuntimeEffects.Instance != null)
                {
                    RuntimeEffects runtime = RuntimeEffects.Instance;
                    Safe("runtime effects", () => runtime.Begin(player));
                }
                // Either of the two bindings is enough to start the injector, and it starts only
                // once even when both are active.
                if (BindingState.IsActive("evrovia_infected") || BindingState.IsActive("evrovia_spooky_time"))
                {
                    Safe("spawn injector", () => SpawnInjector.Begin());
                }
                if (WheelEffect.Instance != null)
                {
                    WheelEffect wheel = WheelEffect.Instance;
                    Safe("wheel", () => wheel.Begin(player));
                }
                if (BackflipEffect.Instance != null)
                {
                    BackflipEffect flip = BackflipEffect.Instance;
                    Safe("backflip", () => flip.Begin(player));
                }
                if (MyopiaTeleportEffect.Instance != null)
                {
                    MyopiaTeleportEffect myopia = MyopiaTeleportEffect.Instance;
                    Safe("myopia teleport", () => myopia.Begin(player));
                }
                if (EchoInvisibilityEffect.Instance != null)
                {
                    EchoInvisibilityEffect echo = EchoInvisibilityEffect.Instance;
                    Safe("echo invisibility", () => echo.Begin(player));
                }
                if (FaceSpawner.Instance != null)
                {
                    FaceSpawner face = FaceSpawner.Instance;
                    Safe("face spawner", () => face.Begin(player));
                }
                if (NerotmesisEffect.Instance != null)
                {
                    NerotmesisEffect nerotmesis = NerotmesisEffect.Instance;
                    Safe("nerotmesis", () => nerotmesis.Begin(player));
                }
                if (SpookySpawner.Instance != null)
                {
                    SpookySpawner spooky = SpookySpawner.Instance;
                    Safe("spooky spawner", () => spooky.Begin(player));
                }
                if (HostilitySpawner.Instance != null)
                {
                    HostilitySpawner hostility = HostilitySpawner.Instance;
                    Safe("hostility spawner", () => hostility.Begin(player));
                }
                if (BindingState.IsActive("evrovia_euclid_space"))
                {
                    // Region order is changed only when Euclid Space is active; see
                    // ShuffleRegionOrder.
                    Safe("euclid space", () => ShuffleRegionOrder());
                }

                // Runtime perks carry the binding titles and descriptions
                // into the run/pause/end UI.
                Safe("binding perks", () => AddBindingPerks(player));
            }
            catch (Exception e)
            {
                // Only exceptions from unwrapped steps reach here. InRun stays true and _appliedTo
                // stays set, so the remaining effects are not applied later for this player.
                WKLog.Error("Applying binding effects failed: " + e);
            }
        }

        // One failing step must not skip every step after it, so each
        // one is isolated and logged.
        private static void Safe(string label, Action action)
        {
            try
            {
                // The action runs at once, on the caller's thread. Its exception is logged with
                // its label and swallowed, so the caller goes on to its next step.
                action();
            }
            catch (Exception e)
            {
                WKLog.Error("Effects step '" + label + "' failed: " + e);
            }
        }

        /// <summary>
        /// Teardown mirrors the start sequence. The End calls are not wrapped individually, so an
        /// exception from one propagates out of this method before the later End calls and the
        /// timescale check run.
        /// </summary>
        internal static void AfterPlayerDestroy()
        {
            RunContext.InRun = false;
            // Clearing the guard lets the next ENT_Player.Start apply effects again, even on a
            // reused instance.
            _appliedTo = null;
            // A static reset that runs whether or not a DelusionsEffect instance exists;
            // Instance.End is called separately below.
            DelusionsEffect.ResetRun();
            VanillaItemGrant.Reset();
            if (ItemGrantRetry.Instance != null)
            {
                ItemGrantRetry.Instance.End();
            }
            if (RunTimers.Instance != null)
            {
                RunTimers.Instance.Clear();
            }
            if (DarknessEffect.Instance != null)
            {
                DarknessEffect.Instance.End();
            }
            if (VioletOrb.Instance != null)
            {
                VioletOrb.Instance.End();
            }
            if (RuntimeEffects.Instance != null)
            {
                RuntimeEffects.Instance.End();
            }
            if (DelusionsEffect.Instance != null)
            {
                DelusionsEffect.Instance.End();
            }
            if (WheelEffect.Instance != null)
            {
                WheelEffect.Instance.End();
            }
            // Called unconditionally, even when Frostbite was not active this run.
            FrostbiteWeather.End();
            if (BackflipEffect.Instance != null)
            {
                BackflipEffect.Instance.End();
            }
            if (MyopiaTeleportEffect.Instance != null)
            {
                MyopiaTeleportEffect.Instance.End();
            }
            if (EchoInvisibilityEffect.Instance != null)
            {
                EchoInvisibilityEffect.Instance.End();
            }
            if (FaceSpawner.Instance != null)
            {
                FaceSpawner.Instance.End();
            }
            if (NerotmesisEffect.Instance != null)
            {
                NerotmesisEffect.Instance.End();
            }
            if (OneHandEffect.Instance != null)
            {
                OneHandEffect.Instance.End();
            }
            if (SpookySpawner.Instance != null)
            {
                SpookySpawner.Instance.End();
            }
            if (HostilitySpawner.Instance != null)
            {
                HostilitySpawner.Instance.End();
            }
            if (MutatedGenesEffect.Instance != null)
            {
                MutatedGenesEffect.Instance.End();
            }
            // Timescale lives on the static Time class and survives
            // scene loads; never let it outlive the run.
            try
            {
                // The 0.001 tolerance skips the write and the log when the scale is already 1
                // within float error. For example, 0.5 differs by 0.5 and is reset, while 0.9995
                // is left alone. Any exception here is swallowed silently.
                if (Math.Abs(Time.timeScale - 1f) > 0.001f)
                {
                    Time.timeScale = 1f;
                    WKLog.Info("Left run, Time.timeScale restored to 1.");
                }
            }
            catch
            {
            }
        }

        // Close Behind: spawn three remains up to 5 units away. The
        // prefab comes from the vanilla asset lists first, then from
        // already-loaded scene objects.
        private static void SpawnRemains(ENT_Player player)
        {
            try
            {
                // Sources are tried from most to least specific: "remains" in denizens, then in
                // entities, then "remain" in entities and in denizens, then "corpse" in entities.
                // The first non-null result wins.
                GameObject prefab = VanillaAssets.FindPrefab(VanillaAssets.Denizens(), "remains");
                if (prefab == null)
                {
                    prefab = VanillaAssets.FindPrefab(VanillaAssets.Entities(), "remains");
                }
                if (prefab == null)
                {
                    prefab = VanillaAssets.FindPrefab(VanillaAssets.Entities(), "remain");
                }
                if (prefab == null)
                {
                    prefab = VanillaAssets.FindPrefab(VanillaAssets.Denizens(), "remain");
                }
                if (prefab == null)
                {
                    prefab = VanillaAssets.FindPrefab(VanillaAssets.Entities(), "corpse");
                }
                if (prefab == null)
                {
                    // Last resort: Resources.FindObjectsOfTypeAll also returns inactive objects
                    // and assets. The first one with a Renderer whose lowercase name contains
                    // remain or corpse is used, and it may be a scene instance, which Instantiate
                    // clones all the same.
                    foreach (UnityEngine.Object hit in Resources.FindObjectsOfTypeAll(typeof(GameObject)))
                    {
                        GameObject go = hit as GameObject;
                        if (go == null || go.GetComponent<Renderer>() == null)
                        {
                            continue;
                        }
                        string nm = go.name.ToLowerInvariant();
                        if (nm.Contains("remain") || nm.Contains("corpse"))
                        {
                            prefab = go;
                            break;
                        }
                    }
                }
                if (prefab == null)
                {
                    WKLog.Warn("Close Behind: no remains prefab found.");
                    return;
                }
                // Exactly three copies are made from the one prefab.
                for (int i = 0; i < 3; i++)
                {
                    // insideUnitSphere times 5 gives a point within 5 units, and y is then forced
                    // to 0.3. For example, (3.1, -2.0, 1.4) becomes (3.1, 0.3, 1.4): a horizontal
                    // spread of at most 5 units, 0.3 above the player.
                    Vector3 offset = UnityEngine.Random.insideUnitSphere * 5f;
                    offset.y = 0.3f;
                    // Each copy gets a random yaw between 0 and 360 degrees and no pitch or roll.
                    UnityEngine.Object.Instantiate(
                        prefab,
                        player.transform.position + offset,
                        Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f));
                }
                WKLog.Info("Close Behind: spawned 3 remains from " + prefab.name + ".");
            }
            catch (Exception e)
            {
                // Only the message is logged, not the stack trace, unlike the Error logs in Safe.
                WKLog.Warn("Close Behind failed: " + e.Message);
            }
        }

        // Inventory is often not ready when Start runs, so report
        // not-done until it is and keep retrying.
        internal static bool GrantItemsNow(ENT_Player player)
        {
            // The inventory comes from a static accessor, not from the player argument. A null
            // inventory is the only case that returns false.
            Inventory inventory = ENT_Player.GetInventory();
            if (inventory == null)
            {
                WKLog.Warn("ItemGrant: inventory not ready yet, retrying.");
                return false;
            }
            System.Collections.IList items = VanillaAssets.Items();
            // -1 in this log line means the item database itself was null, not that it was empty.
            WKLog.Info("ItemGrant: inventory ready, item database = "
                + (items == null ? -1 : items.Count) + " item(s).");
            // Returns true once GrantItems has run, even if it granted nothing, because GrantItems
            // swallows its own exceptions.
            GrantItems(player);
            return true;
        }

        /// <summary>
        /// One try covers every binding, so an exception while granting one binding's item also
        /// skips the grants of the bindings checked after it.
        /// </summary>
        private static void GrantItems(ENT_Player player)
        {
            try
            {
                if (BindingState.IsActive("evrovia_face_to_face"))
                {
                    // The && short-circuits: the plain rebar keyword is tried only if no item
                    // matched both keywords, and the named fallback only if both keyword attempts
                    // failed. Each grant below asks for one item.
                    if (!ItemGrantService.GrantByAllKeywords(player, new[] { "explosive", "rebar" }, 1)
                        && !ItemGrantService.GrantByKeyword(player, "rebar", 1))
                    {
                        // Grant takes a primary item name and an array of alternate names.
                        ItemGrantService.Grant(player, "Item_ExplosiveRebar",
                            new[] { "Item_Rebar_Explosive" });
                    }
                }
                // The remaining bindings share one pattern: a single keyword search for one item,
                // and only if it returns false a Grant by name with alternates. Several bindings
                // can each grant an item in the same run.
                if (BindingState.IsActive("evrovia_darkness"))
                {
                    if (!ItemGrantService.GrantByKeyword(player, "flashlight", 1))
                    {
                        ItemGrantService.Grant(player, "flashlight",
                            new[] { "Item_Flashlight", "Item_HandFlashlight" });
                    }
                }
                if (BindingState.IsActive("evrovia_echo"))
                {
                    if (!ItemGrantService.GrantByKeyword(player, "scanner", 1))
                    {
                        ItemGrantService.Grant(player, "scanner",
                            new[] { "Item_Scanner", "Item_HandScanner" });
                    }
                }
                if (BindingState.IsActive("evrovia_trinity"))
                {
                    if (!ItemGrantService.GrantByKeyword(player, "spear", 1))
                    {
                        ItemGrantService.Grant(player, "spear",
                            new[] { "Item_Spear", "Item_Hands_Spear" });
                    }
                }
                // Candle Queen gets an injector here in addition to its reach buff at run start.
                if (BindingState.IsActive("evrovia_candle_queen"))
                {
                    if (!ItemGrantService.GrantByKeyword(player, "injector", 1))
                    {
                        ItemGrantService.Grant(player, "injector",
                            new[] { "Item_Injector", "Item_Hands_Injector" });
                    }
                }
            }
            catch (Exception e)
            {
                WKLog.Warn("GrantItems failed: " + e.Message);
            }
        }

        // Five distinct random vanilla bindings granted to the player.
        private static void GrantTakeFive(ENT_Player player)
        {
            try
            {
                // Trinkets are handled as plain objects, and their fields are read by reflection.
                System.Collections.IList all = VanillaAssets.Trinkets();
                if (all == null || all.Count == 0)
                {
                    WKLog.Warn("Take Five: no vanilla trinkets found.");
                    return;
                }
                List<object> bindings = new List<object>();
                for (int i = 0; i < all.Count; i++)
                {
                    object t = all[i];
                    if (t == null)
                    {
                        continue;
                    }
                    // GetField with no binding flags finds only public fields, so trinkets without
                    // a public isBinding are skipped. The (bool) cast below throws if the field
                    // has another type, and that ends Take Five through the catch.
                    FieldInfo fi = t.GetType().GetField("isBinding");
                    if (fi == null)
                    {
                        continue;
                    }
                    if ((bool)fi.GetValue(t))
                    {
                        bindings.Add(t);
                    }
                }
                // At most five. With three bindings available all three are granted; with none the
                // loop does not run and the log lists nothing.
                int count = Mathf.Min(5, bindings.Count);
                StringBuilder names = new StringBuilder();
                for (int k = 0; k < count; k++)
                {
                    // Removing each pick guarantees distinct picks: with 8 candidates the first
                    // pick is in 0..7, the next in 0..6, and so on. Range with int arguments
                    // excludes its upper bound.
                    int pick = UnityEngine.Random.Range(0, bindings.Count);
                    object trinket = bindings[pick];
                    bindings.RemoveAt(pick);
                    VanillaAssets.GrantTrinketContent(player, trinket);
                    FieldInfo title = trinket.GetType().GetField("title");
                    // "?" is used only when the trinket has no public title field. A null title
                    // string appends nothing to the list.
                    string name = title == null ? "?" : title.GetValue(trinket) as string;
                    if (names.Length > 0)
                    {
                        names.Append(", ");
                    }
                    names.Append(name);
                }
                WKLog.Info("Take Five: borrowed " + names + ".");
            }
            catch (Exception e)
            {
                WKLog.Warn("Take Five failed: " + e.Message);
            }
        }

        // Sets every loaded region's regionOrder to shuffle, then
        // shuffles the big regions on the world loader.
        private static void ShuffleRegionOrder()
        {
            try
            {
                // AccessTools.TypeByName looks the types up by name across loaded assemblies, and
                // each missing piece ends with a warning.
                Type regType = AccessTools.TypeByName("M_Region");
                Type orderType = AccessTools.TypeByName("RegionOrder");
                if (regType == null || orderType == null || !orderType.IsEnum)
                {
                    WKLog.Warn("Euclid Space: region types missing.");
                    return;
                }
                // Enum.Parse throws if RegionOrder has no member named shuffle, which is caught
                // and logged below.
                object shuffle = Enum.Parse(orderType, "shuffle");
                FieldInfo orderField = regType.GetField("regionOrder",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                if (orderField == null || !orderField.FieldType.IsEnum)
                {
                    WKLog.Warn("Euclid Space: regionOrder field missing.");
                    return;
                }
                // FindObjectsOfTypeAll also returns loaded assets, so the field is changed on
                // region assets in memory as well as on scene objects.
                UnityEngine.Object[] regions = Resources.FindObjectsOfTypeAll(regType);
                int done = 0;
                for (int i = 0; i < regions.Length; i++)
                {
                    object region = regions[i];
                    if (region == null)
                    {
                        continue;
                    }
                    // The same boxed enum value is written to every region, and done counts only
                    // the non-null ones.
                    orderField.SetValue(region, shuffle);
                    done++;
                }
                WKLog.Info("Euclid Space: region order set to shuffle on " + done + " region(s).");
                // Runs only after the per-region pass succeeded; any earlier return skips the
                // big-region shuffle.
                ShuffleBigRegions();
            }
            catch (Exception e)
            {
                WKLog.Warn("Euclid Space failed: " + e.Message);
            }
        }

        private static void ShuffleBigRegions()
        {
            try
            {
                // A missing loader type, instance field or instance value ends the method silently
                // with no log.
                Type loaderType = AccessTools.TypeByName("WorldLoader");
                if (loaderType == null)
                {
                    return;
                }
                FieldInfo instanceField = loaderType.GetField("instance",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
                object loader = instanceField == null ? null : instanceField.GetValue(null);
                if (loader == null)
                {
                    return;
                }
                FieldInfo regionsField = loaderType.GetField("regions",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                System.Collections.IList regions = regionsField == null ? null
                    : regionsField.GetValue(loader) as System.Collections.IList;
                // With fewer than two entries there is nothing to reorder.
                if (regions == null || regions.Count < 2)
                {
                    WKLog.Info("Euclid Space: WorldLoader.regions not available, only per-region shuffle applied.");
                    return;
                }
                System.Collections.ArrayList slots = new System.Collections.ArrayList();
                System.Collections.ArrayList bigs = new System.Collections.ArrayList();
                for (int i = 0; i < regions.Count; i++)
                {
                    object region = regions[i];
                    // The label joins ToString with the object name, both lowercased, so a keyword
                    // in either one counts.
                    string label = region == null ? string.Empty : region.ToString().ToLowerInvariant();
                    UnityEngine.Object obj = region as UnityEngine.Object;
                    if (obj != null)
                    {
                        label = label + " " + obj.name.ToLowerInvariant();
                    }
                    // Entries whose label contains break, interlude, safe or abyss keep their
                    // index. A null entry gets an empty label and is shuffled like any other.
                    bool safeRoom = label.Contains("break") || label.Contains("interlude")
                        || label.Contains("safe") || label.Contains("abyss");
                    if (safeRoom)
                    {
                        continue;
                    }
                    slots.Add(i);
                    bigs.Add(region);
                }
                // Fisher–Yates: each position from the end down to 1 swaps with a random index at
                // or below it, and Range(0, i + 1) includes i so an element may stay put. With
                // four entries, i=3 picks from 0..3, i=2 from 0..2 and i=1 from 0..1.
                for (int i = bigs.Count - 1; i > 0; i--)
                {
                    int j = UnityEngine.Random.Range(0, i + 1);
                    object tmp = bigs[i];
                    bigs[i] = bigs[j];
                    bigs[j] = tmp;
                }
                // slots keeps the original indices of the shuffled entries. For example, [A,
                // Break, B, C] gives slots [0, 2, 3]; with bigs shuffled to [C, A, B] the list
                // becomes [C, Break, A, B]. The writes go straight into the loader's own list.
                for (int k = 0; k < slots.Count; k++)
                {
                    regions[(int)slots[k]] = bigs[k];
                }
                WKLog.Info("Euclid Space: shuffled " + bigs.Count + " big region(s), safe rooms kept in place.");
            }
            catch (Exception e)
            {
                WKLog.Warn("Euclid Space region shuffle failed: " + e.Message);
            }
        }

        // Frostbite audit: log the milk/food item database names.
        private static void ProbeFrostbiteAssets()
        {
            try
            {
                System.Collections.IList items = VanillaAssets.Items();
                if (items == null)
                {
                    WKLog.Warn("Frostbite: item database unavailable.");
                    return;
                }
                // Each keyword gets its own scan. A name containing two keywords, such as milk and
                // food, is listed under both.
                string[] wanted = new[] { "milk", "cookie", "biscuit", "food", "ration" };
                for (int w = 0; w < wanted.Length; w++)
                {
                    StringBuilder found = new StringBuilder();
                    int shown = 0;
                    // The shown < 6 condition stops the scan after six matches, so at most six
                    // names are logged per keyword. Entries that are not UnityEngine.Object are
                    // skipped.
                    for (int i = 0; i < items.Count && shown < 6; i++)
                    {
                        UnityEngine.Object item = items[i] as UnityEngine.Object;
                        if (item == null)
                        {
                            continue;
                        }
                        if (item.name.ToLowerInvariant().Contains(wanted[w]))
                        {
                            if (found.Length > 0)
                            {
                                found.Append(", ");
                            }
                            found.Append(item.name);
                            shown++;
                        }
                    }
                    WKLog.Info("Frostbite probe '" + wanted[w] + "': "
                        + (shown == 0 ? "<none>" : found.ToString()));
                }
            }
            catch (Exception e)
            {
                WKLog.Warn("Frostbite probe failed: " + e.Message);
            }
        }

        // Scales max and current HP on the real fields.
        private static void ScaleHealth(ENT_Player player, float factor)
        {
            try
            {
                // FindField also finds private fields declared on a base class. maxHealth must be
                // a float or nothing changes, and health is scaled only if it is also a float. For
                // example, factor 0.4 on max 100 and health 80 gives 40 and 32.
                FieldInfo maxHealth = FindField(typeof(ENT_Player), "maxHealth");
                FieldInfo health = FindField(typeof(ENT_Player), "health");
                if (maxHealth == null || maxHealth.FieldType != typeof(float))
                {
                    WKLog.Warn("Fragile: maxHealth field not found.");
                    return;
                }
                float oldMax = (float)maxHealth.GetValue(player);
                maxHealth.SetValue(player, oldMax * factor);
                if (health != null && health.FieldType == typeof(float))
                {
                    float old = (float)health.GetValue(player);
                    health.SetValue(player, old * factor);
                    WKLog.Info("Fragile: health " + old + " -> " + (old * factor));
                }
                WKLog.Info("Fragile: maxHealth " + oldMax + " -> " + (oldMax * factor));
            }
            catch (Exception e)
            {
                WKLog.Warn("Fragile failed: " + e.Message);
            }
        }

        // Walks the type hierarchy for an instance field declared on
        // the type or one of its bases.
        private static FieldInfo FindField(Type type, string name)
        {
            // DeclaredOnly limits each GetField to a single level, and the walk starts at the most
            // derived type, so a field declared again in a subclass is found before the base one.
            for (Type t = type; t != null; t = t.BaseType)
            {
                FieldInfo fi = t.GetField(name,
                    BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                if (fi != null)
                {
                    return fi;
                }
            }
            return null;
        }

        /// <summary>
        /// Reads, multiplies and writes back one float field; for example, 8 with factor 0.75
        /// becomes 6. A missing or non-float field is logged and left alone. There is no try here,
        /// so a reflection exception reaches the caller.
        /// </summary>
        private static void Multiply(ENT_Player player, string fieldName, float factor)
        {
            FieldInfo fi = FindField(typeof(ENT_Player), fieldName);
            if (fi == null || fi.FieldType != typeof(float))
            {
                WKLog.Warn("Field not found, skipping: ENT_Player." + fieldName);
                return;
            }
            float old = (float)fi.GetValue(player);
            float now = old * factor;
            fi.SetValue(player, now);
            WKLog.Info("Stat: " + fieldName + " " + old + " -> " + now);
        }

        // Bindings show up as real perks on the run/pause/end header.
        // One Perk instance per active binding is created, the game's
        // own AddPerk turns it into an active perk with its UI, and the
        // instances are kept referenced afterwards.
        private static void AddBindingPerks(ENT_Player player)
        {
            try
            {
                // Perk is resolved by name; without it no binding gets a UI perk.
                Type perkType = AccessTools.TypeByName("Perk");
                if (perkType == null)
                {
                    WKLog.Warn("Run UI: Perk type not found.");
                    return;
                }
                // The AddPerk overload is chosen once, and every perk is then added through it.
                MethodInfo addPerk = FindAddPerk(perkType);
                if (addPerk == null)
                {
                    WKLog.Warn("Run UI: ENT_Player.AddPerk(Perk) not found.");
                    return;
                }

                // The last run's perks are released before this run's are made.
                foreach (UnityEngine.Object old in PerkKeepAlive)
                {
                    UnityEngine.Object.Destroy(old);
                }
                // Cleared after destroying, so the list holds only this run's perks once the loop
                // ends.
                PerkKeepAlive.Clear();
                int added = 0;
                for (int i = 0; i < BindingDefs.All.Length; i++)
                {
                    BindingDef def = BindingDefs.All[i];
                    if (!BindingState.IsActive(def.Id))
                    {
                        continue;
                    }
                    // One ScriptableObject per active binding; a null instance is skipped without
                    // counting.
                    UnityEngine.Object perk = ScriptableObject.CreateInstance(perkType);
                    if (perk == null)
                    {
                        continue;
                    }
                    // SetPerkField ignores a missing field or a value of the wrong type, so a
                    // renamed game field just keeps its default.
                    SetPerkField(perk, "title", def.Title);
                    SetPerkField(perk, "id", def.Id);
                    SetPerkField(perk, "description", FormatInfo(def.Info));
                    SetPerkField(perk, "flavorText", def.Flavor);
                    // 9 goes through SetPerkType and Enum.ToObject, so it is written even if no
                    // named perkType member has that value.
                    SetPerkType(perk, 9);
                    if (def.Id == "evrovia_balanced_diet")
                    {
                        AttachHungerMeter(perk);
                    }
                    Sprite perkIcon;
                    // An icon is set only when the table has a non-null sprite for the id;
                    // otherwise the perk keeps its default icon.
                    if (BrisaVioPlugin.IconSprites.TryGetValue(def.Id, out perkIcon) && perkIcon != null)
                    {
                        SetPerkField(perk, "icon", perkIcon);
                    }
                    // Keep the perk from being unloaded as an unused asset.
                    perk.hideFlags = HideFlags.DontUnloadUnusedAsset;
                    // If Invoke throws, the exception arrives wrapped in
                    // TargetInvocationException, so the catch logs only the generic wrapper
                    // message. This perk is then not added to PerkKeepAlive, and the loop stops
                    // for the remaining bindings.
                    addPerk.Invoke(player, BuildPerkArgs(addPerk, perk));
                    PerkKeepAlive.Add(perk);
                    added++;
                }
                WKLog.Info("Run UI: added " + added + " binding perk(s).");
            }
            catch (Exception e)
            {
                WKLog.Warn("Run UI: adding binding perks failed: " + e.Message);
            }
        }

        // Balanced Diet's perk UI: a PerkModule_HungerMeter is added to
        // the perk's modules list, copied from a vanilla perk's hunger
        // module when one exists, so it shows like a vanilla hunger perk.
        private static void AttachHungerMeter(UnityEngine.Object perk)
        {
            try
            {
                // Without this module type no hunger meter is attached, but the perk itself is
                // still added by the caller.
                Type moduleType = AccessTools.TypeByName("PerkModule_HungerMeter");
                if (moduleType == null)
                {
                    WKLog.Warn("Balanced Diet: PerkModule_HungerMeter not found.");
                    return;
                }
                // The template is the first module with exactly this runtime type found on any
                // vanilla perk.
                object template = FindVanillaHungerModule(moduleType);
                // Activator.CreateInstance needs a public parameterless constructor; if there is
                // none it throws and the catch below logs it.
                object module = Activator.CreateInstance(moduleType);
                if (template != null)
                {
                    // A field-by-field copy: reference fields end up pointing at the same objects
                    // the vanilla module uses.
                    CopyFields(template, module);
                }
                else
                {
                    WKLog.Warn("Balanced Diet: no vanilla hunger module to copy; using defaults.");
                }
                // The module's name field is set only if it exists and accepts a string.
                SetPerkField(module, "name", "evrovia_hunger_meter");
                // Only the exact (perk type, bool) signature is looked up, and Initialize is
                // called with false. If it is not found, the module is added uninitialised.
                MethodInfo init = moduleType.GetMethod("Initialize",
                    new[] { perk.GetType(), typeof(bool) });
                if (init != null)
                {
                    init.Invoke(module, new object[] { perk, false });
                }
                // Initialize runs before the module joins the list, so it is in the list only once
                // that call has finished.
                FieldInfo mods = perk.GetType().GetField("modules",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                System.Collections.IList list = mods == null ? null
                    : mods.GetValue(perk) as System.Collections.IList;
                if (list == null)
                {
                    WKLog.Warn("Balanced Diet: Perk.modules missing.");
                    return;
                }
                list.Add(module);
                WKLog.Info("Balanced Diet: hunger meter module attached (template=" + (template != null) + ").");
            }
            catch (Exception e)
            {
                WKLog.Warn("Balanced Diet attach failed: " + e.Message);
            }
        }

        /// <summary>
        /// Scans the perks in list order and returns the first matching module, or null if there is
        /// none.
        /// </summary>
        private static object FindVanillaHungerModule(Type moduleType)
        {
            System.Collections.IList perks = VanillaAssets.Perks();
            if (perks == null)
            {
                return null;
            }
            FieldInfo modules = null;
            for (int i = 0; i < perks.Count; i++)
            {
                object p = perks[i];
                if (p == null)
                {
                    continue;
                }
                if (modules == null)
                {
                    // The modules FieldInfo comes from the first non-null perk and is reused for
                    // every later perk.
                    modules = p.GetType().GetField("modules",
                        BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                }
                System.Collections.IList list = modules == null ? null : modules.GetValue(p) as System.Collections.IList;
                if (list == null)
                {
                    continue;
                }
                for (int j = 0; j < list.Count; j++)
                {
                    object m = list[j];
                    // Exact type equality, so a subclass of the module type does not match.
                    if (m != null && m.GetType() == moduleType)
                    {
                        return m;
                    }
                }
            }
            return null;
        }

        private static void CopyFields(object source, object target)
        {
            // Fields come from the source's runtime type. Private fields declared on its base
            // classes are not returned by GetFields with these flags, so they are not copied.
            FieldInfo[] fields = source.GetType().GetFields(
                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            for (int i = 0; i < fields.Length; i++)
            {
                try
                {
                    // Any field whose read or write throws is skipped silently, and the copy
                    // continues with the next one.
                    fields[i].SetValue(target, fields[i].GetValue(source));
                }
                catch
                {
                }
            }
        }

        private static MethodInfo FindAddPerk(Type perkType)
        {
            // Public and non-public instance methods are searched, so an AddPerk of any visibility
            // is found.
            MethodInfo[] all = typeof(ENT_Player).GetMethods(
                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            for (int i = 0; i < all.Length; i++)
            {
                if (all[i].Name != "AddPerk")
                {
                    continue;
                }
                ParameterInfo[] ps = all[i].GetParameters();
                // The first parameter must accept a Perk, either Perk or one of its base types.
                // GetMethods returns methods in no fixed order, so with several matching overloads
                // any one of them may be chosen.
                if (ps.Length > 0 && ps[0].ParameterType.IsAssignableFrom(perkType))
                {
                    return all[i];
                }
            }
            return null;
        }

        // Positional argument filler: hands the perk where it fits,
        // one for ints, true for flags, default for other value
        // types, null for other reference params.
        private static object[] BuildPerkArgs(MethodInfo addPerk, object perk)
        {
            ParameterInfo[] ps = addPerk.GetParameters();
            object[] args = new object[ps.Length];
            for (int i = 0; i < ps.Length; i++)
            {
                Type pt = ps[i].ParameterType;
                // The perk goes into every parameter able to hold it, object-typed ones included.
                // For a signature (Perk, int, bool) the arguments come out as [perk, 1, true].
                if (pt.IsInstanceOfType(perk))
                {
                    args[i] = perk;
                }
                else if (pt == typeof(int))
                {
                    args[i] = 1;
                }
                else if (pt == typeof(bool))
                {
                    args[i] = true;
                }
                else if (pt.IsValueType)
                {
                    args[i] = Activator.CreateInstance(pt);
                }
                else
                {
                    args[i] = null;
                }
            }
            return args;
        }

        // Vanilla-style info: a leading + or - becomes (+) or (-), and
        // such a line gets a full stop if it lacks punctuation.
        private static string FormatInfo(string info)
        {
            // Null or empty input is returned as is.
            if (string.IsNullOrEmpty(info))
            {
                return info;
            }
            // Carriage returns are dropped first, so CRLF text splits the same way as LF text and
            // is joined back with LF only.
            string[] lines = info.Replace("\r", "").Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                string raw = lines[i].TrimEnd();
                if (raw.Length == 0)
                {
                    // A blank or whitespace-only line keeps its original content, since the
                    // trimmed copy is not written back.
                    continue;
                }
                string trimmed = raw.TrimStart();
                bool negative = trimmed.StartsWith("-");
                bool positive = trimmed.StartsWith("+");
                if (!negative && !positive)
                {
                    // Lines without a sign lose only their trailing whitespace.
                    lines[i] = raw;
                    continue;
                }
                if (!EndsWithPunctuation(raw))
                {
                    raw = raw + ".";
                }
                // IndexOf finds the leading sign, because only whitespace can come before it. For
                // example, "  - Less stamina" becomes "  (-) Less stamina." and "-50% grip"
                // becomes "(-)50% grip.".
                int sign = raw.IndexOf(negative ? '-' : '+');
                string marker = negative ? "(-)" : "(+)";
                lines[i] = raw.Substring(0, sign) + marker + raw.Substring(sign + 1);
            }
            return string.Join("\n", lines);
        }

        /// <summary>
        /// Empty input counts as punctuated; FormatInfo never passes it one, because blank lines
        /// are skipped.
        /// </summary>
        private static bool EndsWithPunctuation(string line)
        {
            if (line.Length == 0)
            {
                return true;
            }
            char last = line[line.Length - 1];
            // Only these five characters count as punctuation, so a line ending in a comma or
            // quote still gets a full stop.
            return last == '.' || last == '!' || last == '?' || last == ')' || last == ':';
        }

        private static void SetPerkType(object perk, int value)
        {
            try
            {
                FieldInfo fi = perk.GetType().GetField("perkType",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                if (fi != null && fi.FieldType.IsEnum)
                {
                    // Enum.ToObject converts the int to the field's own enum type, and any failure
                    // is swallowed.
                    fi.SetValue(perk, Enum.ToObject(fi.FieldType, value));
                }
            }
            catch
            {
            }
        }

        private static void SetPerkField(object target, string name, object value)
        {
            try
            {
                FieldInfo fi = target.GetType().GetField(name,
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                // A null value is never written. IsInstanceOfType checks that the value is
                // assignable, so, for example, a string aimed at a Sprite field is skipped. This
                // helper is also used on perk modules, not only on perks.
                if (fi != null && value != null && fi.FieldType.IsInstanceOfType(value))
                {
                    fi.SetValue(target, value);
                }
            }
            catch
            {
            }
        }

        // The binding perks created for the run UI, kept referenced until the next run's replace them.
        private static readonly List<UnityEngine.Object> PerkKeepAlive = new List<UnityEngine.Object>();

        // Puts the icon sprite back on any runtime binding trinket whose
        // icon went missing, and logs how many were repaired.
        private static void ReattachIcons()
        {
            try
            {
                MethodInfo getRuntime = null;
                // Only public static methods are searched, and getRuntime takes the first
                // GetRuntimeTrinket(string) found.
                MethodInfo[] trAll = typeof(TrinketRegistry).GetMethods(BindingFlags.Public | BindingFlags.Static);
                for (int i = 0; i < trAll.Length; i++)
                {
                    if (trAll[i].Name != "GetRuntimeTrinket")
                    {
                        continue;
                    }
                    ParameterInfo[] ps = trAll[i].GetParameters();
                    if (ps.Length == 1 && ps[0].ParameterType == typeof(string))
                    {
                        getRuntime = trAll[i];
                        break;
                    }
                }
                // With no such method the check ends silently, without a log line.
                if (getRuntime == null)
                {
                    return;
                }
                int repaired = 0;
                int nulls = 0;
                int missing = 0;
                for (int i = 0; i < BindingDefs.All.Length; i++)
                {
                    BindingDef def = BindingDefs.All[i];
                    // Each binding id is looked up; a null result counts as missingTrinket.
                    object tr = getRuntime.Invoke(null, new object[] { def.Id });
                    if (tr == null)
                    {
                        missing++;
                        continue;
                    }
                    FieldInfo fi = tr.GetType().GetField("icon",
                        BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                    if (fi == null)
                    {
                        continue;
                    }
                    // The comparison is done on object, so only a true null counts; a destroyed
                    // Sprite still referenced in the field is left as is.
                    if (fi.GetValue(tr) == null)
                    {
                        // nulls counts every missing icon, including ones with no sprite in the
                        // table, so nulls minus replaced is how many remain without an icon.
                        nulls++;
                        Sprite sprite;
                        if (BrisaVioPlugin.IconSprites.TryGetValue(def.Id, out sprite))
                        {
                            fi.SetValue(tr, sprite);
                            repaired++;
                        }
                    }
                }
                WKLog.Info("Run icon check: null=" + nulls + ", replaced=" + repaired + ", missingTrinket=" + missing);
            }
            catch (Exception e)
            {
                WKLog.Warn("ReattachIcons failed: " + e.Message);
            }
        }
    }
}
