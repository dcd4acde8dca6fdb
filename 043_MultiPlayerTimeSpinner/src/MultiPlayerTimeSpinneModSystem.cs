/*
 * Scales the world calendar speed on the server, moving it between a solo rate and a configured
 * maximum according to how many players are online. Configuration is loaded or created when the
 * save game loads. RecalculateAndApply is then driven by player join, leave and disconnect events,
 * by a 20-second tick listener registered once the server reaches the RunGame phase, and by the
 * /mpts set and reload commands. Each recalculation computes a target multiplier and eases the
 * applied value toward it with exponential smoothing, tracked in currentAppliedMul. It then writes
 * that value to the calendar together with the temporal storm duration setting.
 */
using System;
using System.Text;
using Vintagestory.API.Common;
using Vintagestory.API.Server;

namespace MultiPlayerTimeSpinner
{
    public class MultiPlayerTimeSpinneModSystem : ModSystem
    {
        /// <summary>
        /// Assigned in StartServerSide; most members use it with the null-forgiving operator, so
        /// they must run after that.
        /// </summary>
        private ICoreServerAPI? sapi;
        private const string ConfigFileName = "PlayerScaledCalendarTime.json";
        /// <summary>
        /// Null until OnSaveGameLoaded runs; handlers and RecalculateAndApply dereference it with
        /// !, so they rely on the save having loaded first.
        /// </summary>
        private PlayerScaledCalendarConfig? cfg;
        /// <summary>
        /// Zero means no tick listener is registered; it is checked both to avoid stacking
        /// listeners and to decide whether Dispose must unregister one.
        /// </summary>
        private long tickListenerId;
        /// <summary>
        /// Last multiplier written to the calendar; the negative start value tells ApplySmoothing
        /// nothing has been applied yet, so the first calculation jumps straight to its target.
        /// </summary>
        private float currentAppliedMul = -1f;
        // === Hardcoded internal defaults (not read from config) ===
        private const float INTERNAL_MIN_CALENDAR_MUL = 0.0001f;
        /// <summary>
        /// Period of the tick listener, and also the step length ApplySmoothing assumes between
        /// updates; changing it changes how far each step moves.
        /// </summary>
        private const int INTERNAL_UPDATE_INTERVAL_SECONDS = 20;
        /// <summary>
        /// Time constant of the smoothing: with a 20-second step, alpha = 1 - e^(-20/30) ≈ 0.487,
        /// so each update closes about half of the remaining gap.
        /// </summary>
        private const float INTERNAL_SMOOTHING_SECONDS = 30f;

        /// <summary>
        /// The mod system is skipped on clients, since all calendar changes are made on the server.
        /// </summary>
        public override bool ShouldLoad(EnumAppSide side) => side == EnumAppSide.Server;

        public override void StartServerSide(ICoreServerAPI api)
        {
            sapi = api;

            // The config is read when the save loads rather than here, so cfg stays null until
            // then.
            sapi.Event.SaveGameLoaded += OnSaveGameLoaded;

            RegisterCommands();

            // All three events lead to the same recalculation; if a leave and a disconnect both
            // fire for one player, it simply runs twice.
            sapi.Event.PlayerJoin += OnPlayerCountChanged;
            sapi.Event.PlayerLeave += OnPlayerCountChanged;
            sapi.Event.PlayerDisconnect += OnPlayerCountChanged;

            // Periodic recalculation using the internal update interval
            sapi.Event.ServerRunPhase(EnumServerRunPhase.RunGame, () =>
            {
                // Drops any listener left from an earlier run of this callback, so only one
                // periodic recalculation is active.
                if (tickListenerId != 0)
                {
                    sapi.Event.UnregisterGameTickListener(tickListenerId);
                }

                // The interval is given in milliseconds, hence the factor of 1000.
                tickListenerId = sapi.Event.RegisterGameTickListener(
                    _ => RecalculateAndApply(),
                    INTERNAL_UPDATE_INTERVAL_SECONDS * 1000 // Using constant
                );

                // Applies a multiplier immediately instead of waiting up to 20 seconds for the
                // first tick; if nothing has been applied yet, this jumps straight to the target.
                RecalculateAndApply();
            });

        }

        private void OnSaveGameLoaded()
        {
            cfg = LoadOrCreateConfig();
        }

        /// <summary>
        /// Unregisters the tick listener and the player events, so a disposed instance no longer
        /// changes the calendar.
        /// </summary>
        public override void Dispose()
        {
            if (sapi != null && tickListenerId != 0)
            {
                sapi.Event.UnregisterGameTickListener(tickListenerId);
            }

            if (sapi != null)
            {
                sapi.Event.PlayerJoin -= OnPlayerCountChanged;
                sapi.Event.PlayerLeave -= OnPlayerCountChanged;
                sapi.Event.PlayerDisconnect -= OnPlayerCountChanged;
            }

            base.Dispose();
        }

