/*
 * Holds the footprint that one cell of a multi-block table belongs to: the origin cell, width,
 * length, facing and table type. InitStructure fills these fields and marks the entity dirty so it
 * is saved and synced. ToTreeAttributes and FromTreeAttributes write and read the same values
 * under short keys.
 */
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace TableExpansion
{
    public class BEExpandedTablePart : BlockEntity
    {
        public BlockPos Origin = null;
        public int    Width  = 1;
        public int    Length = 1;
        public string Facing = "north";
        public string TableType = "normal";

        public void InitStructure(BlockPos origin, int width, int length, string facing, string type)
        {
            // The origin is copied, so later changes to the caller's position object do not move
            // the stored origin.
            Origin    = origin.Copy();
            Width     = width;
            Length    = length;
            Facing    = facing;
            TableType = type;
            // Without this call the new footprint would not be saved or sent to clients.
            MarkDirty();
        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
            if (Origin != null) {
                tree.SetInt("ox", Origin.X);
                tree.SetInt("oy", Origin.Y);
                tree.SetInt("oz", Origin.Z);
            }
            tree.SetInt("w", Width);
            tree.SetInt("l", Length);
            tree.SetString("facing", Facing);
            tree.SetString("type", TableType);
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
        {
            base.FromTreeAttributes(tree, worldForResolving);
            // The origin is written only when it is set, so a missing "ox" key leaves Origin
            // unchanged, which is null for a fresh entity; the other fields fall back to the same
            // defaults as their initializers.
            if (tree.HasAttribute("ox")) {
                Origin = new BlockPos(
                    tree.GetInt("ox", 0),
                    tree.GetInt("oy", 0),
                    tree.GetInt("oz", 0)
                );
            }
            Width     = tree.GetInt("w", 1);
            Length    = tree.GetInt("l", 1);
            Facing    = tree.GetString("facing", "north");
            TableType = tree.GetString("type", "normal");
        }
    }
}
