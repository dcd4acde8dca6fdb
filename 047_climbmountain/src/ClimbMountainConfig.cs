/*
 * Holds the server's climbing settings, stored as the JSON mod config ClimbMountain.json; the
 * descriptive string properties are saved next to the values. LoadOrCreate writes a default file
 * only when none could be loaded. A loaded file is sanitized in memory but never written back, so
 * corrected values do not replace what is on disk.
 */
using Vintagestory.API.Server;

namespace climbmountain
{
    public sealed class ClimbMountainConfig
    {
        public string Comment { get; set; } = "Stamina costs for ClimbMountain (values are in Vigor stamina points).";

        public float JumpStaminaCost { get; set; } = 20f;

        public float ClimbStaminaPerSecond { get; set; } = 5f;

        public string SpeedComment { get; set; } = "Climbing speed value higher = faster";

        public float ClimbSpeedPerTick { get; set; } = 0.015f;

        public string MaterialsComment { get; set; } = "Decides what block material is climbable. those are the vanilla block materials available: Air,Soil,Gravel,Sand,Wood,Leaves,Stone,Ore,Liquid,Snow,Ice,Metal,Mantle,Plant,Glass,Ceramic,Cloth,Brick.";

        /// <summary>
        /// ClimbMountainConfigSync matches these names to EnumBlockMaterial, ignoring case; an
        /// empty array survives Sanitize and makes nothing climbable.
        /// </summary>
        public string[] ClimbableMaterials { get; set; } = new string[] { "Stone", "Ore" };

        public static ClimbMountainConfig LoadOrCreate(ICoreServerAPI sapi)
        {
            ClimbMountainConfig cfg = sapi.LoadModConfig<ClimbMountainConfig>("ClimbMountain.json");

            if (cfg == null)
            {
                cfg = new ClimbMountainConfig();
                Sanitize(cfg);
                sapi.StoreModConfig(cfg, "ClimbMountain.json");
            }
            else
            {
                Sanitize(cfg);
            }

            return cfg;
        }

        static void Sanitize(ClimbMountainConfig cfg)
        {
            if (cfg == null) return;
            // Non-finite or negative costs become 0, not the default; for example, a
            // JumpStaminaCost of -5 loads as 0.
            if (float.IsNaN(cfg.JumpStaminaCost) || float.IsInfinity(cfg.JumpStaminaCost) || cfg.JumpStaminaCost < 0f)
            {
                cfg.JumpStaminaCost = 0f;
            }

            if (float.IsNaN(cfg.ClimbStaminaPerSecond) || float.IsInfinity(cfg.ClimbStaminaPerSecond) || cfg.ClimbStaminaPerSecond < 0f)
            {
                cfg.ClimbStaminaPerSecond = 0f;
            }

            // Speed falls back to the 0.015 default instead, and zero is rejected as well.
            if (float.IsNaN(cfg.ClimbSpeedPerTick) || float.IsInfinity(cfg.ClimbSpeedPerTick) || cfg.ClimbSpeedPerTick <= 0f)
            {
                cfg.ClimbSpeedPerTick = 0.015f;
            }

            // Only a null list is replaced; an empty list stays empty.
            if (cfg.ClimbableMaterials == null)
            {
                cfg.ClimbableMaterials = new string[] { "Stone", "Ore" };
            }
        }
    }
}
