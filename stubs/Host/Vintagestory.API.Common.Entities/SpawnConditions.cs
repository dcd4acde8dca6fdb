// Stand-in for the host game's API.
namespace Vintagestory.API.Common.Entities
{
    public class SpawnConditions
    {
        public RuntimeSpawnConditions Runtime;
        public WorldGenSpawnConditions Worldgen;
        public ClimateSpawnCondition Climate;
    }

    /// <summary>The climate an entity may spawn in.</summary>
    public class ClimateSpawnCondition
    {
        public float MinTemp = -40, MaxTemp = 40, MinRain, MaxRain = 1;
    }

    public class BaseSpawnConditions : ClimateSpawnCondition
    {
    }

    public class WorldGenSpawnConditions : RuntimeSpawnConditions
    {
    }

    public class RuntimeSpawnConditions : BaseSpawnConditions
    {
        /// <summary>"hostile", "neutral" or "passive".</summary>
        public string Group;
    }
}
