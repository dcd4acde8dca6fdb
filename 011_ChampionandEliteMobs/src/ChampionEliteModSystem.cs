/*
 * Adds champion, unique and treasure mob variants to the game. At startup it loads and rewrites
 * the JSON config, registers the bag item and the elite behavior class, and attaches that behavior
 * to every agent entity as it spawns or loads. On the server it installs reflection-based damage
 * hooks, initializes jewelry compatibility once assets are finalized, and registers two chat
 * commands. /cemspawn parses an entity code, a rank and affixes, checks them against config and
 * entity rules, then creates, configures and spawns one mob beside the player. /cemstresstest
 * spawns twenty mobs one at a time through a chain of timed callbacks, keeping its progress in
 * instance fields so only one run can be active at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace Champion_and_Elite_Mobs;

public sealed class ChampionEliteModSystem : ModSystem
{
    private const string ConfigFileName = "championandelitemobs.json";
    private ICoreServerAPI? sapi;
    /// <summary>
    /// Stress-test spawns cycle through these codes by index. The list holds exactly
    /// StressTestTotalSpawns (20) entries, so each code is used once per run.
    /// </summary>
    private static readonly string[] StressTestEntityCodes =
    {
        "drifter-normal", "drifter-deep", "drifter-tainted", "drifter-corrupt", "drifter-nightmare",
        "bowtorn-normal", "bowtorn-deep", "bowtorn-tainted", "bowtorn-corrupt",
        "shiver-normal", "shiver-deep", "shiver-tainted",
        "bell-normal", "bell-corrupt",
        "locust-corrupt", "locust-sawblade",
        "drifter-double-headed", "bowtorn-gearfoot", "shiver-stilt", "shiver-deepsplit"
    };
    private const int StressTestTotalSpawns = 20;
    private const int StressTestIntervalMs = 3000;
    /// <summary>
    /// Starts as the defaults so command checks have a value before Start replaces it with the
    /// loaded config.
    /// </summary>
    private ChampionEliteConfig config = ChampionEliteConfig.Default;
    private int stressTestSpawnIndex;
    /// <summary>
    /// Non-null while a stress test is running; it is the in-progress flag that blocks a second run
    /// and is cleared to null when the run completes.
    /// </summary>
    private IServerPlayer? stressTestPlayer;
    private int stressTestGroupId;

    /// <summary>
    /// Runs on both client and server, so the config is loaded and the behavior is attached to
    /// entities on both sides; only the damage-event hook is limited to the server.
    /// </summary>
    public override void Start(ICoreAPI api)
    {
        config = LoadConfig(api);
        ChampionEliteConfig.SetActive(config);
        api.RegisterItemClass("TreasureDriftersBagItem", typeof(ItemTreasureDriftersBag));
        api.RegisterEntityBehaviorClass("championandelitemobs:elite", typeof(ChampionEliteBehavior));
        api.Event.OnEntitySpawn += HandleEntityLifecycle;
        api.Event.OnEntityLoaded += HandleEntityLifecycle;

        if (api.Side == EnumAppSide.Server)
        {
            ChampionEliteReflection.TryHookCombatOverhaulDamageEvents(api);
        }
    }

    public override void AssetsFinalize(ICoreAPI api)
    {
        if (api.Side == EnumAppSide.Server)
        {
            CanJewelryCompat.Initialize(api);
        }
    }

    /// <summary>
    /// The server API kept here is what the command handlers and stress-test callbacks null-check
    /// before touching the world.
    /// </summary>
    public override void StartServerSide(ICoreServerAPI api)
    {
        sapi = api;

        CommandArgumentParsers parsers = api.ChatCommands.Parsers;
        api.ChatCommands
            .Create("cemspawn")
            .WithDescription("Spawn a champion, unique, or treasure mob with optional affixes")
            .WithArgs(parsers.OptionalAll("args"))
            .RequiresPrivilege(Privilege.chat)
            .RequiresPlayer()
            .HandleWith(HandleSpawnCommand);

        api.ChatCommands
            .Create("cemstresstest")
            .WithDescription("Spawns 20 champion/unique mobs with varied affixes at 3-second intervals for crash testing")
            .RequiresPrivilege(Privilege.chat)
            .RequiresPlayer()
            .HandleWith(HandleStressTestCommand);
    }

    /// <summary>
    /// Handles both fresh spawns and entities loaded from save. An agent without the behavior gets
    /// one created through the class registry under the registered code, and its state is refreshed
    /// immediately. An agent that already has it only refreshes. Both paths then install the
    /// per-entity damage-model hooks; non-agent entities are ignored entirely.
    /// </summary>
    private static void HandleEntityLifecycle(Entity entity)
    {
        if (entity is not EntityAgent)
        {
            return;
        }

        ChampionEliteBehavior? behavior = entity.GetBehavior<ChampionEliteBehavior>();
        if (behavior == null)
        {
            if (entity.Api?.ClassRegistry.CreateEntityBehavior(
                    entity, "championandelitemobs:elite") is ChampionEliteBehavior created)
            {
                entity.AddBehavior(created);
                created.RefreshState();
            }

            ChampionEliteReflection.TryHookCombatOverhaulDamageModelCallbacks(entity);
            return;
        }

        behavior.RefreshState();
        ChampionEliteReflection.TryHookCombatOverhaulDamageModelCallbacks(entity);
    }

    /// <summary>
    /// Checks run in order: server API, a server player, the admin rule, a live player entity, and
    /// no other test in progress. The first failure is reported and nothing is scheduled.
    /// </summary>
    private TextCommandResult HandleStressTestCommand(TextCommandCallingArgs args)
    {
        if (sapi == null)
        {
            return CommandError("Server API unavailable.");
        }

        IServerPlayer? player = (args.Caller.Player as IServerPlayer);
        int groupId = args.Caller.FromChatGroupId;

        if (player == null)
        {
            return CommandError("A player is required to run this command.");
        }

        if (!CanRunAdminCommand(args, player))
        {
            return SendCommandError(player, groupId, "You do not have permission to run this command.");
        }

        if (player.Entity == null)
        {
            return SendCommandError(player, groupId, "A player entity is required to run this command.");
        }

        if (stressTestPlayer != null)
        {
            return SendCommandError(player, groupId, "A stress test is already in progress.");
        }

        // The caller and chat group are stored so each later callback can report progress to the
        // same player and channel.
        stressTestPlayer = player;
        stressTestGroupId = groupId;
        stressTestSpawnIndex = 0;

        // The first mob spawns immediately; every later one is chained through
        // ScheduleNextStressTestSpawn at StressTestIntervalMs.
        StressTestSpawnNext(0);

        // Integer division gives 3000 / 1000 = 3, so the message reads "3s intervals".
        return SendCommandSuccess(player, groupId, $"Starting stress test: spawning {StressTestTotalSpawns} champion/unique mobs at {StressTestIntervalMs / 1000}s intervals...");
    }

    /// <summary>
    /// This overload matches the float-parameter callback signature that RegisterCallback expects.
    /// Because the literal 0 is an int, the call resolves to the int overload below rather than
    /// recursing.
    /// </summary>
    private void StressTestSpawnNext(float dt)
    {
        StressTestSpawnNext(0);
    }

    /// <summary>
    /// Performs one stress-test step: spawn or skip the mob at stressTestSpawnIndex, advance the
    /// index, then schedule the next step. Every skip path also advances and reschedules, so a bad
    /// entity code cannot stall the run.
    /// </summary>
    private void StressTestSpawnNext(int unused)
    {
        if (sapi == null || stressTestPlayer == null)
        {
            return;
        }

        if (stressTestSpawnIndex >= StressTestTotalSpawns)
        {
            stressTestPlayer.SendMessage(stressTestGroupId, $"Stress test complete. Spawned {StressTestTotalSpawns} mobs.", EnumChatType.CommandSuccess);
            stressTestPlayer = null;
            return;
        }

        Random random = sapi.World.Rand;

        string entityCode = StressTestEntityCodes[stressTestSpawnIndex % StressTestEntityCodes.Length];

        EntityProperties? properties = ResolveEntityType(entityCode, out string _);
        if (properties == null)
        {
            stressTestPlayer.SendMessage(stressTestGroupId, $"[{stressTestSpawnIndex + 1}/{StressTestTotalSpawns}] Skipped: could not resolve '{entityCode}'.", EnumChatType.Notification);
            stressTestSpawnIndex++;
            ScheduleNextStressTestSpawn();
            return;
        }

        // Every third index is unique. Indices 0, 3, 6, 9, 12, 15 and 18 make 7 uniques out of 20,
        // and the other 13 are champions.
        bool isUnique = (stressTestSpawnIndex % 3) == 0;
        MonsterRank rank = isUnique ? MonsterRank.Unique : MonsterRank.Champion;
        int requestedAffixCount = isUnique ? 2 : 1;

        MonsterAffix[] allAffixes = (MonsterAffix[])Enum.GetValues(typeof(MonsterAffix));
        List<MonsterAffix> finalAffixes = new();
        // The affixes are consecutive enum values starting at index mod enum length, wrapping
        // around the end. A unique takes two of them; if the enum had a single value, the Contains
        // check keeps the duplicate out.
        int baseIndex = stressTestSpawnIndex % allAffixes.Length;
        for (int affixNum = 0; affixNum < requestedAffixCount; affixNum++)
        {
            MonsterAffix affix = allAffixes[(baseIndex + affixNum) % allAffixes.Length];
            if (!finalAffixes.Contains(affix))
            {
                finalAffixes.Add(affix);
            }
        }

        Entity? entity = sapi.ClassRegistry.CreateEntity(properties);
        if (entity == null)
        {
            stressTestPlayer.SendMessage(stressTestGroupId, $"[{stressTestSpawnIndex + 1}/{StressTestTotalSpawns}] Skipped: could not instantiate '{entityCode}'.", EnumChatType.Notification);
            stressTestSpawnIndex++;
            ScheduleNextStressTestSpawn();
            return;
        }

        // The step of about π/10 radians (18°) spreads the 20 spawns once around a full circle.
        // For index 5 the angle is π/2, so the x offset is 0 and z moves by the full radius, which
        // is chosen at random between 3 and 5 blocks.
        double angle = stressTestSpawnIndex * 0.3141592653589793;
        double radius = 3.0 + (random.NextDouble() * 2.0);
        EntityPos playerPos = stressTestPlayer.Entity.Pos;
        double x = playerPos.X + (Math.Cos(angle) * radius);
        double y = playerPos.Y + 0.15;
        double z = playerPos.Z + (Math.Sin(angle) * radius);

        entity.Pos.SetPos(new Vec3d(x, y, z));

        // The tint index is drawn from the palette that matches the rank, so it always stays
        // inside that array's bounds.
        int tintIndex = isUnique
            ? random.Next(ChampionEliteDefinitions.UniqueTints.Length)
            : random.Next(ChampionEliteDefinitions.ChampionTints.Length);

        // Elite state is configured before SpawnEntity, so the mob enters the world already
        // carrying its rank, tint and affixes.
        if (!ChampionEliteBehavior.TryConfigureEntityState(entity, rank, tintIndex, finalAffixes))
        {
            stressTestPlayer.SendMessage(stressTestGroupId, $"[{stressTestSpawnIndex + 1}/{StressTestTotalSpawns}] Skipped: failed to configure elite state for '{entityCode}'.", EnumChatType.Notification);
            stressTestSpawnIndex++;
            ScheduleNextStressTestSpawn();
            return;
        }

        sapi.World.SpawnEntity(entity);

        string affixSummary = string.Join(", ", finalAffixes.Select(a => a.ToString()));
        stressTestPlayer.SendMessage(stressTestGroupId, $"[{stressTestSpawnIndex + 1}/{StressTestTotalSpawns}] Spawned {rank.ToString().ToLowerInvariant()} {entity.Code} [{affixSummary}]", EnumChatType.CommandSuccess);

        stressTestSpawnIndex++;
        ScheduleNextStressTestSpawn();
    }

    /// <summary>
    /// Either ends the run or queues the next step. When the index reaches the total, it sends the
    /// completion message and clears stressTestPlayer, which allows a new test to start.
    /// </summary>
    private void ScheduleNextStressTestSpawn()
    {
        if (stressTestSpawnIndex >= StressTestTotalSpawns)
        {
            if (stressTestPlayer != null)
            {
                stressTestPlayer.SendMessage(stressTestGroupId, $"Stress test complete. Spawned {StressTestTotalSpawns} mobs.", EnumChatType.CommandSuccess);
                stressTestPlayer = null;
            }
            return;
        }

        if (sapi == null)
        {
            return;
        }

        sapi.Event.RegisterCallback(StressTestSpawnNext, StressTestIntervalMs);
    }

    /// <summary>
    /// Validation happens before anything is created: argument shape, rank, affixes, entity type,
    /// then the rank-specific eligibility rules. Only after all of them pass is an entity
    /// instantiated, configured and spawned.
    /// </summary>
    private TextCommandResult HandleSpawnCommand(TextCommandCallingArgs args)
    {
        if (sapi == null)
        {
            return CommandError("Server API unavailable.");
        }

        IServerPlayer? player = (args.Caller.Player as IServerPlayer);
        if (player == null)
        {
            return CommandError("A player is required to run this command.");
        }
        int groupId = args.Caller.FromChatGroupId;

        if (!CanRunAdminCommand(args, player))
        {
            return SendCommandError(player, groupId, "You do not have permission to run this command.");
        }

        // The raw arguments are cloned so the PopWord calls below do not consume the caller's
        // copy. If no raw text is present but the optional "args" parser captured a value, that
        // value is re-split instead.
        CmdArgs rawArgs = args.RawArgs?.Clone() ?? new CmdArgs();
        if (rawArgs.Length == 0 && args.ArgCount > 0)
        {
            rawArgs = new CmdArgs(args[0]?.ToString() ?? string.Empty);
        }

        string entityToken = rawArgs.PopWord();
        string rankToken = rawArgs.PopWord();
        // Everything after the entity and rank words is treated as the affix list. For example,
        // "drifter-normal unique a b" gives entity "drifter-normal", rank "unique" and affix text
        // "a b".
        string affixTail = rawArgs.PopAll();

        if (string.IsNullOrWhiteSpace(entityToken) || string.IsNullOrWhiteSpace(rankToken))
        {
            return SendCommandError(player, groupId, "Usage: /cemspawn <entitycode> <champion|unique|treasure> [affix1] [affix2]");
        }

        MonsterRank requestedRank = ParseRank(rankToken);

        // ParseRank never returns Minion. That rank is listed here so that only Champion, Unique
        // and Treasure get past this point.
        if (requestedRank == MonsterRank.None || requestedRank == MonsterRank.Minion)
        {
            return SendCommandError(player, groupId, "Rank must be champion, unique, or treasure.");
        }

        if (!TryParseAffixes(affixTail, out List<MonsterAffix> parsedAffixes, out string affixError))
        {
            return SendCommandError(player, groupId, affixError);
        }

        int affixCount = requestedRank == MonsterRank.Unique ? 2 : 1;
        // Duplicates are removed before the cap is applied. Unique keeps up to 2 affixes, while
        // Champion and Treasure keep 1; extra affixes are dropped silently and fewer are accepted
        // as given.
        List<MonsterAffix> finalAffixes = parsedAffixes.Distinct().Take(affixCount).ToList();

        EntityProperties? properties = ResolveEntityType(entityToken, out string resolveError);
        if (properties == null)
        {
            return SendCommandError(player, groupId, resolveError);
        }

        if ((requestedRank is MonsterRank.Champion or MonsterRank.Unique)
            && !ChampionEliteBehavior.IsRustMonsterCode(properties.Code))
        {
            return SendCommandError(player, groupId, $"Entity type '{properties.Code}' is not a vanilla rust/mechanical creature. Only vanilla rust/mechanical creatures can be champion/unique.");
        }

        // Treasure spawns have three separate gates: the config switch, a vanilla drifter base
        // type, and a player Y at least the configured depth below sea level.
        if (requestedRank == MonsterRank.Treasure)
        {
            if (!config.TreasureDrifterSpawningEnabled)
            {
                return SendCommandError(player, groupId, "Treasure drifter spawning is disabled in championandelitemobs.json.");
            }

            if (!ChampionEliteBehavior.IsTreasureBaseEntityCode(properties.Code))
            {
                return SendCommandError(player, groupId, $"Entity type '{properties.Code}' is not a vanilla drifter. Treasure mobs can only spawn on vanilla drifters.");
            }

            if (!ChampionEliteBehavior.IsTreasureDepthEligible(sapi.World, player.Entity.Pos.Y))
            {
                return SendCommandError(player, groupId, $"Treasure drifters must be spawned at least {config.TreasureSpawnDepthBelowSeaLevel:0.##} blocks below sea level.");
            }
        }

        Entity? entity = sapi.ClassRegistry.CreateEntity(properties);
        if (entity == null)
        {
            return SendCommandError(player, groupId, $"Could not instantiate entity type: {properties.Code}");
        }

        if (player.Entity == null)
        {
            return SendCommandError(player, groupId, "A player entity is required to run this command.");
        }

        Vec3d spawnPos = GetCommandSpawnPos(player.Entity.Pos);
        entity.Pos.SetPos(spawnPos);

        int requestedTintIndex = requestedRank == MonsterRank.Unique
            ? sapi.World.Rand.Next(ChampionEliteDefinitions.UniqueTints.Length)
            : sapi.World.Rand.Next(ChampionEliteDefinitions.ChampionTints.Length);

        if (!ChampionEliteBehavior.TryConfigureEntityState(entity, requestedRank, requestedTintIndex, finalAffixes))
        {
            return SendCommandError(player, groupId, "Failed to configure elite state on spawned entity.");
        }

        sapi.World.SpawnEntity(entity);
        return SendCommandSuccess(player, groupId, $"Spawned {requestedRank.ToString().ToLowerInvariant()} {entity.Code} with {finalAffixes.Count} affix(es).");
    }

    /// <summary>
    /// Returns true with an empty list when the text is blank. Tokens are split on commas, spaces
    /// and tabs. A token that fails alone is retried joined with the next token, which consumes
    /// both when the joined form parses. The first token that fails both ways aborts the parse with
    /// an error naming it.
    /// </summary>
    private static bool TryParseAffixes(string affixText, out List<MonsterAffix> affixes, out string error)
    {
        affixes = new List<MonsterAffix>();
        error = string.Empty;

        if (string.IsNullOrWhiteSpace(affixText))
        {
            return true;
        }

        List<string> tokens = affixText
            .Split(new[] { ',', ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .ToList();

        for (int i = 0; i < tokens.Count; i++)
        {
            string token = tokens[i];

            if (ChampionEliteDefinitions.TryParseAffix(token, out MonsterAffix parsed))
            {
                affixes.Add(parsed);
                continue;
            }

            // Handle split multi-word affix like "Haste Reborn" => "HasteReborn".
            if (i + 1 < tokens.Count)
            {
                string joined = token + tokens[i + 1];
                if (ChampionEliteDefinitions.TryParseAffix(joined, out parsed))
                {
                    affixes.Add(parsed);
                    i++;
                    continue;
                }
            }

            error = $"Unknown affix: {token}";
            return false;
        }

        return true;
    }

    /// <summary>
    /// The comparison ignores case, so "Champion" and "UNIQUE" are accepted. Any other word,
    /// including "minion", maps to None, which the caller rejects.
    /// </summary>
    private static MonsterRank ParseRank(string rankToken)
    {
        if (rankToken.Equals("champion", StringComparison.OrdinalIgnoreCase))
        {
            return MonsterRank.Champion;
        }

        if (rankToken.Equals("unique", StringComparison.OrdinalIgnoreCase))
        {
            return MonsterRank.Unique;
        }

        if (rankToken.Equals("treasure", StringComparison.OrdinalIgnoreCase))
        {
            return MonsterRank.Treasure;
        }

        return MonsterRank.None;
    }

    /// <summary>
    /// Moves the spawn point 2.25 blocks along the direction given by minus sine and minus cosine
    /// of the yaw. At yaw 0 the x coordinate is unchanged and z decreases by 2.25. The small 0.15
    /// lift matches the stress-test placement.
    /// </summary>
    private static Vec3d GetCommandSpawnPos(EntityPos playerPos)
    {
        double distanceAhead = 2.25;
        double x = playerPos.X - Math.Sin(playerPos.Yaw) * distanceAhead;
        double y = playerPos.Y + 0.15;
        double z = playerPos.Z - Math.Cos(playerPos.Yaw) * distanceAhead;

        return new Vec3d(x, y, z);
    }

    /// <summary>
    /// An exact lookup is tried first. When it fails, the method falls back to types in the same
    /// domain whose path equals the code or starts with the code plus a dash. One match is
    /// returned; several matches produce an error listing them.
    /// </summary>
    private EntityProperties? ResolveEntityType(string rawCode, out string error)
    {
        error = string.Empty;

        if (sapi == null)
        {
            error = "Server API unavailable.";
            return null;
        }

        // A code written without a domain is created with the "game" domain, so "drifter-normal"
        // and "game:drifter-normal" resolve the same way.
        AssetLocation code = AssetLocation.CreateOrNull(rawCode) ?? AssetLocation.Create(rawCode, "game");
        if (code == null || !code.Valid)
        {
            error = $"Invalid entity code: {rawCode}";
            return null;
        }

        EntityProperties? exact = sapi.World.GetEntityType(code);
        if (exact != null)
        {
            return exact;
        }

        List<EntityProperties> candidates = sapi.World.EntityTypes
            .Where(type => type?.Code != null && type.Code.Domain.Equals(code.Domain, StringComparison.OrdinalIgnoreCase))
            .Where(type => type.Code.Path.StartsWith(code.Path + "-", StringComparison.OrdinalIgnoreCase)
                || type.Code.Path.Equals(code.Path, StringComparison.OrdinalIgnoreCase))
            .Take(8)
            .ToList();

        if (candidates.Count == 1)
        {
            return candidates[0];
        }

        if (candidates.Count > 1)
        {
            string options = string.Join(", ", candidates.Select(type => type.Code.ToString()));
            error = $"No exact entity code match for '{rawCode}'. Try one of: {options}";
            return null;
        }

        error = $"Unknown entity code: {rawCode}";
        return null;
    }

    /// <summary>
    /// The loaded values are written straight back and a descriptive copy is produced, so the file
    /// on disk always reflects the full current settings. Any exception logs the error, stores the
    /// defaults over the file, and returns them.
    /// </summary>
    private static ChampionEliteConfig LoadConfig(ICoreAPI api)
    {
        try
        {
            ChampionEliteConfig loaded = api.LoadModConfig<ChampionEliteConfig>(ConfigFileName) ?? ChampionEliteConfig.Default;
            api.StoreModConfig(loaded, ConfigFileName);
            ChampionEliteConfig.WriteDescriptiveConfig(api, ConfigFileName, loaded);
            return loaded;
        }
        catch (Exception ex)
        {
            api.Logger.Error($"[{nameof(ChampionEliteModSystem)}] Failed to load '{ConfigFileName}', using defaults. {ex}");
            api.StoreModConfig(ChampionEliteConfig.Default, ConfigFileName);
            ChampionEliteConfig.WriteDescriptiveConfig(api, ConfigFileName, ChampionEliteConfig.Default);
            return ChampionEliteConfig.Default;
        }
    }

    private static TextCommandResult CommandSuccess(string message)
    {
        return TextCommandResult.Success(message);
    }

    private static TextCommandResult CommandError(string message, string errorCode = "championandelitemobs")
    {
        return TextCommandResult.Error(message, errorCode);
    }

    /// <summary>
    /// With CommandsRequireAdmin off, anyone allowed to use chat commands passes. With it on,
    /// either the caller or the player must hold controlserver.
    /// </summary>
    private bool CanRunAdminCommand(TextCommandCallingArgs args, IServerPlayer player)
    {
        if (!config.CommandsRequireAdmin)
        {
            return true;
        }

        return args.Caller.HasPrivilege(Privilege.controlserver) || player.HasPrivilege(Privilege.controlserver);
    }

    /// <summary>
    /// Sends the text directly to the player's chat group and also returns it as the command
    /// result, so command output and chat carry the same text.
    /// </summary>
    private static TextCommandResult SendCommandSuccess(IServerPlayer player, int groupId, string message)
    {
        player.SendMessage(groupId, message, EnumChatType.CommandSuccess);
        return CommandSuccess(message);
    }

    /// <summary>
    /// Works like SendCommandSuccess but uses the error chat type and an error result tagged with
    /// the mod's error code.
    /// </summary>
    private static TextCommandResult SendCommandError(IServerPlayer player, int groupId, string message)
    {
        player.SendMessage(groupId, message, EnumChatType.CommandError);
        return CommandError(message);
    }
}
