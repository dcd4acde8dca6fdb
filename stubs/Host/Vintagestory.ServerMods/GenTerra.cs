// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.ServerMods
{
    /// <summary>The world generator's terrain pass mod system.</summary>
    public class GenTerra : ModStdWorldGen
    {
        public override bool ShouldLoad(EnumAppSide side) => side == EnumAppSide.Server;
    }
}
