/*
 * Runs the ManualQuenching mod in a host with one player, "Smith". The player holds a heated item
 * with right mouse down and aims at water, a half-slab under fluid-layer water or a barrel.
 * Sneaking with a water bucket in the off hand is also tried. Ticks then advance time, and each
 * test reads the held stack's temperature and counts the sizzle sounds. Quenching lowers the
 * temperature in steps of 50 and ends at 0. It stops when right mouse is released, when the hotbar
 * slot changes, or when a new stack is put in the slot.
 */
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.Common;
using Xunit;

namespace Tests.P041
{
    public class P041ManualQuenchingTests
    {
        /// <summary>
        /// Stands in for a barrel: a block entity whose container inventory has a water portion in
        /// its second slot.
        /// </summary>
        class P041Barrel : BlockEntity, IBlockEntityContainer
        {
            public InventoryGeneric Inv;
            public IInventory Inventory => Inv;
        }

        static readonly BlockPos Target = new BlockPos(10, 50, 10);

        static GameHost Start(out ServerPlayer player)
        {
            var host = TestHost.Start(typeof(global::ManualQuenching), "041_part");
            player = host.Join("Smith");
            return host;
        }

        /// <summary>
        /// Registers the item, sets its temperature and puts it in the active hotbar slot with
        /// right mouse held, which is the input the quench acts on. It returns the stack so its
        /// temperature can be read later.
        /// </summary>
        static ItemStack Hold(GameHost host, ServerPlayer player, string code, float temperature)
        {
            var item = host.Server.WorldImpl.AddItem(new Item { Code = new AssetLocation("game:" + code) });
            var stack = new ItemStack(item);
            item.SetTemperature(host.Server.World, stack, temperature);
            player.InventoryManager.ActiveHotbarSlot.Itemstack = stack;
            player.Entity.Controls.RightMouseDown = true;
            return stack;
        }

        /// <summary>Puts a block of that code in both worlds.</summary>
        static void Put(GameHost host, string code, BlockPos pos, int layer = BlockLayersAccess.Default, Cuboidf[] selectionBoxes = null)
        {
            // Each world gets its own registration and placement at the same position.
            foreach (var api in new CoreAPIBase[] { host.Server, host.Client })
            {
                var block = api.WorldImpl.AddBlock(new Block { Code = new AssetLocation("game:" + code), SelectionBoxes = selectionBoxes });
                // The layer argument lets a block go in the fluid layer, on top of a solid block
                // at the same position.
                api.World.BlockAccessor.SetBlock(block.BlockId, pos, layer);
            }
        }

        static void LookAtWater(GameHost host)
        {
            Put(host, "water-still-7", Target);
            // Aims at the top face of the water block.
            TestHost.Aim(host, Target, BlockFacing.UP);
        }

        static float Temp(GameHost host, ItemStack stack) => stack.Collectible.GetTemperature(host.Server.World, stack);

        /// <summary>
        /// Counts every played sound whose name contains "sizzle" over the whole run.
        /// </summary>
        static int Sizzles(GameHost host) => host.Server.WorldImpl.Sounds.Count(s => s.Contains("sizzle"));

        [Fact]
        public void LookingAtWater_CoolsHeldItemStepwiseToZero_WithOneSizzle()
        {
            using var host = Start(out var player);
            LookAtWater(host);
            var stack = Hold(host, player, "ingot-iron", 420);

            // The first 50-degree step arrives within 400 ticks. The next 200 ticks bring one more
            // step, so later steps are 200 apart.
            host.Tick(400);
            Assert.Equal(370, Temp(host, stack));
            host.Tick(200);
            Assert.Equal(320, Temp(host, stack));
            // 270, 220, 170, 120, 70, 20, then below 50 the last step sets 0.
            host.Tick(1400);
            // 1400 ticks allow seven 200-tick steps.
            Assert.Equal(0, Temp(host, stack));
            host.Tick(1000);
            Assert.Equal(0, Temp(host, stack));
            // The whole chain from 420 down to 0 plays only one sizzle.
            Assert.Equal(1, Sizzles(host));
        }

        [Fact]
        public void ReleasingRightMouse_StopsTheChain()
        {
            using var host = Start(out var player);
            LookAtWater(host);
            var stack = Hold(host, player, "ingot-iron", 420);
            host.Tick(400);
            player.Entity.Controls.RightMouseDown = false;
            host.Tick(400);
            float after = Temp(host, stack);
            host.Tick(2000);
            Assert.Equal(after, Temp(host, stack));
            // After release, at most the step already due can land (at most 370 to 320), and the
            // temperature then stays fixed.
            Assert.True(after >= 320);
        }

