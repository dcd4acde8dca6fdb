/*
 * Shows the player's progression in a two-tab dialog: training progress read from the player's
 * watched attributes, and a quest log whose entries are built by LedgerQuestLogTab.Compose. Every
 * change rebuilds the whole composer through ComposeDialog, which runs on open, on a tab switch,
 * on a collapse toggle, and on data-change events while the dialog is open. During composition,
 * statbar values are collected in barValues and applied only after Compose, because the bars do
 * not exist before then. collapsedQuests and the scroll state survive these rebuilds, so the quest
 * log keeps its layout and position.
 */
using System;
using System.Collections.Generic;
using ProgressionFramework.Quests;
using ProgressionFramework.Training;
using Vintagestory.API.Client;
using Vintagestory.API.Config;

namespace ProgressionFramework.Client
{
    public class GuiDialogLedger : GuiDialog
    {
        private readonly TrainingSystem training;
        private readonly QuestSystem quests;
        /// <summary>
        /// Maps a statbar key to {value, min, max}. It is cleared on each rebuild and filled by
        /// both tab composers.
        /// </summary>
        private readonly Dictionary<string, float[]> barValues = new();
        /// <summary>
        /// Kept across rebuilds so collapse choices persist; it is seeded once with completed
        /// quests.
        /// </summary>
        private readonly HashSet<string> collapsedQuests = new();

        private LedgerTab currentTab = LedgerTab.Training;
        /// <summary>
        /// Also passed as the width argument to both tab composers, so changing it widens the
        /// columns as well.
        /// </summary>
        private const double QuestLogViewportHeight = 520;
        private bool defaultsApplied;

        /// <summary>
        /// Replaced on every quest-log compose and null before the first one; the scroll callback
        /// moves these bounds.
        /// </summary>
        private ElementBounds? questLogContentBounds;
        private double questLogContentHeight;

        public override string ToggleKeyCombinationCode => "progressionframeworkledger";

        public override bool PrefersUngrabbedMouse => false;

        public GuiDialogLedger(ICoreClientAPI capi, TrainingSystem training, QuestSystem quests) : base(capi)
        {
            this.training = training;
            this.quests = quests;
        }

        public override void OnOwnPlayerDataReceived()
        {
            base.OnOwnPlayerDataReceived();
            var watched = capi.World.Player.Entity.WatchedAttributes;
            // Removing the listener and handler before adding them keeps repeated player-data
            // receipts from stacking duplicate callbacks.
            watched.UnregisterListener(OnDataChanged);
            watched.RegisterModifiedListener("progressionframework:training", OnDataChanged);
            watched.RegisterModifiedListener("progressionframework:questlog", OnDataChanged);
            quests.ServerQuestStateChanged -= OnDataChanged;
            quests.ServerQuestStateChanged += OnDataChanged;
        }

        private void OnDataChanged()
        {
            // A closed dialog is not rebuilt, because TryOpen composes fresh data anyway.
            if (IsOpened())
            {
                ComposeDialog();
            }
        }

        public override bool TryOpen(bool withFocus = true)
        {
            ComposeDialog();
            return base.TryOpen(withFocus);
        }

