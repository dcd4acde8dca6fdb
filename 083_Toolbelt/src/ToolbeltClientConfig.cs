global using Vintagestory.API.Common;
global using Vintagestory.API.Client;
using System.Text.Json;

namespace Toolbelt;

public sealed class ToolbeltClientConfig
{
    public const string ConfigFileName = "ToolbeltClientConfig.json";

    public string Help { get; set; } =
        "Set FollowPlayerSlots to false to stop slots rendering on the player, and make it render on top of the toolbar. Increase ToolbeltGapAboveHotbarPx to move the slots higher. Decrease it to move them closer to the hotbar. ";

    public double ToolbeltGapAboveHotbarPx { get; set; } = 50.0;

    public bool FollowPlayerSlots { get; set; } = true;

    /// <summary>
    /// Reads the settings file, falling back to defaults when it is missing or unreadable. A readable
    /// or missing file is written back so it always exists with every current field; an unreadable one is left untouched.
    /// </summary>
    public static ToolbeltClientConfig LoadOrCreate(ICoreClientAPI capi)
    {
        ToolbeltClientConfig? loaded = null;
        try
        {
            loaded = capi.LoadModConfig<ToolbeltClientConfig>(ConfigFileName);
        }
        catch (System.Exception e)
        {
            capi.Logger.Error("Failed to read {0}, using defaults without overwriting the file: {1}", ConfigFileName, e);
            return new ToolbeltClientConfig();
        }

        if (loaded == null)
        {
            loaded = new ToolbeltClientConfig();
        }

        // Storing after load also adds newly introduced properties to an older file; a write
        // failure still returns the loaded settings.
        try
        {
            capi.StoreModConfig(loaded, ConfigFileName);
        }
        catch
        {
            // ignore
        }

        return loaded;
    }
}