        /// <summary>
        /// The player argument is ignored; RecalculateAndApply re-reads the online count from the
        /// world.
        /// </summary>
        private void OnPlayerCountChanged(IServerPlayer _)
        {
            RecalculateAndApply();
        }

        // ------------------- CONFIG -------------------

        private PlayerScaledCalendarConfig LoadOrCreateConfig()
        {
            // A null result is treated as "no config file", and a fresh default is created below.
            var loaded = sapi!.LoadModConfig<PlayerScaledCalendarConfig>(ConfigFileName);
            if (loaded != null)
            {
                // A loaded file passes through Sanitize before use, the same as command edits and
                // reloads.
                loaded.Sanitize();
                return loaded;
            }

            // Create default and save
            var created = new PlayerScaledCalendarConfig(sapi.World.Calendar.CalendarSpeedMul);


            created.Sanitize();
            // Writes the default back so a file exists for later hand editing and /mpts reload.
            sapi.StoreModConfig(created, ConfigFileName);
            return created;
        }
        private void RegisterCommands()
        {
            // Every subcommand sits under one root that requires the controlserver privilege, so
            // only callers holding it can use any of them.
            sapi!.ChatCommands.Create("mpts")
                .WithDescription("MultiPlayer Time Spinner")
                .RequiresPrivilege(Privilege.controlserver)


            // /mpts status
                .BeginSubCommand("status")
                .WithDescription("Show current calendar scaling status")
                .HandleWith(OnPstStatus)
                .EndSubCommand()

                // /mpts config
                .BeginSubCommand("config")
                .WithDescription("Show current configuration values")
                .HandleWith(OnPstConfig)
                .EndSubCommand()

                // /mpts reload
                .BeginSubCommand("reload")
                .WithDescription("Reload configuration from disk")
                .HandleWith(OnPstReload)
                .EndSubCommand()

                // /mpts set <key> [value] (no value for "help")


                .BeginSubCommand("set")
                .WithDescription("Change a setting (use /mpts set help)")
                .WithArgs(
                    sapi.ChatCommands.Parsers.Word("key"),
                    sapi.ChatCommands.Parsers.OptionalWord("value")
                )
                .HandleWith(OnPstSet)
                .EndSubCommand()

                // /mpts help
                .BeginSubCommand("help")
                .WithDescription("Show command help")
                .HandleWith(_ => TextCommandResult.Success(BuildHelpText()))
                .EndSubCommand();
        }
        /// <summary>
        /// Parses the value for the chosen key with range checks, updates cfg in place, sanitizes,
        /// saves to disk and recalculates at once. Parse failures throw ArgumentException, which
        /// the catch turns into an error reply, so an invalid value leaves cfg and the file
        /// unchanged.
        /// </summary>
        private TextCommandResult OnPstSet(TextCommandCallingArgs args)
        {
            try
            {
                string key = (string)args.Parsers[0].GetValue()!;
                // The value is an optional parser argument and can be null here; only the help
                // case does not use it.
                string valueStr = (string)args.Parsers[1].GetValue()!;

                // Keys match in any letter case, and the lowered key is what the success reply
                // echoes.
                key = key.ToLowerInvariant();

                switch (key)
                {
                    case "soloday":
                        cfg!.SoloDayLengthMinutes = ParseInt(valueStr, 1, 1000000);
                        break;

                    case "players":
                        cfg!.FullSpeedPlayerLimit = ParseInt(valueStr, 1, 1000);
                        break;

                    case "maxspeed":
                        cfg!.MaxCalendarSpeedMul = ParseFloat(valueStr, 0.001f, 10f);
                        break;

                    case "serverdefault":
                        cfg!.ServerDefaultCalendarSpeedMul = ParseFloat(valueStr, 0.001f, 10f);
                        break;

                    case "curve":
                        cfg!.Curve = ParseCurve(valueStr);
                        break;

                    case "enabled":
                        cfg!.Enabled = ParseBool(valueStr);
                        break;

                    case "disabletemporalstorms":
                        cfg!.DisableTemporalStorms = ParseBool(valueStr);
                        break;

                    case "help":
                        return TextCommandResult.Success(BuildHelpText());

                    default:
                        return TextCommandResult.Error("Unknown key. Use /mpts set help");
                }

                // Sanitize runs before saving, so the file and the live config hold the same
                // values.
                cfg!.Sanitize();
                sapi!.StoreModConfig(cfg, ConfigFileName);
                RecalculateAndApply();

                // With a limit of 1, one player gives a factor of 1/1 = 1, so the speed heads for
                // MaxCalendarSpeedMul; the reply says so explicitly.
                if (key == "players" && cfg.FullSpeedPlayerLimit == 1)
                    return TextCommandResult.Success("With Players set to 1 the game will run at full speed(" + cfg!.MaxCalendarSpeedMul.ToString() + ")");
                return TextCommandResult.Success($"Updated '{key}'. Changes applied.");
            }
            catch (Exception ex)
            {
                // Reports the parser message, e.g. "Value 0 out of range [1..1000]." for /mpts set
                // players 0.
                return TextCommandResult.Error(ex.Message);
            }
        }
        /// <summary>
        /// bool.TryParse accepts only true/false, in any letter case, not 1/0 or yes/no.
        /// </summary>
        private static bool ParseBool(string s)
        {
            if (!bool.TryParse(s, out bool v))
                throw new ArgumentException($"'{s}' is not a valid bool(true/false).");
            return v;
        }


