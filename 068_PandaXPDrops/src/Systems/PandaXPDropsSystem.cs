using System;
using HarmonyLib;
using PandaXPDrops.Core;
using Vintagestory.API.Client;
using Vintagestory.API.Common;

namespace PandaXPDrops.Systems
{
    /// <summary>
    /// Client start: loads the config, patches XLib's client so each experience gain reaches
    /// OnXpGained, and draws the gains on the HUD.
    /// </summary>
    public class PandaXPDropsSystem : ModSystem
    {
        public const string ConfigFile = "pandaxpdrops.json";
        private const string HarmonyId = "pandaxpdrops";

        private static PandaXPDropsSystem _instance;
        private Harmony _harmony;

        public XpDropConfig Config { get; private set; }
        public XpDropRenderer Renderer { get; private set; }

        public override bool ShouldLoad(EnumAppSide forSide) => forSide == EnumAppSide.Client;

        public override void StartClientSide(ICoreClientAPI api)
        {
            try
            {
                Config = api.LoadModConfig<XpDropConfig>(ConfigFile) ?? new XpDropConfig();
                api.StoreModConfig(Config, ConfigFile);
            }
            catch (Exception ex)
            {
                api.Logger.Warning("[PandaXPDrops] Config load/save failed, using defaults: " + ex.Message);
                Config ??= new XpDropConfig();
            }
            if (!Config.Enabled) return;

            Renderer = new XpDropRenderer(api, Config);
            api.Event.RegisterRenderer(Renderer, EnumRenderStage.Ortho);
            _instance = this;

            _harmony = new Harmony(HarmonyId);
            try
            {
                _harmony.PatchAll(typeof(PandaXPDropsSystem).Assembly);
            }
            catch (Exception ex)
            {
                // Without XLib's client there is nothing to show.
                api.Logger.Warning("[PandaXPDrops] XP hook not applied: " + ex.Message);
            }
        }

        /// <summary>Called by the XP patch for each experience gain of the own player.</summary>
        public static void OnXpGained(int skillId, string skillName, float experience, float progress, int level)
            => _instance?.Renderer?.AddGain(skillId, skillName, experience, progress, level);

        public override void Dispose()
        {
            _harmony?.UnpatchAll(HarmonyId);
            Renderer?.Dispose();
            if (_instance == this) _instance = null;
        }
    }
}
