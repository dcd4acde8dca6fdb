/*
 * Sorts the gem items of the canjewelry mod into three tiers and drops random gems from champion
 * and unique mobs. Initialize must run first, once items are registered: it clears all state,
 * scans api.World.Items, and enables drops only if the config flag is set, the mod is loaded and
 * some pool is non-empty. TryDropGemForMob reads the mob's code path to pick a difficulty
 * grouping. That grouping decides which tier pools are rolled and with which config chances.
 * Chosen items are spawned just above the mob with small random offsets and motion.
 */
using System;
using System.Collections.Generic;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace Champion_and_Elite_Mobs
{
    internal static class CanJewelryCompat
    {
        /// <summary>
        /// Set only by Initialize, and only when at least one pool holds an item; while false,
        /// TryDropGemForMob returns at once.
        /// </summary>
        private static bool _enabled;
        private static List<Item> _t1Pool = new();
        private static List<Item> _t2Pool = new();
        private static List<Item> _t3Pool = new();

        /// <summary>
        /// Coarse difficulty band derived from substrings of the mob's code path; it selects which
        /// tier pools and config chances are used.
        /// </summary>
        private enum DifficultyGrouping
        {
            BaseOrDeep,
            TaintedOrCorrupt,
            NightmareOrFinal,
        }

        internal static void Initialize(ICoreAPI api)
        {
            // Reset before any early return so a repeated Initialize starts from empty pools, not
            // from items gathered by an earlier scan.
            _enabled = false;
            _t1Pool = new List<Item>();
            _t2Pool = new List<Item>();
            _t3Pool = new List<Item>();

            if (!ChampionEliteConfig.Active.CanJewelryCompatEnabled)
                return;
            if (!api.ModLoader.IsModEnabled("canjewelry"))
                return;

            BuildGemPools(api);
            _enabled = _t1Pool.Count > 0 || _t2Pool.Count > 0 || _t3Pool.Count > 0;
        }

        internal static void TryDropGemForMob(Entity entity, MonsterRank rank)
        {
            // Only champions and uniques (the elite bosses) can drop gems.
            if (!_enabled || (rank != MonsterRank.Champion && rank != MonsterRank.Unique))
                return;

            var world = entity.World;
            var cfg = ChampionEliteConfig.Active;
            // Falls back to the properties code, then to an empty string; an empty path matches no
            // keyword and lands in BaseOrDeep.
            string path = (entity.Code?.Path ?? entity.Properties?.Code?.Path ?? string.Empty).ToLowerInvariant();
            var grouping = GetDifficultyGrouping(path);
            var rand = world.Rand;
            var origin = entity.Pos.XYZ.AddCopy(0, 0.15, 0);

            Item? drop;
            switch (grouping)
            {
                case DifficultyGrouping.BaseOrDeep:
                    // The lowest band rolls only the tier 1 pool, so at most one gem drops.
                    drop = TryRoll(_t1Pool,
                        cfg.CanJewelryBaseDeepT1Chance,
                        rand);
                    break;

                case DifficultyGrouping.TaintedOrCorrupt:
                {
                    var t1 = TryRoll(_t1Pool,
                        cfg.CanJewelryTaintedCorruptT1Chance,
                        rand);
                    var t2 = TryRoll(_t2Pool,
                        cfg.CanJewelryTaintedCorruptT2Chance,
                        rand);
                    // With a limit above one, every successful roll spawns, so up to two gems
                    // drop. Otherwise the higher tier wins: if t1 hits and t2 misses, t1 drops.
                    if (cfg.CanJewelryMaxGemDropsPerMob > 1)
                    {
                        if (t1 != null) SpawnGem(t1, world, origin);
                        if (t2 != null) SpawnGem(t2, world, origin);
                        return;
                    }

                    drop = t2 ?? t1;
                    break;
                }

                default:
                {
                    var t2 =
                        TryRoll(_t2Pool,
                            cfg.CanJewelryNightmareFinalT2Chance,
                            rand);
                    var t3 =
                        TryRoll(_t3Pool,
                            cfg.CanJewelryNightmareFinalT3Chance,
                            rand);
                    if (cfg.CanJewelryMaxGemDropsPerMob > 1)
                    {
                        if (t2 != null) SpawnGem(t2, world, origin);
                        if (t3 != null) SpawnGem(t3, world, origin);
                        return;
                    }

                    drop = t3 ?? t2;
                    break;
                }
            }

            if (drop != null)
            {
                SpawnGem(drop, world, origin);
            }
        }

        /// <summary>
        /// A gem is picked only if the pool is non-empty and NextDouble, in [0,1), is below chance.
        /// A chance of 0.25 succeeds on draws under 0.25, 0 never succeeds, and 1 or more always
        /// does. The item is then chosen uniformly from the pool.
        /// </summary>
        private static Item? TryRoll(List<Item> pool, float chance, System.Random rand)
        {
            if (pool.Count == 0 || rand.NextDouble() >= chance) return null;
            return pool[rand.Next(pool.Count)];
        }

        private static void SpawnGem(Item item, IWorldAccessor world, Vec3d origin)
        {
            var stack = new ItemStack(item);
            // Horizontal offset is within plus or minus 0.175 and vertical lift is 0.05 to 0.15
            // above origin, so several gems do not stack exactly.
            var spawnPos = origin.AddCopy(
                (world.Rand.NextDouble() - 0.5) * 0.35,
                0.05 + world.Rand.NextDouble() * 0.1,
                (world.Rand.NextDouble() - 0.5) * 0.35);
            // Small sideways drift of at most 0.025 and an upward kick of 0.08 to 0.12.
            var motion = new Vec3d(
                (world.Rand.NextDouble() - 0.5) * 0.05,
                0.08 + world.Rand.NextDouble() * 0.04,
                (world.Rand.NextDouble() - 0.5) * 0.05);
            world.SpawnItemEntity(stack, spawnPos, motion);
        }

        private static void BuildGemPools(ICoreAPI api)
        {
            foreach (var candidate in api.World.Items)
            {
                // Null-safe filter keeping only items whose code domain is canjewelry.
                if (candidate?.Code?.Domain != "canjewelry")
                    continue;

                string path = candidate.Code.Path.ToLowerInvariant();
                // Exclusion runs first, so a path with both "gem" and "ring" is rejected; all
                // tests are plain substring checks on the lower-cased path.
                if (IsExcludedItem(path) || !IsLikelyGemItem(path))
                    continue;

                // First matching tier wins: a path holding both "chipped" and "large" goes to T1.
                // Gem-like items matching no tier keyword are left out of every pool.
                if (IsT1Gem(path))
                    _t1Pool.Add(candidate);
                else if (IsT2Gem(path))
                    _t2Pool.Add(candidate);
                else if (IsT3Gem(path))
                    _t3Pool.Add(candidate);
            }
        }

        private static bool IsLikelyGemItem(string path)
            => path.Contains("gem") || path.Contains("chipped") ||
               path.Contains("flawed") || path.Contains("crystal");

        private static bool IsExcludedItem(string path)
            => path.Contains("ring") || path.Contains("necklace") ||
               path.Contains("pendant") || path.Contains("earring") ||
               path.Contains("socket") || path.Contains("tiara") ||
               path.Contains("armband") || path.Contains("glasses") ||
               path.Contains("monocle") || path.Contains("mask") ||
               path.Contains("coronet") || path.Contains("nose") ||
               path.Contains("wire") || path.Contains("bracelet") ||
               path.Contains("table") || path.Contains("grinder") ||
               path.Contains("grindlayer") || path.Contains("pan") ||
               path.Contains("chisel") || path.Contains("tool") ||
               path.Contains("armor") || path.Contains("mold") ||
               path.Contains("plate") || path.Contains("ingot");

        private static bool IsT1Gem(string path)
            => path.Contains("chipped") || path.Contains("small");

        private static bool IsT2Gem(string path)
            => path.Contains("flawed") || path.Contains("medium");

        private static bool IsT3Gem(string path)
            => path.Contains("normal") || path.Contains("large");

        private static DifficultyGrouping GetDifficultyGrouping(string codePath)
        {
            // Order matters: a path containing both "nightmare" and "tainted" is classed
            // NightmareOrFinal, not TaintedOrCorrupt.
            if (codePath.Contains("nightmare") || IsFinalTier(codePath))
                return DifficultyGrouping.NightmareOrFinal;
            if (codePath.Contains("corrupt") || codePath.Contains("tainted"))
                return DifficultyGrouping.TaintedOrCorrupt;
            return DifficultyGrouping.BaseOrDeep;
        }

        /// <summary>
        /// Final-tier mobs are recognised by one keyword or by pairs of keywords that must both
        /// appear in the path.
        /// </summary>
        private static bool IsFinalTier(string codePath)
            => codePath.Contains("double-headed") ||
               (codePath.Contains("shiver") && (codePath.Contains("stilt") || codePath.Contains("deepsplit"))) ||
               (codePath.Contains("locust") && codePath.Contains("sawblade")) ||
               (codePath.Contains("bowtorn") && codePath.Contains("gearfoot"));
    }
}
