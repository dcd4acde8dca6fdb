/*
 * Composes the guidebook from the state the constructor and the handlers keep: four tabs (topics,
 * discoveries, familiars, understandings). The topics tab lists a button per topic; the open topic
 * (its ShowInfo flag) shows its pages leftPageNumber and rightPageNumber with prev/next buttons,
 * a locked topic only its title and a hint. The discoveries tab shows the ritual icons and, when
 * opened, the researched structures or spells. The familiars tab holds the picker of the player's
 * unlocked (or supporter) familiars, the name input and summon/dismiss buttons. The
 * understandings tab lists every magical understanding with a progress bar, scrolled through
 * OnUnderstandingScrollbarChanged.
 */
using System;
using System.Collections.Generic;
using dravolor.src.common.entitybehavior;
using dravolor.src.system.enums.magicsystem;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;

namespace dravolor.src.client.dialog.guidebook
{
    public partial class GuiDialogGuidebookMainMenuRM
    {
        /// <summary>Size of the ritual icons the DrawSkillItem handlers draw.</summary>
        private double lineHeight = 32;
        /// <summary>Tint of the ritual icons.</summary>
        private double[] Color = { 1, 1, 1, 1 };

        /// <summary>
        /// Each call discards the previous composers and builds a new composer from the dialog's
        /// current fields: the tab, the topic flags, the page numbers and the familiar state.
        /// Anything shown on screen must therefore be kept in a field to survive a rebuild.
        /// </summary>
        private void SetupDialogGuidebook()
        {
            ElementBounds dialogBounds = ElementStdBounds.AutosizedMainDialog.WithAlignment(EnumDialogArea.CenterMiddle);
            ElementBounds bgBounds = ElementBounds.Fixed(0, 0, 900, 600);
            // The negative X places the vertical tabs to the left of the 900-wide background,
            // outside the shaded area.
            ElementBounds tabBounds = ElementBounds.Fixed(-200, 35, 200, 545);
            // DataInt and the Active test use the same values 0 to 3 that the dispatch below
            // checks. A new tab needs matching entries in both places.
            GuiTab[] tabs =
            {
                new GuiTab { Name = Lang.Get("dravolor:gui-guidebook-tab-topics"), DataInt = 0, Active = curTab == 0 },
                new GuiTab { Name = Lang.Get("dravolor:gui-guidebook-tab-discoveries"), DataInt = 1, Active = curTab == 1 },
                new GuiTab { Name = Lang.Get("dravolor:gui-guidebook-tab-familiars"), DataInt = 2, Active = curTab == 2 },
                new GuiTab { Name = Lang.Get("dravolor:gui-guidebook-tab-understandings"), DataInt = 3, Active = curTab == 3 },
            };

            // The old composer is cleared before the new one is created under the same key, so
            // only one layout stays registered.
            ClearComposers();
            SingleComposer = capi.Gui.CreateCompo(GuiDialogGuidebookTextOnly, dialogBounds)
                .AddShadedDialogBG(bgBounds, true)
                .AddDialogTitleBar(DialogTitle, OnTitleBarClose)
                .AddVerticalTabs(tabs, tabBounds, OnTabClicked, "tabs")
                .BeginChildElements(bgBounds);

            CairoFont font = CairoFont.WhiteSmallText();
            // Only the branch that matches curTab adds content. A curTab outside 0 to 3 leaves
            // just the background, the title bar and the tabs.
            if (curTab == 0) ComposeTopics(font);
            if (curTab == 1) ComposeDiscoveries(font);
            if (curTab == 2) ComposeFamiliars(font);
            if (curTab == 3) ComposeUnderstandings(font);

            // EndChildElements closes the BeginChildElements above. Compose must come after every
            // Add call, so the compose methods may only add elements and never finish the composer
            // themselves.
            SingleComposer.EndChildElements().Compose();
        }

