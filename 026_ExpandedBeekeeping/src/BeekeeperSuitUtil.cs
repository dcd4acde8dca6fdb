/*
 * Finds beekeeper suit pieces in a player's character inventory by matching each item code against
 * "game:clothes-nadiya-<slot>-beekeeper" for a fixed set of slot names. Both public checks scan
 * every inventory slot through MatchedBeekeeperSlot, and a missing player or inventory yields 0 or
 * false.
 */
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace ExpandedBeekeeping;

internal static class BeekeeperSuitUtil
{
    /// <summary>
    /// Counts how many beekeeper suit pieces the player is currently wearing.
    /// </summary>
    public static int WornCount(IPlayer player)
    {
        var inv = player?.InventoryManager?.GetOwnInventory(GlobalConstants.characterInvClassName);
        if (inv == null) return 0;
        int n = 0;
        for (int i = 0, c = inv.Count; i < c; i++)
        {
            // Every matching stack adds one, so two copies of the same piece count twice.
            if (MatchedBeekeeperSlot(inv[i]?.Itemstack) != null) n++;
        }
        return n;
    }

    /// <summary>True when the player is wearing the veil (head slot).</summary>
    public static bool WearsVeil(IPlayer player)
    {
        var inv = player?.InventoryManager?.GetOwnInventory(GlobalConstants.characterInvClassName);
        if (inv == null) return false;
        for (int i = 0, c = inv.Count; i < c; i++)
        {
            if (MatchedBeekeeperSlot(inv[i]?.Itemstack) == "head") return true;
        }
        return false;
    }

    /// <summary>
    /// Only these seven names can match.
    /// </summary>
    private static readonly string[] BeekeeperSlots =
        new[] { "head", "upperbody", "upperbodyover", "hand", "foot", "waist", "lowerbody" };

    private static string MatchedBeekeeperSlot(ItemStack stack)
    {
        var code = stack?.Collectible?.Code;
        if (code == null) return null;
        if (code.Domain != "game") return null;
        var p = code.Path;
        // The prefix and suffix test is a quick filter before the exact comparison:
        // "clothes-nadiya-head-beekeeper" returns "head", while "clothes-nadiya-cap-beekeeper"
        // passes the filter but ends as null.
        if (p == null || !p.StartsWith("clothes-nadiya-") || !p.EndsWith("-beekeeper")) return null;
        foreach (var slot in BeekeeperSlots)
        {
            if (p == "clothes-nadiya-" + slot + "-beekeeper") return slot;
        }
        return null;
    }
}
