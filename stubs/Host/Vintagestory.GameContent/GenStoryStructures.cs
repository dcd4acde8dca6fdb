// Stand-in for the host game's API.
using System.Collections.Generic;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace Vintagestory.GameContent
{
    /// <summary>Where a story structure was placed in the world.</summary>
    public class StoryStructureLocation
    {
        public string Code;
        public BlockPos CenterPos;
        public Cuboidi Location;
        public int LandformRadius;
    }

    public class WorldGenStoryStructuresConfig
    {
        public Dictionary<string, object> Structures = new Dictionary<string, object>();
    }

    /// <summary>The story structures of the world by code; the stand-in places none itself.</summary>
    public class GenStoryStructures : ModSystem
    {
        public Dictionary<string, StoryStructureLocation> Structures = new Dictionary<string, StoryStructureLocation>();
        public WorldGenStoryStructuresConfig scfg = new WorldGenStoryStructuresConfig();

        public override bool ShouldLoad(EnumAppSide side) => side == EnumAppSide.Server;
    }
}