        private void ComposeDialog()
        {
            // The scroll position is read from the old composer before SingleComposer is replaced.
            float previousScroll = 0;
            if (currentTab == LedgerTab.QuestLog && SingleComposer?.GetScrollbar("questlog-scrollbar") is GuiElementScrollbar oldScrollBar)
            {
                previousScroll = oldScrollBar.CurrentYPosition;
            }

            barValues.Clear();
            ApplyDefaultCollapseState();

            ElementBounds content = ElementBounds.Fill.WithFixedPadding(GuiStyle.ElementToDialogPadding);
            content.BothSizing = ElementSizing.FitToChildren;

            ElementBounds dialog = ElementStdBounds.AutosizedMainDialog
                .WithAlignment(EnumDialogArea.CenterMiddle)
                .WithFixedAlignmentOffset(0, 0);

            GuiComposer composer = capi.Gui.CreateCompo("progressionframeworkledger", dialog)
                .AddShadedDialogBG(content)
                .AddDialogTitleBar(Lang.Get("progressionframework:ledger-title"), () => TryClose())
                .BeginChildElements(content);

            // y starts below the title bar and is advanced by each section through ref.
            double y = GuiStyle.TitleBarHeight;

            ElementBounds tabTrainingBounds = ElementBounds.Fixed(0, y, 140, 26);
            ElementBounds tabQuestLogBounds = ElementBounds.Fixed(148, y, 140, 26);

            composer.AddToggleButton(
                Lang.Get("progressionframework:ledger-tab-training"), 
                CairoFont.WhiteSmallishText(), 
                (_) => SwitchTab(LedgerTab.Training), 
                tabTrainingBounds,
                "tab-training");

            composer.AddToggleButton(
                Lang.Get("progressionframework:ledger-tab-questlog"), 
                CairoFont.WhiteSmallishText(), 
                (_) => SwitchTab(LedgerTab.QuestLog), 
                tabQuestLogBounds,
                "tab-questlog");

            y += 36;

            if (currentTab == LedgerTab.Training)
            {
                // Both tab composers receive the viewport height constant as their width.
                ComposeTrainingTab(composer, QuestLogViewportHeight, ref y);
            }
            else
            {
                ComposeQuestLogTab(composer, QuestLogViewportHeight, ref y);
            }

            composer.EndChildElements();
            SingleComposer = composer.Compose();

            // The toggle state is set after Compose so that exactly the active tab's button
            // appears pressed.
            SingleComposer.GetToggleButton("tab-training").SetValue(currentTab == LedgerTab.Training);
            SingleComposer.GetToggleButton("tab-questlog").SetValue(currentTab == LedgerTab.QuestLog);

            foreach (var kvp in barValues)
            {
                GuiElementStatbar bar = SingleComposer.GetStatbar(kvp.Key);
                if (bar != null)
                {
                    bar.SetValues(kvp.Value[0], kvp.Value[1], kvp.Value[2]);
                }
            }

            // Each rebuild restores the previous scroll position, limited to the new content, and
            // reapplies the offset, because the new content bounds start unscrolled.
            if (currentTab == LedgerTab.QuestLog)
            {
                var scrollBar = SingleComposer.GetScrollbar("questlog-scrollbar");
                if (scrollBar != null)
                {
                    // For example, content of 800 and a viewport of 520 give maxScroll 280, so an
                    // earlier position of 400 is clamped to 280. Content shorter than the viewport
                    // gives 0.
                    scrollBar.SetHeights((float)QuestLogViewportHeight, (float)questLogContentHeight);
                    float maxScroll = Math.Max(0f, (float)(questLogContentHeight - QuestLogViewportHeight));
                    float scrollY = Math.Min(previousScroll, maxScroll);
                    scrollBar.CurrentYPosition = scrollY;
                    OnQuestLogScroll(scrollY);
                }
            }
        }

        private void SwitchTab(LedgerTab tab)
        {
            currentTab = tab;
            ComposeDialog();
        }

