/*
 * Two tests for the grail gate on a server world. The first registers a frame block, the gate and
 * the red honey item, then builds the 3-wide, 4-tall frame upright along Z. It checks that the
 * gate appears in the upper inner cell, fills a bucket under it one litre per five seconds, and
 * vanishes when a frame block is removed. The second puts a bowl stack that carries a nested
 * ucontents stack into a bucket, and checks that placing the gate above the bucket empties that
 * attribute.
 */
using Esoterica;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;
using Xunit;

namespace Tests.P025
{
    /// <summary>The 3×4 grail frame opens a gate that drips red honey into the container below it.</summary>
    public class P025GrailGateTests
    {
        [Fact]
        public void CompletedGrailFrameOpensAGateThatFillsTheBucketBelowALitreEveryFiveSeconds()
        {
            using var host = P025WorkstationTests.Start();
            var world = host.Server.WorldImpl;
            var corner = new BlockPos(30, 5, 30);
            // The frame and the gate are registered on both sides but not placed (pos null); the
            // returned server blocks give the ids used below.
            var frame = P025WorkstationTests.Place(host, "BlockoEsotericaGrail", "esoterica:blockoesoterica2-grail", null, null);
            var gate = P025WorkstationTests.Place(host, null, "esoterica:grailgate", "BlockEntityGrailGate", null);
            // itemsPerLitre 100 is what makes one litre equal to a stack of 100 honey items in the
            // asserts below.
            var honey = world.AddItem(new Item { Code = new AssetLocation("esoterica:redhoneyportion"), Attributes = JsonObject.FromJson("{ waterTightContainerProps: { itemsPerLitre: 100 } }") });
            host.Server.RegisterBlockEntityClass("Bucket", typeof(BlockEntityBucket));
            var bucket = world.AddBlock(new BlockLiquidContainerBase { Code = new AssetLocation("game:bucket"), EntityClass = "Bucket" });
            // With h 0..3 and w 0..2, every cell except w 1 at h 1 and 2 gets a frame block: 10
            // blocks around a 1×2 hole, at a fixed x.
            for (int h = 0; h < 4; h++)
                for (int w = 0; w < 3; w++)
                    if (h == 0 || h == 3 || w != 1) world.BlockAccessor.SetBlock(frame.BlockId, corner.AddCopy(0, h, w));
            // Completing the frame puts the gate at h 2, w 1, the upper cell of the hole.
            var gatePos = corner.AddCopy(0, 2, 1);
            Assert.Same(gate, world.BlockAccessor.GetBlock(gatePos));

            // The bucket goes in the lower cell of the hole, straight under the gate.
            world.BlockAccessor.SetBlock(bucket.BlockId, gatePos.DownCopy());
            var be = (BlockEntityBucket)world.BlockAccessor.GetBlockEntity(gatePos.DownCopy());
            // 5.1 s covers one five-second drip, giving 100 items (one litre); 5 s more makes 200.
            host.Tick(5100);
            Assert.Same(honey, be.Inventory[0].Itemstack.Collectible);
            Assert.Equal(100, be.Inventory[0].StackSize);
            host.Tick(5000);
            Assert.Equal(200, be.Inventory[0].StackSize);

            // Clearing the corner breaks the frame, and the gate in its upper cell goes with it.
            world.BlockAccessor.SetBlock(0, corner);
            Assert.Equal(0, world.BlockAccessor.GetBlock(gatePos).BlockId);
        }

        [Fact]
        public void GateLoadedAboveAContainerClearsAStackMisstoredAsItsUcontents()
        {
            using var host = P025WorkstationTests.Start();
            var world = host.Server.WorldImpl;
            var at = new BlockPos(32, 5, 32);
            var gate = P025WorkstationTests.Place(host, null, "esoterica:grailgate", "BlockEntityGrailGate", null);
            host.Server.RegisterBlockEntityClass("Bucket", typeof(BlockEntityBucket));
            var bucket = world.AddBlock(new BlockLiquidContainerBase { Code = new AssetLocation("game:bucket"), EntityClass = "Bucket" });
            var bowl = new ItemStack(world.AddItem(new Item { Code = new AssetLocation("game:bowl-fired") }));
            // The bowl's ucontents attribute holds another bowl stack, which is the stored shape
            // the gate must clear.
            bowl.Attributes.SetItemstack("ucontents", new ItemStack(bowl.Collectible));
            world.BlockAccessor.SetBlock(bucket.BlockId, at);
            ((BlockEntityBucket)world.BlockAccessor.GetBlockEntity(at)).Inventory[0].Itemstack = bowl;

            // Only placing the gate above the bucket triggers the clearing; the same bowl object
            // is then inspected.
            world.BlockAccessor.SetBlock(gate.BlockId, at.UpCopy());
            // The nested ucontents tree ends up with no entries.
            Assert.Equal(0, ((ITreeAttribute)bowl.Attributes["ucontents"]).Count);
        }
    }
}
