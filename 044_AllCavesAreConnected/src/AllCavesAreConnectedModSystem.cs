using System;
using Vintagestory.API.Common;
using Vintagestory.API.Server;

namespace AllCavesAreConnected
{
    /// <summary>
    /// Bootstrapping mod-system for the All Caves Are Connected plugin.
    /// Sets up the world generator and hooks chunk-column generation in the terrain pass.
    /// </summary>
    public sealed class AllCavesAreConnectedModSystem : ModSystem
    {
        private ConnectedCavesWorldGen worldGen;

        public override double ExecuteOrder() => 0.45;

        public override void StartServerSide(ICoreServerAPI api)
        {
            var config = api.LoadModConfig<ConnectedCavesConfig>("ConnectedCavesConfig.json")
                      ?? new ConnectedCavesConfig();

            // Normalize runs before StoreModConfig so the file written back holds the tidied
            // values, and a missing or unreadable file is replaced by a default one.
            config.Normalize();
            api.StoreModConfig(config, "ConnectedCavesConfig.json");

            // Checked once at startup, so enabling or disabling that mod takes effect only after a
            // server restart.
            bool wilderSystemEnabled = api.ModLoader.IsModEnabled("syreracavessystem");
            worldGen = new ConnectedCavesWorldGen(api, config, wilderSystemEnabled);

            // Registered only for the Terrain pass of the "standard" world type.
            api.Event.ChunkColumnGeneration(worldGen.OnChunkColumnGeneration, EnumWorldGenPass.Terrain, "standard");
            worldGen.LogStartup();
        }
    }
}
