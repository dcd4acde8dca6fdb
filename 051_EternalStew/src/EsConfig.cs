/*
 * Holds the mod's balance settings in a single static Current instance, loaded from a JSON file in
 * the game's ModConfig data folder and mirrored to clients through a protobuf packet. Load writes
 * a default file when none exists. It falls back to defaults when the file is unreadable, empty or
 * not a JSON object, and keys that are missing or of the wrong type keep their per-field defaults.
 * Load and ApplySyncedServerConfig both assign Current only through Clamp, and the initial
 * defaults already lie inside the clamped ranges. The packet carries the same five values and
 * converts in both directions.
 */
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace EternalStew;

public class EsConfig
{
    /// <summary>
    /// Combined with the ModConfig data directory by GetConfigFilePath.
    /// </summary>
    private const string ConfigFileName = "eternalstew_config.json";

    // Burn-rate multipliers are fractions of vanilla fuel drain.
    // Example: with burn-mult = 0.05, 100 vanilla fuel seconds yield roughly 2000 steady-burn seconds.
    private const string SimmerBurnRateMultKey = "simmer-burn-mult";
    private const string KeepWarmBurnRateMultKey = "keepwarm-burn-mult";

    // Integer item count slots, not seconds.
    // These limits prevent abuse/oversized cookers and mirror vanilla cooking-fire style capped inventories.
    private const string MaxFuelItemsKey = "max-fuel-items";
    private const string MaxIngredientItemsKey = "max-ingredient-items";

    // 1.0 = vanilla duration, 2.0 = twice as long, 0.5 = half as long.
    private const string SimmerDurationMultKey = "simmer-duration-mult";

    /// <summary>
    /// Holds defaults until Load or a sync packet replaces it. Each assignment installs a different
    /// instance, so read this property fresh rather than keeping a reference.
    /// </summary>
    public static EsConfig Current { get; private set; } = new EsConfig();

    private static readonly JsonSerializerOptions WriteOptions = new JsonSerializerOptions
    {
        WriteIndented = true
    };

    /// <summary>
    /// Each default lies inside the range Clamp enforces, so an unclamped default instance is still
    /// valid; e.g. SimmerDurationMult 3.0 sits within 0.1-5.0.
    /// </summary>
    public float SimmerBurnRateMult { get; set; } = 0.25f;
    public float KeepWarmBurnRateMult { get; set; } = 0.125f;
    public int MaxFuelItems { get; set; } = 32;
    public int MaxIngredientItems { get; set; } = 64;
    public float SimmerDurationMult { get; set; } = 3.0f;

    /// <summary>
    /// A null path only logs a warning and uses defaults without writing anything. A missing file
    /// gets the defaults written out for editing. An existing file is parsed, and any failure maps
    /// to defaults. The result is clamped before it becomes Current.
    /// </summary>
    public static void Load(ICoreAPI api)
    {
        string filePath = GetConfigFilePath(api);
        EsConfig loaded;

        if (string.IsNullOrEmpty(filePath))
        {
            api?.Logger.Warning("[EternalStew] Could not resolve ModConfig path. Using built-in defaults.");
            loaded = new EsConfig();
        }
        else if (!File.Exists(filePath))
        {
            loaded = new EsConfig();
            TryWriteDefaultConfig(api, filePath, loaded);
        }
        else
        {
            loaded = ReadFromConfigFile(api, filePath) ?? new EsConfig();
        }

        Current = Clamp(api, loaded);
    }

    /// <summary>
    /// Applies server-synchronized balance values on the client (multiplayer join).
    /// Keeps the current values if the packet is null.
    /// </summary>
    public static void ApplySyncedServerConfig(ICoreAPI api, EsConfigSyncPacket packet)
    {
        if (packet == null)
        {
            return;
        }

        // Packet values are clamped again on the receiving side, so a client never holds
        // out-of-range values even if the packet carries them.
        Current = Clamp(api, packet.ToConfig());

        if (EsDebugFlags.LogDebug)
        {
            api?.Logger.Notification("[EternalStew] Applied server config sync.");
        }
    }

    public static EsConfigSyncPacket ToSyncPacket()
    {
        return EsConfigSyncPacket.FromConfig(Current);
    }

