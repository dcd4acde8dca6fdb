/*
 * Builds the client-side quest log tab for the local player. Compose gathers every quest whose
 * status is Active or Completed and groups it under a translated group name. It then writes
 * headers, entries and objective rows into the supplied composer. The ref y is a running vertical
 * cursor: each helper places its elements at the current y and then advances it by the height it
 * used, so the helpers must run in order. Collapse state belongs to the caller's collapsedQuests
 * set, and progress-bar values go into barValues under each bar's key for the caller to apply.
 */
using ProgressionFramework.Quests;
using System;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Util;

namespace ProgressionFramework.Client
{
    internal static class LedgerQuestLogTab
    {
        public static void Compose(
            ICoreClientAPI capi,
            QuestSystem quests,
            GuiComposer composer,
            double width,
            ref double y,
            Dictionary<string, float[]> barValues,
            HashSet<string> collapsedQuests,
            Action<string> onToggleCollapse)
        {
            var player = capi.World.Player;

            // Group all non-available quests (active + completed) by GroupLangKey.
            var activeAndComplete = new List<(Quest quest, QuestStatus status, string groupLang)>();
            foreach (var quest in quests.QuestsByCode.Values)
            {
                var status = quests.GetStatus(player, quest.Code);
                if (status == QuestStatus.Active || status == QuestStatus.Completed)
                {
                    // Quests without a group key go into the translated "other" group. The same
                    // lang key is resolved again below to sort that group last, so the two lookups
                    // must use the same key.
                    var group = !string.IsNullOrEmpty(quest.GroupLangKey)
                        ? Lang.Get(quest.GroupLangKey)
                        : Lang.Get("progressionframework:questlog-group-other");
                    activeAndComplete.Add((quest, status, group));
                }
            }

            // With nothing active or completed, one centered placeholder line is drawn, y advances
            // by 30, and no group headers are emitted.
            if (activeAndComplete.Count == 0)
            {
                var emptyBounds = ElementBounds.Fixed(0, y, width, 24);
                composer.AddStaticText(
                    Lang.Get("progressionframework:questlog-empty"),
                    CairoFont.WhiteSmallText(),
                    EnumTextOrientation.Center,
                    emptyBounds);
                y += 30;
                return;
            }

            // "Other" gets sorted last.
            var otherGroupName = Lang.Get("progressionframework:questlog-group-other");

            // Groups sorted alphabetically, "Other" last.
            var groups = activeAndComplete
                .GroupBy(t => t.groupLang)
                .OrderBy(g => g.Key == otherGroupName ? 1 : 0)
                .ThenBy(g => g.Key, StringComparer.CurrentCulture);

            // Groups are keyed by translated text, so two lang keys that translate to the same
            // string merge into one group. The ordering key puts "other" (1) after every named
            // group (0), and names then sort with current-culture rules.
            foreach (var group in groups)
            {
                // Group header
                var header = CairoFont.WhiteSmallishText().WithColor(new double[] { 0.85, 0.8, 0.6, 1 });
                var bounds = ElementBounds.Fixed(0, y, width, 24);
                composer.AddRichtext(group.Key, header, bounds);
                // The header bounds are 24 tall; advancing by 28 leaves a 4-unit gap before the
                // first entry.
                y += 28;

                // Active first, then completed; alphabetical within each.
                foreach (var (quest, status, _) in group
                    .OrderBy(t => t.status == QuestStatus.Active ? 0 : 1)
                    .ThenBy(t => ResolveTitle(t.quest), StringComparer.CurrentCulture))
                {
                    // y is passed by ref, so each entry starts exactly where the previous one
                    // ended.
                    ComposeQuestEntry(capi, quests, player, quest, status, composer, width, ref y, barValues, collapsedQuests, onToggleCollapse);
                }

                y += 12;
            }
        }

