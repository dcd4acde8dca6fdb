// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    /// <summary>A player's own spawn point: the block, the facing and how many respawns it has left (null: unlimited).</summary>
    public class PlayerSpawnPos
    {
        public int x;
        public int y;
        public int z;
        public float? yaw;
        public float? pitch;
        public int? RemainingUses;
    }
}
