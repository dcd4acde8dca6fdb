using Vintagestory.API.Common;

namespace CraftableCompanion
{
    /// <summary>
    /// Shared per-player cooldown used by the companion's interactions (reviving it with metal parts, toggling its light, and sneak+right-clicking to command it). All of these use the same player attribute, so putting one of them on cooldown also blocks the others - the point of it: covers up
    /// 1. A bug where double right-clicks were causing it to make the lighting effect toggle on and off several times.
    /// 2. An even more important issue where toggling it too much was causing the lighting to bug out and never fade away, and only the server could get rid of it.
    /// </summary>
    public static class CooldownHelper
    {
        // The padlock toggle uses the same 1500 ms window as the light and command toggles.
        public static bool IsOnCooldown(IPlayer player) => IsOnCooldown(player, 1500);

        // Returns whether the player is still on cooldown (so the interaction should be ignored); otherwise starts their next cooldown window and returns false.
        public static bool IsOnCooldown(IPlayer player, long cooldownMs)
        {
            if (player?.Entity == null) return false;
            long now = player.Entity.World.ElapsedMilliseconds;
            // Every caller shares this one attribute, so a revive, light toggle or command click
            // restarts the window for all three.
            long lastStamp = player.Entity.Attributes.GetLong("TotallyArbitraryCooldownStamp", 0);

            // World clock resets when a save is closed and reopened, which would make arbitrarily large negative differences for "now - lastStamp" here
            if (lastStamp > now) lastStamp = 0;

            // Example: stamp 1000, now 1200, cooldown 250 gives 200 < 250, so the click is ignored
            // and the stamp stays at 1000.
            if (now - lastStamp < cooldownMs) return true;

            player.Entity.Attributes.SetLong("TotallyArbitraryCooldownStamp", now);
            return false;
        }
    }

}
