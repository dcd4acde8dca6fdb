/*
 * Entry point of the food preferences mod. Start loads the JSON config, detects the optional
 * hydration mod and applies the Harmony patch classes once per process; each side hook then
 * reloads the config, detects the optional companion mods and builds a FoodPreferenceService. On
 * the client it owns a dialog toggled by a hotkey. On the server it adds a chat command, join and
 * save-load hooks, and a three-second tick that refreshes cravings for online players. Static
 * client and server slots let patches and other static callers find the instance, service or
 * config for a given world, and FoodPreferenceTierExtensions maps preference tiers to modifiers
 * and display names.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Server;
using FoodPreferences.harmony;

namespace FoodPreferences
{
    /// <summary>
    /// One instance handles each side. Separate static client and server slots let both live in one
    /// process, with neither overwriting the other's lookups.
    /// </summary>
    public sealed class FoodPreferencesModSystem : ModSystem
    {
        public const string ModId = "foodpreferences";
        /// <summary>
        /// Also used as the owner id when counting patched methods, so only patches made under this
        /// id count.
        /// </summary>
        private const string HarmonyId = "com.bratenor.foodpreferences";
        /// <summary>
        /// Set by RegisterInstance to whichever side registered last. Dispose clears it only if it
        /// still points at the instance being disposed.
        /// </summary>
        public static FoodPreferencesModSystem Instance { get; private set; }

        /// <summary>
        /// Null until a side start hook builds it, and null again after Dispose.
        /// </summary>
        public FoodPreferenceService Service { get; private set; }
        /// <summary>
        /// Starts with defaults so Config is never null before the first LoadConfig. LoadConfig
        /// itself never returns null.
        /// </summary>
        public FoodPreferencesConfig Config { get; private set; } = new FoodPreferencesConfig();
        
        /// <summary>
        /// Static so the patch state outlives individual instances. It is true only when every
        /// attempted patch class succeeded and at least one method is patched under HarmonyId.
        /// </summary>
        private static bool harmonyPatched;
        private static Harmony harmony;
        private static FoodPreferencesModSystem clientInstance;
        private static FoodPreferencesModSystem serverInstance;
        private const string ForagersGambleModId = "foragersgamble";
        private const string XSkillsModId = "xskills";
        private const string XSkillsForkModId = "xskillsfork";
        private const string SkillsGildedForkModId = "skillsgildedfork";
        private const string HydrateOrDiedrateModId = "hydrateordiedrate";
        private const string ToggleDialogHotKey = "foodpreferences.toggle";
        private const string ConfigFileName = "foodpreferences.json";
        /// <summary>
        /// One minute per player key between logged craving failures.
        /// </summary>
        private const long CravingTickFailureLogIntervalMs = 60000L;
        /// <summary>
        /// Last-resort config for GetAnyActiveConfig when no instance is registered.
        /// </summary>
        private static readonly FoodPreferencesConfig DefaultConfig = new FoodPreferencesConfig();
        /// <summary>
        /// Applied in this order by EnsureHarmonyPatched. IsHydrateOrDiedratePatchClass recognises
        /// the last two, which are skipped unless the hydration mod was detected.
        /// </summary>
        private static readonly Type[] HarmonyPatchClasses =
        {
            typeof(FoodTooltipPatches),
            typeof(FoodDiscoveryPatches),
            typeof(FoodSatietyPatches),
            typeof(FoodTraitsTabPatches),
            typeof(HydrateOrDiedrateHydrationContextPatches),
            typeof(HydrateOrDiedrateHydrationValuePatch)
        };
        private bool isForagersGambleLoaded;
        private bool isXSkillsLoaded;
        private bool isXSkillsForkLoaded;
        private bool isSkillsGildedForkLoaded;
        private bool isHydrateOrDiedrateLoaded;
        private ICoreClientAPI clientApi;
        private ICoreServerAPI sapi;
        private FoodPreferencesDialog dialog;
        /// <summary>
        /// -1 means no tick listener is registered, which Dispose checks before unregistering.
        /// </summary>
        private long serverCravingTickListenerId = -1L;
        /// <summary>
        /// Keyed by player UID, or by name when there is no UID, using ordinal comparison. Entries
        /// are removed only by Dispose.
        /// </summary>
        private readonly Dictionary<string, long> cravingTickFailureLogTimes = new Dictionary<string, long>(StringComparer.Ordinal);
        /// <summary>
        /// These static accessors read through Instance, so they report false when no instance is
        /// registered and reflect only the side that registered last.
        /// </summary>
        public static bool IsForagersGambleLoaded => Instance?.isForagersGambleLoaded ?? false;
        public static bool IsXSkillsLoaded => Instance?.isXSkillsLoaded ?? false;
        public static bool IsXSkillsForkLoaded => Instance?.isXSkillsForkLoaded ?? false;
        public static bool IsSkillsGildedForkLoaded => Instance?.isSkillsGildedForkLoaded ?? false;
        public bool IsSkillXpCompatActive => isXSkillsLoaded || isXSkillsForkLoaded || isSkillsGildedForkLoaded;
        public static bool IsSkillXpCompatLoaded => Instance?.IsSkillXpCompatActive ?? false;
        /// <summary>
        /// Unlike the other flags, this one is a static property written directly by
        /// DetectHydrateOrDiedrate. The static EnsureHarmonyPatched reads it, and it is cleared
        /// only once both side instances are disposed.
        /// </summary>
        public static bool IsHydrateOrDiedrateLoaded { get; private set; }
        
        /// <summary>
        /// Ignores worlds and uses Instance, the last registered side. Use the world overload when
        /// the side matters.
        /// </summary>
        public static bool TryGetService(out FoodPreferenceService service)
        {
            if (Instance?.Service == null)
            {
                service = null;
                return false;
            }
            service = Instance.Service;
            return true;
        }

        public IPlayer LocalPlayer => clientApi?.World?.Player;

        /// <summary>
        /// Delegates to TryGetInstance and also fails when the resolved instance has not built its
        /// service yet.
        /// </summary>
        public static bool TryGetService(IWorldAccessor world, out FoodPreferenceService service)
        {
            if (TryGetInstance(world, out FoodPreferencesModSystem modSystem) && modSystem.Service != null)
            {
                service = modSystem.Service;
                return true;
            }
            service = null;
            return false;
        }

        /// <summary>
        /// Succeeds only when a client instance has a local player and the world is either bound to
        /// it or flagged as a client-side world. A server world that the client instance is not
        /// bound to therefore yields false.
        /// </summary>
        public static bool TryGetLocalPlayer(IWorldAccessor world, out IPlayer player)
        {
            if (world != null && clientInstance?.LocalPlayer != null && (clientInstance.IsBoundToWorld(world) || (world.Side & EnumAppSide.Client) != 0))
            {
                player = clientInstance.LocalPlayer;
                return true;
            }

            player = null;
            return false;
        }

        public static bool TryGetModSystem(IWorldAccessor world, out FoodPreferencesModSystem modSystem)
        {
            return TryGetInstance(world, out modSystem);
        }

        /// <summary>
        /// Prefers the client config, then the server config, then Instance, then the shared
        /// defaults, so the result is never null.
        /// </summary>
        public static FoodPreferencesConfig GetAnyActiveConfig()
        {
            return clientInstance?.Config ?? serverInstance?.Config ?? Instance?.Config ?? DefaultConfig;
        }

        /// <summary>
        /// With a world, it uses the config of the instance bound to or matching that world.
        /// Otherwise, or if no instance resolves, it uses GetAnyActiveConfig.
        /// </summary>
        public static bool IsDebugLoggingEnabled(IWorldAccessor world = null)
        {
            if (world != null && TryGetInstance(world, out FoodPreferencesModSystem modSystem))
            {
                return modSystem.Config.EnableDebugLogging;
            }

            return GetAnyActiveConfig().EnableDebugLogging;
        }

        /// <summary>
        /// The config is loaded first so that later debug checks can read it. Hydration detection
        /// must precede patching, because EnsureHarmonyPatched skips that mod's patch classes while
        /// the static flag is false.
        /// </summary>
        public override void Start(ICoreAPI api)
        {
            Config = LoadConfig(api);
            DetectHydrateOrDiedrate(api);
            EnsureHarmonyPatched(api);
        }

        /// <summary>
        /// Registration comes first so static lookups resolve to this instance. Detection must
        /// finish before the service is built, because the service receives the Forager's Gamble
        /// flag.
        /// </summary>
        public override void StartClientSide(ICoreClientAPI api)
        {
            RegisterInstance(api.Side);
            clientApi = api;
            // The config is reloaded here rather than reusing the one from Start, so the
            // side-specific API reads and stores its own copy.
            Config = LoadConfig(api);
            DetectForagersGamble(api);
            DetectSkillXpCompatMods(api);
            DetectHydrateOrDiedrate(api);
            Service = new FoodPreferenceService(api, Config, isForagersGambleLoaded);

            // Closes and disposes any dialog left from an earlier start before creating a new one.
            DisposeDialog();
            dialog = new FoodPreferencesDialog(clientApi, Service);

            api.Logger.Notification("[Food Preferences] Dialog initialized: {0}", dialog != null);

            // Register a hotkey to open/close the preferences dialog (default: L).
            clientApi.Input.HotKeys.Remove(ToggleDialogHotKey);
            clientApi.Input.RegisterHotKey(
                ToggleDialogHotKey,
                Lang.Get("foodpreferences:toggle"),
                GlKeys.L,
                HotkeyType.GUIOrOtherControls
            );
            // The handler is attached by hotkey code, so it is set after the code is registered.
            // An earlier registration is removed first so the code is not duplicated.
            clientApi.Input.SetHotKeyHandler(ToggleDialogHotKey, ToggleKeyHandler);
        }

        /// <summary>
        /// Mirrors the client start: register, reload the config, detect mods, build the service,
        /// then hook commands, events and the tick.
        /// </summary>
        public override void StartServerSide(ICoreServerAPI api)
        {
            RegisterInstance(api.Side);
            sapi = api;
            Config = LoadConfig(api);
            DetectForagersGamble(api);
            DetectSkillXpCompatMods(api);
            DetectHydrateOrDiedrate(api);
            Service = new FoodPreferenceService(api, Config, isForagersGambleLoaded);

            // The privilege is fixed at registration from this config. OnResetPreferences checks
            // again against the current Config at call time.
            string commandAccess = GetRequiredCommandPrivilege(Config);
            api.ChatCommands
                .GetOrCreate("foodprefs")
                .RequiresPrivilege(commandAccess)
                .WithDescription("Food preferences commands")
                .BeginSubCommand("reset")
                    .WithDescription("Reset your food preferences to random new values")
                    .HandleWith(new OnCommandDelegate(this.OnResetPreferences))
                .EndSubCommand();
            
            // Event for when a player connects to the world
            api.Event.PlayerNowPlaying += OnPlayerNowPlaying;

            // Save-load and the tick below are unhooked in Dispose. The tick fires every 3000 ms,
            // and its listener id is kept so Dispose can remove it.
            api.Event.SaveGameLoaded += OnSaveGameLoaded;
            serverCravingTickListenerId = api.Event.RegisterGameTickListener(OnServerCravingTick, 3000, 0);
        }

        /// <summary>
        /// A missing file (null) or a load exception both give defaults. The config is then
        /// sanitized and written back, so the file on disk always holds the sanitized values and is
        /// created on first run.
        /// </summary>
        private FoodPreferencesConfig LoadConfig(ICoreAPI api)
        {
            FoodPreferencesConfig config;
            try
            {
                config = api.LoadModConfig<FoodPreferencesConfig>(ConfigFileName) ?? new FoodPreferencesConfig();
            }
            catch (Exception ex)
            {
                api.Logger.Warning(
                    "[Food Preferences] Failed to load config {0}: {1}. Falling back to defaults.",
                    ConfigFileName,
                    ex.Message
                );
                config = new FoodPreferencesConfig();
            }

            config.Sanitize();
            api.StoreModConfig(config, ConfigFileName);
            return config;
        }

        /// <summary>
        /// Like the craving tick, but it also ensures preferences exist before updating cravings.
        /// Each player is wrapped separately, so one failing player does not stop the others.
        /// </summary>
        private void OnSaveGameLoaded()
        {
            if (this.sapi?.World == null || Service == null)
            {
                return;
            }

            IPlayer[] players = this.sapi.World.AllOnlinePlayers;
            if (players == null)
            {
                return;
            }

            foreach (IPlayer candidate in players)
            {
                // Skips candidates that are not server players.
                if (!(candidate is IServerPlayer player))
                {
                    continue;
                }

                EntityPlayer entity = player.Entity;
                // Skips players whose entity, entity world or watched attributes are missing,
                // because the service reads and updates player state there.
                if (entity?.World == null || entity.WatchedAttributes == null)
                {
                    continue;
                }

                try
                {
                    Service.EnsurePreferences(player);
                    Service.UpdateCravingsForPlayer(player);
                }
                catch (Exception ex)
                {
                    // Rate-limited per player, so a player who fails repeatedly logs at most once
                    // a minute. The limit is shared with the tick.
                    if (ShouldLogCravingTickFailure(player))
                    {
                        this.sapi.Logger.Warning(
                            "[Food Preferences] Failed craving update on save-load for player {0} ({1}): {2}",
                            player.PlayerName ?? "<unknown>",
                            player.PlayerUID ?? "<unknown>",
                            ex
                        );
                    }
                }
            }
        }

        /// <summary>
        /// Both calls are skipped when the service is not built.
        /// </summary>
        private void OnPlayerNowPlaying(IServerPlayer player)
        {
            Service?.EnsurePreferences(player);
            Service?.UpdateCravingsForPlayer(player);
        }

        /// <summary>
        /// Runs every 3000 ms with the same per-player guards and error isolation as save-load, but
        /// it only updates cravings and never creates preferences.
        /// </summary>
        private void OnServerCravingTick(float dt)
        {
            if (this.sapi?.World == null || Service == null)
            {
                return;
            }

            IPlayer[] players = this.sapi.World.AllOnlinePlayers;
            if (players == null)
            {
                return;
            }

            foreach (IPlayer candidate in players)
            {
                if (!(candidate is IServerPlayer player))
                {
                    continue;
                }

                EntityPlayer entity = player.Entity;
                if (entity?.World == null || entity.WatchedAttributes == null)
                {
                    continue;
                }

                try
                {
                    Service.UpdateCravingsForPlayer(player);
                }
                catch (Exception ex)
                {
                    if (ShouldLogCravingTickFailure(player))
                    {
                        this.sapi.Logger.Warning(
                            "[Food Preferences] Failed to update cravings for player {0} ({1}): {2}",
                            player.PlayerName ?? "<unknown>",
                            player.PlayerUID ?? "<unknown>",
                            ex
                        );
                    }
                }
            }
        }

        /// <summary>
        /// For example, a first failure at 0 ms logs and stores 0. Another at 30000 ms is
        /// suppressed because 30000 &lt; 60000, and one at 60000 ms logs and stores 60000.
        /// Suppressed attempts do not move the stored time.
        /// </summary>
        private bool ShouldLogCravingTickFailure(IServerPlayer player)
        {
            string key = player.PlayerUID ?? player.PlayerName ?? "<unknown>";
            long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            if (cravingTickFailureLogTimes.TryGetValue(key, out long lastLoggedAt) &&
                now - lastLoggedAt < CravingTickFailureLogIntervalMs)
            {
                return false;
            }

            cravingTickFailureLogTimes[key] = now;
            return true;
        }
        
        /// <summary>
        /// Returns true when the dialog exists, which marks the hotkey as handled. Returns false
        /// when there is no dialog.
        /// </summary>
        private bool ToggleKeyHandler(KeyCombination comb)
        {
            clientApi?.Logger.Notification("[Food Preferences] Hotkey pressed.");
            if (dialog != null)
            {
                if (dialog.IsOpened())
                {
                    dialog.TryClose();
                }
                else
                {
                    dialog.TryOpen();
                }
                return true;
            }

            clientApi?.Logger.Error("[Food Preferences] Cannot toggle dialog: instance is null.");
            return false;
        }

        /// <summary>
        /// Only callers that are server players can run it. Console callers get an error.
        /// </summary>
        private TextCommandResult OnResetPreferences(TextCommandCallingArgs args)
        {
            if (!(args.Caller.Player is IServerPlayer player))
            {
                return TextCommandResult.Error("Command only available to server players.");
            }

            // Checks the privilege again against the current Config, since the command privilege
            // was fixed when it was registered.
            if (!CanUseFoodPrefsCommands(player))
            {
                return TextCommandResult.Error(GetCommandAccessDeniedMessage(Config));
            }

            Service?.ResetPreferences(player);
            return TextCommandResult.Success("Your food preferences have been reset to new random values.");
        }

        /// <summary>
        /// An enabled mod or a merely present one both count. Any exception leaves the flag false,
        /// and the service then uses standalone discovery.
        /// </summary>
        private void DetectForagersGamble(ICoreAPI api)
        {
            try
            {
                bool isRegistered = api.ModLoader.IsModEnabled(ForagersGambleModId);
                if (!isRegistered)
                {
                    isRegistered = api.ModLoader.GetMod(ForagersGambleModId) != null;
                }

                isForagersGambleLoaded = isRegistered;
                if (isForagersGambleLoaded)
                {
                    api.Logger.Notification(
                        "[Food Preferences] Forager's Gamble detected ({0}). Food preferences will be revealed after 3 tastings.",
                        api.Side);
                }
                else
                {
                    if (Config.EnableDebugLogging)
                    {
                        api.Logger.Debug("[Food Preferences] Forager's Gamble not detected ({0}).", api.Side);
                    }
                }
            }
            catch (Exception ex)
            {
                isForagersGambleLoaded = false;
                api.Logger.Warning(
                    "[Food Preferences] Failed to detect Forager's Gamble ({0}): {1}. Falling back to standalone discovery behavior.",
                    api.Side,
                    ex.Message);
            }
        }

        /// <summary>
        /// Returns early only if an earlier run fully succeeded and methods are still patched under
        /// this id. Otherwise it reuses or creates the shared Harmony instance and runs every
        /// eligible patch class again.
        /// </summary>
        private static void EnsureHarmonyPatched(ICoreAPI api)
        {
            if (harmonyPatched && CountOwnedPatchedMethods() > 0)
            {
                return;
            }

            harmony ??= new Harmony(HarmonyId);

            // Counts patch classes, not methods. Skipped hydration classes count as neither.
            int ok = 0;
            int fail = 0;
            foreach (Type patchClass in HarmonyPatchClasses)
            {
                if (!IsHydrateOrDiedrateLoaded && IsHydrateOrDiedratePatchClass(patchClass))
                {
                    continue;
                }

                if (TryPatch(api, patchClass))
                {
                    ok++;
                }
                else
                {
                    fail++;
                }
            }

            int totalOwnedPatches = CountOwnedPatchedMethods();
            // For example, four eligible classes that all succeed and patch ten methods set the
            // flag to true. One failure sets it to false, so the next Start retries.
            harmonyPatched = fail == 0 && totalOwnedPatches > 0;
            api.Logger.Notification(
                "[Food Preferences] Harmony patch classes applied: {0} succeeded, {1} failed. Total methods patched by this mod: {2}",
                ok, fail, totalOwnedPatches);

            if (!harmonyPatched)
            {
                api.Logger.Warning("[Food Preferences] Harmony patches not fully active yet ({0} failed). Will retry on next startup hook.", fail);
            }
        }

        /// <summary>
        /// Walks the patched methods and counts only those whose owner list contains HarmonyId.
        /// Returns 0 before any Harmony instance exists.
        /// </summary>
        private static int CountOwnedPatchedMethods()
        {
            if (harmony == null)
            {
                return 0;
            }

            int count = 0;
            foreach (MethodBase method in harmony.GetPatchedMethods())
            {
                Patches info = Harmony.GetPatchInfo(method);
                if (info?.Owners.Contains(HarmonyId) == true)
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Identifies the two patch classes that depend on the hydration mod.
        /// </summary>
        private static bool IsHydrateOrDiedratePatchClass(Type patchClass)
        {
            return patchClass == typeof(HydrateOrDiedrateHydrationContextPatches) ||
                   patchClass == typeof(HydrateOrDiedrateHydrationValuePatch);
        }

        /// <summary>
        /// Logs only when a flag changes from its previous value. On a fresh instance where nothing
        /// is detected, all three flags stay false and it returns without logging.
        /// </summary>
        private void DetectSkillXpCompatMods(ICoreAPI api)
        {
            bool hadXs = isXSkillsLoaded;
            bool hadXsFork = isXSkillsForkLoaded;
            bool hadGildedFork = isSkillsGildedForkLoaded;

            isXSkillsLoaded = IsModDetected(api, XSkillsModId);
            isXSkillsForkLoaded = IsModDetected(api, XSkillsForkModId);
            isSkillsGildedForkLoaded = IsModDetected(api, SkillsGildedForkModId);

            if (hadXs == isXSkillsLoaded && hadXsFork == isXSkillsForkLoaded && hadGildedFork == isSkillsGildedForkLoaded)
            {
                return;
            }

            if (!IsSkillXpCompatActive)
            {
                if (Config.EnableDebugLogging)
                {
                    api.Logger.Debug("[Food Preferences] Skill XP compatibility mods not detected ({0}).", api.Side);
                }

                return;
            }

            // Lists the detected ids in a fixed order for the log line.
            var detected = new List<string>(3);
            if (isXSkillsLoaded) detected.Add(XSkillsModId);
            if (isXSkillsForkLoaded) detected.Add(XSkillsForkModId);
            if (isSkillsGildedForkLoaded) detected.Add(SkillsGildedForkModId);

            api.Logger.Notification(
                "[Food Preferences] Skill XP compatibility mode active ({0}) on {1}.",
                string.Join(", ", detected),
                api.Side);
        }

        /// <summary>
        /// Treats a mod as present if it is enabled or if the loader can return it at all.
        /// </summary>
        private static bool IsModDetected(ICoreAPI api, string modId)
        {
            if (api.ModLoader.IsModEnabled(modId))
            {
                return true;
            }

            return api.ModLoader.GetMod(modId) != null;
        }

        /// <summary>
        /// Applies the annotated patches of one class. Any exception is logged with its full
        /// details and reported as a failure rather than thrown.
        /// </summary>
        private static bool TryPatch(ICoreAPI api, Type patchClass)
        {
            if (harmony == null)
            {
                api.Logger.Error("[Food Preferences] Harmony not initialized before patching {0}", patchClass.FullName);
                return false;
            }

            try
            {
                harmony.CreateClassProcessor(patchClass).Patch();
                // Called without a world, so it reads GetAnyActiveConfig. During Start this
                // instance may not be registered yet.
                if (IsDebugLoggingEnabled())
                {
                    api.Logger.Debug("[Food Preferences] Harmony patch class applied: {0}", patchClass.FullName);
                }
                return true;
            }
            catch (Exception ex)
            {
                api.Logger.Error("[Food Preferences] Harmony patch class failed: {0}. {1}", patchClass.FullName, ex);
                return false;
            }
        }

        /// <summary>
        /// Sets both the instance flag and the static property read by static patching code.
        /// </summary>
        private void DetectHydrateOrDiedrate(ICoreAPI api)
        {
            isHydrateOrDiedrateLoaded = IsModDetected(api, HydrateOrDiedrateModId);
            IsHydrateOrDiedrateLoaded = isHydrateOrDiedrateLoaded;
        }

        /// <summary>
        /// Exact, case-sensitive match: "moderators" maps to controlserver, "adminsonly" to root,
        /// and any other value, including null, to chat.
        /// </summary>
        private static string GetRequiredCommandPrivilege(FoodPreferencesConfig config)
        {
            return config.CommandAccessMode switch
            {
                "moderators" => Privilege.controlserver,
                "adminsonly" => Privilege.root,
                _ => Privilege.chat
            };
        }

        /// <summary>
        /// Uses the same mapping as GetRequiredCommandPrivilege, but reads this instance's Config
        /// at call time.
        /// </summary>
        private bool CanUseFoodPrefsCommands(IServerPlayer player)
        {
            return Config.CommandAccessMode switch
            {
                "moderators" => player.HasPrivilege(Privilege.controlserver),
                "adminsonly" => player.HasPrivilege(Privilege.root),
                _ => player.HasPrivilege(Privilege.chat)
            };
        }

        /// <summary>
        /// Keep the messages aligned with the privilege mapping above.
        /// </summary>
        private static string GetCommandAccessDeniedMessage(FoodPreferencesConfig config)
        {
            return config.CommandAccessMode switch
            {
                "moderators" => "You do not have permission to use this command. Current config requires moderator (controlserver) access.",
                "adminsonly" => "You do not have permission to use this command. Current config requires admin (root) access.",
                _ => "You do not have permission to use this command. Current config requires chat access."
            };
        }
        
        /// <summary>
        /// Side is a flag enum, so one side value containing both flags would fill both slots.
        /// </summary>
        private void RegisterInstance(EnumAppSide side)
        {
            Instance = this;
            if ((side & EnumAppSide.Client) != 0)
            {
                clientInstance = this;
            }
            if ((side & EnumAppSide.Server) != 0)
            {
                serverInstance = this;
            }
        }

        /// <summary>
        /// Reference equality against the client or server API world comes first. The service's own
        /// binding check is the last resort.
        /// </summary>
        private bool IsBoundToWorld(IWorldAccessor world)
        {
            if (clientApi?.World != null && ReferenceEquals(clientApi.World, world))
            {
                return true;
            }
            if (sapi?.World != null && ReferenceEquals(sapi.World, world))
            {
                return true;
            }
            return Service?.IsBoundToWorld(world) ?? false;
        }

        /// <summary>
        /// An instance bound to the world wins first. After that comes a side-based fallback, which
        /// only accepts an instance that already has a service. A null world always fails.
        /// </summary>
        private static bool TryGetInstance(IWorldAccessor world, out FoodPreferencesModSystem instance)
        {
            if (world != null)
            {
                if (clientInstance != null && clientInstance.IsBoundToWorld(world))
                {
                    instance = clientInstance;
                    return true;
                }
                if (serverInstance != null && serverInstance.IsBoundToWorld(world))
                {
                    instance = serverInstance;
                    return true;
                }
                if ((world.Side & EnumAppSide.Client) != 0 && clientInstance?.Service != null)
                {
                    instance = clientInstance;
                    return true;
                }
                if ((world.Side & EnumAppSide.Server) != 0 && serverInstance?.Service != null)
                {
                    instance = serverInstance;
                    return true;
                }
            }

            instance = null;
            return false;
        }
        
        /// <summary>
        /// Closes an open dialog before disposing it, then drops the reference so a later call does
        /// nothing.
        /// </summary>
        private void DisposeDialog()
        {
            if (dialog == null) return;
            if (dialog.IsOpened()) dialog.TryClose();
            dialog.Dispose();
            dialog = null;
        }
        
        /// <summary>
        /// Unhooks the server events and tick, disposes the dialog and hotkey, and clears static
        /// slots only where they still point at this instance. Disposing one side therefore leaves
        /// the other side's lookups intact.
        /// </summary>
        public override void Dispose()
        {
            if (sapi != null)
            {
                sapi.Event.PlayerNowPlaying -= OnPlayerNowPlaying;
                sapi.Event.SaveGameLoaded -= OnSaveGameLoaded;
                // Guards against a listener that was never registered.
                if (serverCravingTickListenerId >= 0)
                {
                    sapi.Event.UnregisterGameTickListener(serverCravingTickListenerId);
                    serverCravingTickListenerId = -1L;
                }
            }
            else
            {
                serverCravingTickListenerId = -1L;
            }
            DisposeDialog();
            if (clientApi != null)
            {
                clientApi.Input.HotKeys.Remove(ToggleDialogHotKey);
            }
            if (ReferenceEquals(clientInstance, this))
            {
                clientInstance = null;
            }
            if (ReferenceEquals(serverInstance, this))
            {
                serverInstance = null;
            }
            if (ReferenceEquals(Instance, this))
            {
                Instance = null;
            }
            // The static hydration flag is kept while either side instance remains, since patch
            // code may still read it.
            if (clientInstance == null && serverInstance == null)
            {
                IsHydrateOrDiedrateLoaded = false;
            }
            Service = null;
            // Clears the failure log times so a restarted instance starts with no suppressed
            // players.
            cravingTickFailureLogTimes.Clear();
            clientApi = null;
            sapi = null;
            base.Dispose();
            // Keep harmony patched for the remainder of the game session.
        }
    }

    /// <summary>
    /// Maps preference tiers to satiety modifiers and display names.
    /// </summary>
    public static class FoodPreferenceTierExtensions
    {
        /// <summary>
        /// Defaults: favorite +0.15, liked +0.075, neutral 0, disliked -0.0625, hated -0.125. Liked
        /// is half of favorite and disliked is half of hated.
        /// </summary>
        public const float FavoriteModifier = 0.15f;
        public const float LikedModifier = 0.075f;
        public const float NeutralModifier = 0.0f;
        public const float DislikedModifier = -0.0625f;
        public const float HatedModifier = -0.125f;

        /// <summary>
        /// Any tier not listed, including Neutral, maps to NeutralModifier.
        /// </summary>
        public static float DefaultModifier(this FoodPreferenceTier tier)
        {
            return tier switch
            {
                FoodPreferenceTier.Favorite => FavoriteModifier,
                FoodPreferenceTier.Liked => LikedModifier,
                FoodPreferenceTier.Disliked => DislikedModifier,
                FoodPreferenceTier.Hated => HatedModifier,
                _ => NeutralModifier
            };
        }

        /// <summary>
        /// Reads through GetAnyActiveConfig, so it uses the client config when present, not
        /// necessarily the config of the world in use.
        /// </summary>
        public static float Modifier(this FoodPreferenceTier tier)
        {
            return FoodPreferencesModSystem.GetAnyActiveConfig().GetModifier(tier);
        }

        /// <summary>
        /// Returns fixed English names, and any unlisted tier becomes "Neutral".
        /// </summary>
        public static string DisplayName(this FoodPreferenceTier tier)
        {
            return tier switch
            {
                FoodPreferenceTier.Favorite => "Favorite",
                FoodPreferenceTier.Liked => "Liked",
                FoodPreferenceTier.Disliked => "Disliked",
                FoodPreferenceTier.Hated => "Hated",
                _ => "Neutral"
            };
        }
    }
}
