// Stand-in for the host game's API.
using Vintagestory.API.Server;

namespace Vintagestory.ServerMods
{
    /// <summary>The world generator's tree and plant patch pass. The stand-in places nothing itself.</summary>
    public class GenVegetationAndPatches : ModStdWorldGen
    {
        public override void StartServerSide(ICoreServerAPI api)
        {
            api.Event.ChunkColumnGeneration(OnChunkColumnGen, EnumWorldGenPass.Vegetation, "standard");
        }

        private void OnChunkColumnGen(IChunkColumnGenerateRequest request) { }
    }
}
