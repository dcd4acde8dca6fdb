// Stand-in for the host game's API.
using System;
using Vintagestory.API.Common;

namespace Vintagestory.ServerMods.NoObf
{
    /// <summary>One landform: its noise octaves and its height thresholds by terrain height.</summary>
    public class LandformVariant : WorldPropertyVariant
    {
        public int index;
        public bool UseClimateMap;
        public float Weight = 1;
        public float Chance;
        public float MinTemp = -50, MaxTemp = 50, MinRain, MaxRain = 255;
        public double[] TerrainOctaves = new double[0];
        public double[] TerrainOctaveThresholds = new double[0];
        public float[] TerrainYKeyPositions = new float[0];
        public float[] TerrainYKeyThresholds = new float[0];
        public float[] TerrainYThresholds = new float[0];
        public LandformVariant[] Mutations = new LandformVariant[0];

        /// <summary>Lerps the key thresholds over the map height into one threshold per block height.</summary>
        public void Init(Vintagestory.API.Server.IWorldManagerAPI worldManager, int index)
        {
            this.index = index;
            int mapheight = worldManager.MapSizeY;
            TerrainYThresholds = new float[mapheight];
            for (int y = 0; y < mapheight; y++)
            {
                float rel = (float)y / mapheight;
                float th = TerrainYKeyThresholds.Length > 0 ? TerrainYKeyThresholds[^1] : 1;
                for (int k = 0; k < TerrainYKeyPositions.Length - 1; k++)
                {
                    if (rel >= TerrainYKeyPositions[k] && rel <= TerrainYKeyPositions[k + 1])
                    {
                        float t = (rel - TerrainYKeyPositions[k]) / Math.Max(1e-6f, TerrainYKeyPositions[k + 1] - TerrainYKeyPositions[k]);
                        th = TerrainYKeyThresholds[k] + t * (TerrainYKeyThresholds[k + 1] - TerrainYKeyThresholds[k]);
                        break;
                    }
                }
                TerrainYThresholds[y] = 1 - 2 * th;
            }
        }
    }

    /// <summary>All landforms of the world.</summary>
    public class LandformsWorldProperty
    {
        public LandformVariant[] Variants = new LandformVariant[0];
        public LandformVariant[] LandFormsByIndex = new LandformVariant[0];
    }

    public struct WeightedIndex
    {
        public int Index;
        public float Weight;

        public WeightedIndex(int index, float weight) { Index = index; Weight = weight; }
    }
}
