/*
 * Provides a per-player cooldown check stored in entity attributes, and a struct pairing a block
 * position with a decay count.
 */
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace RepairableLocust
{
    public static class CooldownHelper {
        /// <summary>
        /// Checking also restarts the cooldown, since the stamp is written only when the call
        /// returns false. Every caller shares one attribute key, so all cooldowns on a player
        /// interact. With cooldownMs 1000, last 500 and now 1200, the gap 700 is under 1000, so it
        /// returns true.
        /// </summary>
        public static bool IsOnCooldown(IPlayer player, long cooldownMs) {
            if ((player?.Entity) == null) return false; // no blocking if no player

            long now = player.Entity.World.ElapsedMilliseconds;
            long last = player.Entity.Attributes.GetLong("TotallyArbitraryCooldownStamp", 0);

            // reset if clock rolled back
            if (last > now) last = 0;

            if (now - last < cooldownMs) return true; // still in cooldown

            // Update stamp
            player.Entity.Attributes.SetLong("TotallyArbitraryCooldownStamp", now);
            return false; // not in cooldown
        }
    }

    public struct ExcavationNode {
        public BlockPos Pos;
        public int Decay;

        public ExcavationNode(BlockPos pos, int decay) {
            Pos = pos;
            Decay = decay;
        }
    }
}