        [Fact]
        public void ItemBelowFiftyDegrees_IsNotQuenched()
        {
            using var host = Start(out var player);
            LookAtWater(host);
            var stack = Hold(host, player, "ingot-iron", 40);
            host.Tick(1000);
            // A start of 40, which is under 50, leaves the temperature and the sound count
            // unchanged.
            Assert.Equal(40, Temp(host, stack));
            Assert.Equal(0, Sizzles(host));
        }

        [Fact]
        public void SwitchingHotbarSlot_EndsTheQuench()
        {
            using var host = Start(out var player);
            LookAtWater(host);
            var stack = Hold(host, player, "ingot-iron", 420);
            host.Tick(400);
            player.Inventory.ActiveHotbarSlotNumber = 1;
            host.Tick(2000);
            // After the slot change the stack keeps the 370 it had after the first step.
            Assert.Equal(370, Temp(host, stack));
        }

        [Fact]
        public void FreshIngotPutIntoTheSameSlot_IsNotQuenchedByTheRunningChain()
        {
            using var host = Start(out var player);
            LookAtWater(host);
            Hold(host, player, "ingot-iron", 420);
            host.Tick(400);
            // The player looks up at the sky.
            TestHost.Aim(host, Target.UpCopy(9).ToCenter(), Target.UpCopy(2).ToCenter());
            // The copper ingot is a new stack in the same slot, aimed away from water, and it
            // keeps its 420.
            var fresh = Hold(host, player, "ingot-copper", 420);
            host.Tick(2000);
            Assert.Equal(420, Temp(host, fresh));
        }

        [Fact]
        public void FaceTouchingFluidLayerWater_CountsAsWater()
        {
            using var host = Start(out var player);
            // The slab's selection box covers only the lower half, so its top face sits inside the
            // block, below the water above it.
            Put(host, "slab-granite-down", Target, selectionBoxes: new[] { new Cuboidf(0, 0, 0, 1, 0.5f, 1) });
            Put(host, "water-still-7", Target.UpCopy(), BlockLayersAccess.Fluid);
            // Aimed at the slab's bottom face, which does not touch the water, so no quench
            // happens.
            TestHost.Aim(host, Target, BlockFacing.DOWN);
            var stack = Hold(host, player, "ingot-iron", 420);
            host.Tick(400);
            Assert.Equal(420, Temp(host, stack));

            // From the side, under the water, the aim meets the slab's top.
            TestHost.Aim(host, Target.ToCenter(), new Vec3d(Target.X + 0.5, Target.Y + 0.95, Target.Z - 1.5));
            host.Tick(400);
            Assert.Equal(370, Temp(host, stack));
        }

        [Fact]
        public void WaterBucketInOffHand_QuenchesHeldItemOnlyWhileSneaking()
        {
            using var host = Start(out var player);
            var bucket = host.Server.WorldImpl.AddItem(new Item { Code = new AssetLocation("game:bucket-water") });
            player.InventoryManager.OffhandHotbarSlot.Itemstack = new ItemStack(bucket);
            var stack = Hold(host, player, "ingot-iron", 420);
            host.Tick(400);
            // With the bucket in the off hand but no sneak, the ingot keeps its 420.
            Assert.Equal(420, Temp(host, stack));

            player.Entity.Controls.Sneak = true;
            host.Tick(400);
            Assert.Equal(370, Temp(host, stack));
        }

        [Fact]
        public void SneakingAtContainerWithWaterPortion_Quenches()
        {
            using var host = Start(out var player);
            var world = host.Server.WorldImpl;
            var portion = world.AddItem(new Item { Code = new AssetLocation("game:waterportion") });
            // Inventory slot 1 gets 10 water portions; slot 0 stays empty.
            var barrel = new P041Barrel { Pos = Target.Copy(), Inv = new InventoryGeneric(2, "barrel-1", host.Server) };
            barrel.Inv[1].Itemstack = new ItemStack(portion, 10);
            Put(host, "barrel", Target);
            // The block entity is put directly into the server accessor's block entity table at a
            // copy of Target.
            world.BlockAccessorImpl.BlockEntities[Target.Copy()] = barrel;
            TestHost.Aim(host, Target, BlockFacing.UP);
            player.Entity.Controls.Sneak = true;
            var stack = Hold(host, player, "ingot-iron", 420);
            host.Tick(400);
            Assert.Equal(370, Temp(host, stack));
        }
    }
}