    /// <summary>
    /// Mutates and returns the same instance. Ranges are 0.05-2.0 for both burn multipliers, 4-128
    /// fuel items, 8-256 ingredient items and 0.1-5.0 simmer duration; e.g. a file value of 500
    /// ingredient items becomes 256 with a warning.
    /// </summary>
    private static EsConfig Clamp(ICoreAPI api, EsConfig cfg)
    {
        cfg.SimmerBurnRateMult = ClampFloat(api, SimmerBurnRateMultKey, cfg.SimmerBurnRateMult, 0.05f, 2.0f);
        cfg.KeepWarmBurnRateMult = ClampFloat(api, KeepWarmBurnRateMultKey, cfg.KeepWarmBurnRateMult, 0.05f, 2.0f);
        cfg.MaxFuelItems = ClampInt(api, MaxFuelItemsKey, cfg.MaxFuelItems, 4, 128);
        cfg.MaxIngredientItems = ClampInt(api, MaxIngredientItemsKey, cfg.MaxIngredientItems, 8, 256);
        cfg.SimmerDurationMult = ClampFloat(api, SimmerDurationMultKey, cfg.SimmerDurationMult, 0.1f, 5.0f);
        return cfg;
    }

    /// <summary>
    /// Returns null when the api is null or no data path comes back, which makes Load skip file
    /// handling.
    /// </summary>
    private static string GetConfigFilePath(ICoreAPI api)
    {
        string modConfigPath = api?.GetOrCreateDataPath("ModConfig");
        if (string.IsNullOrEmpty(modConfigPath))
        {
            return null;
        }

        return Path.Combine(modConfigPath, ConfigFileName);
    }

    /// <summary>
    /// Failures are logged, not thrown, so Load continues with the in-memory defaults even if the
    /// file cannot be written.
    /// </summary>
    private static void TryWriteDefaultConfig(ICoreAPI api, string file, EsConfig cfg)
    {
        try
        {
            string directory = Path.GetDirectoryName(file);
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }

            File.WriteAllText(file, SerializeConfig(cfg) + Environment.NewLine);
            api?.Logger.Notification("[EternalStew] Created default config at {0}", file);
        }
        catch (Exception exception)
        {
            api?.Logger.Warning("[EternalStew] Failed to create default config at {0}: {1}", file, exception.Message);
        }
    }

    /// <summary>
    /// Written through a dictionary so the file uses the hyphenated keys that ReadFromConfigFile
    /// looks up, not the property names.
    /// </summary>
    private static string SerializeConfig(EsConfig cfg)
    {
        Dictionary<string, object> json = new Dictionary<string, object>
        {
            [SimmerBurnRateMultKey] = cfg.SimmerBurnRateMult,
            [KeepWarmBurnRateMultKey] = cfg.KeepWarmBurnRateMult,
            [MaxFuelItemsKey] = cfg.MaxFuelItems,
            [MaxIngredientItemsKey] = cfg.MaxIngredientItems,
            [SimmerDurationMultKey] = cfg.SimmerDurationMult
        };

        return JsonSerializer.Serialize(json, WriteOptions);
    }

    /// <summary>
    /// Starts from a default instance and overwrites only keys that are present and valid, so a
    /// partial file keeps defaults for the rest. A null return tells Load to use defaults; parse
    /// and IO errors are caught here.
    /// </summary>
    private static EsConfig ReadFromConfigFile(ICoreAPI api, string file)
    {
        try
        {
            string rawJson = File.ReadAllText(file);
            if (string.IsNullOrWhiteSpace(rawJson))
            {
                api?.Logger.Warning("[EternalStew] Config file {0} is empty. Using built-in defaults.", file);
                return null;
            }

            using JsonDocument doc = JsonDocument.Parse(rawJson);
            if (doc.RootElement.ValueKind != JsonValueKind.Object)
            {
                api?.Logger.Warning("[EternalStew] Config file {0} must contain a JSON object. Using built-in defaults.", file);
                return null;
            }

            JsonElement root = doc.RootElement;
            EsConfig parsed = new EsConfig();

            parsed.SimmerBurnRateMult = ReadFloat(api, root, SimmerBurnRateMultKey, parsed.SimmerBurnRateMult);
            parsed.KeepWarmBurnRateMult = ReadFloat(api, root, KeepWarmBurnRateMultKey, parsed.KeepWarmBurnRateMult);
            parsed.MaxFuelItems = ReadInt(api, root, MaxFuelItemsKey, parsed.MaxFuelItems);
            parsed.MaxIngredientItems = ReadInt(api, root, MaxIngredientItemsKey, parsed.MaxIngredientItems);
            parsed.SimmerDurationMult = ReadFloat(api, root, SimmerDurationMultKey, parsed.SimmerDurationMult);

            return parsed;
        }
        catch (Exception exception)
        {
            api?.Logger.Warning("[EternalStew] Failed to load config file {0}: {1}. Using built-in defaults.", file, exception.Message);
            return null;
        }
    }

    /// <summary>
    /// A present key whose value is not a number, e.g. a string, logs a warning and returns the
    /// default; an absent key returns the default silently.
    /// </summary>
    private static float ReadFloat(ICoreAPI api, JsonElement root, string key, float def)
    {
        if (root.TryGetProperty(key, out JsonElement value) && value.ValueKind == JsonValueKind.Number && value.TryGetSingle(out float parsed))
        {
            return parsed;
        }

        if (root.TryGetProperty(key, out _))
        {
            api?.Logger.Warning("[EternalStew] Config value '{0}' must be a number. Using default value {1}.", key, def);
        }

        return def;
    }

    /// <summary>
    /// TryGetInt32 fails for fractional numbers such as 32.5, so those also fall back to the
    /// default with a warning.
    /// </summary>
    private static int ReadInt(ICoreAPI api, JsonElement root, string key, int def)
    {
        if (root.TryGetProperty(key, out JsonElement value) && value.ValueKind == JsonValueKind.Number && value.TryGetInt32(out int parsed))
        {
            return parsed;
        }

        if (root.TryGetProperty(key, out _))
        {
            api?.Logger.Warning("[EternalStew] Config value '{0}' must be an integer. Using default value {1}.", key, def);
        }

        return def;
    }

    /// <summary>
    /// Warns only when clamping changed the value by more than 0.0001; the clamped value is
    /// returned either way.
    /// </summary>
    private static float ClampFloat(ICoreAPI api, string key, float value, float min, float max)
    {
        float clamped = GameMath.Clamp(value, min, max);
        if (Math.Abs(clamped - value) > 0.0001f)
        {
            api?.Logger.Warning(
                "[EternalStew] Config value '{0}'={1} is outside the allowed range {2}-{3}. Using {4} for this session.",
                key,
                value,
                min,
                max,
                clamped);
        }
        return clamped;
    }

    private static int ClampInt(ICoreAPI api, string key, int value, int min, int max)
    {
        int clamped = GameMath.Clamp(value, min, max);
        if (clamped != value)
        {
            api?.Logger.Warning(
                "[EternalStew] Config value '{0}'={1} is outside the allowed range {2}-{3}. Using {4} for this session.",
                key,
                value,
                min,
                max,
                clamped);
        }
        return clamped;
    }
}

