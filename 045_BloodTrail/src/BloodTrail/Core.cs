/*
 * Loads the side's settings before startup: server settings on the server, client settings on the
 * client. When configlib is enabled, it also hooks up the in-game settings editor. At startup it
 * stores the API in a static field and registers the two entity behavior classes by name. On
 * dispose it tears down the shared bleed tick manager.
 */
using BloodTrail.src.Client;
using BloodTrail.src.Config;
using BloodTrail.src.Server;
using BloodTrail.src.managers;
using Vintagestory.API.Common;

namespace BloodTrail;

public class Core : ModSystem
{
    public const string ConfigServerName = "BloodTrail-Server.json";
    public const string ConfigClientName = "BloodTrail-Client.json";

    public static ICoreAPI Api;

    public static ConfigServer ConfigServer { get; set; }
    public static ConfigClient ConfigClient { get; set; }

    public override void StartPre(ICoreAPI api)
    {
        switch (api.Side)
        {
            case EnumAppSide.Server:
                ConfigServer = ModConfig.ReadConfig<ConfigServer>(api, ConfigServerName);
                break;
            case EnumAppSide.Client:
                ConfigClient = ModConfig.ReadConfig<ConfigClient>(api, ConfigClientName);
                break;
        }

        if (api.ModLoader.IsModEnabled("configlib"))
        {
            new ConfigLibCompatibility(api);
        }
    }

    public override void Start(ICoreAPI api)
    {
        // The tick manager registers its shared listener through this static field, so it has to
        // be set before any entity starts bleeding.
        Api = api;
        base.Start(api);

        api.RegisterEntityBehaviorClass("EntityBleedingBehaviorParticles", typeof(EntityBleedingBehaviorParticles));
        api.RegisterEntityBehaviorClass("EntityBleedingBehavior", typeof(EntityBleedingBehavior));
    }

    public override void Dispose()
    {
        BloodTrailTickManager.Dispose();
    }
}
