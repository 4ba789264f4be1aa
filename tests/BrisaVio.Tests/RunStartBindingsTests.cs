/*
 * Tests check that picking a run-start binding applies its effects when the run starts, using the
 * helpers that `RunFixture` supplies. `Start` begins a run with the given binding ids.
 * `FrameDriver` steps frames, presses keys and reads the drawn text. `Logged` and `Log` check the
 * messages a run writes. Each test drives the game the way a player would and then checks buffs,
 * pause state, spawned objects and log lines. Tests that loop over two runs call `Host.EndRun`
 * between them, so an effect has to come back in a fresh run and not only in the first.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace BrisaVio.Tests
{
    public class RunStartBindingsTests : RunFixture
    {
        /// <summary>
        /// Reads one buff amount out of one named buff container; `Single` makes the test fail if
        /// the container or the buff is missing or appears twice.
        /// </summary>
        static float Amount(ENT_Player player, string container, string buff)
        {
            return player.curBuffs.containers.Single(c => c.id == container).buffs.Single(b => b.id == buff).amount;
        }

        /// <summary>
        /// Returns only top-level scene objects whose names start with the prefix, so a spawned
        /// prefab is counted once even when its children share the name.
        /// </summary>
        static GameObject[] Roots(string prefix)
        {
            return Object.FindObjectsOfType<Transform>().Where(t => t.parent == null && t.name.StartsWith(prefix))
                .Select(t => t.gameObject).ToArray();
        }

        /// <summary>
        /// Clones the prefab's item data, so a test never changes the shared prefab asset.
        /// </summary>
        static Item NewItem(string prefab)
        {
            return CL_AssetManager.GetItemObjectPrefab(prefab).itemData.GetClone(null, false);
        }

        // Puts the item in the left hand and uses it with the mouse button, as the player does.
        static void UseInLeftHand(string prefab)
        {
            ENT_Player.GetInventory().AddItemToHand(NewItem(prefab), 0);
            FrameDriver.PressKey(KeyCode.Mouse0);
            FrameDriver.Frame();
        }

        /// <summary>
        /// Clears the death flag and refills health, so one run can check several scripted deaths
        /// one after another.
        /// </summary>
        static void Revive(ENT_Player player)
        {
            player.dead = false;
            player.health = player.maxHealth;
        }

        /// <summary>
        /// Takes the last perk with the id, so a perk added during the test wins over an earlier
        /// one with the same id.
        /// </summary>
        static PerkModule_HungerMeter Meter(ENT_Player player, string perkId)
        {
            return player.perks.Last(p => p.id == perkId).modules.OfType<PerkModule_HungerMeter>().Single();
        }

        [Fact]
        public void OldBonesBuffsThePlayerAndReadsTheFirstBack()
        {
            ENT_Player player = Start("evrovia_old_bones");
            Assert.Equal(-0.25f, Amount(player, "evrovia_old_bones", "addGroundedSpeed"));
            Assert.Equal(-0.15f, Amount(player, "evrovia_old_bones", "addJump"));
            Assert.Equal(0.10f, Amount(player, "evrovia_old_bones", "addClimb"));
            // The log line shows that the value is read back through `GetBuff` and not only stored
            // in the container.
            Assert.True(Logged("Buff verify: evrovia_old_bones -> GetBuff(addGroundedSpeed) = -0.25."));
        }

        [Fact]
        public void TimefliesSlowsTimeBySixth()
        {
            ENT_Player player = Start("evrovia_timeflies");
            // Five-digit precision is needed because -1/6 has no exact float form.
            Assert.Equal(-1f / 6f, player.curBuffs.GetBuff("slowTime"), 5);
        }

        [Fact]
        public void FragileHitsHarderAndAHotzoneLevelKillsInEveryRun()
        {
            // Two runs prove that the hot zone death comes back after `EndRun` and is not spent by
            // the first run; the final count expects exactly one log line per run.
            for (int run = 0; run < 2; run++)
            {
                ENT_Player player = Start("evrovia_fragile");
                player.Damage(10f);
                // If the run starts at 100 health, as the plain run in RunTimersTests asserts, the
                // 10-point hit landed as 16.
                Assert.Equal(84f, player.health, 3);
                WorldLoader.instance.LoadLevel("Level_Hotzone_Furnace");
                Assert.True(player.dead);
                Host.EndRun();
            }
            Assert.Equal(2, Log.Count(l => l.Contains("Fragile: scripted death triggered (level hotzone_furnace).")));
        }

        [Fact]
        public void FragileKillsInTheHeaterInHotzoneExitAndByTheMotherOnly()
        {
            ENT_Player player = Start("evrovia_fragile");
            WorldLoader.instance.LoadLevel("Level_Hotzone_Furnace");
            // The furnace level kills on load, so the player is revived before each of the zones
            // is checked in turn.
            Revive(player);
            // A locker-named event zone placed on the player must not kill, which shows that only
            // the listed zones are lethal.
            new GameObject("Zone_Locker").AddComponent<UT_EventZone>().transform.position = player.transform.position;
            FrameDriver.Run(0.2f);
            Assert.False(player.dead);
            player.Teleport(new Vector3(0f, 0f, 8f));
            FrameDriver.Frame();
            Assert.True(player.dead);
            Assert.True(Logged("Fragile: scripted death triggered (hot zone)."));
            Revive(player);
            player.Teleport(new Vector3(0f, 0f, 20f));
            FrameDriver.Frame();
            Assert.True(player.dead);
            Assert.True(Logged("Fragile: scripted death triggered (zone HotZone_Exit)."));
            Revive(player);
            Spawn("Denizen_Matriarch", new Vector3(0f, 0f, 21f));
            FrameDriver.Run(0.1f);
            // Each revive comes before the next trigger, so every log line comes from a new death.
            Assert.True(Logged("Fragile: scripted death triggered (mother)."));
        }

        [Fact]
        public void WithoutFragileHotzoneHeaterAndExitDoNotKill()
        {
            ENT_Player player = Start("evrovia_timeflies");
            WorldLoader.instance.LoadLevel("Level_Hotzone_Furnace");
            player.Teleport(new Vector3(0f, 0f, 8f));
            FrameDriver.Frame();
            player.Teleport(new Vector3(0f, 0f, 20f));
            FrameDriver.Frame();
            Assert.False(player.dead);
            // Matches any scripted-death log line, so no Fragile path may fire at all.
            Assert.False(Logged("scripted death"));
        }

        [Fact]
        public void OneHandPausesAsksAndKeepsTheLeftHandOnKey1()
        {
            ENT_Player player = Start("evrovia_one_hand");
            Assert.Equal(0.30f, Amount(player, "evrovia_one_hand", "addStamina"));
            Assert.Equal(0.20f, Amount(player, "evrovia_one_hand", "addClimb"));
            Inventory inventory = ENT_Player.GetInventory();
            Item rebar = NewItem("Item_Rebar");
            // Putting an item in hand 1 should open the hand choice. Once the left hand is kept,
            // that item must move to the bag and not be lost.
            inventory.AddItemToHand(rebar, 1);
            FrameDriver.Frame();
            // Both the game's own pause flag and `PauseState` must agree. The pause menu stays
            // hidden, so the prompt is the only thing shown.
            Assert.True(CL_GameManager.gMan.isPaused && PauseState.IsPaused);
            Assert.Equal(0f, Time.timeScale);
            Assert.False(CL_GameManager.gMan.pauseMenu.activeSelf);
            Assert.Contains("Only one hand remains.", FrameDriver.Drawn);
            Assert.True(Logged("One Hand: paused for the hand choice (keys 1/3 or click)."));
            FrameDriver.PressKey(KeyCode.Alpha1);
            FrameDriver.Frame();
            Assert.False(CL_GameManager.gMan.isPaused || PauseState.IsPaused);
            Assert.Equal(1f, Time.timeScale);
            Assert.True(player.hands[0].enabled);
            Assert.False(player.hands[1].enabled || player.hands[1].gameObject.activeSelf);
            Assert.Null(player.hands[1].currentItem);
            Assert.Contains(rebar, inventory.bagItems);
            // One pouch is left after the choice.
            Assert.Single(inventory.pouches);
            FrameDriver.Frame();
            // Takes one more frame so the prompt, drawn during the choice frame, is shown to be
            // gone afterwards.
            Assert.DoesNotContain("Only one hand remains.", FrameDriver.Drawn);
        }

        [Fact]
        public void OneHandRightButtonKeepsTheRightHand()
        {
            ENT_Player player = Start("evrovia_one_hand");
            // Clicks the drawn button by its full label text, spaces included.
            FrameDriver.Click("3  Keep RIGHT hand");
            FrameDriver.Frame();
            Assert.False(PauseState.IsPaused);
            Assert.False(player.hands[0].enabled);
            Assert.True(player.hands[1].enabled);
        }

        [Fact]
        public void OneHandHoldsThePauseThenKeepsTheLeftHandAfterAMinute()
        {
            ENT_Player player = Start("evrovia_one_hand");
            // Escape during the choice briefly restores time (timeScale 1), but within 0.6 s the
            // choice has paused the game again.
            FrameDriver.PressKey(KeyCode.Escape);
            FrameDriver.Frame();
            Assert.Equal(1f, Time.timeScale);
            FrameDriver.Run(0.6f);
            Assert.True(CL_GameManager.gMan.isPaused);
            // After 58.6 s the right hand is still enabled, so no choice has been made yet. After
            // 60.6 s the left hand is chosen by default.
            FrameDriver.Run(58f);
            Assert.True(player.hands[1].enabled);
            FrameDriver.Run(2f);
            Assert.False(CL_GameManager.gMan.isPaused);
            Assert.True(player.hands[0].enabled);
            Assert.False(player.hands[1].enabled);
        }

        [Fact]
        public void OneHandRunEndingDuringTheChoiceReleasesPauseAndCursor()
        {
            // Saves the cursor state before the run, because the choice shows the cursor and
            // ending the run has to put it back exactly.
            bool visible = Cursor.visible;
            CursorLockMode lockState = Cursor.lockState;
            Start("evrovia_one_hand");
            Assert.True(Cursor.visible);
            Host.EndRun();
            Assert.False(CL_GameManager.gMan.isPaused || PauseState.IsPaused);
            Assert.Equal(visible, Cursor.visible);
            Assert.Equal(lockState, Cursor.lockState);
        }

        [Fact]
        public void PauseStateFollowsTheGamesPauseAndMyopiaStopsFocusingWhilePaused()
        {
            // One Hand opens its pause at start, so the first 0.2 s of holding F happen while
            // paused and the blur stays at 0.55.
            ENT_Player player = Start("evrovia_myopia", "evrovia_one_hand");
            BaseCRTEffect crt = player.camTransform.GetComponent<BaseCRTEffect>();
            FrameDriver.HoldKey(KeyCode.F, true);
            FrameDriver.Run(0.2f);
            Assert.Equal(0.55f, crt.blurWeight);
            // Choosing a hand unpauses the game; with F still held, focusing brings the blur to 0.
            FrameDriver.PressKey(KeyCode.Alpha1);
            FrameDriver.Run(0.2f);
            Assert.Equal(0f, crt.blurWeight);
            // Pausing with Escape brings the blur back to 0.55 even though F is still held;
            // unpausing lets it return to 0.
            FrameDriver.PressKey(KeyCode.Escape);
            FrameDriver.Run(0.2f);
            Assert.True(PauseState.IsPaused);
            Assert.Equal(0.55f, crt.blurWeight);
            FrameDriver.PressKey(KeyCode.Escape);
            FrameDriver.Run(0.2f);
            Assert.False(PauseState.IsPaused);
            Assert.Equal(0f, crt.blurWeight);
        }

        [Fact]
        public void TakeFiveGrantsFiveDistinctVanillaBindingsInEveryRun()
        {
            List<Trinket> trinkets = CL_AssetManager.GetFullCombinedAssetDatabase().trinketAssets;
            for (int run = 0; run < 2; run++)
            {
                // Different fixed seeds per run make the random pick repeatable while testing two
                // different draws.
                UnityEngine.Random.InitState(50 + run);
                ENT_Player player = Start("evrovia_take_five");
                Inventory inventory = ENT_Player.GetInventory();
                string line = Log.Last(l => l.Contains("Take Five: borrowed "));
                // Reads the titles after "borrowed " (9 characters). For example, "Take Five:
                // borrowed A, B, C, D, E." gives the titles A to E once the final period is
                // trimmed.
                string[] titles = line.Substring(line.IndexOf("borrowed ") + 9).TrimEnd('.').Split(", ");
                Assert.Equal(5, titles.Distinct().Count());
                // The test takes two as the pouch count before any borrowed binding adds its own.
                int pouches = 2;
                foreach (string title in titles)
                {
                    // Each title must match exactly one vanilla binding; its perks, items and
                    // pouches must all have been granted.
                    Trinket trinket = trinkets.Single(t => t.isBinding && t.title == title);
                    foreach (Perk perk in trinket.perksToGrant) Assert.Contains(player.perks, p => p.id == perk.id);
                    foreach (Item_Object item in trinket.itemsToGrant)
                        Assert.Contains(inventory.bagItems, i => i.prefabName == item.itemData.prefabName);
                    pouches += trinket.pouchesToGrant;
                }
                Assert.Equal(pouches, inventory.pouches.Count);
                Host.EndRun();
            }
        }

        [Fact]
        public void CloseBehindSpawnsThreeRemainsNearThePlayer()
        {
            // A fixed seed makes the spawn positions repeatable; every remains object must lie
            // within 5 m of the player.
            UnityEngine.Random.InitState(7);
            ENT_Player player = Start("evrovia_close_behind");
            GameObject[] remains = Roots("Denizen_Remains");
            Assert.Equal(3, remains.Length);
            foreach (GameObject r in remains)
                Assert.True(Vector3.Distance(r.transform.position, player.transform.position) <= 5f);
        }

        [Fact]
        public void EuclidSpaceShufflesRegionsButKeepsBreakAndAbyssInPlace()
        {
            // Region assets are shared objects that outlive the run, so their order settings are
            // saved here and put back in `finally` even if an assert fails.
            M_Region[] all = Resources.FindObjectsOfTypeAll<M_Region>();
            RegionOrder[] before = all.Select(r => r.regionOrder).ToArray();
            try
            {
                UnityEngine.Random.InitState(3);
                Start("evrovia_euclid_space");
                Assert.All(all, r => Assert.Equal(RegionOrder.shuffle, r.regionOrder));
                List<M_Region> world = WorldLoader.instance.worldRegions;
                List<M_Region> regions = WorldLoader.instance.regions;
                // The regions at positions 1 and 4 stay where they were while the list as a whole
                // changes order.
                Assert.Same(world[1], regions[1]);
                Assert.Same(world[4], regions[4]);
                Assert.NotEqual(world, regions);
                // Sorting both lists by name shows that the shuffle kept the same set of regions.
                Assert.Equal(world.OrderBy(r => r.name), regions.OrderBy(r => r.name));
            }
            finally
            {
                for (int i = 0; i < all.Length; i++) all[i].regionOrder = before[i];
            }
        }

        [Fact]
        public void FrostbiteFreezesBringsSnowTurnsFoodToMilkAndFeedsOnMilk()
        {
            ENT_Player player = Start("evrovia_frostbite");
            Assert.Equal(0.35f, Amount(player, "evrovia_frostbite", "freezing"));
            // Frostbite adds a second, weather container on top of its own freezing buff.
            Assert.Equal(0.15f, Amount(player, "evrovia_frostbite_weather", "freezing"));
            Assert.Equal(-0.05f, Amount(player, "evrovia_frostbite_weather", "addSpeed"));
            Transform snow = player.transform.Find("Weather_Snow(Clone)");
            // The snow effect is a child of the player, 3 m above it, so it follows the player.
            Assert.Equal(player.transform.position + Vector3.up * 3f, snow.position);
            Spawn("Item_Food_Bar", new Vector3(1f, 0f, 1f));
            FrameDriver.Frame();
            // One frame is enough for a food bar to be replaced by milk at the same position.
            Assert.Empty(Roots("Item_Food_Bar"));
            Assert.Equal(new Vector3(1f, 0f, 1f), Roots("Item_Milk").Single().transform.position);
            player.AddPerk(CL_AssetManager.GetPerkAsset("hunger"));
            PerkModule_HungerMeter meter = Meter(player, "hunger");
            // The vanilla hunger meter's icon sprite is expected to read "Cookie" under Frostbite.
            Assert.Equal("Cookie", meter.hungerMeterObject.sprite.name);
            meter.hunger = 0f;
            UseInLeftHand("Item_Milk");
            Assert.Equal(1f, meter.hunger);
            Host.EndRun();
            // Ending the run must remove the snow object from the scene.
            Assert.DoesNotContain(Object.FindObjectsOfType<Transform>(), t => t.name.StartsWith("Weather_Snow"));
        }

        [Fact]
        public void WithoutFrostbiteFoodStaysAndMilkDoesNotFeed()
        {
            ENT_Player player = Start("evrovia_timeflies");
            Spawn("Item_Food_Bar", Vector3.zero);
            FrameDriver.Frame();
            // Without Frostbite the food bar is still there after the frame, and milk leaves
            // hunger at 0.
            Assert.Single(Roots("Item_Food_Bar"));
            player.AddPerk(CL_AssetManager.GetPerkAsset("hunger"));
            PerkModule_HungerMeter meter = Meter(player, "hunger");
            meter.hunger = 0f;
            UseInLeftHand("Item_Milk");
            Assert.Equal(0f, meter.hunger);
        }

        [Fact]
        public void BalancedDietsOwnHungerMeterTakesOnlyFoodBarMilkAndFruit()
        {
            ENT_Player player = Start("evrovia_balanced_diet");
            // The meter is looked up under the Balanced Diet perk id, not under "hunger", so it is
            // the binding's own meter.
            PerkModule_HungerMeter meter = Meter(player, "evrovia_balanced_diet");
            Assert.Equal("evrovia_hunger_meter", meter.name);
            // Only items whose consume buff id is in this list refill the meter; beans are refused
            // and logged, and fruit fills it from 0 to 1.
            Assert.Equal(new[] { "Food_Bar", "Food_Fruit" }, meter.consumeBuffIDs);
            meter.hunger = 0f;
            UseInLeftHand("Item_Beans");
            Assert.Equal(0f, meter.hunger);
            Assert.True(Logged("Balanced Diet: refused hunger restore from 'Beans'."));
            UseInLeftHand("Item_Food_Fruit");
            Assert.Equal(1f, meter.hunger);
        }

        [Fact]
        public void BadSupplyScalesOneUseOfABuffItemAndPutsItsValuesBack()
        {
            ENT_Player player = Start("evrovia_bad_supply");
            player.health = 50f;
            UseInLeftHand("Item_Injector");
            // The log line prints the factors as four characters after "effect x" (8 characters)
            // and "duration x" (10 characters). For example, "effect x1.20" parses to 1.20.
            string line = Log.Last(l => l.Contains("Bad Supply: effect x"));
            float factor = float.Parse(line.Substring(line.IndexOf("effect x") + 8, 4));
            float time = float.Parse(line.Substring(line.IndexOf("duration x") + 10, 4));
            // The heal of 25 and the buff of 0.5 over 30 s are scaled by the logged factors. The
            // tolerances allow for the factors being rounded to two decimals.
            Assert.Equal(50f + 25f * factor, player.health, 0.13f);
            BuffContainer got = player.curBuffs.containers.Single(c => c.id == "injector");
            Assert.Equal(0.5f * factor, got.buffs[0].amount, 0.003f);
            Assert.Equal(30f * time, got.buffTime, 0.16f);
            // Afterwards the held injector's own values must be back to 25, 0.5 and 30, so the
            // scaling lasts for one use only.
            HandItem_Buff injector = (HandItem_Buff)player.hands[0].handItem;
            Assert.Equal(25f, injector.healAmount);
            Assert.Equal(0.5f, injector.buff.buffs[0].amount);
            Assert.Equal(30f, injector.buff.buffTime);
        }
    }
}
