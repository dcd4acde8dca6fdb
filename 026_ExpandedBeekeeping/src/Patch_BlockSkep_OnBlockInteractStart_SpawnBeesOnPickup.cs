using System.Collections.Generic;
using HarmonyLib;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace ExpandedBeekeeping;

/// <summary>
/// Expanded Beekeeping — BlockSkep.OnBlockInteractStart Prefix/Postfix: spawn beemob on hand-pickup of a non-empty skep unless lit smoker is near or eviction throwable. Uses __state tuple to pass along pos.
/// </summary>
[HarmonyPatch(typeof(BlockSkep), "OnBlockInteractStart")]
public static class Patch_BlockSkep_OnBlockInteractStart_SpawnBeesOnPickup
{
    // Lightweight anti-spam throttle
    private static readonly Dictionary<long, long> lastSpawnMsByPos = new();

    [HarmonyPrefix]
    public static void Prefix(BlockSkep __instance, IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, ref (bool, BlockPos) __state)
    {
        // Default tells the postfix not to spawn whenever the prefix returns early.
        __state = (false, null);

        if (world.Side != EnumAppSide.Server) return;
        // Empty skeps never release a swarm.
        if (blockSel?.Position == null || __instance.IsEmpty()) return;

        // Ignore eviction throwables
        var hotbar = byPlayer?.InventoryManager?.ActiveHotbarSlot?.Itemstack;
        var wielded = hotbar?.Collectible;
        // Beenades are exempt even when no smoker is present.
        if (wielded is ItemClosedBeenade || wielded is ItemOpenedBeenade) return;

        // Smoke check - if smoked, no spawn
        if (SmokerUtil.PlayerHasLitSmoker(byPlayer)) return;
        // The position is copied so the postfix uses a value that later changes to the selection
        // cannot alter.
        if (SmokerUtil.IsSmokeActiveFor(world, blockSel.Position, byPlayer)) return;

        // Return pos for postfix
        __state = (true, blockSel.Position.Copy());
    }

    [HarmonyPostfix]
    public static void Postfix(BlockSkep __instance, IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, bool __result, (bool, BlockPos) __state)
    {
        // Only on server, if the interaction succeeded, and we want to spawn
        if (world.Side != EnumAppSide.Server) return;
        // A false result means the pickup did not happen, so the hive is still there and no swarm
        // is due.
        if (!__result || !__state.Item1 || __state.Item2 == null) return;

        // Block is now air (the skep was removed)
        var blockAtPos = world.BlockAccessor.GetBlock(__state.Item2);
        // Id 0 is air; any other block means the skep was not removed and no swarm is spawned.
        if (blockAtPos != null && blockAtPos.Id != 0) return;

        // Anti-spam check by position
        long posKey = PackPos(__state.Item2);
        long now = world.ElapsedMilliseconds;
        // Throttle per block: a second spawn at the same spot within the configured cooldown is
        // dropped. Entries are never removed.
        if (lastSpawnMsByPos.TryGetValue(posKey, out long lastMs)
            && (now - lastMs) < ExpandedBeekeepingSystem.Config.SkepBreakSpawnCooldownMs) return;
        // Stamped before the spawn, so a missing entity type still starts the cooldown.
        lastSpawnMsByPos[posKey] = now;

        // Spawn the beemob
        var type = world.GetEntityType(new AssetLocation("beemob"));
        if (type == null) return;

        var ent = world.ClassRegistry.CreateEntity(type);
        if (ent == null) return;

        // Centres the swarm in the block, e.g. block X 10 gives 10.5.
        ent.Pos.X = __state.Item2.X + 0.5f;
        ent.Pos.Y = __state.Item2.Y + 0.5f;
        ent.Pos.Z = __state.Item2.Z + 0.5f;
        // Random yaw between 0 and 2π.
        ent.Pos.Yaw = (float)world.Rand.NextDouble() * 2f * GameMath.PI;

        // Mark where the swarm came from
        ent.Attributes.SetString("origin", "brokenbeehive");

        world.SpawnEntity(ent);
    }

    // Small helper to pack BlockPos into a long for throttling
    private static long PackPos(BlockPos p)
    {
        // Each axis keeps its low 22 bits but the shift is only 21, so Y's top bit overlaps X's
        // lowest and Z's top overlaps Y's lowest; distant positions can share a key and throttle
        // each other.
        const int SHIFT = 21; const long MASK = (1L << 22) - 1;
        return ((p.X & MASK) << (SHIFT * 2))
             | ((p.Y & MASK) << SHIFT)
             |  (p.Z & MASK);
    }
}
