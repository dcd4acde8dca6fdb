/*
 * Registers the destroyed bloomery block and entity classes, applies the Harmony patch category,
 * and spreads the bricks-per-fire-brick setting. The server loads the config from disk, or falls
 * back to defaults. It writes the config back and publishes the value in the world config, where
 * the client reads it. On the server, AssetsLoaded also rewrites the destroyed bloomery blocktype
 * JSON so that it names the configured brick count.
 */
using HarmonyLib;
using RebuildableBloomery.BlockEntities;
using RebuildableBloomery.Blocks;
using RebuildableBloomery.Config;
using System;
using System.Text;
using Vintagestory.API.Common;
using Vintagestory.API.Server;

namespace RebuildableBloomery
{
    public class RebuildableBloomeryModSystem : ModSystem
    {
        /// <summary>
        /// Must equal the category on BloomeryPatches; PatchCategory applies only classes tagged
        /// with it.
        /// </summary>
        public const string BloomeryBlockPatches = $"rebuildableBloomeryBlockPatches";

        public static RebuildableBloomeryConfig? config;
        public static Harmony? harmony;

        public override void Start(ICoreAPI api)
        {
            api.RegisterBlockClass($"{Mod.Info.ModID}:DestroyedBloomeryBlock", typeof(BlockDestroyedBloomery));
            api.RegisterBlockEntityClass($"{Mod.Info.ModID}:DestroyedBloomeryBlockEntity", typeof(BlockEntityDestroyedBloomery));

            harmony = new Harmony(Mod.Info.ModID);
            harmony.PatchCategory(BloomeryBlockPatches);
        }

        public override void AssetsLoaded(ICoreAPI api)
        {
            if (api.Side == EnumAppSide.Server)
            {
                var destroyedBloomeryBlockAsset = new AssetLocation($"{Mod.Info.ModID}:blocktypes/destroyed_bloomery.json");

                var destroyedBloomeryAsset = api.Assets.TryGet(destroyedBloomeryBlockAsset);

                // The config may not be loaded yet at this point, so it is loaded on demand here.
                // StartServerSide loads it again later.
                if (config == null)
                {
                    TryToLoadServerConfig(api);
                }

                var destroyedBloomeryJson = destroyedBloomeryAsset.ToText()
                    .Replace("2_brick_per_action_bloomery", $"{config.BricksPerBricks}_brick_per_action_bloomery");
                destroyedBloomeryAsset.Data = Encoding.UTF8.GetBytes(destroyedBloomeryJson);

                // The edited asset is stored under its own location, so later loading of that
                // location gets the rewritten JSON.
                api.Assets.Add(destroyedBloomeryBlockAsset, destroyedBloomeryAsset);
            }
        }

        private void TryToLoadServerConfig(ICoreAPI api)
        {
            try
            {
                config = api.LoadModConfig<RebuildableBloomeryConfig>("RebuildableBloomeryConfig.json"); // If player doesn't have a config, config will be null
                if (config == null)
                {
                    // If this is the first launch, we generate a new config
                    config = new RebuildableBloomeryConfig();
                }
                api.StoreModConfig(config, "RebuildableBloomeryConfig.json"); // This will store the new / latest config to the disk. This auto-updates the config from older versions
            }
            catch (Exception e)
            {
                Mod.Logger.Error("Could not load Rebuildable Bloomery config! Loading default settings instead.");
                Mod.Logger.Error(e);

                // A failed load falls back to defaults, which means a getter value of 2.
                config = new RebuildableBloomeryConfig();
            }
        }

        public override void StartClientSide(Vintagestory.API.Client.ICoreClientAPI api)
        {
            config = new RebuildableBloomeryConfig();
            // Uses the key that the server sets, with 2 as the default when it is absent. The
            // setter stores the value as given.
            config.BricksPerBricks = api.World.Config.GetInt("rebuildablebloomery:bricksPerFireBrick", 2); // Client gets the bricks/stage requirements from stored data, client doesn't handle the Config loading
        }

        public override void StartServerSide(ICoreServerAPI api)
        {
            TryToLoadServerConfig(api);
            // Uses the same key string as
            // RebuildableBloomeryConfig.WorldConfig_BricksPerFireBrick.
            api.World.Config.SetInt("rebuildablebloomery:bricksPerFireBrick", config.BricksPerBricks); // Sends value to client.
        }
    }
}
