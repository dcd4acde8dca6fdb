/*
 * Tests the temporal butcher box on a started test host, on the server side and on the client
 * side. Boxes registers the off and on variants of the box and places the off one at Pos. The
 * tests then call block and block entity methods directly and assert on the world, the block
 * entity's fields and the open GUIs. The first test covers fuelling the box with gears and running
 * out. The second covers hover help, and the third covers opening and closing the box dialog.
 */
using System;
using System.Linq;
using System.Text;
using Butchering.src.common;
using Butchering.src.common.blockentity;
using butchering.src.Client;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.Common;
using Xunit;

namespace Tests.P007
{
    public class P007ButcherBoxTests
    {
        static readonly BlockPos Pos = new BlockPos(3, 4, 5);

        /// <summary>Both variants of the box on one side's world, the off one placed at Pos.</summary>
        static (Block off, Block on) Boxes(CoreAPIBase api, WorldImpl world)
        {
            Block Box(string state, string attributes)
            {
                // The block class comes from the class registry, so the mod's own box class is
                // instantiated and not a plain Block.
                var block = (Block)Activator.CreateInstance(api.ClassRegistry.GetBlockClass("BlockTemporalButcherBox"));
                block.Code = new AssetLocation("butchering", "temporalbutcherbox-" + state);
                block.VariantStrict["state"] = state;
                block.EntityClass = "TemporalButcherBox";
                block.Attributes = JsonObject.FromJson(attributes);
                return world.AddBlock(block);
            }
            // The two perish multipliers differ (1 off, 0.1 on) so that the inventory's multiplier
            // shows which variant is standing at Pos.
            var off = Box("off", "{ transitionSpeedMul: { Perish: 1 } }");
            var on = Box("on", "{ transitionSpeedMul: { Perish: 0.1 } }");
            // Only the off variant is placed, so every test starts with an unpowered box.
            world.BlockAccessor.SetBlock(off.BlockId, Pos);
            return (off, on);
        }

        [Fact]
        public void TemporalGearsSwitchTheBoxOnStackTimeAndItRunsOut()
        {
            using var host = TestHost.Start(typeof(ButcheringModSystem), "007_Butcheringsrccommon");
            var world = host.Server.WorldImpl;
            var (off, on) = Boxes(host.Server, world);
            var gear = world.AddItem(new Item { Code = new AssetLocation("game:gear-temporal") });
            var player = host.Join("Butcher");
            var slot = player.InventoryManager.ActiveHotbarSlot;
            // Two gears, because each interaction consumes one and the test fuels the box twice.
            slot.Itemstack = new ItemStack(gear, 2);
            var be = (BlockEntityTemporalButcherBox)world.BlockAccessor.GetBlockEntity(Pos);
            var sel = new BlockSelection { Position = Pos.Copy() };
            // Captured before any interaction; every turnOffAt expectation is measured from this
            // hour.
            double start = world.Calendar.TotalHours;
            var fish = new ItemStack(world.AddItem(new Item { Code = new AssetLocation("game:fish-raw") }));

            Assert.True(off.OnBlockInteractStart(world, player, sel));
            Assert.Same(on, world.BlockAccessor.GetBlock(Pos));
            // One gear buys 288 hours, counted from the current calendar time.
            Assert.Equal(start + 288, be.turnOffAt);
            Assert.Equal(0.1f, be.Inventory.GetTransitionSpeedMul(EnumTransitionType.Perish, fish));
            // A second gear on a running box extends from the existing deadline (288 + 288 = 576),
            // not from now.
            Assert.True(on.OnBlockInteractStart(world, player, sel));
            Assert.Equal(start + 576, be.turnOffAt);
            Assert.True(slot.Empty);

            // 570 is still below the 576-hour deadline, so ticking must leave the box on and
            // report hours left.
            world.CalendarImpl.TotalHoursValue = start + 570;
            // Ticks the host so the block entity's timer compares the calendar with turnOffAt.
            host.Tick(1200);
            Assert.Same(on, world.BlockAccessor.GetBlock(Pos));
            var info = new StringBuilder();
            be.GetBlockInfo(player, info);
            Assert.Equal("butchering:temporalbutcherbox-hours-left", info.ToString().Trim());

            // 577 passes the 576-hour deadline, so the next tick swaps the block back to off and
            // the perish multiplier returns to 1.
            world.CalendarImpl.TotalHoursValue = start + 577;
            host.Tick(1200);
            Assert.Same(off, world.BlockAccessor.GetBlock(Pos));
            Assert.Equal(1f, be.Inventory.GetTransitionSpeedMul(EnumTransitionType.Perish, fish));
            info.Clear();
            be.GetBlockInfo(player, info);
            Assert.Equal("butchering:temporalbutcherbox-out-of-power", info.ToString().Trim());
        }

