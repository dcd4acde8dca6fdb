/*
 * Tests the TableExpansion mod's multi-block tables: a table item block places a width-by-length
 * footprint of cell blocks, each with a block entity pointing back to the table's origin, and
 * breaking any cell removes the whole table. Blocks are registered by hand from the mod's
 * registered block class, with codes expandedtable-type-fWxLc{li}{wi}-facing for cells and
 * expandedtable-type-itemWxL-north for the item. Placement goes through TryPlaceBlock with a
 * joined player, as in play, and the tests then read blocks and block entities back through the
 * server's block accessor.
 */
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.Common;
using TableExpansion;
using Xunit;

namespace Tests.P082
{
    public class P082TableExpansionTests
    {
        // The joined player stands at (512000, 120, 512000).
        static readonly BlockPos NorthOfPlayer = new BlockPos(512000, 120, 511990);
        /// <summary>
        /// Ten blocks east of the player, at the same height.
        /// </summary>
        static readonly BlockPos EastOfPlayer = new BlockPos(512010, 120, 512000);

        static GameHost Start() => TestHost.Start(typeof(TableExpansionMod), "082_TableExpansion");

        /// <summary>A block of the class the part registers, with the cell block entity, as a blocktype would give it.</summary>
        static Block AddTable(GameHost host, string code)
        {
            // Built from whatever type the class registry holds for BlockExpandedTable, so the
            // test exercises the mod's own block class rather than a plain Block.
            var block = (Block)Activator.CreateInstance(host.Server.ClassRegistry.GetBlockClass("BlockExpandedTable"));
            block.Code = new AssetLocation("tableexpansion", code);
            // Makes the world attach an ExpandedTablePart block entity wherever this block is
            // placed.
            block.EntityClass = "ExpandedTablePart";
            return host.Server.WorldImpl.AddBlock(block);
        }

        /// <summary>
        /// Registers one cell per length and width index, e.g. w=2, l=3 gives c00, c01, c10, c11,
        /// c20, c21, all for one facing; the item block it returns always ends in north.
        /// </summary>
        static Block AddTableSet(GameHost host, int w, int l, string facing)
        {
            for (int li = 0; li < l; li++)
                for (int wi = 0; wi < w; wi++) AddTable(host, $"expandedtable-normal-f{w}x{l}c{li}{wi}-{facing}");
            return AddTable(host, $"expandedtable-normal-item{w}x{l}-north");
        }

        /// <summary>
        /// Places the item as the given player clicking the top face at the given position, and
        /// passes back the failure code the block reports.
        /// </summary>
        static bool Place(GameHost host, IPlayer player, Block item, BlockPos at, out string failure)
        {
            failure = null;
            return item.TryPlaceBlock(host.Server.World, player, new ItemStack(item), new BlockSelection { Position = at, Face = BlockFacing.UP }, ref failure);
        }

        [Fact]
        public void PlacingAnItemFillsTheFootprintInFrontOfThePlayer()
        {
            using var host = Start();
            var player = host.Join("P082");
            var item = AddTableSet(host, 2, 3, "north");

            // Only north-facing cells exist in this set, and the player stands south of the
            // target.
            Assert.True(Place(host, player, item, NorthOfPlayer, out _));

            var acc = host.Server.World.BlockAccessor;
            // Facing north: length runs north (-Z), width east (+X).
            for (int li = 0; li < 3; li++)
                for (int wi = 0; wi < 2; wi++)
                {
                    // li steps north (-Z) and wi steps east (+X) from the origin, so cell c21 is
                    // at (1, 0, -2).
                    var pos = NorthOfPlayer.AddCopy(wi, 0, -li);
                    Assert.Equal($"expandedtable-normal-f2x3c{li}{wi}-north", acc.GetBlock(pos).Code.Path);
                    var be = (BEExpandedTablePart)acc.GetBlockEntity(pos);
                    // Every cell records the same origin, which is the placement target.
                    Assert.Equal(NorthOfPlayer, be.Origin);
                    Assert.Equal((2, 3, "north", "normal"), (be.Width, be.Length, be.Facing, be.TableType));
                }
            // One block past the width of 2 must stay air.
            Assert.Equal(0, acc.GetBlock(NorthOfPlayer.AddCopy(2, 0, 0)).BlockId);
        }

