// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    /// <summary>The weather at a place: temperature in °C and rainfall from 0 to 1.</summary>
    public class ClimateCondition
    {
        public float Temperature;
        public float Rainfall;
        /// <summary>The rainfall world generation saw at the position (0-1).</summary>
        public float WorldgenRainfall;
        /// <summary>0 to 1: how densely forested the place is.</summary>
        public float ForestDensity;

        public ClimateCondition Clone() => (ClimateCondition)MemberwiseClone();
    }

    public enum EnumGetClimateMode { WorldGenValues, NowValues, ForSuppliedDateValues, ForSuppliedDate_TemperatureOnly, ForSuppliedDate_TemperatureRainfallOnly }
}
