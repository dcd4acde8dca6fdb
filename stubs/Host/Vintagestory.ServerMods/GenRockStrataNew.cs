// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.ServerMods
{
    /// <summary>The rock strata pass; the stand-in has no strata to set up again.</summary>
    public class GenRockStrataNew : ModStdWorldGen
    {
        public void initWorldGen() { }
    }

    /// <summary>Applies the JSON patches of assets; the stand-in's assets carry none.</summary>
    public class ModJsonPatchLoader : ModSystem
    {
        public void ApplyPatches(string forPartialPath = null) { }
    }
}
