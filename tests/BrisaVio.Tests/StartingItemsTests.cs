/*
 * Tests item-granting bindings. Picked bindings must place their vanilla items in the player's bag
 * once per run, and the next run grants again. The HUD and the log audit must report items present
 * against items wanted. A Delusions choice read from save data must mark the run without
 * activating the binding.
 */
using System.Collections.Generic;
using System.Linq;
using TrinketAndBindingFramework;
using UnityEngine;
using Xunit;

namespace BrisaVio.Tests
{
    public class StartingItemsTests : RunFixture
    {
        /// <summary>
        /// Returns prefab names sorted so comparisons do not depend on grant order, and it keeps
        /// duplicates.
        /// </summary>
        private static List<string> Bag()
        {
            return ENT_Player.GetInventory().bagItems.Select(i => i.prefabName).OrderBy(n => n).ToList();
        }

        [Fact]
        public void PickedItemBindingsGrantTheirVanillaItems()
        {
            Start("evrovia_darkness", "evrovia_echo", "evrovia_trinity", "evrovia_face_to_face", "evrovia_candle_queen");
            // Five bindings yield six items, including two Item_Rebar_Explosive. The following
            // old_bones run must leave the bag empty.
            Assert.Equal(new[] { "Item_Artifact_Rebar_Return", "Item_EntityScanner", "Item_Flashlight", "Item_Injector",
                "Item_Rebar_Explosive", "Item_Rebar_Explosive" }, Bag());
            Host.EndRun();
            Start("evrovia_old_bones");
            Assert.Empty(Bag());
        }

        [Fact]
        public void ASecondActivationInARunGrantsNothingButTheNextRunGrantsAgain()
        {
            ENT_Player player = Start("evrovia_darkness");
            // A second Activate in the same run must leave just one flashlight. After the run ends
            // and a new one starts, the bag again holds exactly one.
            TrinketRegistry.GetRuntimeTrinket("evrovia_darkness").Activate(player);
            Assert.Equal(new[] { "Item_Flashlight" }, Bag());
            Host.EndRun();
            Host.StartRun();
            Assert.Equal(new[] { "Item_Flashlight" }, Bag());
        }

        [Fact]
        public void ItemsStatusReportsWhatThePlayerHasAgainstWhatIsWanted()
        {
            Start("evrovia_face_to_face", "evrovia_echo");
            FrameDriver.Run(1f);
            Assert.Contains("items: 3/3 present", FrameDriver.Drawn);
            Assert.True(Logged("ItemAudit: evrovia_face_to_face Explosive Rebar ok (2)."));
            Inventory inventory = ENT_Player.GetInventory();
            // Removing the scanner and calling Begin again, then letting six seconds pass, must
            // make the HUD show 2/3. The count follows the bag, not the grants once made.
            inventory.ClearItemFromInventory(inventory.bagItems.First(i => i.prefabName == "Item_EntityScanner"));
            ItemGrantRetry.Instance.Begin(ENT_Player.GetPlayer());
            FrameDriver.Run(6f);
            Assert.Contains("items: 2/3 present", FrameDriver.Drawn);
        }

        [Fact]
        public void DelusionsReadFromTheSaveTurnsItOnAtGamemodeStart()
        {
            Host.Pick();
            // The binding exists only in the "campaign" save entry after an empty pick.
            // BindingState therefore stays off while the run-wide hook flag turns on.
            StatManager.saveData.SetGamemodeTrinkets("campaign", new List<string> { "evrovia_delusions" });
            Host.StartRun();
            Assert.False(BindingState.IsActive("evrovia_delusions"));
            Assert.True(DelusionsEffect.ActiveForHooks);
            Assert.True(Logged("Delusions: run marked active from save data."));
        }
    }
}