        private void ComposeTrainingTab(GuiComposer composer, double width, ref double y)
        {
            bool showAll = training.Config.ShowAllTrainings;
            bool showXp = training.Config.ShowXpNumbers;

            foreach (var prof in training.Professions)
            {
                // Unless ShowAllTrainings is on, professions with no xp and no level in any
                // training are skipped entirely.
                if (!showAll && !HasAnyProgress(prof)) continue;

                double[] hex = HexToDoubles(prof.Color);
                var profFont = CairoFont.WhiteSmallishText().WithColor(hex);
                var profNameBounds = ElementBounds.Fixed(0, y, width, 24);
                string localizedProfName = Lang.Get($"{prof.Domain}:profession-{prof.Code}");
                composer.AddStaticText(localizedProfName, profFont, profNameBounds);
                y += 28;

                foreach (var trainingEntry in prof.Trainings)
                {
                    float xp = GetTrainingXp(trainingEntry.Code);
                    int level = GetTrainingLevel(trainingEntry.Code);

                    // A training with no xp and level 0 is hidden unless ShowAllTrainings is on.
                    if (!showAll && xp <= 0 && level == 0) continue;

                    // level counts levels reached, so Levels[level-1] is the current level and
                    // Levels[level] the next. With 3 levels, level 2 gives cur=Levels[1] and
                    // next=Levels[2]; level 3 gives next=null and maxed=true.
                    TrainingLevel? cur = level > 0 ? trainingEntry.Levels[level - 1] : null;
                    TrainingLevel? next = level < trainingEntry.Levels.Count ? trainingEntry.Levels[level] : null;
                    bool maxed = level >= trainingEntry.Levels.Count;

                    // The bar maximum is the next level's Xp, or the current level's once maxed,
                    // or 100 when the training defines no levels.
                    float xpNext = next?.Xp ?? cur?.Xp ?? 100;

                    string star = maxed ? "★" : "○";
                    string localizedTrainingName = Lang.Get($"{trainingEntry.Domain}:training-{trainingEntry.Code}");
                    string levelTitle = cur?.Title ?? "";
                    string starColor = maxed ? "#D4AF37" : "#808080";
                    // Without a current level, the title color falls back to green when maxed,
                    // otherwise to the profession color.
                    string levelColor = cur?.Color ?? (maxed ? "#7ACC7A" : prof.Color);

                    string line = $"<font color=\"{starColor}\">{star}</font>  {localizedTrainingName}";
                    if (!string.IsNullOrEmpty(levelTitle))
                    {
                        line += $"  <font color=\"{levelColor}\">- {levelTitle}</font>";
                    }

                    var labelBounds = ElementBounds.Fixed(12, y, width - 24, 22);
                    composer.AddRichtext(line, CairoFont.WhiteSmallText(), labelBounds);
                    y += 22;

                    var barBounds = ElementBounds.Fixed(12, y, width - 24, 10);
                    // The key must match the barValues entry below so the value can be applied
                    // after Compose.
                    string barKey = "bar-" + trainingEntry.Code;
                    composer.AddStatbar(barBounds, hex, barKey);

                    if (showXp)
                    {
                        string xpText = maxed ? Lang.Get("progressionframework:training-complete") : $"{(int)xp} / {(int)xpNext}";
                        var xpFont = CairoFont.WhiteDetailText().WithFontSize(10);
                        // The xp text overlaps the bar's row, right-aligned one pixel above it.
                        var xpBounds = ElementBounds.Fixed(12, y - 1, width - 24, 12);
                        composer.AddStaticText(xpText, xpFont, EnumTextOrientation.Right, xpBounds);
                    }

                    // The bar runs from 0 to xpNext; for a maxed training it is filled against the
                    // last level's Xp.
                    barValues[barKey] = new[] { xp, 0f, xpNext };
                    y += 18;
                }
                y += 12;
            }
        }

