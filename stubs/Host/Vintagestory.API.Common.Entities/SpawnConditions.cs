// Stand-in for the host game's API.
namespace Vintagestory.API.Common.Entities
{
    public class SpawnConditions
    {
        public RuntimeSpawnConditions Runtime;
    }

    public class RuntimeSpawnConditions
    {
        /// <summary>"hostile", "neutral" or "passive".</summary>
        public string Group;
    }
}
