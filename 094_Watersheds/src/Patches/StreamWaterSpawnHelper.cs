using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Watersheds.WorldGen.Water;

namespace Watersheds.Patches
{
    /// <summary>
    /// Shared by the spawn patches so the habitat rule and the stream-block test stay the same
    /// wherever spawning is checked.
    /// </summary>
    public static class StreamWaterSpawnHelper
    {
        /// <summary>
        /// Determines if an entity type should be prevented from spawning.
        /// Freshwater fish (fish-freshwater-*) are exempted, matching the block-level exception.
        /// </summary>
        /// <param name="type">The entity properties to check.</param>
        /// <returns>True if the entity type should be prevented from spawning.</returns>
        public static bool ShouldPreventStreamSpawn(EntityProperties type)
        {
            // Check if it's a sea or underwater habitat
            bool isWaterHabitat = (type.Habitat == EnumHabitat.Sea || type.Habitat == EnumHabitat.Underwater);

            // Freshwater fish (fish-freshwater-*) are exempted from being filtered from spawn
            bool isFreshwaterFish = type.Code.Path.StartsWith("fish-freshwater-");

            // Land and air creatures are never blocked here; only sea and underwater habitats are,
            // minus freshwater fish.
            return isWaterHabitat && !isFreshwaterFish;
        }

        /// <summary>
        /// Checks if a block position is a stream water block that should prevent entity spawning.
        /// </summary>
        public static bool IsStreamWaterBlock(IBlockAccessor blockAccessor, BlockPos pos)
        {
            // A position counts as stream water only when the stream water cache has an entry for
            // it; the cached values are discarded.
            return StreamWaterCache.TryGet(blockAccessor, pos.X, pos.Y, pos.Z, out _, out _);
        }
    }
}
