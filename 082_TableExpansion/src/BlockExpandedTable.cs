/*
 * Places a whole table from one item as a grid of cell blocks, each with a code that carries the
 * type, the cell name and the facing. When any cell is removed, the rest of the grid goes with it.
 * The grid size comes from the item's code. TryPlaceBlock first checks every cell, then places
 * each one and gives its block entity the shared origin and size. OnBlockRemoved and the drop
 * methods read that block entity back, so a cell without it drops a 1x2 table and removes nothing
 * else. The rotate and flip overrides change only the facing part of the code.
 */
using System;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace TableExpansion
{
    public class BlockExpandedTable : Block
    {
        static readonly string[] Types = { "normal", "aged", "whitemarble", "greenmarble", "redmarble" };

        private string Orient { get { return LastCodePart(0); } }
        private string Part   { get { return LastCodePart(1); } }
        private string TType  { get { return LastCodePart(2); } }

        // "item1x2" -> w=1, l=2.
        private static bool TryParseItemSize(string part, out int w, out int l)
        {
            w = l = 0;
            if (part == null || !part.StartsWith("item")) return false;
            var p = part.Substring(4).Split('x');
            // Anything other than exactly two integer parts fails, for example "item1x2x3" or
            // "itemAx2".
            return p.Length == 2 && int.TryParse(p[0], out w) && int.TryParse(p[1], out l);
        }

        /// <summary>
        /// The cell name encodes the grid size and the cell's row li and column wi; li=1, wi=0 in a
        /// 2x3 grid gives "f2x3c10".
        /// </summary>
        private static string CellPart(int li, int wi, int width, int length)
            => $"f{width}x{length}c{li}{wi}";

        public override bool TryPlaceBlock(IWorldAccessor world, IPlayer byPlayer, ItemStack itemstack, BlockSelection blockSel, ref string failureCode)
        {
            if (!world.Claims.TryAccess(byPlayer, blockSel.Position, EnumBlockAccessFlags.Use)) {
                // On refusal the held slot is marked dirty, so the client's copy of the stack is
                // resent.
                byPlayer?.InventoryManager.ActiveHotbarSlot.MarkDirty();
                return false;
            }

            int gridW, gridL;
            // The size is read from this block's own code, so only the item variants, named
            // "itemWxL", can be placed this way.
            if (!TryParseItemSize(Part, out gridW, out gridL)) {
                failureCode = "nofootprint";
                return false;
            }

            // facing = the cardinal the player faces; sideDir = 90 degrees clockwise of it.
            // gridW cells extend along sideDir, gridL along facing.
            var facing  = SuggestedHVOrientation(byPlayer, blockSel)[0];
            var sideDir = facing.GetCW();
            string curType = TType;
            var origin = blockSel.Position;

            // first check all cells are clear.
            for (int li = 0; li < gridL; li++) {
                for (int wi = 0; wi < gridW; wi++) {
                    var pos = CellPos(origin, facing, sideDir, li, wi);
                    var cell = new BlockSelection { Position = pos, Face = BlockFacing.UP };
                    if (!CanPlaceBlock(world, byPlayer, cell, ref failureCode)) return false;
                }
            }

            // place each cell, then initialize its own block entity.
            for (int li = 0; li < gridL; li++) {
                for (int wi = 0; wi < gridW; wi++) {
                    var   pos = CellPos(origin, facing, sideDir, li, wi);
                    string cp = CellPart(li, wi, gridW, gridL);

                    // Each cell is its own block variant, looked up from the type, the cell name
                    // and the facing code.
                    var block = world.GetBlock(new AssetLocation("tableexpansion", $"expandedtable-{curType}-{cp}-{facing.Code}"));
                    if (block == null) {
                        failureCode = "noblock";
                        return false;
                    }

                    var cellSel = new BlockSelection { Position = pos, Face = BlockFacing.UP };
                    block.DoPlaceBlock(world, byPlayer, cellSel, itemstack);

                    var be = world.BlockAccessor.GetBlockEntity(pos) as BEExpandedTablePart;
                    // Every cell stores the same origin, size, facing and type, so the whole grid
                    // can be rebuilt from any one cell.
                    be?.InitStructure(origin, gridW, gridL, facing.Code, curType);
                }
            }

            return true;
        }

        private static BlockPos CellPos(BlockPos origin, BlockFacing facing, BlockFacing sideDir, int li, int wi)
        {
            // Rows advance along facing and columns along sideDir. With a facing normal of
            // (0,0,-1) and a sideDir normal of (1,0,0), li=1 and wi=2 give the offset (2,0,-1); Y
            // never changes.
            return origin.AddCopy(
                facing.Normali.X * li + sideDir.Normali.X * wi,
                0,
                facing.Normali.Z * li + sideDir.Normali.Z * wi
            );
        }

        public override void OnBlockRemoved(IWorldAccessor world, BlockPos pos)
        {
            // The footprint is read here, before the base call at the end of this method.
            var be = world.BlockAccessor.GetBlockEntity(pos) as BEExpandedTablePart;
            if (be != null && be.Origin != null) {
                var facing  = BlockFacing.FromCode(be.Facing) ?? BlockFacing.NORTH;
                var sideDir = facing.GetCW();
                for (int li = 0; li < be.Length; li++) {
                    for (int wi = 0; wi < be.Width; wi++) {
                        var cell = CellPos(be.Origin, facing, sideDir, li, wi);
                        // Skips the cell that is already being removed.
                        if (cell.X == pos.X && cell.Y == pos.Y && cell.Z == pos.Z) continue;
                        // Only cells that still hold a table block are set to air (id 0); any
                        // other block placed there since is left alone.
                        if (world.BlockAccessor.GetBlock(cell) is BlockExpandedTable) {
                            world.BlockAccessor.SetBlock(0, cell);
                        }
                    }
                }
            }
            base.OnBlockRemoved(world, pos);
        }

        public override ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
        {
            var item = CanonicalItem(world, pos);
            // If the item variant cannot be found, the cell drops nothing.
            return item == null ? Array.Empty<ItemStack>() : new[] { new ItemStack(item, 1) };
        }

        public override ItemStack OnPickBlock(IWorldAccessor world, BlockPos pos)
            => new ItemStack(CanonicalItem(world, pos) ?? this, 1);

        // the full table item whose size matches this block's footprint.
        private Block CanonicalItem(IWorldAccessor world, BlockPos pos)
        {
            string curType = TType;
            // These are the fallback values for a cell with no structure data: a 1x2 table of this
            // block's type.
            int gridW = 1, gridL = 2;
            var be = world.BlockAccessor.GetBlockEntity(pos) as BEExpandedTablePart;
            if (be != null && be.Origin != null) {
                curType = be.TableType;
                gridW   = be.Width;
                gridL   = be.Length;
            }
            // The item variant is always looked up with the north facing, whatever way the table
            // was placed.
            return world.GetBlock(new AssetLocation("tableexpansion", $"expandedtable-{curType}-item{gridW}x{gridL}-north"));
        }

        public override AssetLocation GetRotatedBlockCode(int angle)
        {
            var facing = BlockFacing.FromCode(Orient);
            if (facing == null) return Code;
            int oldIndex = facing.HorizontalAngleIndex;
            // GameMath.Mod keeps the index within 0 to 3 even when the subtraction goes negative.
            // With oldIndex 0 and angle 90, this gives Mod(-1,4) = 3.
            int newIndex = GameMath.Mod(oldIndex - angle / 90, 4);
            return CodeWithParts(TType, Part, BlockFacing.HORIZONTALS_ANGLEORDER[newIndex].Code);
        }

        public override AssetLocation GetHorizontallyFlippedBlockCode(EnumAxis axis)
        {
            var facing = BlockFacing.FromCode(Orient);
            if (facing == null) return Code;
            // A facing on the flip axis swaps to its opposite, and one across that axis stays as
            // it is.
            var flipped = facing.Axis == axis ? facing.Opposite : facing;
            return CodeWithParts(TType, Part, flipped.Code);
        }
    }
}