/// <summary>
/// Wire form of the balance values. Fields are identified by their ProtoMember numbers, so server
/// and client must agree on them.
/// </summary>
[ProtoContract]
public class EsConfigSyncPacket
{
    [ProtoMember(1)]
    public float SimmerBurnRateMult { get; set; }

    [ProtoMember(2)]
    public float KeepWarmBurnRateMult { get; set; }

    [ProtoMember(3)]
    public int MaxFuelItems { get; set; }

    [ProtoMember(4)]
    public int MaxIngredientItems { get; set; }

    [ProtoMember(5)]
    public float SimmerDurationMult { get; set; }

    /// <summary>
    /// A null config is replaced by defaults, so the packet always carries a full set of values.
    /// </summary>
    public static EsConfigSyncPacket FromConfig(EsConfig cfg)
    {
        if (cfg == null)
        {
            cfg = new EsConfig();
        }

        return new EsConfigSyncPacket
        {
            SimmerBurnRateMult = cfg.SimmerBurnRateMult,
            KeepWarmBurnRateMult = cfg.KeepWarmBurnRateMult,
            MaxFuelItems = cfg.MaxFuelItems,
            MaxIngredientItems = cfg.MaxIngredientItems,
            SimmerDurationMult = cfg.SimmerDurationMult
        };
    }

    /// <summary>
    /// Produces an unclamped instance; ApplySyncedServerConfig clamps it before use.
    /// </summary>
    public EsConfig ToConfig()
    {
        return new EsConfig
        {
            SimmerBurnRateMult = SimmerBurnRateMult,
            KeepWarmBurnRateMult = KeepWarmBurnRateMult,
            MaxFuelItems = MaxFuelItems,
            MaxIngredientItems = MaxIngredientItems,
            SimmerDurationMult = SimmerDurationMult
        };
    }
}