        [Fact]
        public void HoverHelpOffersATemporalGear()
        {
            using var host = TestHost.Start(typeof(ButcheringModSystem), "007_Butcheringsrccommon");
            // Runs on the client world, where interaction help is built.
            var world = host.Client.WorldImpl;
            // The gear item is registered before the boxes, so the help can find it when it builds
            // its stack list.
            var gear = world.AddItem(new Item { Code = new AssetLocation("game:gear-temporal") });
            var (off, _) = Boxes(host.Client, world);
            var help = Assert.Single(off.GetPlacedBlockInteractionHelp(world, new BlockSelection { Position = Pos.Copy() }, null));
            Assert.Equal("butchering:temporalbutcherbox-add-temporal-gear", help.ActionLangCode);
            Assert.Equal(EnumMouseButton.Right, help.MouseButton);
            Assert.Equal(gear, Assert.Single(help.Itemstacks).Collectible);
        }

        /// <summary>
        /// Toggling works by interacting: the first use opens the dialog and the second closes it.
        /// </summary>
        [Fact]
        public void RightClickWithoutAGearTogglesTheBoxDialog()
        {
            using var host = TestHost.Start(typeof(ButcheringModSystem), "007_Butcheringsrccommon");
            // Joining first makes world.Player available on the client.
            host.Join("Butcher");
            var world = host.Client.WorldImpl;
            var (off, _) = Boxes(host.Client, world);
            var player = world.Player;
            var be = (BlockEntityTemporalButcherBox)world.BlockAccessor.GetBlockEntity(Pos);
            var sel = new BlockSelection { Position = Pos.Copy() };

            Assert.True(off.OnBlockInteractStart(world, player, sel));
            var dialog = Assert.Single(host.Client.Gui.OpenedGuis.OfType<GuiDialogTemporalButcherBox>());
            Assert.True(dialog.SingleComposer.Composed);
            // The dialog's slot grid is bound to the block entity's own inventory object, not a
            // copy.
            Assert.Same(be.Inventory, dialog.SingleComposer.GetSlotGrid("slots").inventory);
            Assert.Equal(8, be.Inventory.Count);
            Assert.True(be.Inventory.HasOpened(player));
            Assert.Contains("game:sounds/block/metaldoor", world.Sounds);

            Assert.True(off.OnBlockInteractStart(world, player, sel));
            Assert.Empty(host.Client.Gui.OpenedGuis.OfType<GuiDialogTemporalButcherBox>());
            Assert.False(be.Inventory.HasOpened(player));

            // The server asks the client to close the box.
            off.OnBlockInteractStart(world, player, sel);
            // A close packet with no data closes the dialog that the unnumbered call just reopened
            // and releases the inventory for the player.
            be.OnReceivedServerPacket((int)EnumBlockContainerPacketId.CloseInventory, null);
            Assert.Empty(host.Client.Gui.OpenedGuis.OfType<GuiDialogTemporalButcherBox>());
            Assert.False(be.Inventory.HasOpened(player));
        }
    }
}
