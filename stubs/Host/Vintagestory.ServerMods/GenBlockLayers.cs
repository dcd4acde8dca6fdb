// Stand-in for the host game's API.
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace Vintagestory.ServerMods
{
    /// <summary>The world generator's rock and soil layer pass. The stand-in places no layers itself.</summary>
    public class GenBlockLayers : ModStdWorldGen
    {
        private ICoreServerAPI api;
        private int mapheight;
        private LCGRandom rnd;
        public BlockLayerConfig blockLayerConfig;
        public SimplexNoise distort2dx;
        public SimplexNoise distort2dz;

        public override void StartServerSide(ICoreServerAPI api)
        {
            this.api = api;
            mapheight = api.WorldManager.MapSizeY;
            rnd = new LCGRandom(api.WorldManager.Seed);
            blockLayerConfig = BlockLayerConfig.GetInstance(api);
            distort2dx = new SimplexNoise(new double[] { 14, 9, 6, 3 }, new double[] { 1 / 100.0, 1 / 50.0, 1 / 25.0, 1 / 12.5 }, api.WorldManager.Seed + 20980);
            distort2dz = new SimplexNoise(new double[] { 14, 9, 6, 3 }, new double[] { 1 / 100.0, 1 / 50.0, 1 / 25.0, 1 / 12.5 }, api.WorldManager.Seed + 20981);
            api.Event.ChunkColumnGeneration(OnChunkColumnGeneration, EnumWorldGenPass.Terrain, "standard");
        }

        public void LoadBlockLayers(bool isOcean) { }

        /// <summary>
        /// The Terrain pass calls this handler, but its body is empty, so no soil or rock layers
        /// are laid. The game's own handler fills in each column's layers at this point.
        /// </summary>
        private void OnChunkColumnGeneration(IChunkColumnGenerateRequest request) { }

        private int PutLayers(double posRand, int lx, int lz, int posyoffs, BlockPos pos, IServerChunk[] chunks, float rainRel, float temp, int unscaledTemp, ushort[] heightMap, int biome) => 0;

        private void GenBeach(int x, int posY, int z, IServerChunk[] chunks, float rainRel, float temp, float beachRel, int topRockId) { }

        public void PlaceTallGrass(int x, int posY, int z, IServerChunk[] chunks, float rainRel, float tempRel, float temp, float forestRel, int biome) { }
    }
}
