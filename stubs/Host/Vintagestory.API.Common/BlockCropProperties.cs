// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    /// <summary>A crop's growth: the soil nutrient it needs and how much of it.</summary>
    public class BlockCropProperties
    {
        public EnumSoilNutrient RequiredNutrient;
        public float NutrientConsumption;
        public int GrowthStages;
        public float TotalGrowthDays;
        /// <summary>Below and above these temperatures (°C) the crop takes damage.</summary>
        public float ColdDamageBelow = -999;
        public float HeatDamageAbove = 999;
    }

    public enum EnumSoilNutrient { N, P, K }
}
