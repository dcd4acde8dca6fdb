// Stand-in for the host game's API.
using System;

namespace Vintagestory.API.Common
{
    /// <summary>Climate map values (0-255) turned into temperatures and rainfall at a height.</summary>
    public static class Climate
    {
        public static int Sealevel = 110;

        /// <summary>-20 to 40 °C over the map value, 1 °C colder per 6 blocks above sea level.</summary>
        public static float GetScaledAdjustedTemperatureFloat(int unscaledTemp, int distToSealevel)
            => -20f + unscaledTemp * 60f / 255f - Math.Max(0, distToSealevel) / 6f;

        /// <summary>The adjusted temperature on the 0-255 scale.</summary>
        public static int GetAdjustedTemperature(int unscaledTemp, int distToSealevel)
            => Math.Clamp((int)(unscaledTemp - Math.Max(0, distToSealevel) * 255f / 360f), 0, 255);

        /// <summary>Rainfall (0-255) falls off above 20 blocks over sea level.</summary>
        public static int GetRainFall(int rainfall, int y)
            => Math.Clamp(rainfall - Math.Max(0, y - Sealevel - 20) / 2, 0, 255);
    }
}