        /// <summary>
        /// Bounds are inclusive; int.TryParse rejects decimals, so "2.5" fails.
        /// </summary>
        private static int ParseInt(string s, int minInclusive, int maxInclusive)
        {
            if (!int.TryParse(s, out int v))
                throw new ArgumentException($"'{s}' is not a valid integer.");
            if (v < minInclusive || v > maxInclusive)
                throw new ArgumentException($"Value {v} out of range [{minInclusive}..{maxInclusive}].");
            return v;
        }

        private static float ParseFloat(string s, float minInclusive, float maxInclusive)
        {
            // Commas become dots and parsing uses the invariant culture, so "0,5" and "0.5" both
            // read as 0.5 whatever the server locale.
            s = s.Replace(',', '.');
            if (!float.TryParse(s, System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture, out float v))
                throw new ArgumentException($"'{s}' is not a valid number.");
            if (v < minInclusive || v > maxInclusive)
                throw new ArgumentException($"Value {v} out of range [{minInclusive}..{maxInclusive}].");
            return v;
        }

        /// <summary>
        /// Accepts the three curve names in any letter case; anything else throws, and OnPstSet
        /// reports the error.
        /// </summary>
        private static TimeRampCurve ParseCurve(string s)
        {
            return s.ToLowerInvariant() switch
            {
                "slow" => TimeRampCurve.Slow,
                "linear" => TimeRampCurve.Linear,
                "fast" => TimeRampCurve.Fast,
                _ => throw new ArgumentException("Curve must be: slow, linear, or fast.")
            };
        }
        /// <summary>
        /// The verbatim string keeps its line breaks and the leading spaces of each source line, so
        /// that indentation appears in the chat output.
        /// </summary>
        private string BuildHelpText()
        {
            return 
                $@"MultiPlayer Time Spinner

                Commands:
                /mpts status        - Show current status
                /mpts config        - Show configuration
                /mpts reload        - Reload config file
                /mpts set help      - Show editable settings

                Live editing:
                /mpts set enabled <true/false>
                /mpts set soloday <minutes>
                /mpts set players <count>
                /mpts set maxspeed <multiplier>
                /mpts set serverdefault <multiplers>                
                /mpts set curve slow|linear|fast;
                /mpts set disabletemporalstorms <true/false>";
        }

