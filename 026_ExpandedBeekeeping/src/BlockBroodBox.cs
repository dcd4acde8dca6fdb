/*
 * Makes a brood box block that faces its placer. It uses the same quarter-turn snapping as
 * BlockApiary and stores the angle plus a half turn as MeshAngle on the BlockEntityBroodBox.
 * Right-click interactions are handed to that entity. Breaking the block on the server first calls
 * the entity's OnBroodBoxBroken with the breaking player and then runs the base break logic.
 * Unlike the apiary, its selection and collision boxes are not rotated.
 */
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace ExpandedBeekeeping
{
    public class BlockBroodBox : Block
    {
        public override bool DoPartialSelection(IWorldAccessor world, BlockPos pos)
        {
            return true;
        }

        public override bool DoPlaceBlock(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, ItemStack byItemStack)
        {
            bool result = base.DoPlaceBlock(world, byPlayer, blockSel, byItemStack);
            // A failed base placement leaves no entity to orient.
            if (!result) return false;

            if (world.BlockAccessor.GetBlockEntity(blockSel.Position) is BlockEntityBroodBox be)
            {
                BlockPos pos = blockSel.DidOffset ? blockSel.Position.AddCopy(blockSel.Face.Opposite) : blockSel.Position;
                double diffX = byPlayer.Entity.Pos.X - (pos.X + blockSel.HitPosition.X);
                double diffZ = byPlayer.Entity.Pos.Z - (pos.Z + blockSel.HitPosition.Z);
                // Rounds atan2 of the player offset to whole quarter turns. An offset of (1, 0)
                // gives π/2, and (0, 1) gives 0.
                float yaw = (int)System.Math.Round(System.Math.Atan2(diffX, diffZ) / (System.Math.PI / 2)) * (float)(System.Math.PI / 2);
                // The half turn is added on top of the snapped bearing, matching the apiary.
                be.MeshAngle = yaw + GameMath.PI;
                be.MarkDirty(true);
            }

            return true;
        }

        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            if (world.BlockAccessor.GetBlockEntity(blockSel.Position) is BlockEntityBroodBox be)
            {
                // The entity decides whether the interaction is handled.
                return be.OnInteract(byPlayer, blockSel);
            }

            return base.OnBlockInteractStart(world, byPlayer, blockSel);
        }


        public override void OnBlockBroken(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
        {
            // Only the server calls the break handler, so it runs once per break and not also on
            // the client.
            if (world.Side == EnumAppSide.Server)
            {
                if (world.BlockAccessor.GetBlockEntity(pos) is BlockEntityBroodBox be)
                {
                    be.OnBroodBoxBroken(byPlayer);
                }
            }

            // The entity is read before this call, since base breaking removes the block and its
            // entity.
            base.OnBlockBroken(world, pos, byPlayer, dropQuantityMultiplier);
        }
    }
}
