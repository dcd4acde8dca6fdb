using Vintagestory.API.Common;

namespace LoggingMod;

/// <summary>
/// Mod configuration loaded from LoggingMod.json in the mod config directory.
/// Use LoggingConfig.Load(api) to initialise.
/// </summary>
public class LoggingConfig
{
    /// <summary>
    /// Starts with defaults so Current is usable before Load runs.
    /// </summary>
    private static LoggingConfig _instance = new LoggingConfig();
    public static LoggingConfig Current => _instance;

    public static void Load(ICoreAPI api)
    {
        // A missing or unreadable file falls back to defaults.
        _instance = api.LoadModConfig<LoggingConfig>("LoggingMod.json") ?? new LoggingConfig();
        // Writes the config back right away, so a new file holds every default and an old file
        // gains any properties added since.
        api.StoreModConfig(_instance, "LoggingMod.json");
    }

    // --- Tree trunk ---

    /// <summary>Minimum log count for a trunk. Default: 1</summary>
    public int MinLogsForTrunk { get; set; } = 1;

    /// <summary>Whether an axe is required to process trunks. Default: true</summary>
    public bool RequireAxeToProcess { get; set; } = true;

    /// <summary>Log recovery rate. Default: 1.0</summary>
    public float LogRecoveryRate { get; set; } = 1f;

    /// <summary>Maximum logs per trunk. Default: 48</summary>
    public int MaxLogsPerTrunk { get; set; } = 48;

    /// <summary>Whether branches must be removed before a trunk can be loaded into a workstation. Default: true</summary>
    public bool RequireBranchRemovalForProcessing { get; set; } = true;

    // --- Tree trunk processing ---

    /// <summary>Default: true</summary>
    public bool TreeTrunkBackpackOnly { get; set; } = true;

    /// <summary>Default: 1</summary>
    public int TreeTrunkLogYield { get; set; } = 1;

    /// <summary>Default: 1</summary>
    public int TreeTrunkDebarkYield { get; set; } = 1;

    /// <summary>Default: 6</summary>
    public int TreeTrunkPlankYield { get; set; } = 6;

    // --- Sawhorse ---

    /// <summary>Default: 1</summary>
    public int PrimitiveSawhorseLogYield { get; set; } = 1;

    /// <summary>Default: 1</summary>
    public int PrimitiveSawhorseDebarkYield { get; set; } = 1;

    /// <summary>Default: 9</summary>
    public int PrimitiveSawhorsePlankYield { get; set; } = 9;

    /// <summary>Default: 1</summary>
    public int StandardSawhorseLogYield { get; set; } = 1;

    /// <summary>Default: 1</summary>
    public int StandardSawhorseDebarkYield { get; set; } = 1;

    /// <summary>Default: 12</summary>
    public int StandardSawhorsePlankYield { get; set; } = 12;

    /// <summary>Default: 3</summary>
    public int AdvancedSawhorseLogYield { get; set; } = 3;

    /// <summary>Default: 3</summary>
    public int AdvancedSawhorseDebarkYield { get; set; } = 3;

    /// <summary>Default: 18</summary>
    public int AdvancedSawhorsePlankYield { get; set; } = 18;

    // --- Splitting stand ---

    /// <summary>Firewood yielded per log. Default: 6</summary>
    public int PrimitiveSplittingLogFirewoodYield { get; set; } = 6;

    /// <summary>Beam yield per log. Default: 2</summary>
    public int PrimitiveSplittingLogBeamYield { get; set; } = 2;

    /// <summary>Firewood yielded per log. Default: 8</summary>
    public int AdvancedSplittingLogFirewoodYield { get; set; } = 8;

    /// <summary>Beam yield per log. Default: 3</summary>
    public int AdvancedSplittingLogBeamYield { get; set; } = 3;

    // --- Resin ---

    /// <summary>Default: 150</summary>
    public float MinHeatForResin { get; set; } = 150f;

    /// <summary>Default: 480</summary>
    public float MaxHeatForResin { get; set; } = 480f;

    /// <summary>Default: 90</summary>
    public float ResinHeatSecondsRequired { get; set; } = 90f;

    /// <summary>Default: 75</summary>
    public float CharHeatSecondsRequired { get; set; } = 75f;

    /// <summary>Default: ["pine", "acacia"]</summary>
    public string[] ResinCapableWoods { get; set; } = new[] { "pine", "acacia" };

    /// <summary>Default: 80 ml</summary>
    public float MlPerLog { get; set; } = 80f;

    /// <summary>Default: 2000 ml</summary>
    public float MlPerLeakyLog { get; set; } = 2000f;

    /// <summary>Default: 15</summary>
    public float ResinDrainMlPerSecond { get; set; } = 15f;

    /// <summary>Default: 1000</summary>
    public float MlPerResinUnit { get; set; } = 1000f;
}