        private static void ComposeQuestEntry(
            ICoreClientAPI capi,
            QuestSystem quests,
            IPlayer player,
            Quest quest,
            QuestStatus status,
            GuiComposer composer,
            double width,
            ref double y,
            Dictionary<string, float[]> barValues,
            HashSet<string> collapsedQuests,
            Action<string> onToggleCollapse)
        {
            // Collapse state is looked up by quest code, the same value the toggle callback passes
            // back.
            bool isCollapsed = collapsedQuests.Contains(quest.Code);
            var title = ResolveTitle(quest);
            var statusText = status == QuestStatus.Completed ? "★ " + Lang.Get("progressionframework:questlog-status-completed")
                                                             : Lang.Get("progressionframework:questlog-status-active");
            var statusColor = status == QuestStatus.Completed ? "#D4AF37" : "#C0C0C0";

            // Small collapse toggle to the left of the title.
            var toggleBounds = ElementBounds.Fixed(12, y + 1, 20, 20);
            string label = isCollapsed ? "+" : "-";
            // The lambda captures this local copy of the code, so each button reports its own
            // quest when clicked.
            string questCode = quest.Code;
            // The element key appends the quest code, with colons turned into dashes, so each
            // quest gets its own button key. The button only calls onToggleCollapse; any redraw is
            // up to the caller.
            composer.AddSmallButton(
                label,
                new ActionConsumable(() => { onToggleCollapse(questCode); return true; }),
                toggleBounds,
                EnumButtonStyle.Small,
                "questlog-toggle-" + SanitizeKey(quest.Code));

            // Title row (indented past the toggle so they don't overlap).
            var titleLine = $"<strong>{title}</strong>   <font color=\"{statusColor}\">{statusText}</font>";
            // The toggle sits at x 12 and is 20 wide, ending at 32, so the title starts at 36;
            // width - 48 leaves a right margin.
            var titleBounds = ElementBounds.Fixed(36, y, width - 48, 22);
            composer.AddRichtext(titleLine, CairoFont.WhiteSmallText(), titleBounds);
            y += 24;

            // A collapsed entry shows only the toggle and title row, and none of its objectives
            // write anything to barValues.
            if (isCollapsed)
            {
                y += 4;
                return;
            }

            // Shared-quest sub-flag (short text) under title if Scope=Server.
            if (quest.Scope == QuestScope.Server)
            {
                var scopeText = Lang.Get("progressionframework:questlog-shared-subtitle");
                var scopeFont = CairoFont.WhiteDetailText().WithFontSize(10f);
                var scopeBounds = ElementBounds.Fixed(36, y, width - 48, 14);
                composer.AddRichtext(scopeText, scopeFont, scopeBounds);
                y += 16;
            }

            // Quest description below title.
            if (!string.IsNullOrEmpty(quest.DescriptionLangKey))
            {
                var descFont = CairoFont.WhiteDetailText();
                var descBounds = ElementBounds.Fixed(36, y, width - 48, 36);
                composer.AddRichtext(Lang.Get(quest.DescriptionLangKey), descFont, descBounds);
                // The description box is a fixed 36 tall and y advances by 40, whatever the text
                // length.
                y += 40;
            }

            // Per-objective rows.
            foreach (var obj in quest.Objectives)
            {
                ComposeObjective(capi, quests, player, quest, obj, composer, width, ref y, barValues);
            }

            y += 6;
        }

        /// <summary>
        /// For example, "game:ingot" becomes "game-ingot"; only colons are replaced.
        /// </summary>
        private static string SanitizeKey(string code) => code.Replace(':', '-');

