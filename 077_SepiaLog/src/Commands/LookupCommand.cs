/*
 * Registers the /sl chat command tree on the server and answers it by querying LogDatabase,
 * rendering the results as colored VTML text. Each lookup handler reads its positional arguments
 * and turns the optional filter word into a set of action types through ParseFilter. It then
 * converts the user's 1-based page to the 0-based page the database expects and calls the matching
 * query method with PageSize. An empty result gets a one-line message; otherwise FormatEntries
 * builds one line per entry using GetActionColor, GetFormattedDescription and SimplifyCode. The
 * cleanup and stats handlers read the shared SepiaLogCore.Config, and cleanup passes its retention
 * days to the database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SepiaLog.Config;
using SepiaLog.Database;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Server;

namespace SepiaLog.Commands
{
    /// <summary>
    /// Holds no changing state beyond the two references set at construction, so each handler works
    /// only from its own arguments, the database and the config.
    /// </summary>
    public class LookupCommand
    {
        private readonly ICoreServerAPI _api;
        /// <summary>
        /// Shared log store. Every lookup handler reads through it, and OnCleanup deletes through
        /// it.
        /// </summary>
        private readonly LogDatabase _db;
        /// <summary>
        /// Rows requested per page. FormatEntries also compares against it to decide whether to
        /// print a next-page hint, so the query size and that check must stay the same value.
        /// </summary>
        private const int PageSize = 10;

        // VTML color scheme
        private const string ColorHeader = "#FFD700"; // Gold
        /// <summary>
        /// Gray is also used for "no actions found" messages, the page line, the next-page hint,
        /// the stats labels and the fallback in GetActionColor.
        /// </summary>
        private const string ColorTime = "#888888"; // Gray
        private const string ColorPlayer = "#55FFFF"; // Cyan
        private const string ColorBlockBreak = "#FF5555"; // Red
        private const string ColorBlockPlace = "#55FF55"; // Green
        private const string ColorContainer = "#FFAA00"; // Orange
        private const string ColorEntity = "#FF55FF"; // Magenta
        private const string ColorPosition = "#AAAAAA"; // Light gray
        /// <summary>
        /// EnabledTag uses the enabled and disabled colors in the stats output. ColorEnabled also
        /// colors the cleanup result message.
        /// </summary>
        private const string ColorEnabled = "#55FF55"; // Green
        private const string ColorDisabled = "#FF5555"; // Red
        /// <summary>
        /// Colors the Filter line that FormatEntries prints under the header when a filter is
        /// active.
        /// </summary>
        private const string ColorFilter = "#55AAFF"; // Light blue

        // Aliases for action type filters
        private static readonly Dictionary<string, ActionType[]> ActionAliases = new()
        {
            { "break", new[] { ActionType.BlockBreak } },
            { "place", new[] { ActionType.BlockPlace } },
            { "blocks", new[] { ActionType.BlockBreak, ActionType.BlockPlace } },
            { "container", new[] { ActionType.ContainerOpen, ActionType.ContainerClose, ActionType.ContainerItemAdd, ActionType.ContainerItemRemove } },
            { "chest", new[] { ActionType.ContainerOpen, ActionType.ContainerClose, ActionType.ContainerItemAdd, ActionType.ContainerItemRemove } },
            { "items", new[] { ActionType.ContainerItemAdd, ActionType.ContainerItemRemove } },
            { "damage", new[] { ActionType.EntityDamage } },
            { "kill", new[] { ActionType.EntityKill } },
            { "combat", new[] { ActionType.EntityDamage, ActionType.EntityKill } },
            { "entities", new[] { ActionType.EntityDamage, ActionType.EntityKill } },
        };

        /// <summary>
        /// Commands are registered during construction, so creating an instance is what makes /sl
        /// available. The database passed in must already be usable by the time any handler runs.
        /// </summary>
        public LookupCommand(ICoreServerAPI api, LogDatabase db)
        {
            _api = api;
            _db = db;
            RegisterCommands();
        }

        /// <summary>
        /// The order of parsers in each WithArgs call fixes the indices the handlers read from
        /// args. For pos, x, y and z are args[0] to args[2], filter is args[3] and page is args[4];
        /// reordering parsers here means updating those casts. Each page argument defaults to 1,
        /// meaning the first page.
        /// </summary>
        private void RegisterCommands()
        {
            _api.ChatCommands
                .Create("sl")
                .WithDescription("SepiaLog action logging commands")
                .RequiresPrivilege(Privilege.controlserver)
                .BeginSubCommand("lookup")
                    .WithDescription("Look up logged actions")
                    .BeginSubCommand("pos")
                        .WithDescription("Look up actions at a specific position. Filter: break|place|blocks|container|items|damage|kill|combat")
                        .WithArgs(
                            _api.ChatCommands.Parsers.Int("x"),
                            _api.ChatCommands.Parsers.Int("y"),
                            _api.ChatCommands.Parsers.Int("z"),
                            _api.ChatCommands.Parsers.OptionalWord("filter"),
                            _api.ChatCommands.Parsers.OptionalInt("page", 1)
                        )
                        .HandleWith(OnLookupPosition)
                    .EndSubCommand()
                    .BeginSubCommand("player")
                        .WithDescription("Look up actions by a player. Filter: break|place|blocks|container|items|damage|kill|combat")
                        .WithArgs(
                            _api.ChatCommands.Parsers.Word("player"),
                            _api.ChatCommands.Parsers.OptionalWord("filter"),
                            _api.ChatCommands.Parsers.OptionalInt("page", 1)
                        )
                        .HandleWith(OnLookupPlayer)
                    .EndSubCommand()
                    .BeginSubCommand("radius")
                        .WithDescription("Look up actions within a radius of your position. Filter: break|place|blocks|container|items|damage|kill|combat")
                        .WithArgs(
                            _api.ChatCommands.Parsers.Int("radius"),
                            _api.ChatCommands.Parsers.OptionalWord("filter"),
                            _api.ChatCommands.Parsers.OptionalInt("page", 1)
                        )
                        .HandleWith(OnLookupRadius)
                    .EndSubCommand()
                    .BeginSubCommand("entity")
                        .WithDescription("Look up actions involving an entity type")
                        .WithArgs(
                            _api.ChatCommands.Parsers.Word("entityCode"),
                            _api.ChatCommands.Parsers.OptionalInt("page", 1)
                        )
                        .HandleWith(OnLookupEntity)
                    .EndSubCommand()
                .EndSubCommand()
                .BeginSubCommand("search")
                    .WithDescription("Search logs by item/block code")
                    .WithArgs(
                        _api.ChatCommands.Parsers.Word("searchTerm"),
                        _api.ChatCommands.Parsers.OptionalWord("filter"),
                        _api.ChatCommands.Parsers.OptionalInt("page", 1)
                    )
                    .HandleWith(OnSearch)
                .EndSubCommand()
                .BeginSubCommand("filters")
                    .WithDescription("Show available filter options")
                    .HandleWith(OnShowFilters)
                .EndSubCommand()
                .BeginSubCommand("cleanup")
                    .WithDescription("Manually run log cleanup")
                    .HandleWith(OnCleanup)
                .EndSubCommand()
                .BeginSubCommand("stats")
                    .WithDescription("Show logging statistics")
                    .HandleWith(OnStats)
                .EndSubCommand();
        }

        /// <summary>
        /// Maps a user's filter word to the action types to match; null means no type restriction.
        /// The alias table is checked first, then a case-insensitive enum name. For example,
        /// "Blocks" lowercases to "blocks" and yields BlockBreak and BlockPlace, while
        /// "containeropen" yields ContainerOpen. Enum.TryParse also accepts numeric text, so "4"
        /// yields ContainerItemAdd. A word matching neither returns null, so the query runs
        /// unfiltered.
        /// </summary>
        private ActionType[]? ParseFilter(string? filter)
        {
            if (string.IsNullOrEmpty(filter)) return null;

            // Lowercasing is needed because the alias dictionary is built with the default
            // case-sensitive string comparer.
            filter = filter.ToLowerInvariant();

            // Check aliases first
            if (ActionAliases.TryGetValue(filter, out var aliasTypes))
                return aliasTypes;

            // Try direct enum parse
            if (Enum.TryParse<ActionType>(filter, true, out var actionType))
                return new[] { actionType };

            return null;
        }

        /// <summary>
        /// Handles /sl lookup pos, which matches only rows logged at exactly this block coordinate.
        /// </summary>
        private TextCommandResult OnLookupPosition(TextCommandCallingArgs args)
        {
            var x = (int)args[0];
            var y = (int)args[1];
            var z = (int)args[2];
            var filter = ParseFilter((string?)args[3]);
            // Converts the 1-based page to 0-based. Page 3 becomes 2, which the database turns
            // into OFFSET 20 with PageSize 10. The fallback to 1 covers a null argument.
            var page = ((int?)args[4] ?? 1) - 1;

            var entries = _db.QueryByPosition(x, y, z, filter, page, PageSize);

            if (entries.Count == 0)
            {
                // FilterLabel appends the active filter, so an empty result under a filter is
                // worded differently from a position with no history at all.
                var msg = $"<font color=\"{ColorTime}\">No actions found at ({x}, {y}, {z}){FilterLabel(filter)}</font>";
                return TextCommandResult.Success(Vtml(msg));
            }

            return TextCommandResult.Success(FormatEntries(entries, $"Actions at ({x}, {y}, {z})", page, filter));
        }

        /// <summary>
        /// Handles /sl lookup player. It matches the name as typed against the stored player name,
        /// case-insensitively in the database, not against the player's UID.
        /// </summary>
        private TextCommandResult OnLookupPlayer(TextCommandCallingArgs args)
        {
            var playerName = (string)args[0];
            var filter = ParseFilter((string?)args[1]);
            var page = ((int?)args[2] ?? 1) - 1;

            var entries = _db.QueryByPlayer(playerName, filter, page, PageSize);

            if (entries.Count == 0)
            {
                var msg = $"<font color=\"{ColorTime}\">No actions found for player '{playerName}'{FilterLabel(filter)}</font>";
                return TextCommandResult.Success(Vtml(msg));
            }

            return TextCommandResult.Success(FormatEntries(entries, $"Actions by {playerName}", page, filter));
        }

        private TextCommandResult OnLookupRadius(TextCommandCallingArgs args)
        {
            // Radius lookups are centered on the caller's own position. Callers without a player
            // entity, such as the server console, get an error instead of a query.
            if (args.Caller.Player is not IServerPlayer serverPlayer)
            {
                return TextCommandResult.Error("This command must be run by a player");
            }

            var radius = (int)args[0];
            var filter = ParseFilter((string?)args[1]);
            var page = ((int?)args[2] ?? 1) - 1;

            // ServerPos holds doubles, and the int casts below truncate toward zero. An X of 12.9
            // becomes 12 and an X of -3.7 becomes -3.
            EntityPos pos = serverPlayer.Entity.ServerPos;
            // The database treats the radius as a cube around the center. Radius 5 around (100,
            // 64, 200) covers x 95..105, y 59..69 and z 195..205, inclusive.
            var entries = _db.QueryByRadius(
                (int)pos.X, (int)pos.Y, (int)pos.Z,
                radius, filter, page, PageSize);

            if (entries.Count == 0)
            {
                var msg = $"<font color=\"{ColorTime}\">No actions found within {radius} blocks{FilterLabel(filter)}</font>";
                return TextCommandResult.Success(Vtml(msg));
            }

            return TextCommandResult.Success(
                FormatEntries(entries, $"Actions within {radius} blocks", page, filter));
        }

        /// <summary>
        /// Entity lookups take no filter argument. The fixed damage-plus-kill set both restricts
        /// the query and makes FormatEntries print a Filter line.
        /// </summary>
        private TextCommandResult OnLookupEntity(TextCommandCallingArgs args)
        {
            var entityCode = (string)args[0];
            var page = ((int?)args[1] ?? 1) - 1;
            ActionType[] filter = new[] { ActionType.EntityDamage, ActionType.EntityKill };

            // QueryByEntity matches entity codes by substring, so a short code like "wolf" also
            // finds longer codes that contain it.
            var entries = _db.QueryByEntity(entityCode, filter, page, PageSize);

            if (entries.Count == 0)
            {
                var msg = $"<font color=\"{ColorTime}\">No actions found for entity '{entityCode}'</font>";
                return TextCommandResult.Success(Vtml(msg));
            }

            return TextCommandResult.Success(
                FormatEntries(entries, $"Actions involving {entityCode}", page, filter));
        }

        /// <summary>
        /// Matches the term as a substring of the block, item or entity code of each row,
        /// optionally narrowed by the filter.
        /// </summary>
        private TextCommandResult OnSearch(TextCommandCallingArgs args)
        {
            var searchTerm = (string)args[0];
            var filter = ParseFilter((string?)args[1]);
            var page = ((int?)args[2] ?? 1) - 1;

            var entries = _db.SearchByCode(searchTerm, filter, page, PageSize);

            if (entries.Count == 0)
            {
                var msg = $"<font color=\"{ColorTime}\">No actions found matching '{searchTerm}'{FilterLabel(filter)}</font>";
                return TextCommandResult.Success(Vtml(msg));
            }

            return TextCommandResult.Success(FormatEntries(entries, $"Search: {searchTerm}", page, filter));
        }

        /// <summary>
        /// The listed filters are fixed text, not generated from ActionAliases or ActionType, so
        /// changing the aliases needs a matching edit here. The color literals here equal
        /// ColorHeader, ColorFilter and ColorTime.
        /// </summary>
        private TextCommandResult OnShowFilters(TextCommandCallingArgs args)
        {
            var sb = new StringBuilder();
            sb.AppendLine(Vtml("<font color=\"#FFD700\" weight=\"bold\">Available Filters</font>"));
            sb.AppendLine();
            sb.AppendLine(Vtml("<font color=\"#55AAFF\">break</font> - Block breaking only"));
            sb.AppendLine(Vtml("<font color=\"#55AAFF\">place</font> - Block placing only"));
            sb.AppendLine(Vtml("<font color=\"#55AAFF\">blocks</font> - All block actions (break + place)"));
            sb.AppendLine(Vtml("<font color=\"#55AAFF\">container</font> - Container open/close + item changes"));
            sb.AppendLine(Vtml("<font color=\"#55AAFF\">items</font> - Item add/remove only"));
            sb.AppendLine(Vtml("<font color=\"#55AAFF\">damage</font> - Entity damage only"));
            sb.AppendLine(Vtml("<font color=\"#55AAFF\">kill</font> - Entity kills only"));
            sb.AppendLine(Vtml("<font color=\"#55AAFF\">combat</font> - All combat (damage + kill)"));
            sb.AppendLine();
            sb.AppendLine(Vtml("<font color=\"#888888\">Usage: /sl lookup player Steve blocks</font>"));
            return TextCommandResult.Success(sb.ToString());
        }

        /// <summary>
        /// Runs retention deletion on demand using the configured number of days. Zero or negative
        /// days is reported as disabled, and the database is not touched.
        /// </summary>
        private TextCommandResult OnCleanup(TextCommandCallingArgs args)
        {
            var config = SepiaLogCore.Config;
            int days = config.LogRetentionDays;

            if (days <= 0)
            {
                return TextCommandResult.Success(
                    Vtml("<font color=\"#888888\">Log cleanup is disabled (retention days is 0)</font>"));
            }

            // CleanupOldLogs returns the number of deleted rows, which is echoed back. It also
            // vacuums the file when that count is above zero, so this call can take a while on a
            // large log.
            int deleted = _db.CleanupOldLogs(days);
            return TextCommandResult.Success(
                Vtml($"<font color=\"{ColorEnabled}\">Cleaned up {deleted} log entries older than {days} days</font>"));
        }

        /// <summary>
        /// Reports only the configuration flags and retention days. It does not query the database,
        /// so the output contains no row counts.
        /// </summary>
        private TextCommandResult OnStats(TextCommandCallingArgs args)
        {
            var config = SepiaLogCore.Config;

            var sb = new StringBuilder();
            sb.AppendLine(Vtml($"<font color=\"{ColorHeader}\" weight=\"bold\">SepiaLog Status</font>"));
            sb.AppendLine(Vtml($"<font color=\"{ColorTime}\">Retention:</font> {config.LogRetentionDays} days"));
            sb.AppendLine(Vtml($"<font color=\"{ColorTime}\">Block Breaking:</font> {EnabledTag(config.LogBlockBreaking)}"));
            sb.AppendLine(Vtml($"<font color=\"{ColorTime}\">Block Placing:</font> {EnabledTag(config.LogBlockPlacing)}"));
            sb.AppendLine(Vtml($"<font color=\"{ColorTime}\">Container Interactions:</font> {EnabledTag(config.LogContainerInteractions)}"));
            sb.AppendLine(Vtml($"<font color=\"{ColorTime}\">Entity Damage:</font> {EnabledTag(config.LogEntityDamage)}"));
            sb.AppendLine(Vtml($"<font color=\"{ColorTime}\">Entity Kills:</font> {EnabledTag(config.LogEntityKills)}"));

            return TextCommandResult.Success(sb.ToString());
        }

        /// <summary>
        /// Builds the suffix for empty-result messages from enum names, for example " (filter:
        /// BlockBreak, BlockPlace)". A null or empty filter adds nothing.
        /// </summary>
        private string FilterLabel(ActionType[]? filter)
        {
            if (filter == null || filter.Length == 0) return "";
            var names = filter.Select(f => f.ToString()).ToArray();
            return $" (filter: {string.Join(", ", names)})";
        }

        /// <summary>
        /// Renders a bold header, an optional filter line, the page number and then one line per
        /// entry, in the order the query returned them, which is newest first. The page argument is
        /// 0-based, so page 2 prints "Page 3".
        /// </summary>
        private string FormatEntries(List<ActionLogEntry> entries, string header, int page, ActionType[]? filter = null)
        {
            var sb = new StringBuilder();
            sb.AppendLine(Vtml($"<font color=\"{ColorHeader}\" weight=\"bold\">{header}</font>"));
            if (filter != null && filter.Length > 0)
            {
                var names = string.Join(", ", filter.Select(f => f.ToString()));
                sb.AppendLine(Vtml($"<font color=\"{ColorFilter}\">Filter: {names}</font>"));
            }
            sb.AppendLine(Vtml($"<font color=\"{ColorTime}\">Page {page + 1}</font>"));
            sb.AppendLine();

            foreach (var entry in entries)
            {
                // The timestamp is shown as month, day, hour and minute, with no year.
                var time = entry.GetDateTime().ToString("MM/dd HH:mm");
                var actionColor = GetActionColor(entry.ActionType);
                var desc = GetFormattedDescription(entry);
                var pos = $"({entry.X}, {entry.Y}, {entry.Z})";

                // Build VTML line: [time] player action @ position
                sb.AppendLine(Vtml(
                    $"<font color=\"{ColorTime}\">[{time}]</font> " +
                    $"<font color=\"{ColorPlayer}\">{entry.PlayerName}</font> " +
                    $"<font color=\"{actionColor}\">{desc}</font> " +
                    $"<font color=\"{ColorPosition}\">@ {pos}</font>"
                ));
            }

            // Show next page hint if we got a full page
            if (entries.Count == PageSize)
            {
                // A full page only suggests that more rows exist. With exactly 20 matching rows,
                // page 2 is full, so the hint points to page 3, which then comes back empty.
                // Adding 2 converts the 0-based current page to the next 1-based page number.
                sb.AppendLine();
                sb.AppendLine(
                    Vtml($"<font color=\"{ColorTime}\"><i>Use page {page + 2} to see more...</i></font>")
                    );
            }

            return sb.ToString();
        }

        /// <summary>
        /// Gives the four container actions one color and both entity actions another. Any value
        /// outside the known types, which ReadEntries can produce because it casts the stored
        /// integer unchecked, falls back to gray.
        /// </summary>
        private string GetActionColor(ActionType actionType)
        {
            return actionType switch
            {
                ActionType.BlockBreak => ColorBlockBreak,
                ActionType.BlockPlace => ColorBlockPlace,
                ActionType.ContainerOpen => ColorContainer,
                ActionType.ContainerClose => ColorContainer,
                ActionType.ContainerItemAdd => ColorContainer,
                ActionType.ContainerItemRemove => ColorContainer,
                ActionType.EntityDamage => ColorEntity,
                ActionType.EntityKill => ColorEntity,
                _ => ColorTime
            };
        }

        /// <summary>
        /// Chooses which optional column to show for each action type. Break and place show the
        /// block code, container item changes show a signed quantity and the item code, and damage
        /// and kill show the entity code. A damage entry appends ExtraData in parentheses, for
        /// example "damaged wolf-male (damage:5)".
        /// </summary>
        private string GetFormattedDescription(ActionLogEntry entry)
        {
            return entry.ActionType switch
            {
                ActionType.BlockBreak =>
                    $"broke <strong>{SimplifyCode(entry.BlockCode)}</strong>",
                ActionType.BlockPlace =>
                    $"placed <strong>{SimplifyCode(entry.BlockCode)}</strong>",
                ActionType.ContainerOpen =>
                    "opened container",
                ActionType.ContainerClose =>
                    "closed container",
                ActionType.ContainerItemAdd =>
                    $"+{entry.Quantity}x <strong>{SimplifyCode(entry.ItemCode)}</strong>",
                ActionType.ContainerItemRemove =>
                    $"-{entry.Quantity}x <strong>{SimplifyCode(entry.ItemCode)}</strong>",
                ActionType.EntityDamage =>
                    $"damaged <strong>{SimplifyCode(entry.EntityCode)}</strong>{(entry.ExtraData != null ? $" ({entry.ExtraData})" : "")}",
                ActionType.EntityKill =>
                    $"killed <strong>{SimplifyCode(entry.EntityCode)}</strong>",
                _ => "unknown action"
            };
        }

        /// <summary>
        /// Drops everything up to and including the first colon, so "game:stone-granite" becomes
        /// "stone-granite". Codes without a colon pass through unchanged, and null or empty codes
        /// print as "unknown".
        /// </summary>
        private string SimplifyCode(string? code)
        {
            if (string.IsNullOrEmpty(code)) return "unknown";
            var colonIdx = code.IndexOf(':');
            if (colonIdx < 0) return code;
            return code.Substring(colonIdx + 1);
        }

        /// <summary>
        /// Produces the colored Enabled or Disabled text used by each stats line.
        /// </summary>
        private string EnabledTag(bool enabled)
        {
            return enabled
                ? Vtml($"<font color=\"{ColorEnabled}\">Enabled</font>")
                : Vtml($"<font color=\"{ColorDisabled}\">Disabled</font>");
        }

        // Marker method for VTML-formatted strings
        private static string Vtml(string content) => content;
    }
}
