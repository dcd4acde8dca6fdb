/*
 * Tests the beam extractor behaviour of the beam tools mod: a held tool that, with shift held,
 * removes support beams with an end in the clicked cell and wears the tool by toolCost per beam.
 * With ctrl it targets the beams of the neighbouring block instead. P005BeamHolder gives any block
 * a support beam block entity behaviour. Start builds the host, tool and player, Place sets a
 * block and adds beams to it, and Use runs the hold-to-use interaction to the end.
 */
using System;
using System.Linq;
using BeamTools;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.Common;
using Vintagestory.GameContent;
using Xunit;

namespace Tests.P005
{
    /// <summary>A block entity that holds support beams.</summary>
    public class P005BeamHolder : BlockEntity
    {
        /// <summary>
        /// The behaviour is added in the constructor, so every instance created for the
        /// "P005BeamHolder" entity class carries beams.
        /// </summary>
        public P005BeamHolder() { Behaviors.Add(new BEBehaviorSupportBeam(this)); }
    }

    public class P005BeamToolsTests
    {
        static (GameHost host, ServerPlayer player, Item tool, Block plank) Start(int durability, int toolCost)
        {
            var host = TestHost.Start(typeof(BeamExtractorMod), "005_BeamTools");
            var world = host.Server.WorldImpl;
            // Registered after the host starts but before any block using this entity class is
            // placed.
            host.Server.RegisterBlockEntityClass("P005BeamHolder", typeof(P005BeamHolder));
            var plank = world.AddBlock(new Block { Code = new AssetLocation("game:planks-oak") });
            var tool = new Item { Code = new AssetLocation("beamtools:extractor"), Durability = durability };
            // The behaviour type is looked up in the class registry by its registered name and
            // constructed with the tool as its collectible.
            var bh = (CollectibleBehavior)Activator.CreateInstance(host.Server.ClassRegistry.GetCollectibleBehaviorClass("beamtools:beamextractor"), tool);
            // useTime 0.5 is the duration Use steps through; toolCost is the durability taken per
            // removed beam.
            bh.Initialize(JsonObject.FromJson("{ toolCost: " + toolCost + ", useTime: 0.5 }"));
            tool.CollectibleBehaviors = new[] { bh };
            world.AddItem(tool);
            var player = host.Join("Builder");
            // Shift stays held for every use in these tests.
            player.Entity.Controls.ShiftKey = true;
            player.InventoryManager.ActiveHotbarSlot.Itemstack = new ItemStack(tool);
            return (host, player, tool, plank);
        }

        static BEBehaviorSupportBeam Place(GameHost host, Block block, BlockPos pos, Block plank, params Vec3d[] ends)
        {
            host.Server.WorldImpl.BlockAccessor.SetBlock(block.BlockId, pos);
            var beams = host.Server.WorldImpl.BlockAccessor.GetBlockEntity(pos).GetBehavior<BEBehaviorSupportBeam>();
            // Each beam starts at the host block's centre, local 0.5, 0.5, 0.5, ends at the given
            // local point and uses the plank as its material.
            foreach (var end in ends) beams.AddBeam(new Vec3d(0.5, 0.5, 0.5), end, plank);
            return beams;
        }

        static bool Use(Item tool, ServerPlayer player, BlockSelection sel)
        {
            var slot = player.InventoryManager.ActiveHotbarSlot;
            var handling = EnumHandHandling.NotHandled;
            // firstEvent is true. If the tool leaves the hand handling other than Handled, nothing
            // was targeted and Use returns false without stepping.
            tool.OnHeldInteractStart(slot, player.Entity, sel, null, true, ref handling);
            if (handling != EnumHandHandling.Handled) return false;
            // At 0.2 seconds, under the useTime of 0.5, the interaction goes on; at 0.5 it ends,
            // and the asserts after Use see the finished result.
            Assert.True(tool.OnHeldInteractStep(0.2f, slot, player.Entity, sel, null));
            Assert.False(tool.OnHeldInteractStep(0.5f, slot, player.Entity, sel, null));
            return true;
        }

