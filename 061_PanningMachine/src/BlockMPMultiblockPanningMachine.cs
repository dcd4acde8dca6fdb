/*
 * Extends the panning machine upward with a second block that does no work of its own and hands
 * most events to the machine block recorded in its BEMPMultiblock entity's Principal position.
 * Mining progress, breaking, right-click interaction and pick-block are redirected to that main
 * block or its entity. When no principal is recorded, each handler falls back to its own plain
 * behaviour or a default result.
 */
using System.Text;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent.Mechanics;

namespace PanningMachine.src;

internal class BlockMPMultiblockPanningMachine : Block
{
    /// <summary>
    /// Mining progress is computed by the main block at the principal position, using a cloned
    /// selection so the caller's selection keeps pointing at this block.
    /// </summary>
    public override float OnGettingBroken(IPlayer player, BlockSelection blockSel, ItemSlot itemslot, float remainingResistance, float dt, int counter)
    {
        IWorldAccessor world = player?.Entity?.World ?? api.World;

        var be = world.BlockAccessor.GetBlockEntity(blockSel.Position) as BEMPMultiblock;
        // With no linked principal there is nothing to redirect to, so 0 is returned.
        if(be == null || be.Principal == null) return 0;

        var block = world.BlockAccessor.GetBlock(be.Principal);
        var clonedBlockSel = blockSel.Clone();
        clonedBlockSel.Position = be.Principal;
        return block.OnGettingBroken(player, clonedBlockSel, itemslot, remainingResistance, dt, counter);
    }

    public override void OnBlockBroken(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
    {
        var beTmp = world.BlockAccessor.GetBlockEntity(pos) as BEMPMultiblock;
        if(beTmp == null || beTmp.Principal == null)
        {
            base.OnBlockBroken(world, pos, byPlayer, dropQuantityMultiplier);
            return;
        }

        var rootPos = beTmp.Principal;
        var block = world.BlockAccessor.GetBlock(rootPos);
        block.OnBlockBroken(world, rootPos, byPlayer, dropQuantityMultiplier);

        // On the server, the root's four horizontal neighbours are told that the root changed so
        // attached parts can react.
        if(api.Side == EnumAppSide.Server) {
            foreach(var face in BlockFacing.HORIZONTALS) {
                var npos = rootPos.AddCopy(face);
                var nblock = world.BlockAccessor.GetBlock(npos);
                nblock.OnNeighbourBlockChange(world, npos, rootPos);
            }
        }

        base.OnBlockBroken(world, pos, byPlayer, dropQuantityMultiplier);
    }

    public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
    {
        BEMPMultiblock be = world.BlockAccessor.GetBlockEntity(blockSel.Position) as BEMPMultiblock;
        // Interaction reaches the machine's entity only when the principal holds a
        // BEPanningMachine; otherwise the default handling applies.
        if(be != null && be.Principal != null) {
            var beg = world.BlockAccessor.GetBlockEntity(be.Principal) as BEPanningMachine;
            if(beg != null) {
                return beg.OnInteract(byPlayer, blockSel);
            }
        }

        return base.OnBlockInteractStart(world, byPlayer, blockSel);
    }

    public override ItemStack OnPickBlock(IWorldAccessor world, BlockPos pos)
    {
        var blockAccessor = world.BlockAccessor;
        BEMPMultiblock be = blockAccessor.GetBlockEntity(pos) as BEMPMultiblock;
        // An unlinked block still picks as the ordinary panning machine item.
        if(be == null || be.Principal == null) return new ItemStack(world.GetBlock(new AssetLocation("panningmachine:panningmachine")));

        var block = blockAccessor.GetBlock(be.Principal);
        return block.OnPickBlock(world, be.Principal);
    }

    public override string GetPlacedBlockName(IWorldAccessor world, BlockPos pos)
    {
        var sb = new StringBuilder();
        // Names this block from its own pick stack, not the principal's, then lets each behaviour
        // append text.
        sb.Append(base.OnPickBlock(world, pos)?.GetName());
        foreach(BlockBehavior behavior in BlockBehaviors) {
            behavior.GetPlacedBlockName(sb, world, pos);
        }

        return sb.ToString().TrimEnd();
    }

    public override void OnEntityCollide(IWorldAccessor world, Entity entity, BlockPos pos, BlockFacing facing, Vec3d collideSpeed, bool isImpact)
    {
        // Collisions are handed to the machine block directly below, along with this block's own
        // position.
        BlockPanningMachine be = world.BlockAccessor.GetBlock(pos.Down()) as BlockPanningMachine;
        if(be != null) {
            be.OnEntityCollide(world, entity, pos, facing, collideSpeed, isImpact);
        }
    }
}
