using System;
using System.Text.Json;
using Vintagestory.API.Common;

namespace AdAstra.Config;

/// <summary>
/// Owns the static user and internal config; Revision increases on every applied change so readers
/// can detect new settings by comparing it.
/// </summary>
public class ConfigLoader : ModSystem
{
    private const string ConfigName = "adastra.json";
    private const string InternalConfigName = "adastra-internal.json";

    public static ModConfig Config { get; private set; } = new();
    public static InternalConfig Internal { get; private set; } = new();
    public static int Revision { get; private set; } = 0;

    // Set by the ConfigLib compat so the mod stops hot-reloading from disk while in-game changes are active.
    public static bool ExternallyManaged { get; set; } = false;

    /// <summary>
    /// Baseline for change detection in ReloadIfChanged; must be updated wherever Config is
    /// replaced, or the next reload compares against stale content.
    /// </summary>
    private static string serializedConfig = Serialize(Config);

    /// <summary>Called by ConfigLib compat when a setting changes.</summary>
    public static void BumpRevision() => Revision++;

    public override void StartPre(ICoreAPI api)
    {
        // Any load failure falls back to defaults for both files, so the mod still starts with a
        // usable config.
        try
        {
            Config = LoadConfig(api, storeWhenMissing: true);
            Internal = LoadInternalConfig(api);
            serializedConfig = Serialize(Config);
            // Bumped even when nothing changed on disk, so any cached revision from before load is
            // treated as stale.
            Revision++;
        }
        catch (Exception e)
        {
            Mod.Logger.Error($"Failed to load config, you probably made a typo: {e}");
            Config = new();
            Internal = new();
            serializedConfig = Serialize(Config);
            Revision++;
        }
    }

    /// <summary>
    /// Re-reads the config file from disk and applies it ONLY if the serialized content differs from the current value.
    /// Preserves Config instance identity across saves that don't change settings, so any system that
    /// captured a reference to Config stays in sync.
    /// Returns true when settings actually changed and the new values are live.
    /// </summary>
    public static bool ReloadIfChanged(ICoreAPI api)
    {
        // While ConfigLib manages the config, disk contents would overwrite in-game edits, so
        // reloading is skipped.
        if (ExternallyManaged) return false;

        ModConfig newConfig;
        string newSerialized;
        try
        {
            // storeWhenMissing is false so a deleted file during play is not recreated by a
            // reload; a version mismatch still rewrites the file.
            newConfig = LoadConfig(api, storeWhenMissing: false);
        }
        catch (Exception e)
        {
            api.Logger.Warning($"[AdAstra] Failed to hot-reload config; keeping previous config: {e.Message}");
            return false;
        }

        newSerialized = Serialize(newConfig);
        // Compares serialized JSON, so [JsonIgnore] dev fields never count as a change and never
        // trigger a reload.
        if (string.Equals(serializedConfig, newSerialized, StringComparison.Ordinal))
        {
            return false;
        }

        Config = newConfig;
        // Internal config is reread only when the user config changed; edits to the internal file
        // alone are not picked up here.
        Internal = LoadInternalConfig(api);
        serializedConfig = newSerialized;
        Revision++;
        api.Logger.Notification($"[AdAstra] Hot-reloaded config revision {Revision}.");
        return true;
    }

    private static ModConfig LoadConfig(ICoreAPI api, bool storeWhenMissing)
    {
        string modVersion = ResolveModVersion(api);

        var config = api.LoadModConfig<ModConfig>(ConfigName);
        if (config == null)
        {
            config = new ModConfig { ConfigVersion = modVersion };
            api.Logger.VerboseDebug($"[AdAstra] Config file not found, creating a new one at v{modVersion}.");
            // With an empty resolved version, a file stamped with an empty ConfigVersion matches
            // and is never marked outdated.
            if (storeWhenMissing) api.StoreModConfig(config, ConfigName);
        }
        else if (!string.Equals(config.ConfigVersion, modVersion, StringComparison.Ordinal))
        {
            string oldVersion = string.IsNullOrEmpty(config.ConfigVersion) ? "<unset>" : config.ConfigVersion;
            config.ConfigVersion = modVersion;
            config.ConfigOutdated = true;
            // Writes the stamped version back immediately, so the outdated flag is raised only
            // once per version change.
            api.StoreModConfig(config, ConfigName);
            api.Logger.Notification($"[AdAstra] Config {ConfigName} stamped from {oldVersion} → {modVersion}. ConfigOutdated set to true — review settings and flip it back to false when satisfied.");
        }

        return config;
    }

    private static string ResolveModVersion(ICoreAPI api)
    {
        // Static context has no ModSystem instance, so look the mod up by its id.
        var selfMod = api.ModLoader?.GetMod("adastra");
        return selfMod?.Info?.Version ?? string.Empty;
    }

    private static InternalConfig LoadInternalConfig(ICoreAPI api)
    {
        try
        {
            // A missing internal file yields defaults; unlike the user config it is never written
            // to disk.
            return api.LoadModConfig<InternalConfig>(InternalConfigName) ?? new();
        }
        catch (Exception e)
        {
            api.Logger.Warning($"[AdAstra] Failed to load internal config, using defaults: {e.Message}");
            return new();
        }
    }

    private static string Serialize(ModConfig config) => JsonSerializer.Serialize(config);

    /// <summary>
    /// Resetting to defaults and Revision 0 leaves the static state as it was before any load.
    /// </summary>
    public override void Dispose()
    {
        Config = new();
        Internal = new();
        serializedConfig = Serialize(Config);
        Revision = 0;
        base.Dispose();
    }
}