        private void ComposeTopics(CairoFont font)
        {
            // Each tuple holds the localisation code, the open flag, the unlock flag and the
            // toggle handler. The array position sets only the button's Y (40 + i * 36). The
            // fifteenth entry sits at 544 and ends at 574, inside the 600-high background. The
            // order here is independent of the numbers used by DisableAllShowInfos.
            var topics = new (string code, bool shown, bool unlocked, ActionConsumable toggle)[]
            {
                ("general", ShowInfoGeneral, true, OnToggleShowInfoGeneral),
                ("unlockmagic", ShowInfoUnlockMagic, HasUnlockedUnlockMagic, OnToggleShowInfoUnlockMagic),
                ("craftbasicwand", ShowInfoCraftBasicWand, HasUnlockedManaInfusedWand, OnToggleShowInfoCraftBasicWand),
                ("basicrituals", ShowInfoBasicRituals, HasUnlockedBasicRituals, OnToggleShowInfoBasicRituals),
                ("essenceandleylines", ShowInfoEssenceAndLeylines, HasUnlockedEssenceAndLeylines, OnToggleShowInfoEssenceAndLeylines),
                ("spellforge", ShowInfoSpellforge, HasUnlockedSpellforge, OnToggleShowInfoSpellforge),
                ("oculusandgrimoires", ShowInfoOculusAndGrimoires, HasUnlockedOculusAndGrimoire, OnToggleShowInfoOculusAndGrimoires),
                ("sanctum", ShowInfoSanctum, HasUnlockedSanctum, OnToggleShowInfoSanctum),
                ("elementalattunement", ShowInfoElementalAttunement, HasUnlockedElementalAttunement, OnToggleShowInfoElementalAttunement),
                ("lunarmagic", ShowInfoLunarMagic, HasUnlockedLunarMagic, OnToggleShowInfoLunarMagic),
                ("soulmagic", ShowInfoSoulMagic, HasUnlockedSoulMagic, OnToggleShowInfoSoulMagic),
                ("spellduplication", ShowInfoSpellDuplication, HasUnlockedSpellDuplication, OnToggleShowInfoSpellDuplication),
                ("gateways", ShowInfoGateways, HasUnlockedGateways, OnToggleShowInfoGateways),
                ("essenceattunement", ShowInfoEssenceAttunement, HasUnlockedEssenceAttunement, OnToggleShowInfoEssenceAttunement),
                ("animuscompanions", ShowInfoAnimusCompanions, HasUnlockedAnimusCompanions, OnToggleShowInfoAnimusCompanions),
            };

            // The value stays null when no topic flag in the list is set. That includes the case
            // where only a discoveries or familiars flag is open.
            string openTopic = null;
            bool openUnlocked = false;
            for (int i = 0; i < topics.Length; i++)
            {
                var t = topics[i];
                SingleComposer.AddSmallButton(Lang.Get("dravolor:gui-guidebook-" + t.code + "-title"), t.toggle, ElementBounds.Fixed(10, 40 + i * 36, 220, 30), EnumButtonStyle.Normal, "topic-" + t.code);
                // If more than one flag were set, the later entry would win. The toggles keep at
                // most one flag set, so in practice one topic or none is found.
                if (t.shown) { openTopic = t.code; openUnlocked = t.unlocked; }
            }

            ElementBounds leftPage = ElementBounds.Fixed(250, 40, 300, 500);
            ElementBounds rightPage = ElementBounds.Fixed(580, 40, 300, 500);
            // With no topic open, the left page shows the intro text and no prev or next buttons
            // are added.
            if (openTopic == null)
            {
                SingleComposer.AddRichtext(UnlockedTitleAndDescription(Lang.Get("dravolor:gui-guidebook-title"), Lang.Get("dravolor:gui-guidebook-choosetopic")), font, leftPage, "leftpage");
                return;
            }
            string title = Lang.Get("dravolor:gui-guidebook-" + openTopic + "-title");
            // A locked topic shows its title with the locked text. No page buttons are added, so
            // its page numbers cannot be changed from here.
            if (!openUnlocked)
            {
                SingleComposer.AddRichtext(LockedTitleAndDescription(title, Lang.Get("dravolor:gui-guidebook-" + openTopic + "-locked")), font, leftPage, "leftpage");
                return;
            }
            // Page keys are built from the topic code and the current spread. For example,
            // "sanctum" with pages 3 and 4 reads "dravolor:gui-guidebook-sanctum-page3" on the
            // left and "-page4" on the right. Only the left page carries the title.
            SingleComposer
                .AddRichtext(UnlockedTitleAndDescription(title, Lang.Get("dravolor:gui-guidebook-" + openTopic + "-page" + leftPageNumber)), font, leftPage, "leftpage")
                .AddRichtext(Lang.Get("dravolor:gui-guidebook-" + openTopic + "-page" + rightPageNumber), font, rightPage, "rightpage")
                .AddSmallButton(Lang.Get("dravolor:gui-guidebook-prev"), OnTogglePrev, ElementBounds.Fixed(250, 555, 100, 30), EnumButtonStyle.Normal, "prevpage")
                .AddSmallButton(Lang.Get("dravolor:gui-guidebook-next"), OnToggleNext, ElementBounds.Fixed(780, 555, 100, 30), EnumButtonStyle.Normal, "nextpage");
        }