        /// <summary>
        /// Repeats the target calculation of RecalculateAndApply without smoothing and without
        /// touching the calendar, so the report can show whether the applied speed is still easing
        /// toward the target. Both copies must change together if the formula changes.
        /// </summary>
        private TextCommandResult OnPstStatus(TextCommandCallingArgs args)
        {
            // Returns early while the world or calendar is not yet available.
            var calendar = sapi?.World?.Calendar;
            if (calendar == null)
                return TextCommandResult.Success("World is still starting.");



            int playerCount = sapi!.World.AllOnlinePlayers.Length;
            float currentSpeed = sapi.World.Calendar.CalendarSpeedMul;

            // Get target speed (same logic as recalculation)
            float baseMul = 24f / cfg!.SoloDayLengthMinutes;
            float maxMul = cfg.MaxCalendarSpeedMul;
            
            // Clamp using constants
            baseMul = Math.Min(Math.Max(baseMul, INTERNAL_MIN_CALENDAR_MUL), maxMul);

            float targetMul;
            if (playerCount <= 1 && cfg.FullSpeedPlayerLimit != 1)
            {
                targetMul = baseMul;
            }
            else
            {
                float playerFactor = Math.Min((float)playerCount / cfg.FullSpeedPlayerLimit, 1f);
                float curved = cfg.Curve switch
                {
                    TimeRampCurve.Slow => playerFactor * playerFactor * playerFactor,
                    TimeRampCurve.Fast => 1f - (1f - playerFactor) * (1f - playerFactor),
                    _ => playerFactor
                };
                targetMul = baseMul + (maxMul - baseMul) * curved;
            }

            // Use constant for min
            targetMul = Math.Min(Math.Max(targetMul, INTERNAL_MIN_CALENDAR_MUL), maxMul);

            var sb = new StringBuilder();
            sb.AppendLine("MultiPlayer Time Spinner");
            sb.AppendLine("---------------------------");
            sb.AppendLine($"Online players: {playerCount}");
            sb.AppendLine($"Mod is currently {(cfg.Enabled ? "enabled" : "disabled")}");
            sb.AppendLine($"Temporal storms are {(cfg.DisableTemporalStorms ? "disabled" : "enabled")}");
            sb.AppendLine($"Players needed for full speed: {cfg.FullSpeedPlayerLimit}");
            sb.AppendLine();
            sb.AppendLine($"Day length for solo play: {cfg.SoloDayLengthMinutes} minutes");
            sb.AppendLine($"Maximum calendar speed: {cfg.MaxCalendarSpeedMul}");
            sb.AppendLine($"Default server calendar speed(Used when mod disabled): {cfg.ServerDefaultCalendarSpeedMul}");
            sb.AppendLine($"Ramp curve: {cfg.Curve}");
            sb.AppendLine();
            sb.AppendLine($"Current calendar speed: {currentSpeed:0.######}");
            sb.AppendLine();


            // The target is shown only when the mod is enabled and the applied speed differs by
            // more than 0.000001; when disabled, the calendar sits at the server default instead.
            if (cfg.Enabled && Math.Abs(currentSpeed - targetMul) > 0.000001f)
            {
                sb.AppendLine($"Target calendar speed: {targetMul:0.######}");
                sb.AppendLine();
                sb.AppendLine("!!!TIME ADJUSTMENT IN PROGRESS!!!");
                sb.AppendLine("Calendar speed changes are applied gradually.");
                sb.AppendLine("Please allow a short time for changes to settle.");
            }

            return TextCommandResult.Success(sb.ToString());
        }

        /// <summary>
        /// Reports only the stored configuration, without reading any world state.
        /// </summary>
        private TextCommandResult OnPstConfig(TextCommandCallingArgs args)
        {
            var sb = new StringBuilder();
            sb.AppendLine("MultiPlayer Time Spinner – Configuration");
            sb.AppendLine("------------------------------------------");
            sb.AppendLine($"Mod is currently {(cfg!.Enabled ? "enabled" : "disabled")}");
            sb.AppendLine($"Day length for solo play (minutes): {cfg.SoloDayLengthMinutes}" );
            sb.AppendLine($"Players needed for full speed: {cfg.FullSpeedPlayerLimit}");
            sb.AppendLine($"Maximum calendar speed multiplier: {cfg.MaxCalendarSpeedMul}");
            sb.AppendLine($"Default server calendar speed multiplier(Used when mod disabled): {cfg.ServerDefaultCalendarSpeedMul}");
         sb.AppendLine($"Ramp curve: {cfg.Curve}");
            sb.AppendLine($"Temporal storms: {(cfg.DisableTemporalStorms ? "Disabled" : "Enabled")}");

            return TextCommandResult.Success(sb.ToString());
        }

        // ------------------- ADJUSTMENT LOGIC -------------------

        private void RecalculateAndApply()
            