        private void ComposeQuestLogTab(GuiComposer composer, double width, ref double y)
        {
            // The width leaves 20 for the scrollbar and a 3 gap before it.
            double contentWidth = width - 20 - 3;
            
            var viewport = ElementBounds.Fixed(0, y, contentWidth, QuestLogViewportHeight);
            // The inset is 3 larger than the viewport on every side, so its border frames the
            // clipped area.
            var clipBounds = viewport.FlatCopy().FixedGrow(6).WithFixedOffset(-3, -3);
            var scrollbarBounds = ElementBounds.Fixed(contentWidth + 3, y, 20, QuestLogViewportHeight);

            // The height of 1 is a placeholder, replaced with the measured height once the entries
            // are composed.
            var contentBounds = ElementBounds.Fixed(0, 0, contentWidth, 1);
            questLogContentBounds = contentBounds;

            composer.AddInset(clipBounds, 3, 0.85f);
            composer.BeginClip(viewport).BeginChildElements(contentBounds);

            double contentHeight = 0;
            // contentHeight comes back holding the total height of the entries, and the callback
            // feeds collapse toggles back into this dialog.
            LedgerQuestLogTab.Compose(capi, quests, composer, contentWidth, ref contentHeight,
                barValues, collapsedQuests, OnToggleQuestCollapse);
            
            questLogContentHeight = contentHeight;
            // The scrollbar range and the clamp in ComposeDialog depend on this measured height.
            contentBounds.fixedHeight = questLogContentHeight;

            composer.EndChildElements()
                .EndClip()
                .AddVerticalScrollbar(OnQuestLogScroll, scrollbarBounds, "questlog-scrollbar");
            y += QuestLogViewportHeight + 10;
        }

        private void OnQuestLogScroll(float value)
        {
            if (questLogContentBounds == null) return;
            // A negative offset shifts the content upward inside the clip. CalcWorldBounds
            // recomputes the positions so the shift shows without a rebuild.
            questLogContentBounds.fixedY = -value;
            questLogContentBounds.CalcWorldBounds();
        }

        private void OnToggleQuestCollapse(string questCode)
        {
            // Add returns false when the code is already present, so a second toggle removes it
            // and expands the quest again.
            if (!collapsedQuests.Add(questCode))
            {
                collapsedQuests.Remove(questCode);
            }
            // The whole dialog is rebuilt so the entry heights and the scroll range reflect the
            // change.
            ComposeDialog();
        }

        private void ApplyDefaultCollapseState()
        {
            // Runs once per dialog instance; quests completed afterwards are not collapsed
            // automatically.
            if (defaultsApplied) return;
            defaultsApplied = true;

            var player = capi.World.Player;
            foreach (var q in quests.QuestsByCode.Values)
            {
                if (quests.GetStatus(player, q.Code) == QuestStatus.Completed)
                {
                    collapsedQuests.Add(q.Code);
                }
            }
        }

        private float GetTrainingXp(string code)
        {
            // A missing training tree or key yields 0.
            return capi.World.Player.Entity.WatchedAttributes
                .GetTreeAttribute("progressionframework:training")?
                .GetFloat(code + "-xp") ?? 0f;
        }

        private int GetTrainingLevel(string code)
        {
            return capi.World.Player.Entity.WatchedAttributes
                .GetTreeAttribute("progressionframework:training")?
                .GetInt(code + "-level") ?? 0;
        }

        private bool HasAnyProgress(Profession prof)
        {
            foreach (var trainingEntry in prof.Trainings)
            {
                if (GetTrainingXp(trainingEntry.Code) > 0) return true;
                if (GetTrainingLevel(trainingEntry.Code) > 0) return true;
            }
            return false;
        }

        private static double[] HexToDoubles(string hex)
        {
            // Null, empty, missing '#' or fewer than 7 characters fall back to a fixed color. Only
            // the first six hex digits are read, so "#FF8000" gives {1.0, about 0.502, 0.0, 1.0}
            // and any alpha digits are ignored.
            if (string.IsNullOrEmpty(hex) || hex[0] != '#' || hex.Length < 7) return new[] { 0.78, 0.73, 0.57, 1.0 };
            int r = Convert.ToInt32(hex.Substring(1, 2), 16);
            int g = Convert.ToInt32(hex.Substring(3, 2), 16);
            int b = Convert.ToInt32(hex.Substring(5, 2), 16);
            return new[] { r / 255.0, g / 255.0, b / 255.0, 1.0 };
        }

        private enum LedgerTab
        {
            Training = 0,
            QuestLog = 1
        }
    }
}
