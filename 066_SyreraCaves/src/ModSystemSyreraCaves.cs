/*
 * Hooks the fracture caves into server world generation. At server start it loads
 * SyreraCaves.json, or writes a default with three stacked layers, and scales the game's static
 * vanilla cave density. It then builds one FractureLayer per configured layer and wraps them in a
 * MultiLayerFractureCaveGenerator. Finally it registers a worldgen block accessor callback and a
 * Terrain-pass handler for the standard world type, so each generated chunk column runs every
 * layer through the stored accessor and then has its chunks marked modified.
 */
using System;
using System.Collections.Generic;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.ServerMods;

namespace SyreraCaves
{
    public class ModSystemSyreraCaves : ModSystem
    {
        private ICoreServerAPI sapi;
        /// <summary>
        /// Set by OnWorldGenBlockAccessor; OnChunkColumnGen passes it on as is, so it must be set
        /// before chunks generate.
        /// </summary>
        private IWorldGenBlockAccessor chunkGenBlockAccessor;
        private SyreraCavesConfig config;
        private MultiLayerFractureCaveGenerator multiLayerFractureCaveGen;
        // The vanilla cave density as seen at the first server start in this process.
        private static double? vanillaCavesPerChunkColumn;

        // -- Server-Side Hooks -- //
        public override void StartServerSide(ICoreServerAPI api)
        {
            base.StartServerSide(api);
            sapi = api;

            // Load or create config
            config = sapi.LoadModConfig<SyreraCavesConfig>("SyreraCaves.json");
            // No config was loaded, so defaults are built and stored, and later starts read that
            // file.
            if (config == null)
            {
                config = new SyreraCavesConfig();
                config.GlobalSkipClusterFrequency = 0.55;
                // Floor offsets of -85, -60 and -30 stack the layers from deepest to highest, and
                // NoiseScale rises upward so higher layers vary faster horizontally.
                config.FractureLayers.Add(new FractureLayerConfig
                {
                    Name = "PrimaryFracture",
                    FloorOffset = -30 - 55,
                    AvgHeight = 6 + 5,
                    MinHeight = 4 + 5,
                    MaxHeight = 22 + 5,
                    NoiseScale = 0.75
                });
                config.FractureLayers.Add(new FractureLayerConfig
                {
                    Name = "SecondaryFracture",
                    FloorOffset = -30 - 30,
                    AvgHeight = 6 + 3,
                    MinHeight = 0,
                    MaxHeight = 30 + 5,
                    NoiseScale = 1.0
                });
                config.FractureLayers.Add(new FractureLayerConfig
                {
                    Name = "TertiaryFracture",
                    FloorOffset = -30,
                    AvgHeight = 6 + 1,
                    MinHeight = 0,
                    MaxHeight = 8 + 5,
                    NoiseScale = 1.2
                });
                sapi.StoreModConfig(config, "SyreraCaves.json");
                sapi.Logger.Notification("SyreraCaves: Created default config file with 3 fracture layers.");
            }
            else
            {
                sapi.Logger.Notification("SyreraCaves: Loaded config file.");
            }

            // Scale vanilla cave density
            try
            {
                // Example: if the captured value were 0.8 with scaling 0.15, every start sets
                // 0.12, rather than 0.018 on a second start.
                vanillaCavesPerChunkColumn ??= TerraGenConfig.CavesPerChunkColumn;
                TerraGenConfig.CavesPerChunkColumn = vanillaCavesPerChunkColumn.Value;
                double originalCaves = TerraGenConfig.CavesPerChunkColumn;
                // This changes a static global; it is reset to the value from the first server start
                // within one process, so a repeated start does not compound the scaling.
                TerraGenConfig.CavesPerChunkColumn *= config.VanillaCaveScaling;
                api.Logger.Notification("SyreraCaves: Scaled vanilla cave density from {0} to {1} ({2:P0} rate).", originalCaves, TerraGenConfig.CavesPerChunkColumn, config.VanillaCaveScaling);
            }
            catch (Exception e)
            {
                // The error is only logged, and startup goes on to register the fracture caves
                // anyway.
                api.Logger.Error("SyreraCaves: Failed to scale vanilla cave density: {0}.", e);
            }

            // Register new BlockAccessor creation delagate
            sapi.Event.GetWorldgenBlockAccessor(OnWorldGenBlockAccessor);

            var fractureLayers = new List<FractureLayer>();
            // A file whose layer list is null yields no layers, and the generator then carves
            // nothing.
            if (config.FractureLayers != null)
            {
                foreach (var layerConfig in config.FractureLayers)
                {
                    // The initializer re-assigns the same four values the constructor already
                    // copies from layerConfig.
                    fractureLayers.Add(new FractureLayer(api.World.Seed, api, layerConfig)
                    {
                        Name = layerConfig.Name,
                        AvgHeight = layerConfig.AvgHeight,
                        MinHeight = layerConfig.MinHeight,
                        MaxHeight = layerConfig.MaxHeight
                    });
                }
            }

            multiLayerFractureCaveGen = new MultiLayerFractureCaveGenerator(api.World.Seed, api, config, fractureLayers);

            // Register standard worldgen
            sapi.Event.ChunkColumnGeneration(OnChunkColumnGen, EnumWorldGenPass.Terrain, "standard");
            sapi.Logger.Notification("SyreraCaves: Multi-layer fracture caves hooked into Terrain.");
        }

        // Delegate for obtaining chunkGenBlockAccessor
        private void OnWorldGenBlockAccessor(IChunkProviderThread chunkProvider)
        {
            chunkGenBlockAccessor = chunkProvider.GetBlockAccessor(true);
        }

        /// <summary>
        /// Called to generate fracture layers for chunks
        /// </summary>
        private void OnChunkColumnGen(IChunkColumnGenerateRequest request)
        {
            try
            {
                // Every layer carves the same chunk through the one shared accessor, in list
                // order.
                multiLayerFractureCaveGen.GenerateAllLayers(request.ChunkX, request.ChunkZ, chunkGenBlockAccessor);
            }
            finally
            {
                // The finally block runs even if generation throws, so partly carved chunks are
                // still flagged modified; the exception still propagates.
                if (request?.Chunks != null)
                {
                    for (int i = 0; i < request.Chunks.Length; i++)
                    {
                        request.Chunks[i]?.MarkModified();
                    }
                }
            }
        }

    }
}
