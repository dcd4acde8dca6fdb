// Stand-in for the host game's API.
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Common
{
    /// <summary>True for a block that a ray trace may hit.</summary>
    public delegate bool BlockFilter(BlockPos pos, Block block);

    /// <summary>True for an entity that a ray trace may hit.</summary>
    public delegate bool EntityFilter(Entity e);
}
