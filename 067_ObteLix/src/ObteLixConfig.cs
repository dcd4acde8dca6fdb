/*
 * Holds cook speed multipliers for four metal tiers and chooses one from a block code's suffix. A
 * null or empty code, or a code with no known suffix, gets the caller's default.
 */
using System;

namespace ObteLix
{
    public class ObteLixConfig
    {
        // cooking speed multipliers per metal tier
        public float CopperCookSpeed { get; set; } = 1.0f;
        public float IronCookSpeed { get; set; } = 1.1f;
        public float MeteoricIronCookSpeed { get; set; } = 1.2f;
        public float SteelCookSpeed { get; set; } = 1.3f;

        // returns cook speed multiplier for a stove block code
        public float GetCookSpeed(string blockCode, float jsonDefault)
        {
            if (string.IsNullOrEmpty(blockCode))
                return jsonDefault;
            if (blockCode.EndsWith("copper"))
                return CopperCookSpeed;
            // Checked before "iron" because "meteoriciron" also ends in "iron" and would otherwise
            // get IronCookSpeed.
            if (blockCode.EndsWith("meteoric") || blockCode.EndsWith("meteoriciron"))
                return MeteoricIronCookSpeed;
            if (blockCode.EndsWith("iron"))
                return IronCookSpeed;
            // For example, a code ending in "steel" returns 1.3 unless the config changes it.
            if (blockCode.EndsWith("steel"))
                return SteelCookSpeed;

            return jsonDefault;
        }
    }
}