        {
            // Returns without changes while the world or calendar is unavailable.
            var calendar = sapi?.World?.Calendar;
            if (calendar == null)
                return;

            if (!cfg!.Enabled)   // cfg is the loaded config object
            {
                // Only apply if it's not already the default
                if (sapi!.World.Calendar.CalendarSpeedMul != cfg.ServerDefaultCalendarSpeedMul)
                {
                    sapi.World.Calendar.CalendarSpeedMul = cfg.ServerDefaultCalendarSpeedMul;

                    // Recording the default as applied means that, when the mod is re-enabled,
                    // smoothing starts from the default speed.
                    currentAppliedMul = cfg.ServerDefaultCalendarSpeedMul;
                    sapi.World.Config.SetDouble("tempstormDurationMul", 1.0);
                }
                return;
            }
            int playerCount = sapi!.World.AllOnlinePlayers.Length;

            // 24 divided by the solo day length in minutes: 48 minutes gives 0.5 and 24 minutes
            // gives 1.0.
            float baseMul = 24f / cfg.SoloDayLengthMinutes;
            float maxMul = cfg.MaxCalendarSpeedMul;

            // Clamp using Constants
            baseMul = Clamp(baseMul, INTERNAL_MIN_CALENDAR_MUL, maxMul);

            float targetMul;
            // A lone player or an empty server runs at the solo rate. If the limit is 1, the else
            // branch gives one player full speed and zero players the solo rate.
            if (playerCount <= 1 && cfg.FullSpeedPlayerLimit != 1)
            {
                // Single player: solo spin always
                targetMul = baseMul;
            }
            else
            {
                // Example: baseMul 0.5, maxMul 1.0, limit 4 and 2 players give a factor of 0.5.
                // Linear yields 0.75, Slow gives 0.5 + 0.5·0.125 = 0.5625, and Fast gives 0.5 +
                // 0.5·0.75 = 0.875. Past the limit the factor stays at 1, so the target never
                // exceeds maxMul.
                float playerFactor = Clamp((float)playerCount / cfg.FullSpeedPlayerLimit, 0f, 1f);
                float curved = ApplyCurve(cfg.Curve, playerFactor);
                targetMul = baseMul + (maxMul - baseMul) * curved;
            }

            // Clamp using Constants
            targetMul = Clamp(targetMul, INTERNAL_MIN_CALENDAR_MUL, maxMul);

            // The calendar receives the smoothed value rather than the target, so a large change
            // in player count takes several updates to settle.
            float appliedMul = ApplySmoothing(targetMul);
            sapi.World.Calendar.CalendarSpeedMul = appliedMul;

            // The storm duration multiplier follows the applied calendar speed, unless storms are
            // disabled, in which case a fixed small value is written on every recalculation.
            if (cfg.DisableTemporalStorms)
            {
                    sapi.World.Config.SetDouble("tempstormDurationMul", 0.0002);
            }
            else {
                sapi.World.Config.SetDouble("tempstormDurationMul", appliedMul);
            }

            // Stored after writing so the next smoothing step starts from what the calendar
            // actually received.
            currentAppliedMul = appliedMul;
        }

        /// <summary>
        /// Exponential moving average toward the target. From 0.5 toward 0.75, with alpha ≈ 0.487,
        /// successive values are about 0.622 and then 0.684, the gap shrinking by roughly half each
        /// update.
        /// </summary>
        private float ApplySmoothing(float target)
        {
            // While currentAppliedMul still holds its negative start value, the target is returned
            // unchanged.
            if (currentAppliedMul < 0f) return target; // First run

            // Use constant for smoothing
            float alpha = 1f - (float)Math.Exp(-(INTERNAL_UPDATE_INTERVAL_SECONDS) / INTERNAL_SMOOTHING_SECONDS);
            // The step uses the same fraction whatever time has passed, so join or leave events
            // between ticks add extra steps.
            return currentAppliedMul + alpha * (target - currentAppliedMul);
        }

        /// <summary>
        /// Maps a factor in [0,1] to [0,1]. Slow (cube) stays low until near the limit, Fast (1 -
        /// (1-x)²) rises early, and any other value is linear; at x = 0.5 they give 0.125, 0.75 and
        /// 0.5.
        /// </summary>
        private static float ApplyCurve(TimeRampCurve curve, float x) =>
            curve switch
            {
                TimeRampCurve.Slow => x * x * x,
                TimeRampCurve.Fast => 1f - (1f - x) * (1f - x),
                _ => x
            };

        /// <summary>
        /// Inclusive bounds; values equal to min or max pass through unchanged.
        /// </summary>
        private static float Clamp(float v, float min, float max)
        {
            if (v < min) return min;
            if (v > max) return max;
            return v;
        }

        /// <summary>
        /// Replaces cfg only when the file loads, so on failure the current settings stay in
        /// effect. The sanitized result is written back before recalculating, so the file matches
        /// the values in use.
        /// </summary>
        private TextCommandResult OnPstReload(TextCommandCallingArgs args)
        {
            var loaded = sapi!.LoadModConfig<PlayerScaledCalendarConfig>(ConfigFileName);
            if (loaded == null)
                return TextCommandResult.Error("Failed to load config file.");

            loaded.Sanitize();
            cfg = loaded;
            sapi.StoreModConfig(cfg, ConfigFileName);

            RecalculateAndApply();
            return TextCommandResult.Success("Configuration reloaded and applied.");
        }
    }
}
