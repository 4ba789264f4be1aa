/*
 * Tests plugin start-up and the run lifecycle through RunFixture. They check the start-up log and
 * binding registration, and how picker selection turns bindings on and off. They also check that
 * effects are applied only once per player, and that ending a run restores Time.timeScale. Further
 * tests cover the HUD toggle and status report, and the perks, texts and icons handed to the
 * player. Assertions match exact log and HUD text, so changing any message wording means changing
 * these tests.
 */
using System.Linq;
using BepInEx.Logging;
using TrinketAndBindingFramework;
using UnityEngine;
using Xunit;

namespace BrisaVio.Tests
{
    public class StartTests : RunFixture
    {
        [Fact]
        public void PluginStartRegistersEveryBindingAndPatch()
        {
            var lines = ManualLogSource.Lines;
            // Both counts are fixed at 34, matching the offered count asserted below, so adding or
            // removing a binding means updating all three.
            Assert.Contains(lines, l => l.Contains("Spec audit: 34/34 bindings mapped"));
            Assert.Contains(lines, l => l.Contains("Registered 34/34 bindings."));
            // Any line starting with "[Error" fails the test, not only missing bindings or failed
            // patches.
            Assert.DoesNotContain(lines, l => l.Contains("not found") || l.Contains("patch failed") || l.StartsWith("[Error"));
            Assert.Contains(lines, l => l.Contains("Hooked ENT_Player.Start -> Effects.AfterPlayerStart."));
            UI_TrinketPicker picker = Host.Pick();
            // Only trinkets the registry maps back to an entry are counted, so other trinkets the
            // picker offers do not change the 34.
            var offered = picker.trinkets.Where(t => TrinketRegistry.FindEntryForTrinket(t) != null).ToList();
            Assert.Equal(34, offered.Count);
            Assert.All(offered, t => Assert.True(t.isBinding && t.icon != null));
        }

        [Fact]
        public void PickerSelectionFollowsSelectAndDeselect()
        {
            // The second name is given as "Darkness", not as an id, yet the assertions below
            // expect evrovia_darkness to become active.
            UI_TrinketPicker picker = Host.Pick("evrovia_echo", "Darkness");
            Assert.True(BindingState.IsActive("evrovia_echo"));
            Assert.True(BindingState.IsActive("evrovia_darkness"));
            // The picker is shown before the deselect and hidden after it. The selection log is
            // expected at the deselect, while evrovia_echo is expected inactive and the "Selected
            // bindings" log present once the picker is hidden.
            picker.gameObject.SetActive(true);
            picker.DeselectTrinket(TrinketRegistry.GetRuntimeTrinket("evrovia_echo"));
            Assert.True(Logged("Selection: ids = evrovia_darkness"));
            picker.gameObject.SetActive(false);
            Assert.False(BindingState.IsActive("evrovia_echo"));
            Assert.True(Logged("Selected bindings: ids: evrovia_darkness"));
            // Another picker closed with nothing selected leaves no binding active.
            new GameObject("Picker_Other").AddComponent<UI_TrinketPicker>().gameObject.SetActive(false);
            Assert.False(BindingState.IsActive("evrovia_darkness"));
        }

        [Fact]
        public void RunStartsOncePerPlayerAndEndsWithThePlayer()
        {
            // Start already applies the effects, so this direct second call must be skipped and
            // the buff line must appear exactly once.
            ENT_Player player = Start("evrovia_old_bones");
            Assert.True(RunContext.InRun);
            Effects.AfterPlayerStart(player);
            Assert.True(Logged("effects already applied, skipping"));
            Assert.Single(Log, l => l.Contains("Buff: evrovia_old_bones"));
            // timeScale is moved away from 1 so that the restore at run end can be seen.
            Time.timeScale = 0.5f;
            Host.EndRun();
            Assert.False(RunContext.InRun);
            Assert.Equal(1f, Time.timeScale);
            Assert.True(Logged("Left run, Time.timeScale restored to 1."));
        }

        [Fact]
        public void HudDrawsRowsTogglesWithF7AndReportsWithF9()
        {
            Start("evrovia_echo", "evrovia_timeflies");
            FrameDriver.Run(1.5f);
            // Rows are matched by the binding name followed by two spaces, so the row format is
            // part of what is tested.
            Assert.Contains(FrameDriver.Drawn, l => l.StartsWith("Echo  "));
            Assert.Contains(FrameDriver.Drawn, l => l.StartsWith("Timeflies  "));
            Assert.Contains(FrameDriver.Drawn, l => l.Contains("health 100/100"));
            // One F7 press hides the rows for the next frame. The second press shows them again,
            // and F9 in that same frame writes the status report to the log.
            FrameDriver.PressKey(KeyCode.F7);
            FrameDriver.Frame();
            Assert.DoesNotContain(FrameDriver.Drawn, l => l.StartsWith("Echo  "));
            FrameDriver.PressKey(KeyCode.F7);
            FrameDriver.PressKey(KeyCode.F9);
            FrameDriver.Frame();
            Assert.Contains(FrameDriver.Drawn, l => l.StartsWith("Echo  "));
            Assert.True(Logged("=== Evrovia status ==="));
            Assert.True(Logged("Spawn pools: infected="));
            Assert.True(Logged("Buff audit:"));
        }

        [Fact]
        public void RunPerksCarryFormattedTextAndIcons()
        {
            Trinket runtime = TrinketRegistry.GetRuntimeTrinket("evrovia_old_bones");
            Sprite icon = runtime.icon;
            // The icon is cleared before the run starts. The run must put the same sprite back and
            // report one null icon replaced.
            runtime.icon = null;
            ENT_Player player = Start("evrovia_old_bones", "evrovia_pacifism");
            Assert.Same(icon, runtime.icon);
            Assert.True(Logged("Run icon check: null=1, replaced=1"));
            Perk perk = player.perks.Single(p => p.id == "evrovia_old_bones");
            // The texts must match exactly, including "-15%" after "reduces" and the (-) and (+)
            // markers.
            Assert.Contains("(-) reduces your jump height by -15%.", perk.description);
            Assert.Contains("(+) increases your climbing speed by 10%.", perk.description);
            // The perk's icon must be the plugin's own sprite for that id, compared by reference.
            Assert.Same(BrisaVioPlugin.IconSprites["evrovia_old_bones"], perk.icon);
            Assert.Contains(player.perks, p => p.id == "evrovia_pacifism");
        }
    }
}
