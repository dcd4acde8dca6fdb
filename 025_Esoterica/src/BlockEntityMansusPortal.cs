/*
 * Runs a portal block whose life depends on a 3-wide, 4-tall frame of knock blocks anchored at
 * frameCorner and laid out along portalAxis. On the server, a tick every 500 ms checks the frame
 * and, if it is broken, replaces this portal block with block id 0. SetPortalData or a load from
 * tree attributes must supply the corner before the first check, because a null corner counts as a
 * broken frame. TeleportPlayer stamps that player's cooldown, plays a sound, tears down the frame
 * and sends a "peacockportal" packet to that player on the "mansusinteract" channel. Cooldowns are
 * kept per player UID in milliseconds.
 */
using System;
using System.Collections.Generic;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace Esoterica;

/// <summary>
/// Block entity for the Mansus Portal 
/// </summary>
public class BlockEntityMansusPortal : BlockEntity
{
    /// <summary>
    /// Lowest corner of the frame. The frame runs +X from it when portalAxis is Z, and +Z
    /// otherwise.
    /// </summary>
    private BlockPos frameCorner;
    private EnumAxis portalAxis;
    /// <summary>
    /// Maps a player UID to the World.ElapsedMilliseconds of their last stamp. ToTreeAttributes
    /// does not write it, so it is empty after the block entity is reloaded.
    /// </summary>
    private Dictionary<string, long> playerCooldowns = new Dictionary<string, long>();
    private const long CooldownTicks = 60;
    private long lastFrameCheck = 0;

    public override void Initialize(ICoreAPI api)
    {
        base.Initialize(api);

        if (api.Side == EnumAppSide.Server)
        {
            // Runs only on the server, so clients never remove the portal on their own.
            RegisterGameTickListener(CheckFrameIntegrity, 500);
        }
    }

    private void CheckFrameIntegrity(float dt)
    {
        if (!IsPortalFrameIntact(Api.World))
        {
            Api.World.Logger.Debug($"Portal frame broken at {Pos}, removing portal block");
            // The return leaves the handler once the portal cell is cleared, so nothing else runs
            // for that tick.
            Api.World.BlockAccessor.SetBlock(0, Pos);
            Api.World.BlockAccessor.MarkBlockDirty(Pos);
            return;
        }
    }

    public void SetPortalData(BlockPos corner, EnumAxis axis)
    {
        frameCorner = corner;
        portalAxis = axis;
        // Sends the corner and axis to clients and marks them for saving, so the frame check still
        // works after a reload.
        MarkDirty(true);
    }

    public bool IsOnCooldown(IServerPlayer player)
    {
        // A UID with no entry is never on cooldown. For example, a stamp at 10000 and a check at
        // 12500 give 2500 < 3000, so it is still on cooldown, while a check at 13000 is not.
        return playerCooldowns.ContainsKey(player.PlayerUID) && (Api.World.ElapsedMilliseconds - playerCooldowns[player.PlayerUID]) < 3000;
    }

    public void SetCooldown(IServerPlayer player)
    {
        playerCooldowns[player.PlayerUID] = Api.World.ElapsedMilliseconds;
    }

    /// <summary>
    /// Destroys the entire portal frame
    /// </summary>
    public void TeleportPlayer(IWorldAccessor world, IServerPlayer player)
    {

        // This writes the same stamp as SetCooldown, so IsOnCooldown rejects this player for the
        // next 3000 ms.
        playerCooldowns[player.PlayerUID] = Api.World.ElapsedMilliseconds;


        world.PlaySoundAt(new AssetLocation("esoterica:sounds/dreambad"), player.Entity.Pos.X, player.Entity.Pos.Y, player.Entity.Pos.Z, player, false, 16);


        DestroyPortalFrame(world);


        var channel = (Api as ICoreServerAPI)?.Network.GetChannel("mansusinteract");
        if (channel != null)
        {
            var packet = new MansusInteractPacket("peacockportal");
            channel.SendPacket(packet, new[] { player });
        }
    }

    private void DestroyPortalFrame(IWorldAccessor world)
    {
        if (frameCorner == null) return;

        // Only the lower interior cell is cleared directly. For example, a corner at (10,64,20)
        // with axis Z gives a portal at (11,65,20) and frame cells at x 10–12, y 64–67.
        BlockPos portalPos = portalAxis == EnumAxis.Z
            ? frameCorner.AddCopy(1, 1, 0)
            : frameCorner.AddCopy(0, 1, 1);
        world.BlockAccessor.SetBlock(0, portalPos);
        world.BlockAccessor.MarkBlockDirty(portalPos);

        for (int yOffset = 0; yOffset < 4; yOffset++)
        {
            for (int horizOffset = 0; horizOffset < 3; horizOffset++)
            {
                BlockPos framePos = portalAxis == EnumAxis.Z
                    ? frameCorner.AddCopy(horizOffset, yOffset, 0)
                    : frameCorner.AddCopy(0, yOffset, horizOffset);

                var block = world.BlockAccessor.GetBlock(framePos);
                // The loop covers all 12 cells, interior included, but it removes only blocks
                // whose code path contains the knock name. Any other block in that area stays.
                if (block?.Code?.Path?.Contains("blockoesoterica-knock") == true)
                {
                    world.SpawnCubeParticles(framePos, framePos.ToVec3d().Add(0.5, 0.5, 0.5), 1.0f, 32);

                    world.BlockAccessor.SetBlock(0, framePos);
                    world.BlockAccessor.MarkBlockDirty(framePos);
                }
            }
        }

        world.Logger.Debug($"Destroyed Mansus portal at {frameCorner}");
    }

    public bool IsPortalFrameIntact(IWorldAccessor world)
    {
        // Without a corner the frame cannot be located, so the tick handler removes the portal.
        if (frameCorner == null) return false; 

        for (int yOffset = 0; yOffset < 4; yOffset++)
        {
            for (int horizOffset = 0; horizOffset < 3; horizOffset++)
            {
                // Skip portal block 
                if (yOffset >= 1 && yOffset <= 2 && horizOffset == 1) continue;

                BlockPos framePos = portalAxis == EnumAxis.Z
                    ? frameCorner.AddCopy(horizOffset, yOffset, 0)
                    : frameCorner.AddCopy(0, yOffset, horizOffset);

                var block = world.BlockAccessor.GetBlock(framePos);
                if (block?.Code?.Path?.Contains("blockoesoterica-knock") != true)
                {
                    return false; // Frame is broken we need to remove the portal
                }
            }
        }

        return true; // Frame is intact
    }

    public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldAccessForResolve)
    {
        base.FromTreeAttributes(tree, worldAccessForResolve);

        // If the keys are missing, the current corner is kept rather than cleared.
        if (tree.HasAttribute("frameCornerX"))
        {
            int x = tree.GetInt("frameCornerX");
            int y = tree.GetInt("frameCornerY");
            int z = tree.GetInt("frameCornerZ");
            frameCorner = new BlockPos(x, y, z);
        }

        if (tree.HasAttribute("portalAxis"))
        {
            // The axis is stored as its integer enum value by ToTreeAttributes.
            portalAxis = (EnumAxis)tree.GetInt("portalAxis");
        }
    }

    public override void ToTreeAttributes(ITreeAttribute tree)
    {
        base.ToTreeAttributes(tree);

        if (frameCorner != null)
        {
            tree.SetInt("frameCornerX", frameCorner.X);
            tree.SetInt("frameCornerY", frameCorner.Y);
            tree.SetInt("frameCornerZ", frameCorner.Z);
        }

        tree.SetInt("portalAxis", (int)portalAxis);
    }
}
