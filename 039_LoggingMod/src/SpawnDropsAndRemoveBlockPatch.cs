using HarmonyLib;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace LoggingMod
{
    /// <summary>
    /// Replicates vanilla harvest logic (BlockEntity block-broken hook, break sound, particles, set to air)
    /// while skipping the SpawnDrops call so the caller can control what items spawn.
    ///
    /// Gated on a registered position so we don't accidentally suppress drops on blocks the player
    /// breaks normally. Each position is one-shot and consumed here.
    /// </summary>
    [HarmonyPatch(typeof(Block), nameof(Block.SpawnDropsAndRemoveBlock))]
    public static class SpawnDropsAndRemoveBlockPatch
    {
        public static bool Prefix(Block __instance,
            IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier)
        {
            // Unregistered positions fall through to vanilla harvest with its drops; TryConsume
            // also clears the mark, so a position suppresses drops at most once.
            if (!FellingDropSuppression.TryConsume(pos)) return true;

            if (__instance.EntityClass != null)
            {
                var be = world.BlockAccessor.GetBlockEntity(pos);
                // The block entity hook runs before the block is set to air, while the entity
                // still exists at this position.
                be?.OnBlockBroken(byPlayer);
            }

            // Break sound plays only on the server and is skipped for creative players, matching
            // the vanilla harvest path.
            if (world.Side == EnumAppSide.Server && (byPlayer == null || byPlayer.WorldData.CurrentGameMode != EnumGameMode.Creative))
            {
                if (__instance.Sounds != null)
                    world.PlaySoundAt(__instance.Sounds.GetBreakSound(byPlayer), pos, 0, byPlayer);
            }

            __instance.SpawnBlockBrokenParticles(pos, byPlayer);
            world.BlockAccessor.SetBlock(0, pos);

            // Returning false skips the original method, so SpawnDrops never runs for marked
            // positions.
            return false;
        }
    }
}