        private static void ComposeObjective(
            ICoreClientAPI capi,
            QuestSystem quests,
            IPlayer player,
            Quest quest,
            QuestObjective obj,
            GuiComposer composer,
            double width,
            ref double y,
            Dictionary<string, float[]> barValues)
        {
            // An objective without a code gets no row and no bar, and y does not move.
            if (string.IsNullOrEmpty(obj.Code)) return;

            int currentProgress = quests.GetObjectiveProgress(player, quest.Code, obj.Code);
            // Required is clamped to at least 1, so a Required of 0 shows "n of 1" and the bar
            // maximum is never zero.
            int required = Math.Max(1, obj.Required);

            var title = CapitalizeFirst(
                !string.IsNullOrEmpty(obj.Title) ? obj.Title : obj.Code);

            // For delivery objectives, show short item names from the requirements.
            string perItemSuffix = "";
            if (obj.Type.Equals("delivery", StringComparison.OrdinalIgnoreCase) && obj.Items.Count > 0)
            {
                // ExtractParens keeps only a trailing "(...)" part, so names without parentheses
                // are dropped here. The code-based fallback from ShortItemName usually has none.
                var shortNames = obj.Items
                    .Select(r => ExtractParens(ShortItemName(capi, r.Item)))
                    .Where(p => !string.IsNullOrEmpty(p))
                    .ToList();
                if (shortNames.Count > 0)
                {
                    // The parentheses are trimmed and the parts rejoined. For example, "Ingot
                    // (copper)" and "Plate (iron)" give the suffix " (copper, iron)".
                    string combined = string.Join(", ", shortNames.Select(p => p.Trim('(', ')')));
                    perItemSuffix = " (" + combined + ")";
                }
            }

            // Line: "Deliver Ingots (ingot) 0 of 3"
            var line = $"{title}{perItemSuffix} {currentProgress} of {required}";
            var bounds = ElementBounds.Fixed(36, y, width - 48, 18);
            composer.AddRichtext("• " + line, CairoFont.WhiteDetailText(), bounds);
            y += 20;

            // Progress bar (separate line, indented).
            var barBounds = ElementBounds.Fixed(48, y, width - 64, 10);
            // Key includes objective code for GUI-IDs purposes; bars bind to barValues.
            var barKey = "questbar|" + quest.Code + "|" + obj.Code;
            var barColor = new double[] { 0.6, 0.78, 0.6, 1 };
            composer.AddStatbar(barBounds, barColor, barKey);
            // The values are stored as current progress, zero and required, under the same key
            // passed to AddStatbar so the caller can match them.
            barValues[barKey] = new float[] { currentProgress, 0, required };
            y += 16;
        }

        private static string CapitalizeFirst(string s)
        {
            if (string.IsNullOrEmpty(s)) return s;
            // A string that already starts uppercase is returned unchanged; otherwise only the
            // first character changes.
            if (char.IsUpper(s[0])) return s;
            return char.ToUpper(s[0]) + s.Substring(1);
        }

        /// <summary>
        /// Extracts content inside the last trailing "(...)" from a name, if any.
        /// </summary>
        private static string ExtractParens(string name)
        {
            if (string.IsNullOrEmpty(name)) return "";
            // Example: for "Copper ingot (raw)", close is the last ')' and the backward search
            // from it finds the matching '(', so "(raw)" is returned with its parentheses. A ')'
            // with no '(' before it gives "".
            int close = name.LastIndexOf(')');
            if (close < 0) return "";
            int open = name.LastIndexOf('(', close);
            if (open < 0) return "";
            return name.Substring(open, close - open + 1);
        }

        // ---- Helpers ----

        private static string ResolveTitle(Quest quest)
        {
            // Without a title lang key, the raw quest code is shown and also used for sorting.
            if (string.IsNullOrEmpty(quest.TitleLangKey)) return quest.Code;
            return Lang.Get(quest.TitleLangKey);
        }

        private static string ShortItemName(ICoreClientAPI capi, string itemCode)
        {
            // Prefer the item's or block's held name; otherwise fall back to the last path
            // segment of the code, without its domain.
            var loc = new AssetLocation(itemCode);
            // The code is tried first as an item and then as a block, and the held name is taken
            // from a fresh stack of that object.
            Item item = capi.World.GetItem(loc);
            if (item != null)
            {
                return item.GetHeldItemName(new ItemStack(item));
            }
            Block block = capi.World.GetBlock(loc);
            if (block != null)
            {
                return block.GetHeldItemName(new ItemStack(block));
            }
            // Fallback example: "game:metal/ingot" keeps "ingot" after the last '/', and
            // "game:ingot" has no '/' and loses its domain to become "ingot".
            int firstPath = itemCode.LastIndexOf('/');
            string tail = firstPath < 0 ? itemCode : itemCode.Substring(firstPath + 1);
            int firstDomain = tail.IndexOf(':');
            if (firstDomain >= 0) tail = tail.Substring(firstDomain + 1);
            return tail;
        }
    }
}
