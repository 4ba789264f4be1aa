/*
 * Tests the world-changing bindings. Each test starts a run with one binding, then spawns, breaks
 * or edits scene objects and drives frames through FrameDriver. It then checks roaches, props,
 * buttons, handholds, perks and item looks. Random seeds are set right before each chance-based
 * step so outcomes are fixed. FrameDriver.Run with a step length controls the timed sweeps. The
 * last test repeats the triggers with an unrelated binding to show the world stays unchanged.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace BrisaVio.Tests
{
    public class WorldBindingsTests : RunFixture
    {
        // First Random.value of seed 35 is 0.011 (second 0.087), of seed 16 it is 0.085.
        const int Lucky = 35, Unlucky = 16;
        /// <summary>
        /// The perk ids that Mutated Genes is expected to roll from; the tests find the rolled perk
        /// by membership in this list.
        /// </summary>
        static readonly string[] VanillaPerks = { "hunger", "climber", "sprinter", "iron_grip" };
        /// <summary>
        /// Delusions is expected to swap looks only among members of the same group. Item_Hammer
        /// belongs to no group and keeps its own sprite.
        /// </summary>
        static readonly string[][] ItemGroups = {
            new[] { "Item_Flashlight", "Item_EntityScanner" }, new[] { "Item_Beans", "Item_Milk" },
            new[] { "Item_Rebar", "Item_Rebar_Explosive", "Item_Artifact_Rebar_Return" },
            new[] { "Item_Injector", "Item_Food_Bar", "Item_Food_Fruit" } };

        /// <summary>
        /// Matches the exact GameObject name and takes the first match; First throws when there is
        /// none, which fails the test.
        /// </summary>
        static T Named<T>(string name) where T : Component { return Object.FindObjectsOfType<T>().First(c => c.name == name); }

        /// <summary>
        /// Counts denizens whose name starts with Entity_Jack, so spawned clones are included.
        /// </summary>
        static int Jacks() { return Object.FindObjectsOfType<DEN_BasicDenizen>().Count(d => d.name.StartsWith("Entity_Jack")); }

        /// <summary>
        /// Reads the item data held on the asset manager's prefab, which is where the Delusions
        /// test expects swapped and restored sprites.
        /// </summary>
        static Item Data(string prefab) { return CL_AssetManager.GetItemObjectPrefab(prefab).itemData; }

        [Fact]
        public void GoldRushRemovesPreciousRoachesOnly()
        {
            Start("evrovia_gold_rush");
            GameObject gold = Spawn("Denizen_Roach_Gold", new Vector3(0f, 0f, 5f));
            GameObject plain = Spawn("Denizen_Roach", new Vector3(1f, 0f, 5f));
            // One frame is enough for the gold roach to be gone, compared through Unity's
            // destroyed-object equality, while the plain roach stays active.
            FrameDriver.Frame();
            Assert.True(gold == null);
            Assert.True(plain != null && plain.activeSelf);
            Assert.True(Logged("Gold Rush: removed Denizen_Roach_Gold(Clone)"));
        }

        [Fact]
        public void JackpotBringsJackFromCrateLikePropsOneTimeInTwenty()
        {
            Start("evrovia_jackpot");
            // Neither kill here may bring a Jack. The crate's roll is 0.085, above one in twenty
            // (0.05). The barrel gets the lucky roll but must still not count.
            Random.InitState(Unlucky);
            Named<CL_Prop>("Prop_Crate").Kill();
            Random.InitState(Lucky);
            Named<CL_Prop>("Prop_Barrel").Kill();
            FrameDriver.Frame();
            Assert.Equal(0, Jacks());
            WorldLoader.instance.LoadLevel("Level_Pipeworks_Shaft");
            CL_Prop box = Named<CL_Prop>("Prop_Box");
            Random.InitState(Lucky);
            box.Kill();
            DEN_BasicDenizen jack = Object.FindObjectsOfType<DEN_BasicDenizen>().Single(d => d.name.StartsWith("Entity_Jack"));
            // The Jack must appear exactly half a unit above the broken box, and it must be the
            // only one.
            Assert.Equal(box.transform.position + Vector3.up * 0.5f, jack.transform.position);
        }

        [Fact]
        public void WheelGivesEachButtonOneVisibleValveAndHidesTheButton()
        {
            Start("evrovia_wheel_of_fortunate");
            CL_Button button = Named<CL_Button>("Button_Lift");
            // 2.1 seconds passes the first two-second sweep.
            FrameDriver.Run(2.1f);
            // Exactly one evrovia_valve may exist anywhere under the button, inactive children
            // included, and it must be a direct child.
            Transform valve = button.GetComponentsInChildren<Transform>(true).Single(t => t.name == "evrovia_valve");
            Assert.Same(button.transform, valve.parent);
            Assert.True(valve.gameObject.activeInHierarchy);
            Assert.All(valve.GetComponentsInChildren<Renderer>(true), r => Assert.True(r.enabled));
            // Only the button's own model renderer is turned off; every renderer under the valve
            // stays enabled.
            Assert.False(button.transform.Find("Button_Model").GetComponent<Renderer>().enabled);
        }

        [Fact]
        public void WheelSweepsEveryTwoSecondsForTheFirstMinuteOnly()
        {
            Start("evrovia_wheel_of_fortunate");
            GameObject early = Button("Button_Early");
            FrameDriver.Run(2.1f);
            Assert.NotNull(early.transform.Find("evrovia_valve"));
            Assert.False(early.GetComponent<Renderer>().enabled);
            // Button_Late appears at about 60.6 seconds (2.1 + 58.5). After 4 more seconds in
            // half-second steps it must still have no valve and keep its renderer, because
            // sweeping stops after the first minute.
            FrameDriver.Run(58.5f, 0.5f);
            GameObject late = Button("Button_Late");
            FrameDriver.Run(4f, 0.5f);
            Assert.Null(late.transform.Find("evrovia_valve"));
            Assert.True(late.GetComponent<Renderer>().enabled);
        }

        /// <summary>
        /// Builds a bare button whose own MeshRenderer is the one the wheel is expected to hide.
        /// </summary>
        static GameObject Button(string name)
        {
            GameObject go = new GameObject(name);
            go.AddComponent<CL_Button>();
            go.AddComponent<MeshRenderer>();
            return go;
        }

        [Fact]
        public void UnstableTurnsHandholdsIntoTheBreakableKind()
        {
            Start("evrovia_unstable");
            // Every converted handhold must use this exact shared breakable material instance.
            Material yellow = FXManager.GetSharedHandholdMaterial(null, CL_Handhold.HandholdColorType.breakable);
            CL_Handhold[] holds = Object.FindObjectsOfType<CL_Handhold>();
            Assert.Equal(2, holds.Length);
            foreach (CL_Handhold h in holds)
            {
                Assert.Equal(CL_Handhold.HandholdColorType.breakable, h.handholdColorType);
                Assert.False(h.secure);
                // Converted handholds must get drag 1.4, strain 1.4 and velocity 1.2, become not
                // secure, and have a six-second breakable hold limit.
                Assert.Equal(new[] { 1.4f, 1.4f, 1.2f }, new[] { h.dragMult, h.strainRate, h.velocityMult });
                Assert.Same(yellow, h.handholdRenderer.sharedMaterial);
                Assert.Equal(6f, h.GetComponent<CL_Handhold_Breakable>().maxHoldTime);
            }
        }

        [Fact]
        public void UnstableLeavesAnExistingBreakableItsOwnSettings()
        {
            Start("evrovia_unstable");
            GameObject go = new GameObject("Handhold_Own");
            // The breakable is added with 9 seconds before the handhold exists. After a frame
            // there must still be only one, still at 9, while the handhold still loses secure.
            go.AddComponent<CL_Handhold_Breakable>().maxHoldTime = 9f;
            go.AddComponent<CL_Handhold>();
            FrameDriver.Frame();
            Assert.Equal(9f, go.GetComponents<CL_Handhold_Breakable>().Single().maxHoldTime);
            Assert.False(go.GetComponent<CL_Handhold>().secure);
        }

        [Fact]
        public void NerotmesisMakesHandholdsIcyAndSlipsTheHangingPlayer()
        {
            ENT_Player player = Start("evrovia_nerotmesis");
            CL_Handhold hold = Named<CL_Handhold>("Handhold_A");
            // Icy handholds get a 3.5-second hold limit and a light blue colour.
            Assert.Equal(3.5f, hold.GetComponent<CL_Handhold_Icy>().maxHoldTime);
            Assert.Equal(new Color(0.45f, 0.75f, 1f), hold.handholdRenderer.sharedMaterial.color);
            Hang(player, hold, new Vector3(0f, -2f, 0f));
            // The seed is set only after 2.9 seconds, so the slip is expected within the following
            // 0.2 seconds on the lucky roll.
            FrameDriver.Run(2.9f);
            Random.InitState(Lucky);
            FrameDriver.Run(0.2f);
            Assert.False(player.hands[0].holding);
            Assert.True(Logged("Nerotmesis: slipped off a handhold."));
            // After the slip and a landing, the handhold's renderer must go off within 0.3 seconds
            // and come back within 3 more.
            player.grounded = true;
            FrameDriver.Run(0.3f);
            Assert.False(hold.handholdRenderer.enabled);
            FrameDriver.Run(3f);
            Assert.True(hold.handholdRenderer.enabled);
        }

        [Fact]
        public void NerotmesisLeavesGroundedOrStillPlayersHanging()
        {
            ENT_Player player = Start("evrovia_nerotmesis");
            CL_Handhold hold = Named<CL_Handhold>("Handhold_A");
            Hang(player, hold, new Vector3(0f, -2f, 0f));
            // Each attempt gets the lucky seed and 3.1 seconds, first while grounded and then
            // airborne with zero velocity. Either condition alone must prevent a slip.
            player.grounded = true;
            Random.InitState(Lucky);
            FrameDriver.Run(3.1f);
            Hang(player, hold, Vector3.zero);
            Random.InitState(Lucky);
            FrameDriver.Run(3.1f);
            Assert.True(player.hands[0].holding);
            Assert.False(Logged("slipped"));
        }

        /// <summary>
        /// Places the player one unit behind the hold, airborne, with the given velocity and the
        /// first hand holding. Tests change grounded or velocity afterwards.
        /// </summary>
        static void Hang(ENT_Player player, CL_Handhold hold, Vector3 velocity)
        {
            player.transform.position = hold.transform.position + Vector3.back;
            player.grounded = false;
            player.vel = velocity;
            player.hands[0].holding = true;
        }

        [Fact]
        public void MutatedGenesSwapsTheGivenPerkEveryThirtySecondsAtAPerkGiver()
        {
            ENT_Player player = Start("evrovia_mutated_genes");
            WorldLoader.instance.LoadLevel("Level_Breakroom_Interlude");
            // Seed 3 fixes both rolls; the second perk differs from the first only under this
            // seed.
            Random.InitState(3);
            FrameDriver.Run(30.5f, 0.5f);
            // Single requires exactly one vanilla perk at a time, so a swap replaces the earlier
            // perk and does not add to it.
            string first = player.perks.Single(p => VanillaPerks.Contains(p.id)).id;
            FrameDriver.Run(30f, 0.5f);
            string second = player.perks.Single(p => VanillaPerks.Contains(p.id)).id;
            Assert.NotEqual(first, second);
            Assert.True(Logged("Mutated Genes: rolled vanilla perk " + second + "."));
            // The run's end takes the rolled perk back.
            Host.EndRun();
            Assert.DoesNotContain(player.perks, p => VanillaPerks.Contains(p.id));
        }

        [Fact]
        public void MutatedGenesWaitsOutsideABreakLevelAndWithoutAPerkGiver()
        {
            ENT_Player player = Start("evrovia_mutated_genes");
            // With no break level no perk is rolled by 30.5 seconds. In the break level with its
            // UT_PerkGiver destroyed, none is rolled 30 seconds later either.
            FrameDriver.Run(30.5f, 0.5f);
            Assert.DoesNotContain(player.perks, p => VanillaPerks.Contains(p.id));
            WorldLoader.instance.LoadLevel("Level_Breakroom_Interlude");
            Object.Destroy(Object.FindObjectOfType<UT_PerkGiver>().gameObject);
            FrameDriver.Run(30f, 0.5f);
            Assert.DoesNotContain(player.perks, p => VanillaPerks.Contains(p.id));
        }

        [Fact]
        public void DelusionsShufflesLooksWithinGroupsAndRestoresThemAtRunEnd()
        {
            // The seed is set before Start so the shuffle is fixed. Each grouped item must show
            // another member's sprite, and its asset name must match that sprite.
            Random.InitState(7);
            ENT_Player player = Start("evrovia_delusions");
            foreach (string[] group in ItemGroups)
                foreach (string name in group)
                {
                    Item data = Data(name);
                    Assert.Contains(data.normalSprite.name, group);
                    Assert.NotEqual(name, data.normalSprite.name);
                    Assert.Equal(data.normalSprite.name, data.itemAsset.name);
                }
            Assert.Equal("Item_Hammer", Data("Item_Hammer").normalSprite.name);
            GameObject gold = Spawn("Denizen_Roach_Gold", new Vector3(0f, 0f, 5f));
            GameObject lemon = Spawn("Denizen_Roach_Lemon", new Vector3(1f, 0f, 5f));
            Item_Object torch = Spawn("Item_Flashlight", new Vector3(0f, 0f, 2f)).GetComponent<Item_Object>();
            // After 4.1 seconds of frames, the two roaches have swapped meshes and the dropped
            // flashlight shows the scanner sprite.
            FrameDriver.Run(4.1f);
            Assert.Equal("Roach_Lemon_Mesh", gold.GetComponentInChildren<MeshFilter>().sharedMesh.name);
            Assert.Equal("Roach_Gold_Mesh", lemon.GetComponentInChildren<MeshFilter>().sharedMesh.name);
            Assert.Equal("Item_EntityScanner", torch.GetComponent<SpriteRenderer>().sprite.name);
            ENT_Player.GetInventory().AddItemToHand(torch.itemData, 0);
            FrameDriver.Frame();
            // Held in hand, the flashlight shows the scanner both as the hand sprite and as the
            // hand model clone.
            Assert.Equal("Item_EntityScanner", player.hands[0].handSprite.sprite.name);
            Assert.Equal("Item_Hands_EntityScanner(Clone)", player.hands[0].handItem.name);
            // An item whose data comes after its first frame is still randomized, by the Update retries.
            Item_Object late = new GameObject("Pickup").AddComponent<Item_Object>();
            late.gameObject.AddComponent<SpriteRenderer>().sprite = Data("Item_Hammer").normalSprite;
            FrameDriver.Frame();
            // The data is set only after the object's first frame, and the very next frame must
            // still swap its sprite.
            late.itemData = new Item { prefabName = "Item_Flashlight" };
            FrameDriver.Frame();
            Assert.Equal("Item_EntityScanner", late.GetComponent<SpriteRenderer>().sprite.name);
            Host.EndRun();
            foreach (string name in ItemGroups.SelectMany(g => g))
                Assert.Equal(new[] { name, name }, new[] { Data(name).normalSprite.name, Data(name).itemAsset.name });
            // A second run soon after the first gets its first scene pass right away, not at the last run's next one.
            FrameDriver.Run(2f);
            GameObject second = Spawn("Denizen_Roach_Gold", new Vector3(0f, 0f, 6f));
            Spawn("Denizen_Roach_Lemon", new Vector3(1f, 0f, 6f));
            Host.StartRun();
            FrameDriver.Frame();
            Assert.Equal("Roach_Lemon_Mesh", second.GetComponentInChildren<MeshFilter>().sharedMesh.name);
        }

        [Fact]
        public void SubregionGenerationForceSpawnAndEntryAreLogged()
        {
            // A run with no bindings must still log generation and entry for Silo_Entrance.
            Start();
            Assert.True(Logged("Subregion: generated levels for Silo_Entrance refs=1 groups=0."));
            Assert.True(Logged("Subregion: entered Silo_Entrance refs=1 groups=0."));
            M_Subregion furnace = WorldLoader.instance.regions.SelectMany(r => r.subregions).Single(s => s.subregionName == "Furnace");
            // ForceSpawn must log both the generation and the FORCED line, and entering must log
            // the entry, all with the same refs and groups counts.
            furnace.ForceSpawn();
            furnace.EnterSubregion();
            Assert.True(Logged("Subregion: generated levels for Furnace refs=1 groups=1."));
            Assert.True(Logged("Subregion: FORCED spawn of Furnace refs=1 groups=1."));
            Assert.True(Logged("Subregion: entered Furnace refs=1 groups=1."));
        }

        [Fact]
        public void WorldPatchesLeaveTheWorldAloneWhenTheirBindingIsNotPicked()
        {
            // Only echo is picked, with the same lucky seed and 2.1 seconds the other tests use,
            // so each world check must see the untouched state.
            Start("evrovia_echo");
            GameObject gold = Spawn("Denizen_Roach_Gold", new Vector3(0f, 0f, 5f));
            Random.InitState(Lucky);
            Named<CL_Prop>("Prop_Crate").Kill();
            FrameDriver.Run(2.1f);
            Assert.True(gold != null && gold.activeSelf);
            Assert.Equal(0, Jacks());
            CL_Handhold hold = Named<CL_Handhold>("Handhold_A");
            Assert.Equal(CL_Handhold.HandholdColorType.normal, hold.handholdColorType);
            Assert.Null(hold.GetComponent<CL_Handhold_Breakable>());
            Assert.Null(hold.GetComponent<CL_Handhold_Icy>());
            Assert.Null(Named<CL_Button>("Button_Lift").transform.Find("evrovia_valve"));
        }
    }
}
