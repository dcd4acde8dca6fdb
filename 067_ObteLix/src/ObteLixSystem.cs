/*
 * Mod entry point. It loads the config into a static property, registers the mod's block and block
 * entity classes on every side, and creates a Harmony instance under a fixed id. On the server it
 * starts a compatibility bridge during the LoadGamePre run phase, and Dispose unpatches everything
 * under that Harmony id.
 */
using HarmonyLib;
using ObteLix.Compat;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace ObteLix;

public class ObteLixSystem : ModSystem
{
    private Harmony? _harmony;
    private const string HarmonyId = "obtelix";

    public static ObteLixConfig Config { get; private set; }

    public override void Start(ICoreAPI api)
    {
        base.Start(api);

        try
        {
            // Loading and then storing writes the file back, so a missing config file is created
            // with default values.
            Config = api.LoadModConfig<ObteLixConfig>("obtelix.json")
                     ?? new ObteLixConfig();
            api.StoreModConfig(Config, "obtelix.json");
        }
        catch (System.Exception ex)
        {
            api.Logger.Warning("[ObteLix] Config load/save failed, using defaults: " + ex.Message);
            // Config is already set if loading succeeded and only storing failed; in that case the
            // loaded values are kept.
            if (Config == null)
                Config = new ObteLixConfig();
        }

        // Register block entities
        api.RegisterBlockEntityClass("ObteLixHeatdistrub", typeof(BlockEntityObteLixHeatdistrub));
        api.RegisterBlockEntityClass("ObteLixBakingtop", typeof(BlockEntityObteLixBakingtop));
        api.RegisterBlockClass("ObteLixBakingtop", typeof(BlockObteLixBakingSurface));
        api.RegisterBlockEntityClass("ObteLixHeatsource", typeof(BlockEntityObteLixHeatsource));
        api.RegisterBlockClass("ObteLixHeatsource", typeof(BlockObteLixFuelChamber));
        api.RegisterBlockEntityClass("ObteLixStovetop", typeof(BlockEntityObteLixStovetop));
        api.RegisterBlockClass("ObteLixStovetop", typeof(BlockHeatedCookingSurface));

        // No patches are applied here; the instance is only used to unpatch in Dispose.
        _harmony = new Harmony(HarmonyId);
    }

    public override void StartServerSide(ICoreServerAPI api)
    {
        base.StartServerSide(api);

        // Initialize compatibility bridges once the game starts loading
        api.Event.ServerRunPhase(EnumServerRunPhase.LoadGamePre, () =>
        {
            XSkillsBridge.Initialize(api);
        });
    }

    public override void Dispose()
    {
        _harmony?.UnpatchAll(HarmonyId);
        base.Dispose();
    }
}
