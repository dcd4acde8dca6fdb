using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace ExpandedBeekeeping;

internal static class SmokerUtil
{
    // ---------------------------
    // Public API: IsSmokeActiveFor
    // ---------------------------
    // Returns true if smoke is considered "active" for the given position/player
    // - contextPlayer: player initiating the action (e.g. breaking/handling skep)
    // - radius: search radius for fixed lit smoker blocks (default uses config)
    public static bool IsSmokeActiveFor(IWorldAccessor world, BlockPos centerPos, IPlayer contextPlayer, int radius = -1)
    {
        // -1 means use the configured radius; any other value is used as given.
        if (radius == -1)
            radius = ExpandedBeekeepingSystem.Config.SmokerBlockRadius;

        // 1) If context player holds a lit smoker -> immediate true
        if (PlayerHasLitSmoker(contextPlayer)) return true;

        // 2) Search blocks around centerPos for lit smoker blocks (walk bounded volume)
        if (HasLitSmokerBlockNearby(world, centerPos, radius)) return true;

        return false;
    }

    // -----------------------------
    // PlayerHasLitSmoker
    // -----------------------------
    public static bool PlayerHasLitSmoker(IPlayer player)
    {
        // With no entity there are no hands to hold a smoker.
        if (player?.Entity == null) return false;

        if (IsLitSmokerStack(player.Entity.RightHandItemSlot?.Itemstack)) return true;
        if (IsLitSmokerStack(player.Entity.LeftHandItemSlot?.Itemstack)) return true;

        return false;
    }

    private static bool IsLitSmokerStack(ItemStack stack)
    {
        // A missing stack or code becomes an empty path, which never matches.
        var code = stack?.Collectible?.Code?.Path ?? "";
        // A held smoker counts only when its code ends in "-lit".
        if (code.StartsWith("hivesmoker-")) return code.EndsWith("-lit");
        return false;
    }

    // --------------------------
    // Block search: lit smoker
    // --------------------------
    public static bool HasLitSmokerBlockNearby(IWorldAccessor world, BlockPos centerPos, int radius)
    {
        if (world == null || centerPos == null) return false;

        var ba = world.BlockAccessor;
        // The box is a cube of side 2·radius+1 centred on the hive; radius 2 scans 5×5×5 = 125
        // blocks.
        var from = centerPos.AddCopy(-radius, -radius, -radius);
        var to = centerPos.AddCopy(radius, radius, radius);

        bool found = false;

        ba.WalkBlocks(from, to, (b, x, y, z) =>
        {
            // The walk cannot stop early, so once one is found the rest are skipped cheaply.
            if (found || b == null || b.Id == 0) return;

            // Placed smoker blocks end in "-empty"; the block entity tells whether it burns
            var blockPath = b.Code?.Path ?? "";
            if (blockPath.StartsWith("hivesmoker-") && blockPath.EndsWith("-empty"))
            {
                // Lit state lives in the block entity, so the block code alone cannot tell it.
                var be = ba.GetBlockEntity(new BlockPos(x, y, z)) as BlockEntityHiveSmoker;
                if (be != null && be.IsLitNow())
                {
                    found = true;
                }
            }
        }, false);

        return found;
    }

    /// <summary>
    /// True for players holding a lit smoker, or wearing the veil when the config allows it; other
    /// entities never count.
    /// </summary>
    public static bool IsSmokedPlayerEntity(Entity ent)
    {
        if (ent is not EntityPlayer epl) return false;
        var player = epl.Player;

        if (PlayerHasLitSmoker(player)) return true;

        // Beekeeper veil makes the wearer completely ignored by aggressive beemobs.
        if (ExpandedBeekeepingSystem.Config.BeekeeperVeilSuppressesAggro
            && BeekeeperSuitUtil.WearsVeil(player)) return true;

        return false;
    }
}
