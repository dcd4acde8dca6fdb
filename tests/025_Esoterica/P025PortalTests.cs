/*
 * Two tests for the knock frame and the Mansus portal, both built with BuildFrame at Corner. The
 * first checks that a complete frame fills both inner cells with the portal, and that using the
 * portal removes the frame and the portal and opens the Peacock Door dialog. It then checks that
 * the dialog's button gives the player an esoterica item and opens the story dialog, and that
 * awakening closes it. The second shows that removing one frame block clears the portal.
 */
using System.Linq;
using Esoterica;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Xunit;

namespace Tests.P025
{
    /// <summary>The 3×4 knock frame opens the Mansus portal; the portal sends its player into the Peacock Door dream.</summary>
    public class P025PortalTests
    {
        /// <summary>
        /// Shared by both tests and BuildFrame; AddCopy returns new positions and leaves it
        /// unchanged.
        /// </summary>
        static readonly BlockPos Corner = new BlockPos(20, 5, 20);

        /// <summary>The knock frame around the two middle cells, built along X; the last block placed completes it.</summary>
        static void BuildFrame(Vintagestory.Common.WorldImpl world, Block knock)
        {
            // Ten blocks fill every cell except w 1 at h 1 and 2, which leaves a 1×2 hole at x 21,
            // y 6 and 7.
            for (int h = 0; h < 4; h++)
                for (int w = 0; w < 3; w++)
                    if (h == 0 || h == 3 || w != 1) world.BlockAccessor.SetBlock(knock.BlockId, Corner.AddCopy(w, h, 0));
        }

        [Fact]
        public void CompletedKnockFrameOpensAPortalThatSendsThePlayerIntoThePeacockDoorDream()
        {
            using var host = P025WorkstationTests.Start();
            var world = host.Server.WorldImpl;
            var player = host.Join("Dreamer");
            var knock = P025WorkstationTests.Place(host, "BlockoEsotericaKnock", "esoterica:blockoesoterica-knock", null, null);
            var portal = P025WorkstationTests.Place(host, "BlockMansusPortal", "esoterica:mansusportal", "BlockEntityMansusPortal", null);
            // The three lore books and the volume are registered on both sides; the test later
            // checks only the domain of the player's gift, not which item it is.
            foreach (var code in new[] { "lore3-lantern3", "lore3-forge3", "lore4-history4", "volume-proporticant" }) P025WorkstationTests.Item(host, "esoterica:" + code);
            BuildFrame(world, knock);
            // This is the lower inner cell; the portal fills it and the cell above it.
            var inside = Corner.AddCopy(1, 1, 0);
            Assert.Same(portal, world.BlockAccessor.GetBlock(inside));
            Assert.Same(portal, world.BlockAccessor.GetBlock(inside.UpCopy()));

            // The interaction returns true, and in the same call it clears the corner frame block
            // and the portal cell on the server and opens the dialog on the client.
            Assert.True(portal.OnBlockInteractStart(world, player, new BlockSelection { Position = inside.Copy() }));
            Assert.Equal(0, world.BlockAccessor.GetBlock(Corner).BlockId);
            Assert.Equal(0, world.BlockAccessor.GetBlock(inside).BlockId);
            var door = Assert.Single(host.Client.Gui.OpenedGuis.OfType<GuiDialogMansusPeacockDoor>());

            // The click reports true, closes the door dialog and opens exactly one story dialog.
            Assert.True(door.SingleComposer.GetButton("peacockDoorButton").Click());
            Assert.False(door.IsOpened());
            var story = Assert.Single(host.Client.Gui.OpenedGuis.OfType<GuiDialogMansusPeacockDoorStory>());
            // The gift is taken from the first non-empty hotbar slot.
            var given = player.InventoryManager.GetHotbarInventory().First(s => !s.Empty).Itemstack;
            Assert.Equal("esoterica", given.Collectible.Code.Domain);
            story.SingleComposer.GetButton("awakenButton").Click();
            Assert.Empty(host.Client.Gui.OpenedGuis.OfType<GuiDialogMansusPeacockDoorStory>());
        }

        [Fact]
        public void BreakingTheFrameRemovesThePortal()
        {
            using var host = P025WorkstationTests.Start();
            var world = host.Server.WorldImpl;
            var knock = P025WorkstationTests.Place(host, "BlockoEsotericaKnock", "esoterica:blockoesoterica-knock", null, null);
            var portal = P025WorkstationTests.Place(host, "BlockMansusPortal", "esoterica:mansusportal", "BlockEntityMansusPortal", null);
            BuildFrame(world, knock);
            // Removing the left post's block at height 2 is enough to clear both portal cells.
            world.BlockAccessor.SetBlock(0, Corner.AddCopy(0, 2, 0));
            Assert.Equal(0, world.BlockAccessor.GetBlock(Corner.AddCopy(1, 1, 0)).BlockId);
            Assert.Equal(0, world.BlockAccessor.GetBlock(Corner.AddCopy(1, 2, 0)).BlockId);
        }
    }
}
