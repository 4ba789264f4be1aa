/*
 * Tests check the two countdown bindings and the bleeding they start, as run through
 * `RunTimers.Instance`. Candle Queen counts down 5:00 and starts again whenever an injector is
 * used. The Day We Died counts down 15:00 once, and its bleeding lasts until death. Each timer
 * reads below 0 when it is not running. While `Draining` is set, the player loses 1 hp per second.
 * Time is advanced with `FrameDriver.Run`, and the tests check the drawn text, the perk counter
 * text and the player's health.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace BrisaVio.Tests
{
    public class RunTimersTests : RunFixture
    {
        // Puts a fresh copy of the item in hand 0 and uses it as the player does (left click).
        internal static void Use(string itemPrefab)
        {
            // Clones the item data, so the prefab's own values are never changed by a use.
            ENT_Player.GetInventory().AddItemToHand(CL_AssetManager.GetItemObjectPrefab(itemPrefab).itemData.GetClone(null, false), 0);
            FrameDriver.PressKey(KeyCode.Mouse0);
            FrameDriver.Frame();
        }

        private static string Counter(ENT_Player player, string id)
        {
            // Returns the counter text the perk module shows, colour tag included.
            return player.perks.Single(p => p.id == id).GetPerkModuleCounterText();
        }

        [Fact]
        public void CandleQueenWaitsForTheLevelCountsDownAndBleedsUntilAnInjector()
        {
            Host.Pick("evrovia_candle_queen");
            CL_GameManager.gMan.gamemode.StartFreshGamemode();
            // Destroying the loaded level before the frame leaves the timer with no level, so it
            // waits and stays below 0 until a level loads.
            Object.DestroyImmediate(WorldLoader.instance.GetCurrentLevel().level.gameObject);
            FrameDriver.Frame();
            Assert.True(RunTimers.Instance.WaitingForLoad);
            Assert.Contains("countdown: waiting for level load...", FrameDriver.Drawn);
            Assert.True(RunTimers.Instance.CandleTimer < 0f);
            WorldLoader.instance.LoadLevel("Level_Silo_Start");
            FrameDriver.Frame();
            ENT_Player player = ENT_Player.GetPlayer();
            Assert.Contains("Candle Queen: 05:00", FrameDriver.Drawn);
            Assert.Equal(0.1f, player.curBuffs.GetBuff("addReach"), 3);
            FrameDriver.Run(10f, 1f);
            // 10 s from 05:00 leaves 04:50.
            Assert.Equal("<color=#FF4040>04:50</color>", Counter(player, "evrovia_candle_queen"));
            Use("Item_Injector");
            Assert.Contains("Candle Queen: 05:00", FrameDriver.Drawn);
            // A full 300 s runs the candle out and starts bleeding; 5 s then costs exactly 5 hp.
            FrameDriver.Run(300f, 1f);
            Assert.True(RunTimers.Instance.Draining);
            Assert.Contains("bleeding: -1 hp/s (until death or reset)", FrameDriver.Drawn);
            float health = player.health;
            FrameDriver.Run(5f, 1f);
            Assert.Equal(health - 5f, player.health, 3);
            // An injector stops this bleeding and restarts the candle, so 5 s later it reads 04:55
            // and health is unchanged.
            Use("Item_Injector");
            Assert.False(RunTimers.Instance.Draining);
            health = player.health;
            FrameDriver.Run(5f, 1f);
            Assert.Equal(health, player.health);
            Assert.Contains("Candle Queen: 04:55", FrameDriver.Drawn);
            // A medkit does not restart the candle.
            Use("Item_MedKit");
            Assert.Contains("Candle Queen: 04:55", FrameDriver.Drawn);
        }

        [Fact]
        public void TheDayWeDiedCountsDownOnceAndBleedsUntilDeath()
        {
            ENT_Player player = Start("evrovia_the_day_we_died");
            Assert.Contains("The Day We Died: 15:00", FrameDriver.Drawn);
            Assert.Equal("<color=#FF4040>15:00</color>", Counter(player, "evrovia_the_day_we_died"));
            Assert.Equal(-0.05f, player.curBuffs.GetBuff("addGravity"), 3);
            // 900 s is the full 15:00, so the counter reads 00:00 and bleeding starts.
            FrameDriver.Run(900f, 1f);
            Assert.True(RunTimers.Instance.Draining);
            Assert.Equal("<color=#FF4040>00:00</color>", Counter(player, "evrovia_the_day_we_died"));
            Use("Item_Injector");
            Assert.True(RunTimers.Instance.Draining);
            // An injector does not stop this bleeding. If the run starts at 100 health, as the
            // plain run below asserts, 101 s at 1 hp/s is enough to kill.
            FrameDriver.Run(101f, 1f);
            Assert.True(player.dead);
        }

        [Fact]
        public void WithBothAnInjectorRestartsTheCandleButNotTheDayWeDiedBleeding()
        {
            Start("evrovia_candle_queen", "evrovia_the_day_we_died");
            // Three cycles of 290 s plus an injector add up to 870 s. The candle never runs out,
            // but the day timer keeps counting.
            for (int i = 0; i < 3; i++)
            {
                FrameDriver.Run(290f, 1f);
                Use("Item_Injector");
            }
            // The extra 40 s bring the total to 910 s, past the 900 s day timer, while the candle
            // is only 40 s into its 300 s. The bleeding comes from the day timer, so an injector
            // resets the candle but not the bleeding.
            FrameDriver.Run(40f, 1f);
            Assert.True(RunTimers.Instance.Draining);
            Use("Item_Injector");
            Assert.True(RunTimers.Instance.Draining);
            Assert.Contains("Candle Queen: 05:00", FrameDriver.Drawn);
        }

        [Fact]
        public void RunWithoutEitherShowsNoCountdownAndRunEndClearsBoth()
        {
            Start("evrovia_candle_queen", "evrovia_the_day_we_died");
            FrameDriver.Run(300f, 1f);
            Assert.True(RunTimers.Instance.Draining);
            Host.EndRun();
            // Ending the run must set both timers below 0 and clear the bleeding, so none of it
            // carries into the next run.
            Assert.True(RunTimers.Instance.CandleTimer < 0f && RunTimers.Instance.DeathTimer < 0f);
            Assert.False(RunTimers.Instance.Draining);
            // A run with no bindings must draw no countdown or bleeding line and lose no health in
            // 5 s.
            ENT_Player player = Start();
            FrameDriver.Run(5f, 1f);
            Assert.DoesNotContain(FrameDriver.Drawn, l => l.StartsWith("Candle Queen:") || l.StartsWith("The Day We Died:")
                || l.StartsWith("countdown") || l.StartsWith("bleeding"));
            Assert.Equal(100f, player.health);
            Host.EndRun();
            // A later Candle Queen run starts fresh at 05:00 without bleeding.
            Start("evrovia_candle_queen");
            Assert.Contains("Candle Queen: 05:00", FrameDriver.Drawn);
            Assert.False(RunTimers.Instance.Draining);
        }
    }
}
