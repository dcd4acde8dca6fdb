using HarmonyLib;
using HazmatSuit.Config;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Server;

namespace HazmatSuit
{
    /// <summary>
    /// Start of the mod: registers the suit item class, applies the Harmony patches once for both
    /// sides, loads and publishes the config on the server and takes the published values on the client.
    /// </summary>
    public class HazmatSuitModSystem : ModSystem
    {
        Harmony harmony;

        public override void Start(ICoreAPI api)
        {
            api.RegisterItemClass("ItemWearableHazmatSuit", typeof(ItemWearableHazmatSuit));
            if (!Harmony.HasAnyPatches(Mod.Info.ModID))
            {
                harmony = new Harmony(Mod.Info.ModID);
                harmony.PatchAll(typeof(HazmatSuitModSystem).Assembly);
            }
        }

        public override void StartServerSide(ICoreServerAPI api)
        {
            new Utility.ModConfig().ReadConfigServer(api);
            ItemWearableHazmatSuit.ConfigMaxPowerHours = HazmatSuitConfig.Current.HazmatSuitSetChargeCapacity;
        }

        public override void StartClientSide(ICoreClientAPI api)
        {
            var config = new HazmatSuitConfig(HazmatSuitConfig.Current);
            config.HazmatSuitSetChargeCapacity = api.World.Config.GetInt("HazmatSuitSetChargeCapacity", config.HazmatSuitSetChargeCapacity);
            config.HazmatSuitLightHsvHue = api.World.Config.GetInt("HazmatSuitLightHsvHue", config.HazmatSuitLightHsvHue);
            config.HazmatSuitLightHsvSaturation = api.World.Config.GetInt("HazmatSuitLightHsvSaturation", config.HazmatSuitLightHsvSaturation);
            HazmatSuitConfig.Current = config;
            ItemWearableHazmatSuit.ConfigMaxPowerHours = config.HazmatSuitSetChargeCapacity;
        }

        public override void Dispose()
        {
            harmony?.UnpatchAll(harmony.Id);
        }
    }
}