        [Fact]
        public void ShiftClickOnABeamEndRemovesTheBeamBlockAndWearsTheTool()
        {
            var (host, player, tool, plank) = Start(10, 2);
            using var _ = host;
            var beamBlock = host.Server.WorldImpl.AddBlock(new BlockSupportBeam { Code = new AssetLocation("game:supportbeam"), EntityClass = "P005BeamHolder" });
            var pos = new BlockPos(10, 5, 3);
            // The end at local 0.5, 0.5, 3.5 from (10, 5, 3) lies in cell (10, 5, 6).
            Place(host, beamBlock, pos, plank, new Vec3d(0.5, 0.5, 3.5));
            var help = tool.GetHeldInteractionHelp(player.InventoryManager.ActiveHotbarSlot);
            // Two help entries are offered, extraction from inside and from outside, given as
            // language codes.
            Assert.Equal(new[] { "beamtools:heldhelp-extract-beam-inside", "beamtools:heldhelp-extract-beam-outside" }, help.Select(h => h.ActionLangCode));

            // Clicked on the cell of the far end.
            Assert.True(Use(tool, player, new BlockSelection(new BlockPos(10, 5, 6), BlockFacing.UP, null)));

            // Removing the only beam of a support beam block leaves block id 0 at its position.
            Assert.Equal(0, host.Server.WorldImpl.BlockAccessor.GetBlockId(pos));
            Assert.Empty(host.Server.ModLoader.GetModSystem<ModSystemSupportBeamPlacer>().GetSbData(pos).Beams);
            // 10 durability less one beam at cost 2 leaves 8.
            Assert.Equal(8, tool.GetRemainingDurability(player.InventoryManager.ActiveHotbarSlot.Itemstack));
        }

        [Fact]
        public void ABeamStartingTwoCellsBelowAndBesideItsHostBlockIsFoundAndRemoved()
        {
            var (host, player, tool, plank) = Start(10, 2);
            using var _ = host;
            var beamBlock = host.Server.WorldImpl.AddBlock(new BlockSupportBeam { Code = new AssetLocation("game:supportbeam"), EntityClass = "P005BeamHolder" });
            var pos = new BlockPos(10, 5, 3);
            var beams = Place(host, beamBlock, pos, plank);
            // The start at local (0.5, −1.5, −1.5) from (10, 5, 3) is absolute (10.5, 3.5, 1.5),
            // cell (10, 3, 1): two cells below and two beside the host.
            beams.AddBeam(new Vec3d(0.5, -1.5, -1.5), new Vec3d(3.5, -1.5, -1.5), plank);

            // Clicking the start cell is enough to find a beam whose host is two cells away.
            Assert.True(Use(tool, player, new BlockSelection(new BlockPos(10, 3, 1), BlockFacing.UP, null)));

            Assert.Equal(0, host.Server.WorldImpl.BlockAccessor.GetBlockId(pos));
        }

        [Fact]
        public void CtrlTargetsTheNeighbourDurabilityCapsTheCountAndClaimsBlock()
        {
            var (host, player, tool, plank) = Start(5, 2);
            using var _ = host;
            var stone = host.Server.WorldImpl.AddBlock(new Block { Code = new AssetLocation("game:rock-granite"), EntityClass = "P005BeamHolder" });
            var pos = new BlockPos(0, 5, 0);
            // Three beams from the granite host at (0, 5, 0), ending in cells (0, 5, 2), (2, 5, 0)
            // and (0, 7, 0); none starts or ends in (0, 4, 0).
            var beams = Place(host, stone, pos, plank, new Vec3d(0.5, 0.5, 2.5), new Vec3d(2.5, 0.5, 0.5), new Vec3d(0.5, 2.5, 0.5));
            // Clicked on the up face of the cell below the host, so the neighbour on that face is
            // the host cell (0, 5, 0).
            var below = new BlockSelection(new BlockPos(0, 4, 0), BlockFacing.UP, null);

            // Without ctrl the clicked cell itself holds no beam end.
            Assert.False(Use(tool, player, below));
            player.Entity.Controls.CtrlKey = true;
            // 5 durability at cost 2 pays for 2 of the 3 beams; the host block stays and each beam drops its plank.
            Assert.True(Use(tool, player, below));
            Assert.Single(beams.Beams);
            // The granite host block stays in place after its beams are taken.
            Assert.Same(stone, host.Server.WorldImpl.BlockAccessor.GetBlock(pos));
            Assert.Equal(2, host.Server.WorldImpl.LoadedEntities.Values.OfType<EntityItem>().Count(e => e.Itemstack.Collectible == plank));
            // 5 − 2 × 2 = 1 durability left, too little for the third beam.
            Assert.Equal(1, tool.GetRemainingDurability(player.InventoryManager.ActiveHotbarSlot.Itemstack));

            // Someone else's claim: nothing to extract.
            player.InventoryManager.ActiveHotbarSlot.Itemstack = new ItemStack(tool);
            // A claim covering the host and held by another uid leaves the tool nothing it may
            // extract.
            host.Server.WorldImpl.ClaimsImpl.Areas.Add((new BlockPos(-5, 0, -5), new BlockPos(5, 10, 5), "uid-Other"));
            Assert.False(Use(tool, player, below));
            Assert.Single(beams.Beams);
        }
    }
}
