/*
 * Gives each server-side beehive block entity a one-second timer that spawns beemobs near the
 * closest player in range. Per-hive state sits in a ConditionalWeakTable keyed by the hive object.
 * On each tick the code checks that the hive is populated and its own timer has elapsed, then
 * applies smoker, per-player cooldown and bee-cap checks before spawning. The static per-player
 * cooldown means a spawn at any hive holds off every hive for that player.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using HarmonyLib;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace ExpandedBeekeeping
{
    [HarmonyPatch(typeof(BlockEntityBeehive), "Initialize")]
    public static class Patch_BlockEntityBeehive_Initialize_NearbyBeeSpawns
    {
        private const int TickMs = 1000;
        private const float ExistingBeeCheckRadius = 8f;
        private const int MaxExistingBeesNearby = 2;
        /// <summary>
        /// Earliest next spawn per player, in world elapsed milliseconds, keyed by player UID.
        /// </summary>
        private static readonly Dictionary<string, long> NextSpawnByPlayerUidMs = new();

        private static ModConfig Cfg => ExpandedBeekeepingSystem.Config;

        private class HiveState
        {
            public long nextSpawnMs;
            /// <summary>
            /// -1 means no tick listener yet. Any other value marks the hive as already set up.
            /// </summary>
            public long listenerId = -1L;
        }

        private static readonly ConditionalWeakTable<BlockEntityBeehive, HiveState> State = new();

        public static void Postfix(BlockEntityBeehive __instance, ICoreAPI api)
        {
            if (api.Side != EnumAppSide.Server) return;

            var state = State.GetOrCreateValue(__instance);
            // Prevents a second listener if Initialize runs again for the same instance.
            if (state.listenerId != -1L) return; // already registered for this instance

            // The first spawn comes 2 to 5 seconds after initialization. Rand.Next's upper bound
            // is exclusive, hence 5001.
            state.nextSpawnMs = api.World.ElapsedMilliseconds + api.World.Rand.Next(2000, 5001);
            state.listenerId = __instance.RegisterGameTickListener(_ => OnHiveTick(__instance), TickMs);
        }

        private static void OnHiveTick(BlockEntityBeehive hive)
        {
            var api = hive.Api;
            if (api == null || api.Side != EnumAppSide.Server) return;

            if (!IsPopulatedHiveBlock(api.World, hive.Pos)) return;

            var state = State.GetOrCreateValue(hive);
            long nowMs = api.World.ElapsedMilliseconds;
            if (nowMs < state.nextSpawnMs) return;

            var center = hive.Pos.ToVec3d().Add(0.5, 0.5, 0.5);

            var nearbyPlayers = api.World.GetPlayersAround(center, Cfg.BeePlayerDetectionRange, Cfg.BeePlayerDetectionRange);
            if (nearbyPlayers == null || nearbyPlayers.Length == 0) return;

            IPlayer? closest = null;
            double bestSq = double.MaxValue;
            // Squared distance from the hive center avoids a square root. Players without an
            // entity are ignored.
            foreach (var pl in nearbyPlayers)
            {
                if (pl?.Entity == null) continue;
                double dx = pl.Entity.Pos.X - center.X;
                double dy = pl.Entity.Pos.Y - center.Y;
                double dz = pl.Entity.Pos.Z - center.Z;
                double sq = dx * dx + dy * dy + dz * dz;
                if (sq < bestSq)
                {
                    bestSq = sq;
                    closest = pl;
                }
            }

            // A closest player carrying a lit smoker postpones this hive by a full random cooldown
            // instead of spawning.
            if (SmokerUtil.PlayerHasLitSmoker(closest))
            {
                state.nextSpawnMs = nowMs + api.World.Rand.Next(Cfg.BeeSpawnMinCooldownMs, Cfg.BeeSpawnMaxCooldownMs + 1);
                return;
            }

            if (SmokerUtil.IsSmokeActiveFor(api.World, hive.Pos, closest, -1))
            {
                state.nextSpawnMs = nowMs + api.World.Rand.Next(Cfg.BeeSpawnMinCooldownMs, Cfg.BeeSpawnMaxCooldownMs + 1);
                return;
            }

            if (closest?.PlayerUID == null) return;
            string playerUid = closest.PlayerUID;
            if (NextSpawnByPlayerUidMs.TryGetValue(playerUid, out long cooldownUntilMs) && nowMs < cooldownUntilMs)
                return;

            var playerPos = closest.Entity.Pos.XYZ;

            // With the defaults, one beemob within radius 10 of the player already reaches the cap
            // of 1, so both the hive and the player retry after 5 seconds.
            if (CountNearbyBeeMobs(api.World, playerPos, Cfg.PlayerBeeCapRadius) >= Cfg.MaxBeemobsNearPlayer)
            {
                long retryIn = nowMs + 5000L;
                state.nextSpawnMs = retryIn;
                NextSpawnByPlayerUidMs[playerUid] = retryIn;
                return;
            }

            if (TrySpawnBeeMob(api.World, center))
            {
                // The defaults give 15000 to 30000 ms, inclusive. The delay is stored for the
                // player as well, so other hives also wait.
                int nextDelayMs = api.World.Rand.Next(Cfg.BeeSpawnMinCooldownMs, Cfg.BeeSpawnMaxCooldownMs + 1);
                long nextGlobal = nowMs + nextDelayMs;
                state.nextSpawnMs = nextGlobal;
                NextSpawnByPlayerUidMs[playerUid] = nextGlobal;
            }
            else
            {
                // A failed spawn, such as an unregistered beemob type, retries after 5 seconds
                // instead of a full cooldown.
                long retryIn = nowMs + 5000L;
                state.nextSpawnMs = retryIn;
                NextSpawnByPlayerUidMs[playerUid] = retryIn;
            }
        }

        private static int CountNearbyBeeMobs(IWorldAccessor world, Vec3d center, float radius)
        {
            var nearby = world.GetEntitiesAround(center, radius, radius,
                e => e?.Code?.Path == "beemob");
            return nearby?.Length ?? 0;
        }

        private static bool IsPopulatedHiveBlock(IWorldAccessor world, BlockPos pos)
        {
            var block = world.BlockAccessor.GetBlock(pos);
            if (block == null || block.Id == 0) return false;

            if (block is BlockSkep skep)
                return !skep.IsEmpty();

            if (block is BlockBeehive)
                return true;

            return false;
        }

        private static bool TrySpawnBeeMob(IWorldAccessor world, Vec3d center)
        {
            var entityType = world.GetEntityType(new AssetLocation("beemob"));
            if (entityType == null) return false;

            var entity = world.ClassRegistry.CreateEntity(entityType);
            if (entity == null) return false;

            entity.Pos.X = center.X;
            entity.Pos.Y = center.Y;
            entity.Pos.Z = center.Z;
            // The bee starts at the hive block's center with a random yaw in [0, 2π). The origin
            // attribute tags it as spawned by this timer.
            entity.Pos.Yaw = (float)world.Rand.NextDouble() * 2f * MathF.PI;
            entity.Attributes.SetString("origin", "nearbyhive");

            world.SpawnEntity(entity);
            return true;
        }
    }
}
