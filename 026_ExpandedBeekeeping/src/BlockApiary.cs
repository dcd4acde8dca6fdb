/*
 * Makes a block that turns to face the player who places it, and turns its selection and collision
 * boxes to match. On placement it snaps the direction from the clicked point to the player to the
 * nearest quarter turn. It adds a half turn to that and stores the result as MeshAngle on the
 * BlockEntityApiary. Interactions go to that entity when it exists. Box queries read the angle
 * back, using 0 without an entity. They rotate every box about the block centre by the snapped
 * quarter and reverse the list for quarters 0 and 2.
 */
using System;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Server;
using Vintagestory.API.MathTools;

namespace ExpandedBeekeeping
{
    public class BlockApiary : Block
    {
        public override bool DoPartialSelection(IWorldAccessor world, BlockPos pos)
        {
            return true;
        }

        public override bool DoPlaceBlock(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, ItemStack byItemStack)
        {
            bool result = base.DoPlaceBlock(world, byPlayer, blockSel, byItemStack);
            // If base placement fails there is no block entity to orient.
            if (!result) return false;

            if (world.BlockAccessor.GetBlockEntity(blockSel.Position) is BlockEntityApiary be)
            {
                // When placement was offset from the clicked block, step back to the clicked
                // block, because HitPosition is measured from that block.
                BlockPos pos = blockSel.DidOffset ? blockSel.Position.AddCopy(blockSel.Face.Opposite) : blockSel.Position;
                double diffX = byPlayer.Entity.Pos.X - (pos.X + blockSel.HitPosition.X);
                double diffZ = byPlayer.Entity.Pos.Z - (pos.Z + blockSel.HitPosition.Z);
                // Snaps the player's bearing to a quarter turn. A player toward +X gives
                // Atan2(1,0)=π/2, which rounds to 1 and gives yaw π/2. A player toward +Z gives
                // Atan2(0,1)=0 and yaw 0.
                float yaw = (int)Math.Round(Math.Atan2(diffX, diffZ) / (Math.PI / 2)) * (float)(Math.PI / 2);
                be.MeshAngle = yaw + GameMath.PI;
                // Marks the entity changed so the new angle is saved and redrawn.
                be.MarkDirty(true);
            }

            return true;
        }

        // Route interactions to the block entity
        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            if (world.BlockAccessor.GetBlockEntity(blockSel.Position) is BlockEntityApiary be)
            {
                // The entity's result decides whether the interaction counts as handled.
                return be.OnInteract(byPlayer, blockSel);
            }

            return base.OnBlockInteractStart(world, byPlayer, blockSel);
        }

        public override Cuboidf[] GetSelectionBoxes(IBlockAccessor ba, BlockPos pos)
        {
            // Without a loaded BlockApiary entity the boxes come back unrotated.
            float angle = (ba.GetBlockEntity(pos) as BlockEntityApiary)?.MeshAngle ?? 0f;
            return RotateAndOrderBoxes(SelectionBoxes, angle);
        }

        public override Cuboidf[] GetCollisionBoxes(IBlockAccessor ba, BlockPos pos)
        {
            float angle = (ba.GetBlockEntity(pos) as BlockEntityApiary)?.MeshAngle ?? 0f;
            return RotateAndOrderBoxes(CollisionBoxes, angle);
        }

        private Cuboidf[] RotateAndOrderBoxes(Cuboidf[] boxes, float angleRad)
        {
            if (boxes == null || boxes.Length == 0)
            {
                // Null or empty box arrays pass through unchanged.
                return boxes;
            }

            // Rounds to a quarter index and folds negatives into 0..3. For example, -π/2 rounds to
            // -1, and (-1 % 4 + 4) % 4 = 3, while 3π/2 also gives 3.
            int quarter = ((int)Math.Round(angleRad / (Math.PI / 2)) % 4 + 4) % 4;
            // RotatedCopy takes degrees, so the snapped radians are converted back.
            float deg = quarter * (float)(Math.PI / 2) * GameMath.RAD2DEG;
            var rotated = new Cuboidf[boxes.Length];
            for (int i = 0; i < boxes.Length; i++)
            {
                // Pivoting on the block centre keeps each rotated box inside the same cell.
                rotated[i] = boxes[i].RotatedCopy(0, deg, 0, new Vec3d(0.5, 0.5, 0.5));
            }

            // For quarters 0 and 2, reverse the order so the last box is checked first.
            if (quarter == 0 || quarter == 2)
            {
                Array.Reverse(rotated);
            }

            return rotated;
        }
    }
}
