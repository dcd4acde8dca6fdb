/*
 * Raises the client's texture atlas size limit and animated-element limit from a JSON mod config,
 * on the client only. StartPre loads the config or creates a default one, then writes it back. It
 * raises GlobalConstants.MaxAnimatedElements only when the configured value is larger. When the
 * configured atlas size exceeds the current limit, it applies the Harmony patches and rebuilds the
 * block, item and entity atlas managers through reflection. Dispose restores the saved
 * animated-element limit and, if patches were applied, removes them and rebuilds the managers once
 * more.
 */
using HarmonyLib;
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.Client.NoObf;

namespace AutoAtlas {
    public class AutoAtlasModSystem : ModSystem {
        private ICoreAPI _api;
        private Harmony _harmony;

        private const string ConfigName = "autoatlas.json";
        /// <summary>
        /// Static so the Harmony prefix can read it; it is assigned before PatchAll runs.
        /// </summary>
        internal static Config Config { get; private set; }

        /// <summary>
        /// Saved before any change so Dispose can put the limit back.
        /// </summary>
        private int _originalMaxAnimatedElements = 0;

        public override double ExecuteOrder() {
            return 0;
        }

        public override bool ShouldLoad(EnumAppSide forSide) {
            return forSide == EnumAppSide.Client;
        }

        public override void StartPre(ICoreAPI api) {
            if (api is not ICoreClientAPI) return;
            _api = api;
            // A missing config yields defaults, and storing it right away writes those defaults to
            // disk.
            Config = api.LoadModConfig<Config>(ConfigName) ?? new Config();
            api.StoreModConfig(Config, ConfigName);
            _originalMaxAnimatedElements = GlobalConstants.MaxAnimatedElements;
            // Only raises the limit: with a default of 200 and a configured 230 it becomes 230,
            // while a configured 150 just logs a warning.
            if (GlobalConstants.MaxAnimatedElements < Config.MaxAnimatedElements) {
                GlobalConstants.MaxAnimatedElements = Config.MaxAnimatedElements;
            }
            else {
                _api.Logger.Warning("The configured maxAnimatedElements ({0}) is less than the default ({1}).", Config.MaxAnimatedElements, GlobalConstants.MaxAnimatedElements);
            }

            // The smaller side is the effective limit: width 4096 and height 8192 give 4096, so a
            // configured 8192 triggers patching.
            int defaultMax = Math.Min(ClientSettings.MaxTextureAtlasHeight, ClientSettings.MaxTextureAtlasWidth);
            if (defaultMax < Config.MaxAtlasSize) {
                _harmony = new Harmony("AutoAtlas");
                _harmony.PatchAll();
                // The ClientMain constructor has already been called, so we need to force the atlases to be recreated
                RecreateAtlasManagers(api);
            }
            else {
                _api.Logger.Warning("The configured maxAtlasSize ({0}) is less than the default ({1}). Skipping atlas recreation.", Config.MaxAtlasSize, defaultMax);
            }
        }

        private static void RecreateAtlasManagers(ICoreAPI api) {
            ClientMain clientMain = api.World as ClientMain;
            var blockAtlasField = AccessTools.Field(typeof(ClientMain), "BlockAtlasManager");
            var itemAtlasField = AccessTools.Field(typeof(ClientMain), "ItemAtlasManager");
            var entityAtlasField = AccessTools.Field(typeof(ClientMain), "EntityAtlasManager");
            (blockAtlasField.GetValue(clientMain) as TextureAtlasManager).Dispose();
            (itemAtlasField.GetValue(clientMain) as TextureAtlasManager).Dispose();
            (entityAtlasField.GetValue(clientMain) as TextureAtlasManager).Dispose();
            blockAtlasField.SetValue(clientMain, new BlockTextureAtlasManager(clientMain));
            itemAtlasField.SetValue(clientMain, new ItemTextureAtlasManager(clientMain));
            entityAtlasField.SetValue(clientMain, new EntityTextureAtlasManager(clientMain));
        }

        public override void Dispose() {
            base.Dispose();
            GlobalConstants.MaxAnimatedElements = _originalMaxAnimatedElements;
            // Without patches no managers were replaced, so only the animated-element limit needs
            // restoring.
            if (_harmony is null) return;
            _harmony.UnpatchAll("AutoAtlas");
            RecreateAtlasManagers(_api);
            _harmony = null;
            _api = null;
        }
    }
    internal class Config {
        public int MaxAtlasSize { get; set; } = 8192;
        public int MaxAnimatedElements { get; set; } = 230;
    }
}
