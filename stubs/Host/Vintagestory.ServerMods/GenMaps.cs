// Stand-in for the host game's API.
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace Vintagestory.ServerMods
{
    /// <summary>The world generator's map-layer mod system: it holds the region map generators.</summary>
    public class GenMaps : ModSystem
    {
        public MapLayerBase climateGen;
        public MapLayerBase forestGen;
        public MapLayerBase bushGen;
        public MapLayerBase flowerGen;
        public MapLayerBase beachGen;
        public MapLayerBase geologicprovinceGen;
        public MapLayerBase landformsGen;
        public MapLayerBase oceanGen;
        public MapLayerBase upheavelGen;
        public MapLayerBase coastalGen;
        public int noiseSizeClimate;
        public int noiseSizeOcean;
        public int noiseSizeForest;
        public int noiseSizeUpheavel;
        public int noiseSizeLandform;
        public ICoreServerAPI sapi;

        public override double ExecuteOrder() => 0;

        public override void StartServerSide(ICoreServerAPI api)
        {
            sapi = api;
            api.Event.InitWorldGenerator(InitWorldGen, "standard");
        }

        /// <summary>Builds the region map generators from the world seed.</summary>
        public virtual void InitWorldGen()
        {
            long seed = sapi.WorldManager.Seed;
            noiseSizeClimate = sapi.WorldManager.RegionSize / TerraGenConfig.climateMapScale;
            noiseSizeForest = sapi.WorldManager.RegionSize / TerraGenConfig.forestMapScale;
            noiseSizeOcean = sapi.WorldManager.RegionSize / TerraGenConfig.oceanMapScale;
            noiseSizeUpheavel = sapi.WorldManager.RegionSize / TerraGenConfig.geoUpheavelMapScale;
            noiseSizeLandform = sapi.WorldManager.RegionSize / TerraGenConfig.landformMapScale;
            // Every generator here is a plain noise layer. The game instead builds its own
            // climate, forest, landform and other map layers, each with its own rules.
            // landformsGen gets zero channels, so every cell it returns is 0.
            climateGen = new NoiseMapLayer(seed + 1, 3, 0.02);
            forestGen = new NoiseMapLayer(seed + 2, 1, 0.05);
            bushGen = new NoiseMapLayer(seed + 109, 1, 0.05);
            flowerGen = new NoiseMapLayer(seed + 223, 1, 0.05);
            beachGen = new NoiseMapLayer(seed + 2273, 1, 0.05);
            geologicprovinceGen = new NoiseMapLayer(seed + 3, 1, 0.05);
            landformsGen = new NoiseMapLayer(seed + 4, 0, 0.05);
            oceanGen = new NoiseMapLayer(seed + 1873, 1, 0.01);
            upheavelGen = new NoiseMapLayer(seed + 873, 1, 0.02);
            coastalGen = new NoiseMapLayer(seed + 1874, 1, 0.01);
        }

        /// <summary>
        /// A plain map layer of the stand-in: simplex noise scaled to 0-255 in each of its byte
        /// channels (1 channel: one value; 3 channels: packed RGB such as temperature, rain and
        /// geology; 0 channels: always 0, i.e. the first landform).
        /// </summary>
        public class NoiseMapLayer : MapLayerBase
        {
            private readonly NormalizedSimplexNoise[] noises;

            public NoiseMapLayer(long seed, int channels, double frequency) : base(seed)
            {
                noises = new NormalizedSimplexNoise[channels];
                for (int i = 0; i < channels; i++) noises[i] = NormalizedSimplexNoise.FromDefaultOctaves(2, frequency, 0.5, seed + i * 31);
            }

            public override int[] GenLayer(int xCoord, int zCoord, int sizeX, int sizeZ)
            {
                int[] result = new int[sizeX * sizeZ];
                for (int z = 0; z < sizeZ; z++)
                {
                    for (int x = 0; x < sizeX; x++)
                    {
                        int value = 0;
                        for (int i = 0; i < noises.Length; i++)
                        {
                            // Channels pack with the first one highest. For example, three
                            // channels reading 200, 100 and 50 give (200 << 16) | (100 << 8) | 50
                            // = 13132850.
                            value = (value << 8) | (int)(noises[i].Noise(xCoord + x, zCoord + z) * 255);
                        }
                        result[z * sizeX + x] = value;
                    }
                }
                return result;
            }
        }

        public override void StartClientSide(ICoreClientAPI api) { }
    }
}
