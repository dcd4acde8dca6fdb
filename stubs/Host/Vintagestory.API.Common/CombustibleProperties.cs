// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    /// <summary>How a collectible burns or turns into another when heated: at MeltingPoint for MeltingDuration seconds into SmeltedStack.</summary>
    public class CombustibleProperties
    {
        public int BurnTemperature;
        /// <summary>The highest temperature it can be heated to.</summary>
        public int MaxTemperature;
        public float BurnDuration;
        public int MeltingPoint;
        public float MeltingDuration;
        public JsonItemStack SmeltedStack;
        /// <summary>How many of the input give one SmeltedStack.</summary>
        public int SmeltedRatio = 1;
        /// <summary>Whether it smelts only inside a container (a crucible), not on its own.</summary>
        public bool RequiresContainer = true;
        public EnumSmeltType SmeltingType;
    }
}
