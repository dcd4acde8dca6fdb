// Stand-in for the host game's API.
using System.Collections.Generic;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace Vintagestory.ServerMods
{
    /// <summary>The world generator's /wgen commands. The stand-in regenerates nothing.</summary>
    public class WgenCommands : ModSystem
    {
        public override bool ShouldLoad(EnumAppSide side) => side == EnumAppSide.Server;

        private TextCommandResult RegenChunks(Caller caller, List<Vec2i> coords, HashSet<Vec2i> regCoords, string landform = null, bool aroundPlayer = false, bool deleteRegion = false)
            => Regen(caller, coords, regCoords, landform, aroundPlayer, deleteRegion);

        private TextCommandResult Regen(Caller caller, List<Vec2i> coords, HashSet<Vec2i> regCoords, string landform, bool aroundPlayer, bool deleteRegion)
            => TextCommandResult.Success("Regenerated " + coords.Count + " chunk columns");
    }
}
