/*
 * Runs every fracture layer over a chunk column in list order, after one shared decision on
 * whether that chunk holds a solid cluster, so the cluster cuts through all layers.
 */
using System;
using System.Collections.Generic;
using Vintagestory.API.Server;

namespace SyreraCaves
{
    public class MultiLayerFractureCaveGenerator
    {
        private readonly double globalSkipClusterFrequency;
        private readonly int worldSeed;
        public List<FractureLayer> Layers { get; private set; }

        public MultiLayerFractureCaveGenerator(int seed, ICoreServerAPI api, SyreraCavesConfig config, List<FractureLayer> layers)
        {
            this.worldSeed = seed;
            this.globalSkipClusterFrequency = config.GlobalSkipClusterFrequency;
            this.Layers = layers;
        }

        public void GenerateAllLayers(int chunkX, int chunkZ, IWorldGenBlockAccessor accessor)
        {
            // Decide once per chunk if we skip the cluster
            var rnd = new Random(worldSeed + chunkX * 92821 + chunkZ * 68921);
            // Same seed formula as FractureLayer.Generate, so the decision is fixed per world seed
            // and chunk. A frequency of 0 never gives a cluster and 1 always does.
            bool hasSkipCluster = rnd.NextDouble() < globalSkipClusterFrequency;


            // Generate all layers
            foreach (var layer in Layers)
            {
                layer.Generate(chunkX, chunkZ, accessor, hasSkipCluster);
            }
        }
    }
}
