using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace LoggingMod;

/// <summary>
/// Shared helpers for the multiblock sawhorse behavior: resolving the controller from
/// any frame/controller block, computing the frame's forward/backward neighbor
/// (one toward the facing, one opposite), and replacing the blocks while
/// playing a sound.
/// </summary>
public static class SawhorseFrameHelpers
{
    /// <summary>
    /// Resolves the controller block pos from a right-click target: the
    /// target itself if it's already a controller, otherwise whichever
    /// horizontal neighbor is (clicking the backward frame lands on a frame).
    /// </summary>
    public static BlockPos ResolveControllerPos(IWorldAccessor world, BlockPos clickedPos, string codePrefix)
    {
        var clicked = world.BlockAccessor.GetBlock(clickedPos);
        // Assumes every block here has a non-null Code, including air.
        if (clicked.Code.Path.StartsWith(codePrefix))
        {
            return clickedPos;
        }

        // Neighbours are checked in HORIZONTALS order, so if two sides are controllers the first
        // one found wins.
        foreach (var facing in BlockFacing.HORIZONTALS)
        {
            var neighborPos = clickedPos.AddCopy(facing);
            var neighbor = world.BlockAccessor.GetBlock(neighborPos);
            if (neighbor.Code.Path.StartsWith(codePrefix))
            {
                return neighborPos;
            }
        }

        // With no controller nearby the clicked position comes back unchanged, so callers must
        // check the block there themselves.
        return clickedPos;
    }

    /// <summary>
    /// Position of the forward frame for a controller block.
    /// </summary>
    public static BlockPos GetFillerPosForward(BlockPos controllerPos, BlockFacing facing)
    {
        // Any unrecognised facing is treated as north.
        return facing.Code switch
        {
            "north" => controllerPos.AddCopy(0, 0, -1),
            "south" => controllerPos.AddCopy(0, 0, 1),
            "east" => controllerPos.AddCopy(1, 0, 0),
            "west" => controllerPos.AddCopy(-1, 0, 0),
            _ => controllerPos.AddCopy(0, 0, -1)
        };
    }

    /// <summary>
    /// Position of the backward frame — the other half
    /// of a per-side multiblock placement.
    /// </summary>
    public static BlockPos GetFillerPosBackward(BlockPos controllerPos, BlockFacing facing)
    {
        return facing.Code switch
        {
            "north" => controllerPos.AddCopy(0, 0, 1),
            "south" => controllerPos.AddCopy(0, 0, -1),
            "east" => controllerPos.AddCopy(-1, 0, 0),
            "west" => controllerPos.AddCopy(1, 0, 0),
            _ => controllerPos.AddCopy(0, 0, 1)
        };
    }

    /// <summary>
    /// Clears one multiblock (the controller and its frame neighbor),
    /// places the replacement block at the controller position and plays a
    /// sound there.
    /// </summary>
    public static void ReplaceMultiblock(
        IWorldAccessor world,
        IPlayer byPlayer,
        BlockPos controllerPos,
        BlockPos fillerPos,
        Block replacement,
        string soundPath)
    {
        // The frame is cleared before the controller so the replacement goes into an emptied space
        // at the controller position.
        world.BlockAccessor.SetBlock(0, fillerPos);
        world.BlockAccessor.SetBlock(0, controllerPos);

        PlaceFacingBlock(world, byPlayer, controllerPos, replacement);

        world.PlaySoundAt(new AssetLocation(soundPath), controllerPos, 0, byPlayer, true, 16f);
    }

    /// <summary>
    /// Runs the block's own DoPlaceBlock for the position (selected from the
    /// top face) rather than just overwriting the block, then sets the block
    /// at the position directly.
    /// </summary>
    public static void PlaceFacingBlock(IWorldAccessor world, IPlayer byPlayer, BlockPos pos, Block block)
    {
        var bs = new BlockSelection
        {
            Position = pos.Copy(),
            Face = BlockFacing.UP
        };
        block.DoPlaceBlock(world, byPlayer, bs, null);

        // Sets the block id directly after DoPlaceBlock, so the stored block is always this block
        // even if placement chose a rotated variant.
        world.BlockAccessor.SetBlock(block.Id, pos);
    }

    /// <summary>
    /// The controller's facing: its "side" variant if it has one (north when
    /// that code isn't a facing), otherwise the opposite of the player's
    /// horizontal look direction.
    /// </summary>
    public static BlockFacing ResolveFacing(Block controller, IPlayer byPlayer)
    {
        return controller.Variant.ContainsKey("side")
            ? BlockFacing.FromCode(controller.Variant["side"]) ?? BlockFacing.NORTH
            : BlockFacing.HorizontalFromAngle(byPlayer.Entity.Pos.Yaw).Opposite;
    }
}