        [Fact]
        public void PlacementIsRefusedForABlockedCellAClaimOrAPlacedCell()
        {
            using var host = Start();
            var player = host.Join("P082");
            var item = AddTableSet(host, 2, 2, "north");
            var stone = host.Server.WorldImpl.AddBlock(new Block { Code = new AssetLocation("game:rock-granite") });
            var acc = host.Server.World.BlockAccessor;

            // Fills the spot of cell c11, at (1, 0, -1), with a plain granite block.
            acc.SetBlock(stone.BlockId, NorthOfPlayer.AddCopy(1, 0, -1));
            Assert.False(Place(host, player, item, NorthOfPlayer, out var failure));
            Assert.Equal("notreplaceable", failure);
            // The origin is still air, so a refused placement leaves no cells behind.
            Assert.Equal(0, acc.GetBlock(NorthOfPlayer).BlockId);

            acc.SetBlock(0, NorthOfPlayer.AddCopy(1, 0, -1));
            // A claim covering just the origin block is enough to refuse placement of the whole
            // footprint.
            host.Server.WorldImpl.ClaimsImpl.Areas.Add((NorthOfPlayer, NorthOfPlayer, "uid-someone"));
            Assert.False(Place(host, player, item, NorthOfPlayer, out _));
            host.Server.WorldImpl.ClaimsImpl.Areas.Clear();

            var cell = host.Server.World.GetBlock(new AssetLocation("tableexpansion:expandedtable-normal-f2x2c00-north"));
            // A cell block is not a table item, so it reports nofootprint.
            Assert.False(Place(host, player, cell, NorthOfPlayer, out failure));
            Assert.Equal("nofootprint", failure);
        }

        [Fact]
        public void BreakingOneCellClearsTheTableAndDropsOneNorthItem()
        {
            using var host = Start();
            var player = host.Join("P082");
            var item = AddTableSet(host, 2, 3, "east");
            Assert.True(Place(host, player, item, EastOfPlayer, out _));

            var world = host.Server.World;
            // Facing east: length runs east (+X), width south (+Z).
            var broken = EastOfPlayer.AddCopy(2, 0, 1);
            var block = world.BlockAccessor.GetBlock(broken);
            Assert.Equal("expandedtable-normal-f2x3c21-east", block.Code.Path);

            var drops = block.GetDrops(world, broken, player);
            // The one drop is the item block AddTableSet returned, which faces north, even though
            // the placed table faces east; pick-block gives the same block.
            Assert.Equal(item, Assert.Single(drops).Block);
            Assert.Equal(item, block.OnPickBlock(world, broken).Block);

            // Breaking one cell as the player must turn all six cells of the 2x3 footprint into
            // air.
            world.BlockAccessor.BreakBlock(broken, player);
            for (int li = 0; li < 3; li++)
                for (int wi = 0; wi < 2; wi++)
                {
                    var pos = EastOfPlayer.AddCopy(li, 0, wi);
                    Assert.Equal(0, world.BlockAccessor.GetBlock(pos).BlockId);
                }
            // The broken cell's block entity is gone as well.
            Assert.Null(world.BlockAccessor.GetBlockEntity(broken));
        }

        [Fact]
        public void RotationTurnsAndFlipMirrorsOnlyTheFacingPart()
        {
            using var host = Start();
            var cell = AddTable(host, "expandedtable-aged-f2x3c01-north");

            // Rotating by 90 turns north into east and 270 into west, keeping the aged type and
            // cell c01 unchanged.
            Assert.Equal("expandedtable-aged-f2x3c01-east", cell.GetRotatedBlockCode(90).Path);
            Assert.Equal("expandedtable-aged-f2x3c01-west", cell.GetRotatedBlockCode(270).Path);
            // Flipping across Z swaps north and south; across X north is left as it is.
            Assert.Equal("expandedtable-aged-f2x3c01-south", cell.GetHorizontallyFlippedBlockCode(EnumAxis.Z).Path);
            Assert.Equal("expandedtable-aged-f2x3c01-north", cell.GetHorizontallyFlippedBlockCode(EnumAxis.X).Path);
        }

        [Fact]
        public void CellStructureSurvivesSaveAndLoad()
        {
            var be = new BEExpandedTablePart { Pos = new BlockPos(1, 2, 3) };
            // Origin (4,5,6), width 3, length 2, facing west and type redmarble must all survive a
            // ToTreeAttributes and FromTreeAttributes round trip.
            be.InitStructure(new BlockPos(4, 5, 6), 3, 2, "west", "redmarble");
            var tree = new TreeAttribute();
            be.ToTreeAttributes(tree);

            var loaded = new BEExpandedTablePart();
            loaded.FromTreeAttributes(tree, null);
            Assert.Equal(new BlockPos(4, 5, 6), loaded.Origin);
            Assert.Equal((3, 2, "west", "redmarble"), (loaded.Width, loaded.Length, loaded.Facing, loaded.TableType));

            var bare = new TreeAttribute();
            new BEExpandedTablePart { Pos = new BlockPos(1, 2, 3) }.ToTreeAttributes(bare);
            var fresh = new BEExpandedTablePart();
            fresh.FromTreeAttributes(bare, null);
            // A part saved without InitStructure loads with a null Origin rather than some default
            // position.
            Assert.Null(fresh.Origin);
        }
    }
}
