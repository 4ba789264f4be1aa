/*
 * Tests check bindings that change the world while a run is going: mass forms kept at set
 * distances, denizens added to spawners and wave zones, timed spawns, and buffs on stamina and
 * mass speed. Most checks measure flat distance, ignoring height, between spawned denizens and the
 * player after stepping time with `FrameDriver.Run`. Fixed random seeds make spawn positions
 * repeatable. Some tests use `RunTimersTests.Use` to consume items. Safe areas such as the
 * breakroom level must pause these effects, and ending a run must leave nothing behind for the
 * next one.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace BrisaVio.Tests
{
    public class RuntimeEffectsTests : RunFixture
    {
        // MassForms keeps its spawn gates (10 s) across runs: wait them out before the run starts.
        private static ENT_Player StartAfterGates(params string[] ids)
        {
            // Stepping 10 s before the run starts lets the 10 s spawn gates expire, so forms can
            // spawn as soon as the run begins.
            FrameDriver.Run(10f, 1f);
            return Start(ids);
        }

        /// <summary>
        /// Matches by a substring of the object name, so clone suffixes added on spawn still match.
        /// </summary>
        private static List<T> Named<T>(string part) where T : Component
        {
            return Object.FindObjectsOfType<T>().Where(c => c.name.Contains(part)).ToList();
        }

        /// <summary>
        /// Zeroes the height difference, so only horizontal distance counts; the faces sit 2 m
        /// above the player.
        /// </summary>
        private static float Flat(Component a, Component b)
        {
            Vector3 d = a.transform.position - b.transform.position;
            d.y = 0f;
            return d.magnitude;
        }

        [Fact]
        public void FaceToFaceKeepsAFaceAheadAndSpawnsOneNearTheMassPausedInSafeAreas()
        {
            ENT_Player player = StartAfterGates("evrovia_face_to_face");
            DEN_Face ahead = Object.FindObjectsOfType<DEN_Face>().Single();
            // The face ahead is placed at 2 m up and 12 m forward of the player.
            Assert.True(Vector3.Distance(player.transform.position + new Vector3(0f, 2f, 12f), ahead.transform.position) < 0.01f);
            Assert.Empty(Object.FindObjectsOfType<DEN_DeathFloor>());
            // The test checks first that there is no mass in the scene, so the spawned mass is the
            // only one.
            DEN_DeathFloor mass = Spawn("Denizen_DeathFloor", player.transform.position + new Vector3(0f, 0f, 50f)).GetComponent<DEN_DeathFloor>();
            FrameDriver.Run(1.5f);
            // A mass placed 50 m away is pulled in to exactly 30 m within 1.5 s, and a second face
            // then appears within 10 m.
            Assert.Equal(30f, Flat(mass, player), 2);
            DEN_Face near = Object.FindObjectsOfType<DEN_Face>().Single(f => f != ahead);
            Assert.True(Flat(near, player) <= 10f);
            WorldLoader.instance.LoadLevel("Level_Breakroom_Interlude");
            FrameDriver.Run(1.5f);
            // In the breakroom the near face is disabled, and it is enabled again when a normal
            // level loads.
            Assert.False(near.enabled);
            WorldLoader.instance.LoadLevel("Level_Silo_Start");
            FrameDriver.Run(1.5f);
            Assert.True(near.enabled);
        }

        [Fact]
        public void TrinityKeepsAHunterAheadAndWithin20m()
        {
            ENT_Player player = StartAfterGates("evrovia_trinity");
            DEN_Hunter hunter = Object.FindObjectsOfType<DEN_Hunter>().Single();
            Assert.True(Vector3.Distance(player.transform.position + new Vector3(0f, 2f, 14f), hunter.transform.position) < 0.01f);
            // The hunter is moved 40 m to the side; one frame later it is back at exactly 20 m.
            hunter.transform.position = player.transform.position + new Vector3(40f, 0f, 0f);
            FrameDriver.Frame();
            Assert.Equal(20f, Flat(hunter, player), 2);
        }

        [Fact]
        public void RunAwayKeepsAMassWithin25mWhoseAuraShieldsDenizens()
        {
            ENT_Player player = StartAfterGates("evrovia_run_away");
            DEN_DeathFloor mass = Object.FindObjectsOfType<DEN_DeathFloor>().Single();
            // The mass is moved 60 m away and comes back to exactly 25 m within one frame.
            mass.transform.position = player.transform.position + new Vector3(0f, 0f, 60f);
            FrameDriver.Frame();
            Assert.Equal(25f, Flat(mass, player), 2);
            Denizen near = Spawn("Denizen_Roach", mass.transform.position + Vector3.right * 4f).GetComponent<Denizen>();
            Denizen far = Spawn("Denizen_Roach", mass.transform.position + Vector3.right * 8f).GetComponent<Denizen>();
            near.Damage(10f);
            far.Damage(10f);
            // The roach 4 m from the mass takes no damage, while the one 8 m away loses the full
            // 10 hp. The aura's edge therefore lies between 4 and 8 m.
            Assert.Equal(100f, near.health);
            Assert.Equal(90f, far.health);
        }

        [Fact]
        public void HaveRestDrainsStaminaUnderItsBuffs()
        {
            ENT_Player player = Start("evrovia_have_rest");
            Assert.Equal(-0.30f, player.curBuffs.GetBuff("addStaminaRegen"), 3);
            Assert.Equal(0.20f, player.curBuffs.GetBuff("divideStamina"), 3);
            float grip = player.GetLowestGripStrength();
            FrameDriver.Run(10f, 1f);
            // Over 10 s the lowest grip strength drops by 0.5.
            Assert.Equal(grip - 0.5f, player.GetLowestGripStrength(), 2);
        }

        [Fact]
        public void InfectedAddsPhageAndBarnacleToWaveZonesSpawnersOrNearThePlayer()
        {
            Random.InitState(5);
            ENT_Player player = Start("evrovia_infected");
            // After 31 s the wave zone holds both extra spawn infos, and every denizen in the
            // scene is a Phage or a Barnacle within 8 m of the player.
            FrameDriver.Run(31f, 1f);
            List<DenizenSpawnInfo> infos = Object.FindObjectOfType<ENV_DenizenWaveZone>().denizenSpawnInfos;
            Assert.Contains(infos, i => i.denizenPrefab.name == "Denizen_Phage");
            Assert.Contains(infos, i => i.denizenPrefab.name == "Denizen_Barnacle");
            List<Denizen> victims = Object.FindObjectsOfType<Denizen>().ToList();
            Assert.NotEmpty(victims);
            Assert.All(victims, d => Assert.True((d.name.Contains("Phage") || d.name.Contains("Barnacle")) && Flat(d, player) <= 8f));
            WorldLoader.instance.LoadLevel("Level_Pipeworks_Shaft");
            FrameDriver.Run(2.5f);
            // A level loaded later gets both entries in its spawner's table.
            List<SpawnTable.SpawnTableAsset> table = Object.FindObjectOfType<UT_SPT_Spawner>().spawnTable.spawnList;
            Assert.Contains(table, e => e.name == "evrovia_denizen_phage");
            Assert.Contains(table, e => e.name == "evrovia_denizen_barnacle");
            BuffContainer poison = new BuffContainer { id = "poisoned" };
            poison.buffs.Add(new BuffContainer.Buff { id = "poisonDamage", amount = 1f });
            player.curBuffs.AddOrResetBuff(poison);
            // An injector clears poison damage while this binding is active.
            RunTimersTests.Use("Item_Injector");
            Assert.Equal(0f, player.curBuffs.GetBuff("poisonDamage"));
        }

        [Fact]
        public void SpookyTimeSpawnsMasksWithin14mEvery30sAndRunsTheInjector()
        {
            Random.InitState(6);
            ENT_Player player = Start("evrovia_spooky_time");
            // The first mask appears within 11 s, no farther than 14 m away; 30 s later there are
            // two.
            FrameDriver.Run(11f, 1f);
            DEN_BasicFlier mask = Named<DEN_BasicFlier>("Denizen_Mask").Single();
            Assert.True(Flat(mask, player) <= 14f);
            FrameDriver.Run(30f, 1f);
            Assert.Equal(2, Named<DEN_BasicFlier>("Denizen_Mask").Count);
            Assert.True(Logged("SpawnInjector: added 2 denizen spawn info(s) to 1 wave zone(s)."));
        }

        [Fact]
        public void HostilityLetsLambdaDenizensSeeThePlayerAndSpawnsSmallOnesWithin16m()
        {
            Random.InitState(7);
            ENT_Player player = Start("evrovia_hostility_from_periphery");
            Vector3 away = player.transform.position + new Vector3(0f, 0f, 100f);
            Denizen crawler = Spawn("Denizen_Crawler", away).GetComponent<Denizen>();
            Denizen roach = Spawn("Denizen_Roach", away).GetComponent<Denizen>();
            // Of two denizens 100 m away, only the crawler can see the player.
            Assert.True(crawler.CanSeeTarget());
            Assert.False(roach.CanSeeTarget());
            // Within 16 s a second crawler spawns no farther than 16 m from the player.
            FrameDriver.Run(16f, 1f);
            DEN_Crawler spawned = Object.FindObjectsOfType<DEN_Crawler>().Single(c => c != crawler);
            Assert.True(Flat(spawned, player) <= 16f);
        }

        [Fact]
        public void TakeASliceSpeedsMassFormsPerFoodUntilABreakroom()
        {
            ENT_Player player = Start("evrovia_take_a_slice");
            Assert.Equal(-0.10f, player.curBuffs.GetBuff("addSpeed"), 3);
            Assert.Equal(0.10f, player.curBuffs.GetBuff("addGravity"), 3);
            DEN_DeathFloor mass = Spawn("Denizen_DeathFloor", player.transform.position + Vector3.forward * 20f).GetComponent<DEN_DeathFloor>();
            Denizen surface = Spawn("Denizen_Roach", Vector3.forward * 5f).GetComponent<Denizen>();
            surface.name = "Roach_Surface";
            RunTimersTests.Use("Item_Food_Bar");
            RunTimersTests.Use("Item_Food_Bar");
            // Two food bars give the mass 0.02 mass speed.
            Assert.Equal(0.02f, mass.curBuffs.GetBuff("massSpeedMult"), 3);
            // Only the mass forms, which a breakroom clears, take the bonus: not a roach whose name holds "face".
            Assert.Equal(0f, surface.curBuffs.GetBuff("massSpeedMult"));
            WorldLoader.instance.LoadLevel("Level_Breakroom_Interlude");
            FrameDriver.Frame();
            Assert.Equal(0f, mass.curBuffs.GetBuff("massSpeedMult"));
            // The bonus lands on the forms in the scene only: a Mass spawned later starts without it.
            Assert.Equal(0f, Spawn("Denizen_DeathFloor", Vector3.zero).GetComponent<Denizen>().curBuffs.GetBuff("massSpeedMult"));
        }

        [Fact]
        public void PlainRunAfterAnInfectedRunSpawnsNothingAndKeepsStamina()
        {
            Start("evrovia_infected");
            Host.EndRun();
            // Clears the scene so any denizens from the infected run are gone before the plain run
            // starts.
            FrameDriver.ClearScene();
            ENT_Player player = StartAfterGates();
            FrameDriver.Run(35f, 1f);
            Assert.Empty(Object.FindObjectsOfType<Denizen>());
            // The wave zone holds a single spawn info, so nothing from the infected run was left
            // in it.
            Assert.Single(Object.FindObjectOfType<ENV_DenizenWaveZone>().denizenSpawnInfos);
            Assert.Equal(player.maxGripStrength, player.GetLowestGripStrength());
        }

        [Fact]
        public void InfectedWindowClosesAfter120s()
        {
            Start("evrovia_infected");
            // After 121 s, which is past a 120 s window, a newly loaded level gets no spawner
            // entries whose names start with "evrovia_".
            FrameDriver.Run(121f, 1f);
            WorldLoader.instance.LoadLevel("Level_Pipeworks_Shaft");
            FrameDriver.Run(3f, 1f);
            Assert.DoesNotContain(Object.FindObjectOfType<UT_SPT_Spawner>().spawnTable.spawnList, e => e.name.StartsWith("evrovia_"));
        }

        [Fact]
        public void SpawnersWaitOutSafeAreasAndStopAtTheirCaps()
        {
            Random.InitState(8);
            Start("evrovia_spooky_time", "evrovia_hostility_from_periphery");
            WorldLoader.instance.LoadLevel("Level_Breakroom_Interlude");
            // During 60 s in the breakroom neither spawner places anything.
            FrameDriver.Run(60f, 1f);
            Assert.Empty(Named<DEN_BasicFlier>("Denizen_Mask"));
            Assert.Empty(Object.FindObjectsOfType<DEN_Crawler>());
            WorldLoader.instance.LoadLevel("Level_Silo_Start");
            FrameDriver.Run(420f, 1f);
            // 420 s at one mask per 30 s would give 14, but the count stops at 10 masks and 8
            // crawlers, which shows the caps.
            Assert.Equal(10, Named<DEN_BasicFlier>("Denizen_Mask").Count);
            Assert.Equal(8, Object.FindObjectsOfType<DEN_Crawler>().Length);
        }
    }
}