        private void ComposeDiscoveries(CairoFont font)
        {
            // There are nine ritual icons, drawn in a row at X = 10 + i * 80, so the last one
            // starts at 650.
            RenderDelegateWithBounds[] ritualIcons =
            {
                DrawSkillItemRitualOfRunicPower2, DrawSkillItemRitualOfRunicPower3, DrawSkillItemRitualOfElementalInfusion,
                DrawSkillItemRitualOfTheRust, DrawSkillItemRitualOfPyrolysis, DrawSkillItemRitualOfOrebringer,
                DrawSkillItemRitualOfWarding, DrawSkillItemRitualOfGrace, DrawSkillItemRitualOfResonance,
            };
            for (int i = 0; i < ritualIcons.Length; i++)
            {
                // Each icon area is lineHeight * 2, which is 64 by 64. A change to lineHeight
                // resizes them.
                SingleComposer.AddCustomRender(ElementBounds.Fixed(10 + i * 80, 40, lineHeight * 2, lineHeight * 2), ritualIcons[i]);
            }
            SingleComposer
                .AddSmallButton(Lang.Get("dravolor:gui-guidebook-meditationinsightdiscoveries"), OnToggleMeditationInsightDiscovery, ElementBounds.Fixed(10, 120, 300, 30), EnumButtonStyle.Normal, "meditationinsight")
                .AddSmallButton(Lang.Get("dravolor:gui-guidebook-spellresearchdiscoveries"), OnToggleSpellResearchDiscoveries, ElementBounds.Fixed(320, 120, 300, 30), EnumButtonStyle.Normal, "spellresearch");

            // The meditation list is a grid of four structure kinds with sixteen entries each.
            if (ShowInfoMeditationInsightDiscoveries)
            {
                // Row k of this table must line up with kinds[k] below, and each row must hold
                // exactly 16 flags for the inner loop.
                bool[][] found =
                {
                    new[] { HasUnlockedMonolith1, HasUnlockedMonolith2, HasUnlockedMonolith3, HasUnlockedMonolith4, HasUnlockedMonolith5, HasUnlockedMonolith6, HasUnlockedMonolith7, HasUnlockedMonolith8, HasUnlockedMonolith9, HasUnlockedMonolith10, HasUnlockedMonolith11, HasUnlockedMonolith12, HasUnlockedMonolith13, HasUnlockedMonolith14, HasUnlockedMonolith15, HasUnlockedMonolith16 },
                    new[] { HasUnlockedSpire1, HasUnlockedSpire2, HasUnlockedSpire3, HasUnlockedSpire4, HasUnlockedSpire5, HasUnlockedSpire6, HasUnlockedSpire7, HasUnlockedSpire8, HasUnlockedSpire9, HasUnlockedSpire10, HasUnlockedSpire11, HasUnlockedSpire12, HasUnlockedSpire13, HasUnlockedSpire14, HasUnlockedSpire15, HasUnlockedSpire16 },
                    new[] { HasUnlockedMarker1, HasUnlockedMarker2, HasUnlockedMarker3, HasUnlockedMarker4, HasUnlockedMarker5, HasUnlockedMarker6, HasUnlockedMarker7, HasUnlockedMarker8, HasUnlockedMarker9, HasUnlockedMarker10, HasUnlockedMarker11, HasUnlockedMarker12, HasUnlockedMarker13, HasUnlockedMarker14, HasUnlockedMarker15, HasUnlockedMarker16 },
                    new[] { HasUnlockedPylon1, HasUnlockedPylon2, HasUnlockedPylon3, HasUnlockedPylon4, HasUnlockedPylon5, HasUnlockedPylon6, HasUnlockedPylon7, HasUnlockedPylon8, HasUnlockedPylon9, HasUnlockedPylon10, HasUnlockedPylon11, HasUnlockedPylon12, HasUnlockedPylon13, HasUnlockedPylon14, HasUnlockedPylon15, HasUnlockedPylon16 },
                };
                string[] kinds = { "monolith", "spire", "marker", "pylon" };
                for (int k = 0; k < kinds.Length; k++)
                {
                    var lines = new System.Text.StringBuilder();
                    for (int n = 0; n < 16; n++)
                    {
                        // The entries are numbered from 1, so n = 0 reads the key
                        // "dravolor:gui-guidebook-monolith1".
                        string name = Lang.Get("dravolor:gui-guidebook-" + kinds[k] + (n + 1));
                        // Found entries use the unlocked colors and the others the locked colors.
                        // The description is empty, so each entry is its bracketed title followed
                        // by a line break.
                        lines.Append(found[k][n] ? UnlockedTitleAndDescription(name, "") : LockedTitleAndDescription(name, "")).Append('\n');
                    }
                    // The four columns start at X 10, 230, 450 and 670, each 210 wide.
                    SingleComposer.AddRichtext(lines.ToString(), font, ElementBounds.Fixed(10 + k * 220, 160, 210, 420), "discoveries-" + kinds[k]);
                }
            }
            // This block shares Y 160 with the meditation grid. The toggles clear the other
            // discovery flag, so normally only one of the two appears.
            if (ShowInfoSpellResearchDiscoveries)
            {
                SingleComposer.AddRichtext(UnlockedTitleAndDescription(Lang.Get("dravolor:gui-guidebook-spellresearchdiscoveries"), Lang.Get("dravolor:gui-guidebook-spellresearchdiscoveries-desc")), font, ElementBounds.Fixed(10, 160, 860, 420), "spellresearch-text");
            }
        }

