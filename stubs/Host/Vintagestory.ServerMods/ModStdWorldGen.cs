// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.ServerMods
{
    /// <summary>Base of the world generator's own mod systems; they load on the server only.</summary>
    public abstract class ModStdWorldGen : ModSystem
    {
        public override bool ShouldLoad(EnumAppSide side) => side == EnumAppSide.Server;
    }
}
