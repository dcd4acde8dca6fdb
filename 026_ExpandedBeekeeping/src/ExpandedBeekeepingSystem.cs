/*
 * Sets up the mod on both sides. It loads settings into the static Config, registers the apiary,
 * brood box, hive frame and hive smoker block and block entity classes plus a collectible
 * behavior, and on the server applies the Harmony patches in this assembly. Start fills Config
 * from the mod config file. AssetsLoaded, which the engine runs later, may then replace it with
 * the asset copy when ConfigLib is enabled. Dispose removes the patches using the same Harmony id
 * that applied them.
 */
using System;
using HarmonyLib;
using Newtonsoft.Json;
using Vintagestory.API.Common;
using Vintagestory.API.Server;

namespace ExpandedBeekeeping
{
    public class ExpandedBeekeepingSystem : ModSystem
    {
        private Harmony? harmony;
        private ICoreAPI? coreApi;

        /// <summary>
        /// Read by the patches and block code through ExpandedBeekeepingSystem.Config. The
        /// initializer means readers get class defaults, not null, even before Start runs.
        /// </summary>
        public static ModConfig Config { get; private set; } = new ModConfig();

        public override void Start(ICoreAPI api)
        {
            coreApi = api;

            // Load config.
            // - If ConfigLib is enabled, assets/expandedbeekeeping/config/settings.json is read as well (see AssetsLoaded).
            // - JSON file is always loaded as a fallback.
            Config = api.LoadModConfig<ModConfig>("expandedbeekeeping.json") ?? new ModConfig();
            // Writing the loaded object back creates the file on first run. It also adds any
            // settings missing from an older file, with their default values.
            api.StoreModConfig<ModConfig>(Config, "expandedbeekeeping.json");

            api.RegisterBlockClass("BlockApiary", typeof(BlockApiary));
            api.RegisterBlockEntityClass("BlockEntityApiary", typeof(BlockEntityApiary));

            api.RegisterBlockClass("BlockBroodBox", typeof(BlockBroodBox));
            api.RegisterBlockEntityClass("BlockEntityBroodBox", typeof(BlockEntityBroodBox));

            api.RegisterBlockClass("BlockHiveFrame", typeof(BlockHiveFrame));
            api.RegisterBlockEntityClass("BlockEntityHiveFrame", typeof(BlockEntityHiveFrame));

            api.RegisterBlockClass("BlockHiveSmoker", typeof(BlockHiveSmoker));
            api.RegisterBlockEntityClass("BlockEntityHiveSmoker", typeof(BlockEntityHiveSmoker));

            api.RegisterCollectibleBehaviorClass("HarvestDropsHandbook", typeof(CollectibleBehaviorHarvestDropsHandbook));
        }

        public override void AssetsLoaded(ICoreAPI api)
        {
            // When ConfigLib is enabled, re-read settings.json from assets
            // and let it win over the earlier JSON-file config.
            if (api.ModLoader.IsModEnabled("configlib"))
            {
                var asset = api.Assets.TryGet(new AssetLocation("expandedbeekeeping", "config/settings.json"), loadAsset: true);
                if (asset != null)
                {
                    try
                    {
                        Config = asset.ToObject<ModConfig>();
                        api.Logger.Notification("[ExpandedBeekeeping] Config loaded from assets (ConfigLib)");
                        return;
                    }
                    catch (Exception e)
                    {
                        // A parse failure leaves Config as Start loaded it and falls through to
                        // the file-based message below.
                        api.Logger.Warning("[ExpandedBeekeeping] Failed to parse config asset: {0}", e.Message);
                    }
                }
            }

            api.Logger.Notification("[ExpandedBeekeeping] Config loaded from expandedbeekeeping.json");
        }

        public override void StartServerSide(ICoreServerAPI api)
        {
            api.Logger.Notification("[ExpandedBeekeeping] StartServerSide running");
            harmony = new Harmony("expandedbeekeeping.harmony");
            // PatchAll applies each [HarmonyPatch] class in this assembly. Classes whose Prepare
            // returns false are skipped instead of failing startup.
            harmony.PatchAll();
            api.Logger.Notification("[ExpandedBeekeeping] Harmony PatchAll complete");
        }

        public override void Dispose()
        {
            harmony?.UnpatchAll("expandedbeekeeping.harmony");
            base.Dispose();
        }
    }
}
