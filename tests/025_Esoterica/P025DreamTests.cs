/*
 * Tests of the Esoterica relics, their dream dialogs and the "mansusinteract" requests to the
 * server. Each test starts the host through P025WorkstationTests and registers the item codes it
 * expects. UseRelic builds the relic from its registered item class, puts it in the active hotbar
 * slot and starts a held interaction while sneaking. The tests then click dialog buttons and check
 * what opens, closes or arrives in the hotbar. The last two tests send interaction requests
 * directly and check what the server removes or hands out.
 */
using System.Linq;
using Esoterica;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Xunit;

namespace Tests.P025
{
    /// <summary>The relics open the dream maps; a place chosen there tells its story and the server hands out its item.</summary>
    public class P025DreamTests
    {
        /// <summary>Uses the relic item of that class while sneaking on the client; returns the hand slot.</summary>
        static ItemSlot UseRelic(Vintagestory.Common.GameHost host, string itemClass, string code)
        {
            // The item is created from the class registered under that name, so its own
            // OnHeldInteractStart runs.
            var item = (Item)System.Activator.CreateInstance(host.Client.ClassRegistry.GetItemClass(itemClass));
            item.Code = new AssetLocation(code);
            // The item is added to the client world before the stack is made from it.
            host.Client.WorldImpl.AddItem(item);
            var me = host.Client.WorldImpl.Player;
            var slot = me.InventoryManager.ActiveHotbarSlot;
            slot.Itemstack = new ItemStack(item);
            me.Entity.Controls.Sneak = true;
            var handling = EnumHandHandling.NotHandled;
            item.OnHeldInteractStart(slot, me.Entity, null, null, true, ref handling);
            // The relic must take over the interaction and stop default handling.
            Assert.Equal(EnumHandHandling.PreventDefault, handling);
            return slot;
        }

        [Fact]
        public void MothRelicOpensTheMansusWhoseWellGivesAnItemAndItsStory()
        {
            using var host = P025WorkstationTests.Start();
            var player = host.Join("Dreamer");
            // Only these four items are registered, so any item the well gives must be one of
            // them.
            string[] well = { "volume-alchemicatools", "lore2-history2", "lore-grail", "redhoneycomb" };
            foreach (var code in well) P025WorkstationTests.Item(host, "esoterica:" + code);
            var slot = UseRelic(host, "ItemSubsaEsotericaMoth", "esoterica:subsaesoterica-moth");
            // Using the moth relic empties the hand slot.
            Assert.True(slot.Empty);
            var map = Assert.Single(host.Client.Gui.OpenedGuis.OfType<GuiDialogMansus>());

            Assert.True(map.SingleComposer.GetButton("wellButton").Click());
            var story = Assert.Single(host.Client.Gui.OpenedGuis.OfType<GuiDialogMansusStory>());
            // The first non-empty hotbar slot holds what the server gave.
            var given = player.InventoryManager.GetHotbarInventory().First(s => !s.Empty).Itemstack;
            Assert.Contains(given.Collectible.Code.Path, well);
            story.SingleComposer.GetButton("awakenButton").Click();
            // After awakening, no dialog from the Esoterica namespace stays open.
            Assert.DoesNotContain(host.Client.Gui.OpenedGuis, d => d.GetType().Namespace == "Esoterica");
        }

        [Fact]
        public void DreamerSleepsThroughTheStoryAndWakesWhenTheMapIsClosedWithoutAPlace()
        {
            using var host = P025WorkstationTests.Start();
            host.Join("Dreamer");
            // The live animation map is read again after each step to see whether "sleep" is
            // playing.
            var anims = host.Client.WorldImpl.Player.Entity.AnimManager.ActiveAnimationsByAnimCode;
            UseRelic(host, "ItemSubsaEsotericaMoth", "esoterica:subsaesoterica-moth");
            Assert.True(host.Client.Gui.OpenedGuis.OfType<GuiDialogMansus>().Single().SingleComposer.GetButton("woodButton").Click());
            Assert.True(anims.ContainsKey("sleep"));
            host.Client.Gui.OpenedGuis.OfType<GuiDialogMansusStory>().Single().SingleComposer.GetButton("awakenButton").Click();
            Assert.False(anims.ContainsKey("sleep"));

            UseRelic(host, "ItemSubsaEsotericaMoth", "esoterica:subsaesoterica-moth");
            Assert.True(anims.ContainsKey("sleep"));
            // Closing the map without choosing a place also ends the sleep animation.
            Assert.True(host.Client.Gui.OpenedGuis.OfType<GuiDialogMansus>().Single().TryClose());
            Assert.False(anims.ContainsKey("sleep"));
        }

        [Fact]
        public void HeartRelicOpensTheHeartDream()
        {
            using var host = P025WorkstationTests.Start();
            host.Join("Dreamer");
            UseRelic(host, "ItemSubsaEsotericaHeart", "esoterica:subsaesoterica-heart");
            var dream = Assert.Single(host.Client.Gui.OpenedGuis.OfType<GuiDialogMansusHeart>());
            Assert.True(dream.SingleComposer.GetButton("orchardButton").Click());
            var story = Assert.Single(host.Client.Gui.OpenedGuis.OfType<GuiDialogMansusHeartStory>());
            story.SingleComposer.GetButton("awakenButton").Click();
            Assert.Empty(host.Client.Gui.OpenedGuis.OfType<GuiDialogMansusHeartStory>());
        }

        [Fact]
        public void ServerRemovesTheSentBlockInReachAndGivesTheChosenItem()
        {
            using var host = P025WorkstationTests.Start();
            var player = host.Join("Dreamer");
            var pos = new BlockPos(14, 6, 14);
            P025WorkstationTests.Place(host, null, "esoterica:masterpiece-edge-north", null, pos);
            P025WorkstationTests.Item(host, "esoterica:lore-gray");
            var client = host.Client.ModLoader.GetModSystem<EsotericaClient>();
            // The first request is sent before the player aims at the block and without an item
            // code.
            client.SendMansusInteract(pos);
            // So the block stays in place.
            Assert.NotEqual(0, host.Server.WorldImpl.BlockAccessor.GetBlock(pos).BlockId);
            TestHost.Aim(host, pos, BlockFacing.NORTH);
            client.SendMansusInteract(pos, "esoterica:lore-gray");
            // Once the player aims at the block and the request names an item, the block is
            // removed.
            Assert.Equal(0, host.Server.WorldImpl.BlockAccessor.GetBlock(pos).BlockId);
            // The named item is then given to the player.
            Assert.Equal("lore-gray", player.InventoryManager.GetHotbarInventory().First(s => !s.Empty).Itemstack.Collectible.Code.Path);
        }

        [Fact]
        public void AraneonGearOfferGivesNothingWhenThePlayerHasNoGear()
        {
            using var host = P025WorkstationTests.Start();
            var player = host.Join("Dreamer");
            P025WorkstationTests.Item(host, "game:gear-temporal");
            // The "araneon-active" offer names the temporal gear, but the player holds no gear, so
            // every hotbar slot stays empty.
            host.Client.NetworkImpl.GetChannel("mansusinteract").SendPacket(new MansusInteractPacket("araneon-active", new AssetLocation("game:gear-temporal")));
            Assert.All(player.InventoryManager.GetHotbarInventory(), s => Assert.True(s.Empty));
        }
    }
}