        private void ComposeFamiliars(CairoFont font)
        {
            // The ordinary familiars are those the player unlocked, named as DravoLor's table names them.
            codes = OwningPlayer.WatchedAttributes.GetStringArray("player-watchedattributes-pet-unlockedpets_rm", Array.Empty<string>());
            // A code missing from the name table is shown as its raw code. With no unlocked
            // familiars, codes is an empty array.
            values = Array.ConvertAll(codes, code => DravoLor.NamesForUnlockedPets.TryGetValue(code, out string name) ? name : code);
            // The supporter flag switches both arrays together, which keeps each code paired with
            // its name at the same index.
            string[] familiarCodes = ShowInfoSupporterFamiliarsMenu ? supportercodes : codes;
            string[] familiarNames = ShowInfoSupporterFamiliarsMenu ? supportervalues : values;
            // IndexOf gives -1 when FamiliarType is not in the current list, and Math.Max turns
            // that into 0, so the first entry is preselected. FamiliarType itself changes only
            // when the dropdown calls onDurationChanged.
            int selected = Math.Max(0, Array.IndexOf(familiarCodes, FamiliarType));
            // The summon and dismiss buttons use the same bounds and exclusive AddIf conditions on
            // SummonButton, so exactly one of them is shown. The supporter button appears only
            // when supporter codes exist.
            SingleComposer
                .AddSmallButton(Lang.Get("dravolor:gui-guidebook-familiars"), OnToggleFamiliarsMenu, ElementBounds.Fixed(10, 40, 200, 30), EnumButtonStyle.Normal, "familiarsmenu")
                .AddIf(supportercodes != null && supportercodes.Length > 0)
                .AddSmallButton(Lang.Get("dravolor:gui-guidebook-supporterfamiliars"), OnToggleSupporterFamiliarsMenu, ElementBounds.Fixed(220, 40, 200, 30), EnumButtonStyle.Normal, "supporterfamiliarsmenu")
                .EndIf()
                .AddDropDown(familiarCodes, familiarNames, selected, onDurationChanged, ElementBounds.Fixed(10, 90, 300, 30), font, "familiartype")
                .AddTextInput(ElementBounds.Fixed(10, 140, 300, 30), OnTextChanged, font, "familiarname")
                .AddSmallButton(Lang.Get("dravolor:gui-guidebook-renamefamiliar"), OnToggleRenameFamiliar, ElementBounds.Fixed(320, 140, 140, 30), EnumButtonStyle.Normal, "renamefamiliar")
                .AddSmallButton(Lang.Get("dravolor:gui-guidebook-clearfamiliarname"), OnToggleClearFamiliarName, ElementBounds.Fixed(470, 140, 140, 30), EnumButtonStyle.Normal, "clearfamiliarname")
                .AddIf(!SummonButton)
                .AddSmallButton(Lang.Get("dravolor:gui-guidebook-summonfamiliar"), OnToggleSummonFamiliar, ElementBounds.Fixed(10, 190, 200, 30), EnumButtonStyle.Normal, "summonfamiliar")
                .EndIf()
                .AddIf(SummonButton)
                .AddSmallButton(Lang.Get("dravolor:gui-guidebook-dismissfamiliar"), OnToggleDismissFamiliar, ElementBounds.Fixed(10, 190, 200, 30), EnumButtonStyle.Normal, "dismissfamiliar")
                .EndIf();
            // The text input is recreated on every compose. Writing FamiliarNameInput back into it
            // keeps typed text across rebuilds.
            SingleComposer.GetTextInput("familiarname")?.SetValue(FamiliarNameInput, false);
        }

