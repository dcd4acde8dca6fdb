/*
 * Places a door-style block turned half a turn from the usual door facing, and keeps its door
 * block entity refreshed. Placement needs an empty target cell and a passing CanPlaceBlock check.
 * placeDoor then sets the block, adjusts the door behavior's rotation and rebuilds its rotation
 * and boxes through a non-public base method. On the server it also lays out the multiblock parts.
 */
using System.Reflection;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Datastructures;
using Vintagestory.GameContent;

namespace Esoterica
{
    public class BlockStoneDoor : BlockGeneric
    {
        public override bool TryPlaceBlock(IWorldAccessor world, IPlayer byPlayer, ItemStack itemstack, BlockSelection blockSel, ref string failureCode)
        {
            BlockPos pos = blockSel.Position;
            IBlockAccessor blockAccessor = world.BlockAccessor;
            // The && chain short-circuits: the cell read with layer 1 must hold block id 0, then
            // CanPlaceBlock may fill failureCode, and only after both pass is the block set.
            return blockAccessor.GetBlock(pos, 1).Id == 0 && this.CanPlaceBlock(world, byPlayer, blockSel, ref failureCode) && this.placeDoor(world, byPlayer, itemstack, blockSel, pos, blockAccessor);
        }

        public bool placeDoor(IWorldAccessor world, IPlayer byPlayer, ItemStack itemstack, BlockSelection blockSel, BlockPos pos, IBlockAccessor ba)
        {
            ba.SetBlock(this.BlockId, pos);
            BEBehaviorDoor? bedoor = ba.GetBlockEntity(pos)?.GetBehavior<BEBehaviorDoor>();
            if (bedoor != null)
            {
                bedoor.RotateYRad = BEBehaviorDoor.getRotateYRad(byPlayer, blockSel);
                // Adds half a turn to the player-derived angle; an angle of exactly -PI goes to
                // -2PI instead of 0, so 0 becomes PI and PI/2 becomes 3PI/2.
                bedoor.RotateYRad += (bedoor.RotateYRad == -GameMath.PI) ? -GameMath.PI : GameMath.PI;
                try
                {
                    // Reflection calls the behavior's non-public setup with argument true; when
                    // the method is not found nothing runs, and if invoking it throws, the block
                    // entity is only marked dirty.
                    MethodInfo? setupMethod = typeof(BEBehaviorDoor).GetMethod("SetupRotationsAndColSelBoxes",
                        BindingFlags.NonPublic | BindingFlags.Instance);
                    if (setupMethod != null)
                    {
                        setupMethod.Invoke(bedoor, new object[] { true });
                    }
                }
                catch
                {
                    bedoor.Blockentity.MarkDirty(true, null);
                }
            }
            if (world.Side == EnumAppSide.Server)
            {
                BlockBehaviorDoor? behavior = this.GetBehavior<BlockBehaviorDoor>();
                if (behavior != null)
                {
                    behavior.placeMultiblockParts(world, pos);
                }
            }
            return true;
        }

        public override void OnNeighbourBlockChange(IWorldAccessor world, BlockPos pos, BlockPos neibpos)
        {
            base.OnNeighbourBlockChange(world, pos, neibpos);
            if (this.GetBehavior<BlockBehaviorDoor>() != null && world.Side == EnumAppSide.Server)
            {
                BlockEntity? be = world.BlockAccessor.GetBlockEntity(pos);
                if (be != null)
                {
                    // On the server, any neighbor change marks the door's block entity dirty, but
                    // only when this block carries a door behavior.
                    be.MarkDirty(true, null);
                }
            }
        }

        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            return base.OnBlockInteractStart(world, byPlayer, blockSel);
        }

        public override WorldInteraction[] GetPlacedBlockInteractionHelp(IWorldAccessor world, BlockSelection selection, IPlayer forPlayer)
        {
            return base.GetPlacedBlockInteractionHelp(world, selection, forPlayer);
        }
    }
}
