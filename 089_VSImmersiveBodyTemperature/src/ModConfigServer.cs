using Vintagestory.API.Common;

namespace VS_ImmersiveBodyTemperature;

/// <summary>
/// Server settings, kept in ModConfig/VSImmersiveBodyTemperature-Server.json; a missing or broken
/// file is replaced by the defaults.
/// </summary>
public class ModConfigServer {

    public const string FileName = "VSImmersiveBodyTemperature-Server.json";

    public static ModConfigServer Instance { get; private set; } = new();

    /// <summary>Below the comfy temperature the game's own cold rules apply instead of this mod's.</summary>
    public bool VanillaCold = false;

    /// <summary>Shifts the comfy band (and the vanilla cold threshold of 20 °C) by this many degrees.</summary>
    public float ComfyTemperatureOffset = 0f;

    public static void Load(ICoreAPI api) {
        ModConfigServer config = null;
        try {
            config = api.LoadModConfig<ModConfigServer>(FileName);
        } catch {
            api.Logger.Warning("Failed to load config '{0}'. Overwriting the file with default values.", FileName);
        }
        if (config == null) {
            config = new ModConfigServer();
            api.StoreModConfig(config, FileName);
        }
        Instance = config;
    }
}