        private void ComposeUnderstandings(CairoFont font)
        {
            // When the behavior is absent, understandings is null and every progress value falls
            // back to 0 through the null-conditional.
            var understandings = OwningPlayer.GetBehavior<EntityBehaviorMagicalUnderstandingsRM>();
            // The three dictionaries are cleared so that OnUnderstandingScrollbarChanged works
            // only with the bounds and original Y values from this build.
            understandingOriginalY.Clear();
            understandingIconBounds.Clear();
            understandingHoverBounds.Clear();
            ElementBounds clip = ElementBounds.Fixed(10, 40, 840, 540);
            ElementBounds scrollbarBounds = ElementBounds.Fixed(860, 40, 20, 540);
            // The clip keeps rows drawn only inside the 840 by 540 area; rows scrolled outside it
            // are cut off.
            SingleComposer.BeginClip(clip);
            double y = 0;
            foreach (EMagicalUnderstanding understanding in Enum.GetValues(typeof(EMagicalUnderstanding)))
            {
                // Clear gets no row. The scroll handler still loops over it, but it finds none of
                // its keys and skips it.
                if (understanding == EMagicalUnderstanding.Clear) continue;
                string key = understanding.ToString().ToLowerInvariant();
                float progress = understandings?.GetUnderstandingProgress(OwningPlayer, understanding) ?? 0f;
                ElementBounds icon = ElementBounds.Fixed(0, y, 32, 32);
                ElementBounds hover = ElementBounds.Fixed(0, y, 840, 32);
                understandingIconBounds["understandingicon-" + key] = icon;
                understandingHoverBounds["understandinghover-" + key] = hover;
                // Each element key gets its unscrolled Y. The bar is stored at y + 8 to match its
                // own bounds, so scrolling keeps its offset within the row.
                understandingOriginalY["understandingicon-" + key] = y;
                understandingOriginalY["understandinghover-" + key] = y;
                understandingOriginalY["understandingname-" + key] = y;
                understandingOriginalY["understandingbar-" + key] = y + 8;
                understandingOriginalY["understandingprogress-" + key] = y;
                SingleComposer
                    .AddInset(icon, 2)
                    .AddRichtext(Lang.Get("dravolor:magicalunderstanding-" + key), font, ElementBounds.Fixed(40, y, 300, 32), "understandingname-" + key)
                    .AddStatbar(ElementBounds.Fixed(350, y + 8, 380, 14), GuiStyle.XPBarColor, "understandingbar-" + key)
                    .AddRichtext(((int)progress) + " / 100", font, ElementBounds.Fixed(740, y, 100, 32), "understandingprogress-" + key)
                    .AddHoverText(Lang.Get("dravolor:magicalunderstanding-" + key + "-desc"), font, 300, hover, "understandinghover-" + key);
                // The bar's fill is set from the same progress on a 0 to 100 range. A value above
                // 100 is not clamped here.
                SingleComposer.GetStatbar("understandingbar-" + key).SetValues(progress, 0, 100);
                // Rows are 32 high with an 8-pixel gap. Row r starts at y = 40 * r, and after the
                // loop y holds the total content height.
                y += 40;
            }
            // The scrollbar is added after EndClip at X 860, so it stays visible and is not
            // clipped with the rows.
            SingleComposer.EndClip()
                .AddVerticalScrollbar(OnUnderstandingScrollbarChanged, scrollbarBounds, UNDERSTANDING_SCROLLBAR_KEY);
            // The visible height is the clip's 540 and the total is the summed row height. For
            // example, 20 rows give 800, leaving 260 pixels to scroll through.
            SingleComposer.GetScrollbar(UNDERSTANDING_SCROLLBAR_KEY).SetHeights((float)clip.fixedHeight, (float)y);
        }
    }
}
