/*
 * Mod entry point that loads only on the server. It applies Harmony patches, opens the database,
 * creates the block, container and entity loggers and the lookup command, and schedules retention
 * cleanup. State is kept in static fields, so other classes read the config, logger and Harmony
 * instance through this type. Dispose stops the cleanup tick, disposes the loggers before the
 * database they write to, removes the patches and clears the statics.
 */
using HarmonyLib;
using SepiaLog.Config;
using SepiaLog.Database;
using SepiaLog.Logging;
using SepiaLog.Commands;
using Vintagestory.API.Common;
using Vintagestory.API.Server;

namespace SepiaLog;

public class SepiaLogCore : ModSystem
{
    public static ILogger Logger { get; private set; } = null!;
    public static string ModId { get; private set; } = null!;
    public static ICoreAPI Api { get; private set; } = null!;
    public static Harmony HarmonyInstance { get; private set; } = null!;

    /// <summary>
    /// Reads ConfigLoader.Config on every access, so every logger sees whatever object it currently
    /// holds.
    /// </summary>
    public static ModConfig Config => ConfigLoader.Config;

    private static LogDatabase? _database;
    private static BlockLogger? _blockLogger;
    private static ContainerLogger? _containerLogger;
    private static EntityLogger? _entityLogger;
    private static LookupCommand? _lookupCommand;
    private static long _cleanupListenerId;

    internal const string ContainerPatchCategory = "containerLogging";
    internal const string EntityPatchCategory = "entityLogging";

    public override bool ShouldLoad(EnumAppSide side)
    {
        return side == EnumAppSide.Server;
    }

    public override void StartPre(ICoreAPI api)
    {
        base.StartPre(api);
        // These are set here because Patch, called from StartServerSide, uses ModId as the Harmony
        // id and logs through Logger.
        Api = api;
        Logger = Mod.Logger;
        ModId = Mod.Info.ModID;
    }

    public override void StartServerSide(ICoreServerAPI api)
    {
        base.StartServerSide(api);

        Logger.Notification("SepiaLog initializing...");

        // Apply Harmony patches for event logging
        Patch();

        // Initialize database
        _database = new LogDatabase(api);
        Logger.Notification("SepiaLog database initialized");

        // Initialize event loggers
        _blockLogger = new BlockLogger(api, _database);
        _containerLogger = new ContainerLogger(api, _database);
        _entityLogger = new EntityLogger(api, _database);
        Logger.Notification("SepiaLog event loggers initialized");

        // Register commands
        _lookupCommand = new LookupCommand(api, _database);
        Logger.Notification("SepiaLog commands registered");

        // Start cleanup timer if retention is configured
        if (Config.LogRetentionDays > 0)
        {
            // Old entries are purged once at startup and then every 24 hours (86,400,000 ms) by a
            // tick listener. A retention of zero or less disables both.
            int oldLogsCleared = _database.CleanupOldLogs(Config.LogRetentionDays);
            if (oldLogsCleared > 0)
            {
                Logger.Notification($"SepiaLog cleaned up {oldLogsCleared} old log entries");
            }

            _cleanupListenerId = api.Event.RegisterGameTickListener(_ =>
            {
                int cleared = _database.CleanupOldLogs(Config.LogRetentionDays);
                if (cleared > 0)
                {
                    Logger.Notification($"SepiaLog scheduled cleanup: removed {cleared} entries");
                }
            }, 24 * 60 * 60 * 1000); // Daily
        }

        Logger.Notification("SepiaLog fully initialized!");
    }

    public static void Patch()
    {
        // A second call is ignored while an instance exists; Unpatch resets the instance to null
        // so patching can run again.
        if (HarmonyInstance is not null) return;

        HarmonyInstance = new Harmony(ModId);

        Logger.VerboseDebug("Patching...");
        // Each category is patched only if its flag is on. Entity patching follows LogEntityDamage
        // alone, because kills come through the death event instead.
        ContainerPatchCategory.PatchIfEnabled(Config.LogContainerInteractions);
        EntityPatchCategory.PatchIfEnabled(Config.LogEntityDamage);
    }

    public static void Unpatch()
    {
        Logger?.VerboseDebug("Unpatching...");
        // UnpatchAll with ModId removes only the patches made under this mod's id.
        HarmonyInstance?.UnpatchAll(ModId);
        HarmonyInstance = null!;
    }

    public override void Dispose()
    {
        // A zero id means the cleanup tick was never registered.
        if (Api is ICoreServerAPI serverApi && _cleanupListenerId != 0)
        {
            serverApi.Event.UnregisterGameTickListener(_cleanupListenerId);
        }

        _blockLogger?.Dispose();
        _containerLogger?.Dispose();
        _entityLogger?.Dispose();
        _database?.Dispose();

        _blockLogger = null;
        _containerLogger = null;
        _entityLogger = null;
        _database = null;
        _lookupCommand = null;

        Unpatch();

        Logger = null!;
        ModId = null!;
        Api = null!;

        base.Dispose();
    }
}

public static class PatchExtensions
{
    public static void PatchIfEnabled(this string patchCategory, bool configFlag)
    {
        if (!configFlag) return;
        // Relies on Patch having created HarmonyInstance first.
        SepiaLogCore.HarmonyInstance!.PatchCategory(patchCategory);
        SepiaLogCore.Logger!.VerboseDebug("Patched {0}...", patchCategory);
    }
}
