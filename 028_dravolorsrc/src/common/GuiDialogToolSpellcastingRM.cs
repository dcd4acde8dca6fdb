/*
 * A client dialog for a player holding a spellcasting tool. It lets them choose the active spell
 * from the tool's innate transmutation slot or from up to six memorized slots, and it shows a
 * panel with the chosen spell's stats. The constructor reads the player's watched attributes,
 * builds one icon list per slot and composes two panels. The spell-info panel takes the
 * memorized-spells panel as its bounds parent, so the memorized panel must be composed first. A
 * slot click sends the choice to the server, copies it into the player's watched attributes,
 * rebuilds both panels and refreshes any loaded cast-bar HUD. On every 3D frame the info panel is
 * rebuilt, and the dialog closes if the player moves or stops holding the same tool.
 */
using Cairo;
using dravolor.src.client;
using dravolor.src.client.dialog;
using dravolor.src.common.item.tool;
using dravolor.src.system;
using dravolor.src.system.enums.spells;
using dravolor.src.system.spells;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;
using static HarmonyLib.Code;

namespace dravolor.src.common
{
    /// <summary>
    /// The dialog keeps two composers in the inherited Composers table, one under each of the keys
    /// held in GuiDialogToolStaffMemorizedSpellsTextOnly and GuiDialogToolStaffSpellInfoTextOnly.
    /// Rebuilding a panel replaces the composer stored under its key.
    /// </summary>
    public class GuiDialogToolSpellcastingRM : GuiDialogGeneric
    {
        /// <summary>
        /// GuiDialog mouse-handling override. It sits with PrefersUngrabbedMouse near the end of
        /// the class, which is set to false.
        /// </summary>
        public override bool DisableMouseGrab => true;
        /// <summary>
        /// DrawOrder and ZSize are GuiDialog overrides that decide where this dialog is layered
        /// against other open dialogs.
        /// </summary>
        public override double DrawOrder => 0.2;
        public override float ZSize => 250f;
        /// <summary>
        /// One list per memorized-slot grid. The constructor adds at most one SkillItemRM to each
        /// list, and SetupDialogMemorizedSpells hands each list to its own grid created with 1, 1
        /// as the size arguments.
        /// </summary>
        private List<SkillItemRM> skillItemsMemorizedSpellSlot1, skillItemsMemorizedSpellSlot2, skillItemsMemorizedSpellSlot3, skillItemsMemorizedSpellSlot4, skillItemsMemorizedSpellSlot5, skillItemsMemorizedSpellSlot6;
        /// <summary>
        /// Innate-slot lists. In this class only skillItemsInnateSpellSlot1 gets an icon and a grid
        /// on the panel; it holds the transmutation icon that matches the staff tier.
        /// </summary>
        private List<SkillItemRM> skillItemsInnateSpellSlot1, skillItemsInnateSpellSlot2, skillItemsInnateSpellSlot3, skillItemsInnateSpellSlot4;
        /// <summary>
        /// Watched-attribute keys for the currently selected spell. The memorized-slot handlers
        /// copy a slot's stored values into these keys. SetupDialogSpellInfo and the highlight
        /// conditions read them to decide what to draw.
        /// </summary>
        protected string CastingToolCurrentlySelectedSpellNameTextOnly { get; } = "entitybehavior-castingtool-currentlyselectedspell-name_rm";
        protected string CastingToolCurrentlySelectedSpellManaCostTextOnly { get; } = "entitybehavior-castingtool-currentlyselectedspell-manacost_rm";
        protected string CastingToolCurrentlySelectedSpellSanctumSlotTextOnly { get; } = "entitybehavior-castingtool-currentlyselectedspell-sanctumslot_rm";
        protected string CastingToolCurrentlySelectedSpellCastTimeTextOnly { get; } = "entitybehavior-castingtool-currentlyselectedspell-casttime_rm";
        protected string CastingToolCurrentlySelectedSpellDurationTextOnly { get; } = "entitybehavior-castingtool-currentlyselectedspell-duration_rm";
        protected string CastingToolCurrentlySelectedSpellDamageTextOnly { get; } = "entitybehavior-castingtool-currentlyselectedspell-damage_rm";
        protected string CastingToolCurrentlySelectedSpellStatsTextOnly { get; } = "entitybehavior-castingtool-currentlyselectedspell-stats_rm";
        protected string CastingToolCurrentlySelectedSpellEffectTextOnly { get; } = "entitybehavior-castingtool-currentlyselectedspell-effect_rm";
        protected string CastingToolCurrentlySelectedSpellRangeTextOnly { get; } = "entitybehavior-castingtool-currentlyselectedspell-range_rm";
        /// <summary>
        /// Watched-attribute keys for memorized slot 1. There are eight fields: name, mana cost,
        /// cast time, duration, damage, stats, effect and range, and the same pattern repeats for
        /// slots 2 to 6. The name key sets the slot's icon and tier frame. All eight are copied
        /// into the selected-spell keys when the slot is clicked.
        /// </summary>
        protected string MemorizedSpellFromSanctumSlot1NameTextOnly { get; } = "entitybehavior-memorizedspellfromsanctum-slot1-name_rm";
        protected string MemorizedSpellFromSanctumSlot1ManaCostTextOnly { get; } = "entitybehavior-memorizedspellfromsanctum-slot1-manacost_rm";
        protected string MemorizedSpellFromSanctumSlot1CastTimeTextOnly { get; } = "entitybehavior-memorizedspellfromsanctum-slot1-casttime_rm";
        protected string MemorizedSpellFromSanctumSlot1DurationTextOnly { get; } = "entitybehavior-memorizedspellfromsanctum-slot1-duration_rm";
        protected string MemorizedSpellFromSanctumSlot1DamageTextOnly { get; } = "entitybehavior-memorizedspellfromsanctum-slot1-damage_rm";
        protected string MemorizedSpellFromSanctumSlot1StatsTextOnly { get; } = "entitybehavior-memorizedspellfromsanctum-slot1-stats_rm";
        protected string MemorizedSpellFromSanctumSlot1EffectTextOnly { get; } = "entitybehavior-memorizedspellfromsanctum-slot1-effect_rm";
        protected string MemorizedSpellFromSanctumSlot1RangeTextOnly { get; } = "entitybehavior-memorizedspellfromsanctum-slot1-range_rm";
        /// <summary>
        /// Slot 2 keys, read by OnSlotClickSelectSpellMemorized2 and by the second grid's tier
        /// frame. Slot 2 is drawn on every staff tier.
        /// </summary>
        protected string MemorizedSpellFromSanctumSlot2NameTextOnly { get; } = "entitybehavior-memorizedspellfromsanctum-slot2-name_rm";
        protected string MemorizedSpellFromSanctumSlot2ManaCostTextOnly { get; } = "entitybehavior-memorizedspellfromsanctum-slot2-manacost_rm";
        protected string MemorizedSpellFromSanctumSlot2CastTimeTextOnly { get; } = "entitybehavior-memorizedspellfromsanctum-slot2-casttime_rm";
        protected string MemorizedSpellFromSanctumSlot2DurationTextOnly { get; } = "entitybehavior-memorizedspellfromsanctum-slot2-duration_rm";
        protected string MemorizedSpellFromSanctumSlot2DamageTextOnly { get; } = "entitybehavior-memorizedspellfromsanctum-slot2-damage_rm";
        protected string MemorizedSpellFromSanctumSlot2StatsTextOnly { get; } = "entitybehavior-memorizedspellfromsanctum-slot2-stats_rm";
        protected string MemorizedSpellFromSanctumSlot2EffectTextOnly { get; } = "entitybehavior-memorizedspellfromsanctum-slot2-effect_rm";
        protected string MemorizedSpellFromSanctumSlot2RangeTextOnly { get; } = "entitybehavior-memorizedspellfromsanctum-slot2-range_rm";
        /// <summary>
        /// Slot 3 keys. Slot 3 is drawn only for paths containing '-magician-' or '-archmage-', but
        /// its name is still looked up on every rebuild.
        /// </summary>
        protected string MemorizedSpellFromSanctumSlot3NameTextOnly { get; } = "entitybehavior-memorizedspellfromsanctum-slot3-name_rm";
        protected string MemorizedSpellFromSanctumSlot3ManaCostTextOnly { get; } = "entitybehavior-memorizedspellfromsanctum-slot3-manacost_rm";
        protected string MemorizedSpellFromSanctumSlot3CastTimeTextOnly { get; } = "entitybehavior-memorizedspellfromsanctum-slot3-casttime_rm";
        protected string MemorizedSpellFromSanctumSlot3DurationTextOnly { get; } = "entitybehavior-memorizedspellfromsanctum-slot3-duration_rm";
        protected string MemorizedSpellFromSanctumSlot3DamageTextOnly { get; } = "entitybehavior-memorizedspellfromsanctum-slot3-damage_rm";
        protected string MemorizedSpellFromSanctumSlot3StatsTextOnly { get; } = "entitybehavior-memorizedspellfromsanctum-slot3-stats_rm";
        protected string MemorizedSpellFromSanctumSlot3EffectTextOnly { get; } = "entitybehavior-memorizedspellfromsanctum-slot3-effect_rm";
        protected string MemorizedSpellFromSanctumSlot3RangeTextOnly { get; } = "entitybehavior-memorizedspellfromsanctum-slot3-range_rm";
        /// <summary>
        /// Slot 4 keys, shown on the same two tiers as slot 3.
        /// </summary>
        protected string MemorizedSpellFromSanctumSlot4NameTextOnly { get; } = "entitybehavior-memorizedspellfromsanctum-slot4-name_rm";
        protected string MemorizedSpellFromSanctumSlot4ManaCostTextOnly { get; } = "entitybehavior-memorizedspellfromsanctum-slot4-manacost_rm";
        protected string MemorizedSpellFromSanctumSlot4CastTimeTextOnly { get; } = "entitybehavior-memorizedspellfromsanctum-slot4-casttime_rm";
        protected string MemorizedSpellFromSanctumSlot4DurationTextOnly { get; } = "entitybehavior-memorizedspellfromsanctum-slot4-duration_rm";
        protected string MemorizedSpellFromSanctumSlot4DamageTextOnly { get; } = "entitybehavior-memorizedspellfromsanctum-slot4-damage_rm";
        protected string MemorizedSpellFromSanctumSlot4StatsTextOnly { get; } = "entitybehavior-memorizedspellfromsanctum-slot4-stats_rm";
        protected string MemorizedSpellFromSanctumSlot4EffectTextOnly { get; } = "entitybehavior-memorizedspellfromsanctum-slot4-effect_rm";
        protected string MemorizedSpellFromSanctumSlot4RangeTextOnly { get; } = "entitybehavior-memorizedspellfromsanctum-slot4-range_rm";
        /// <summary>
        /// Slot 5 keys, drawn only for '-archmage-' paths.
        /// </summary>
        protected string MemorizedSpellFromSanctumSlot5NameTextOnly { get; } = "entitybehavior-memorizedspellfromsanctum-slot5-name_rm";
        protected string MemorizedSpellFromSanctumSlot5ManaCostTextOnly { get; } = "entitybehavior-memorizedspellfromsanctum-slot5-manacost_rm";
        protected string MemorizedSpellFromSanctumSlot5CastTimeTextOnly { get; } = "entitybehavior-memorizedspellfromsanctum-slot5-casttime_rm";
        protected string MemorizedSpellFromSanctumSlot5DurationTextOnly { get; } = "entitybehavior-memorizedspellfromsanctum-slot5-duration_rm";
        protected string MemorizedSpellFromSanctumSlot5DamageTextOnly { get; } = "entitybehavior-memorizedspellfromsanctum-slot5-damage_rm";
        protected string MemorizedSpellFromSanctumSlot5StatsTextOnly { get; } = "entitybehavior-memorizedspellfromsanctum-slot5-stats_rm";
        protected string MemorizedSpellFromSanctumSlot5EffectTextOnly { get; } = "entitybehavior-memorizedspellfromsanctum-slot5-effect_rm";
        protected string MemorizedSpellFromSanctumSlot5RangeTextOnly { get; } = "entitybehavior-memorizedspellfromsanctum-slot5-range_rm";
        /// <summary>
        /// Slot 6 keys, also only drawn for '-archmage-' paths. Its frame is the last one in the
        /// row and ends at x 520 inside the 544-wide area.
        /// </summary>
        protected string MemorizedSpellFromSanctumSlot6NameTextOnly { get; } = "entitybehavior-memorizedspellfromsanctum-slot6-name_rm";
        protected string MemorizedSpellFromSanctumSlot6ManaCostTextOnly { get; } = "entitybehavior-memorizedspellfromsanctum-slot6-manacost_rm";
        protected string MemorizedSpellFromSanctumSlot6CastTimeTextOnly { get; } = "entitybehavior-memorizedspellfromsanctum-slot6-casttime_rm";
        protected string MemorizedSpellFromSanctumSlot6DurationTextOnly { get; } = "entitybehavior-memorizedspellfromsanctum-slot6-duration_rm";
        protected string MemorizedSpellFromSanctumSlot6DamageTextOnly { get; } = "entitybehavior-memorizedspellfromsanctum-slot6-damage_rm";
        protected string MemorizedSpellFromSanctumSlot6StatsTextOnly { get; } = "entitybehavior-memorizedspellfromsanctum-slot6-stats_rm";
        protected string MemorizedSpellFromSanctumSlot6EffectTextOnly { get; } = "entitybehavior-memorizedspellfromsanctum-slot6-effect_rm";
        protected string MemorizedSpellFromSanctumSlot6RangeTextOnly { get; } = "entitybehavior-memorizedspellfromsanctum-slot6-range_rm";
        /// <summary>
        /// Composer keys for the two panels. SetupDialogSpellInfo looks up the memorized-spells
        /// composer by its key to parent its own bounds to it.
        /// </summary>
        protected string GuiDialogToolStaffMemorizedSpellsTextOnly { get; } = "gui-dialog-toolstaff-memorizedspells_rm";
        protected string GuiDialogToolStaffSpellInfoTextOnly { get; } = "gui-dialog-toolstaff-spellinfo_rm";
        protected string GuiDialogToolSpellbookSpellbookTextOnly { get; } = "gui-dialog-guidebook_rm";
        /// <summary>
        /// Key of the bool attribute that controls icon creation. The constructor spawns spell
        /// icons only when this attribute exists and is true.
        /// </summary>
        protected string IsMagicUnlockedTextOnly { get; } = "entitybehavior-player-ismagicunlocked_rm";
        /// <summary>
        /// Compared with the string stored under the characterClass attribute. A match selects the
        /// larger cast-time modifiers in the constructor.
        /// </summary>
        private string RustMageClassName = "rustmage";
        private string WACharacterClassStringName = "characterClass";
        /// <summary>
        /// Holds capi.ElapsedMilliseconds from the most recent panel build. The constructor and
        /// both setup methods update it.
        /// </summary>
        private long lastRedrawMs = 0;

        public InventoryBase Inventory { get; set; }
        /// <summary>
        /// The player whose watched attributes supply every name and value shown, and whose
        /// attributes the slot handlers write to.
        /// </summary>
        public EntityPlayer OwningPlayer { get; set; }
        /// <summary>
        /// Set once in the constructor from the selected-spell name attribute. The click handlers
        /// do not update it.
        /// </summary>
        private string CurrentlySelectedSpellSlot { get; set; }
        /// <summary>
        /// The tool item the dialog was opened for. Its Code.Path decides the tier in every tier
        /// check. OnBeforeRenderFrame3D closes the dialog when the held item's path no longer
        /// equals this one.
        /// </summary>
        private Item Staff { get; set; }
        /// <summary>
        /// Starts at 0. Each memorized handler sets it to its own slot number, 1 to 6. The innate
        /// handler leaves it unchanged.
        /// </summary>
        public int HighlightedSpellImage { get; set; }
        /// <summary>
        /// Cast-time modifier chosen in the constructor from the staff tier and the character
        /// class. It stays 0 when the path has no tier marker.
        /// </summary>
        public float StaffSpellModifierCasttime { get; set; }

        /// <summary>
        /// One instance per dialog. It supplies the modified mana cost, cast time, duration, damage
        /// and stat values shown on the info panel.
        /// </summary>
        public SpellcastingModifierSystemRM SpellcastingModifiersRM;

        /// <summary>
        /// Captures the player and the tool, works out the cast-time modifier, fills the icon lists
        /// and composes both panels. The lists are created and filled before RunAllSetupDialogs
        /// because the grids are built from them during composition.
        /// </summary>
        public GuiDialogToolSpellcastingRM(string DialogTitle, EntityPlayer playerIn, Item itemIn, ICoreClientAPI capi)
            : base(DialogTitle, capi)
        {
            OwningPlayer = playerIn;
            Staff = itemIn;
            // Seeds CurrentlySelectedSpellSlot with the selected spell's name as stored when the
            // dialog is created.
            CurrentlySelectedSpellSlot = OwningPlayer.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly);
            // No memorized slot counts as highlighted until one is clicked.
            HighlightedSpellImage = 0;
            SpellcastingModifiersRM = new SpellcastingModifierSystemRM();
            // Default for paths with no tier marker. The tier checks below may overwrite it.
            StaffSpellModifierCasttime = 0f;
            // Three-way choice on class: rustmage, any other class, or no class attribute. In each
            // branch the three tier checks are separate ifs, so if a path held several markers the
            // last matching check would win. For example, an archmage staff gets 0.50 for a
            // rustmage and 0.45 otherwise.
            if (OwningPlayer.WatchedAttributes.HasAttribute(WACharacterClassStringName))
            {
                if (OwningPlayer.WatchedAttributes.GetString(WACharacterClassStringName).Equals(RustMageClassName))
                {
                    // These checks use '-apprentice', '-magician' and '-archmage' without a
                    // trailing hyphen. The icon and panel checks elsewhere use the hyphen-ended
                    // forms.
                    if (itemIn.Code.Path.Contains("-apprentice"))
                    {
                        StaffSpellModifierCasttime = 0.05f;
                    }
                    if (itemIn.Code.Path.Contains("-magician"))
                    {
                        StaffSpellModifierCasttime = 0.25f;
                    }
                    if (itemIn.Code.Path.Contains("-archmage"))
                    {
                        StaffSpellModifierCasttime = 0.50f;
                    }
                }
                else
                {
                    // Any class other than rustmage uses 0, 0.20 and 0.45 for apprentice, magician
                    // and archmage.
                    if (itemIn.Code.Path.Contains("-apprentice"))
                    {
                        StaffSpellModifierCasttime = 0.00f;
                    }
                    if (itemIn.Code.Path.Contains("-magician"))
                    {
                        StaffSpellModifierCasttime = 0.20f;
                    }
                    if (itemIn.Code.Path.Contains("-archmage"))
                    {
                        StaffSpellModifierCasttime = 0.45f;
                    }
                }
            }
            else
            {
                // With no class attribute at all, the table matches the non-rustmage one: 0, 0.20
                // and 0.45.
                if (itemIn.Code.Path.Contains("-apprentice"))
                {
                    StaffSpellModifierCasttime = 0f;
                }
                if (itemIn.Code.Path.Contains("-magician"))
                {
                    StaffSpellModifierCasttime = 0.20f;
                }
                if (itemIn.Code.Path.Contains("-archmage"))
                {
                    StaffSpellModifierCasttime = 0.45f;
                }
            }
            // All ten lists are created even when magic is locked, so every grid added later
            // receives a list, possibly an empty one.
            skillItemsMemorizedSpellSlot1 = new List<SkillItemRM>();
            skillItemsMemorizedSpellSlot2 = new List<SkillItemRM>();
            skillItemsMemorizedSpellSlot3 = new List<SkillItemRM>();
            skillItemsMemorizedSpellSlot4 = new List<SkillItemRM>();
            skillItemsMemorizedSpellSlot5 = new List<SkillItemRM>();
            skillItemsMemorizedSpellSlot6 = new List<SkillItemRM>();
            skillItemsInnateSpellSlot1 = new List<SkillItemRM>();
            skillItemsInnateSpellSlot2 = new List<SkillItemRM>();
            skillItemsInnateSpellSlot3 = new List<SkillItemRM>();
            skillItemsInnateSpellSlot4 = new List<SkillItemRM>();
            // HasAttribute combined with GetBool defaulting to false means a missing or false
            // attribute leaves every list empty. The panels are still composed and show frames
            // without icons.
            if (OwningPlayer.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) && OwningPlayer.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly, false))
            {
                // An else-if chain on the hyphen-ended tier markers picks transmutation1, 2 or 3
                // for the innate slot. A path with none of the three markers gets no innate icon.
                if (Staff.Code.Path.Contains("-apprentice-"))
                {
                    SpawnSpellIconsSelect(ESpellNames.transmutation1.ToString(), skillItemsInnateSpellSlot1);
                }
                else if (Staff.Code.Path.Contains("-magician-"))
                {
                    SpawnSpellIconsSelect(ESpellNames.transmutation2.ToString(), skillItemsInnateSpellSlot1);
                }
                else if (Staff.Code.Path.Contains("-archmage-"))
                {
                    SpawnSpellIconsSelect(ESpellNames.transmutation3.ToString(), skillItemsInnateSpellSlot1);
                }
                // Each memorized slot gets an icon built from the name stored in its watched
                // attribute. All six slots are filled whatever the staff tier;
                // SetupDialogMemorizedSpells later decides which grids appear.
                SpawnSpellIconsSelect(OwningPlayer.WatchedAttributes.GetString(MemorizedSpellFromSanctumSlot1NameTextOnly), skillItemsMemorizedSpellSlot1);
                SpawnSpellIconsSelect(OwningPlayer.WatchedAttributes.GetString(MemorizedSpellFromSanctumSlot2NameTextOnly), skillItemsMemorizedSpellSlot2);
                SpawnSpellIconsSelect(OwningPlayer.WatchedAttributes.GetString(MemorizedSpellFromSanctumSlot3NameTextOnly), skillItemsMemorizedSpellSlot3);
                SpawnSpellIconsSelect(OwningPlayer.WatchedAttributes.GetString(MemorizedSpellFromSanctumSlot4NameTextOnly), skillItemsMemorizedSpellSlot4);
                SpawnSpellIconsSelect(OwningPlayer.WatchedAttributes.GetString(MemorizedSpellFromSanctumSlot5NameTextOnly), skillItemsMemorizedSpellSlot5);
                SpawnSpellIconsSelect(OwningPlayer.WatchedAttributes.GetString(MemorizedSpellFromSanctumSlot6NameTextOnly), skillItemsMemorizedSpellSlot6);
            }
            // Compose both panels now so the dialog is built before it opens. OnGuiOpened composes
            // them again.
            RunAllSetupDialogs();
            lastRedrawMs = capi.ElapsedMilliseconds;
        }

        /// <summary>
        /// Called by the inherited class GuiDialog on Mouse Click Events to determine if this dialog should capture the click event
        /// (shouldnt allow click to 'fall though' to the rendering engine and do stuff to the game world, but instead handle the
        /// input internally here).
        /// </summary>
        public override bool CaptureAllInputs()
        {
            // A closed dialog never captures input. Once open, the method returns true whatever
            // the lookup below finds.
            if (!IsOpened()) return false;

            GuiComposer guiComposer = Composers["guidialog-namechange-main_rm"];

            return true;
        }
        /// <summary>
        /// Run all the setups... yeah.
        /// </summary>
        private void RunAllSetupDialogs()
        {
            // The order matters. SetupDialogSpellInfo parents its bounds to the memorized-spells
            // composer, so that composer is rebuilt first and the info panel attaches to the new
            // one.
            SetupDialogMemorizedSpells();
            SetupDialogSpellInfo();
        }
        /// <summary>
        /// Sets up the dialog that shows the innate spell and the memorized spells of the held casting tool.
        /// </summary>
        private void SetupDialogMemorizedSpells()
        {
            // Grid-size arithmetic based on the slot-3 list: at least one item, at most four per
            // row, rows rounded up. One icon gives 1 per row and 1 row. Six would give 4 per row
            // and ceil(6 / 4.0) = 2 rows.
            int gridItemCount = Math.Max(1, skillItemsMemorizedSpellSlot3.Count);
            int gridPerRowCount = Math.Min(gridItemCount, 4);
            int gridRowCount = (int)Math.Ceiling(gridItemCount / (float)gridPerRowCount);
            // pad is one unscaled slot plus its padding. gridWidth is never below 300, and with
            // four per row it is at least four pads.
            double pad = GuiElementPassiveItemSlot.unscaledSlotSize + GuiElementItemSlotGridBase.unscaledSlotPadding;
            double gridWidth = Math.Max(300, gridPerRowCount * pad);
            // Fixed layout in unscaled pixels inside a 544 x 96 area. The background image sits 30
            // pixels lower, at y 30.
            ElementBounds spellicongridsBounds = ElementBounds.Fixed(0, 0, 544, 96);
            // Each icon-grid bounds is inset 10 pixels right and down from its 68 x 68 frame. The
            // innate frame is at (14, 44) and its grid at (24, 54); slot 1's frame is at (112, 44)
            // and its grid at (122, 54).
            ElementBounds spellicongridsBoundsInnate = ElementBounds.Fixed(0, 30, 544, 96);
            // spellHighlightedInnate also positions the innate highlight, drawn when the selected
            // name is transmutation1, 2 or 3. spellSlot1Highlight at (82, 44) is where a highlight
            // is drawn when the selected name is lifetap.
            ElementBounds spellHighlightedInnate = ElementBounds.Fixed(14, 44, 68, 68);
            ElementBounds spellSlot1Highlight = ElementBounds.Fixed(82, 44, 68, 68);
            ElementBounds spellSlot3Highlight = ElementBounds.Fixed(14, 112, 68, 68);
            ElementBounds spellSlot5Highlight = ElementBounds.Fixed(82, 112, 68, 68);
            ElementBounds spellHighlightedInnateSmall = ElementBounds.Fixed(24, 54, 64, 64);
            ElementBounds spellSlot1HighlightSmall = ElementBounds.Fixed(92, 54, 64, 64);
            ElementBounds spellSlot3HighlightSmall = ElementBounds.Fixed(24, 122, 64, 64);
            ElementBounds spellSlot5HighlightSmall = ElementBounds.Fixed(92, 122, 64, 64);
            // The six memorized frames share one row at y 44 and step 68 pixels: x = 112, 180,
            // 248, 316, 384, 452. Slot n therefore starts at 112 + 68 * (n - 1), and slot 6 ends
            // at 520.
            ElementBounds spellSlot1 = ElementBounds.Fixed(112, 44, 68, 68);
            ElementBounds spellSlot2 = ElementBounds.Fixed(180, 44, 68, 68);
            ElementBounds spellSlot3 = ElementBounds.Fixed(248, 44, 68, 68);
            ElementBounds spellSlot4 = ElementBounds.Fixed(316, 44, 68, 68);
            ElementBounds spellSlot5 = ElementBounds.Fixed(384, 44, 68, 68);
            ElementBounds spellSlot6 = ElementBounds.Fixed(452, 44, 68, 68);
            // Icon-grid bounds for the six frames, each offset by (+10, +10) from its frame.
            ElementBounds spellSlot1Small = ElementBounds.Fixed(122, 54, 68, 68);
            ElementBounds spellSlot2Small = ElementBounds.Fixed(190, 54, 68, 68);
            ElementBounds spellSlot3Small = ElementBounds.Fixed(258, 54, 68, 68);
            ElementBounds spellSlot4Small = ElementBounds.Fixed(326, 54, 68, 68);
            ElementBounds spellSlot5Small = ElementBounds.Fixed(394, 54, 68, 68);
            ElementBounds spellSlot6Small = ElementBounds.Fixed(462, 54, 68, 68);
            ElementBounds spellSlot3Small2 = ElementBounds.Fixed(288, 112, 68, 68);
            ElementBounds spellSlot4Small2 = ElementBounds.Fixed(372, 112, 68, 68);
            ElementBounds spellSlot5Small2 = ElementBounds.Fixed(456, 112, 68, 68);
            // Centered on screen and moved 80 pixels down. SetupDialogSpellInfo gives its own
            // panel an offset of -205.
            ElementBounds dlgBounds = ElementStdBounds.AutosizedMainDialog
                .WithAlignment(EnumDialogArea.CenterMiddle)
                .WithFixedAlignmentOffset(0, 80);
            // The area shared by the shaded background and every child element. It fits its size
            // to its children and has no padding.
            ElementBounds clippingBounds = ElementBounds.Fill.WithFixedPadding(0);
            clippingBounds.BothSizing = ElementSizing.FitToChildren;
            // spellicongridsBounds is registered as the clipping area's child, so it drives the
            // FitToChildren sizing. Tier frames load 'dialogs/slotcolortier' + the spell's Tier +
            // '.png', so a Tier that prints as 2 loads dialogs/slotcolortier2.png.
            clippingBounds.WithChildren(spellicongridsBounds);
            // Elements draw in the order added, all with Operator.Over: background, innate grid
            // and frame, memorized grids with tier frames, then highlights on top. Slots 1 and 2
            // always appear. A '-magician-' path adds slots 3 and 4, and an '-archmage-' path adds
            // slots 3 to 6. A slot is highlighted when the selected name is not 'nospell' and
            // equals its stored name, so two slots holding the same spell are both highlighted.
            // Arguments inside AddIf blocks are still evaluated, so all six stored names are
            // looked up in FullSpellDictionary on every rebuild.
            Composers[GuiDialogToolStaffMemorizedSpellsTextOnly] =
                capi.Gui.CreateCompo(GuiDialogToolStaffMemorizedSpellsTextOnly, dlgBounds)
                .AddShadedDialogBG(clippingBounds, true, 5.0, 0.75f)
                .AddDialogTitleBar(Lang.Get("dravolor:gui-memorizedspells"), OnTitleBarClose)
                .BeginChildElements(clippingBounds)
                .AddStaticImage(new AssetLocation("dravolor", "dialogs/toolspell/toolselectedspells.png"), spellicongridsBoundsInnate, Operator.Over)
                .AddSkillItemRMGrid(skillItemsInnateSpellSlot1, 1, 1, OnInnateSlot1SelectSpellClick, spellHighlightedInnateSmall, 36, 32, 0, "skillitem-innatespellslot1")
                .AddStaticImage(new AssetLocation("dravolor", "dialogs/slotcolortierinnate.png"), spellHighlightedInnate, Operator.Over)
                .AddIf(OwningPlayer.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly).Equals(ESpellNames.transmutation1.ToString()) || OwningPlayer.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly).Equals(ESpellNames.transmutation2.ToString()) || OwningPlayer.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly).Equals(ESpellNames.transmutation3.ToString()))
                .AddStaticImage(new AssetLocation("dravolor", "dialogs/highlightedslot.png"), spellHighlightedInnate, Operator.Over)
                .EndIf()
                .AddIf(OwningPlayer.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly).Equals(ESpellNames.lifetap.ToString()))
                .AddStaticImage(new AssetLocation("dravolor", "dialogs/highlightedslot.png"), spellSlot1Highlight, Operator.Over)
                .EndIf()
                .AddSkillItemRMGrid(skillItemsMemorizedSpellSlot1, 1, 1, OnSlotClickSelectSpellMemorized1, spellSlot1Small, 36, 32, 0, "skillitem-memorizedspellslots1")
                .AddStaticImage(new AssetLocation("dravolor", "dialogs/slotcolortier" + DravoLor.FullSpellDictionary[OwningPlayer.WatchedAttributes.GetString(MemorizedSpellFromSanctumSlot1NameTextOnly)].Tier + ".png"), spellSlot1, Operator.Over)
                .AddSkillItemRMGrid(skillItemsMemorizedSpellSlot2, 1, 1, OnSlotClickSelectSpellMemorized2, spellSlot2Small, 36, 32, 0, "skillitem-memorizedspellslots2")
                .AddStaticImage(new AssetLocation("dravolor", "dialogs/slotcolortier" + DravoLor.FullSpellDictionary[OwningPlayer.WatchedAttributes.GetString(MemorizedSpellFromSanctumSlot2NameTextOnly)].Tier + ".png"), spellSlot2, Operator.Over)
                .AddIf(Staff.Code.Path.Contains("-magician-"))
                .AddSkillItemRMGrid(skillItemsMemorizedSpellSlot3, 1, 1, OnSlotClickSelectSpellMemorized3, spellSlot3Small, 36, 32, 0, "skillitem-memorizedspellslots3")
                .AddStaticImage(new AssetLocation("dravolor", "dialogs/slotcolortier" + DravoLor.FullSpellDictionary[OwningPlayer.WatchedAttributes.GetString(MemorizedSpellFromSanctumSlot3NameTextOnly)].Tier + ".png"), spellSlot3, Operator.Over)
                .AddSkillItemRMGrid(skillItemsMemorizedSpellSlot4, 1, 1, OnSlotClickSelectSpellMemorized4, spellSlot4Small, 36, 32, 0, "skillitem-memorizedspellslots4")
                .AddStaticImage(new AssetLocation("dravolor", "dialogs/slotcolortier" + DravoLor.FullSpellDictionary[OwningPlayer.WatchedAttributes.GetString(MemorizedSpellFromSanctumSlot4NameTextOnly)].Tier + ".png"), spellSlot4, Operator.Over)
                .EndIf()
                .AddIf(Staff.Code.Path.Contains("-archmage-"))
                .AddSkillItemRMGrid(skillItemsMemorizedSpellSlot3, 1, 1, OnSlotClickSelectSpellMemorized3, spellSlot3Small, 36, 32, 0, "skillitem-memorizedspellslots3")
                .AddStaticImage(new AssetLocation("dravolor", "dialogs/slotcolortier" + DravoLor.FullSpellDictionary[OwningPlayer.WatchedAttributes.GetString(MemorizedSpellFromSanctumSlot3NameTextOnly)].Tier + ".png"), spellSlot3, Operator.Over)
                .AddSkillItemRMGrid(skillItemsMemorizedSpellSlot4, 1, 1, OnSlotClickSelectSpellMemorized4, spellSlot4Small, 36, 32, 0, "skillitem-memorizedspellslots4")
                .AddStaticImage(new AssetLocation("dravolor", "dialogs/slotcolortier" + DravoLor.FullSpellDictionary[OwningPlayer.WatchedAttributes.GetString(MemorizedSpellFromSanctumSlot4NameTextOnly)].Tier + ".png"), spellSlot4, Operator.Over)
                .AddSkillItemRMGrid(skillItemsMemorizedSpellSlot5, 1, 1, OnSlotClickSelectSpellMemorized5, spellSlot5Small, 36, 32, 0, "skillitem-memorizedspellslots5")
                .AddStaticImage(new AssetLocation("dravolor", "dialogs/slotcolortier" + DravoLor.FullSpellDictionary[OwningPlayer.WatchedAttributes.GetString(MemorizedSpellFromSanctumSlot5NameTextOnly)].Tier + ".png"), spellSlot5, Operator.Over)
                .AddSkillItemRMGrid(skillItemsMemorizedSpellSlot6, 1, 1, OnSlotClickSelectSpellMemorized6, spellSlot6Small, 36, 32, 0, "skillitem-memorizedspellslots6")
                .AddStaticImage(new AssetLocation("dravolor", "dialogs/slotcolortier" + DravoLor.FullSpellDictionary[OwningPlayer.WatchedAttributes.GetString(MemorizedSpellFromSanctumSlot6NameTextOnly)].Tier + ".png"), spellSlot6, Operator.Over)
                .EndIf()
                .AddIf(!OwningPlayer.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly).Equals("nospell") && OwningPlayer.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly).Equals(OwningPlayer.WatchedAttributes.GetString(MemorizedSpellFromSanctumSlot1NameTextOnly)))
                .AddStaticImage(new AssetLocation("dravolor", "dialogs/highlightedslot.png"), spellSlot1, Operator.Over)
                .EndIf()
                .AddIf(!OwningPlayer.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly).Equals("nospell") && OwningPlayer.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly).Equals(OwningPlayer.WatchedAttributes.GetString(MemorizedSpellFromSanctumSlot2NameTextOnly)))
                .AddStaticImage(new AssetLocation("dravolor", "dialogs/highlightedslot.png"), spellSlot2, Operator.Over)
                .EndIf()
                .AddIf(!OwningPlayer.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly).Equals("nospell") && OwningPlayer.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly).Equals(OwningPlayer.WatchedAttributes.GetString(MemorizedSpellFromSanctumSlot3NameTextOnly)))
                .AddStaticImage(new AssetLocation("dravolor", "dialogs/highlightedslot.png"), spellSlot3, Operator.Over)
                .EndIf()
                .AddIf(!OwningPlayer.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly).Equals("nospell") && OwningPlayer.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly).Equals(OwningPlayer.WatchedAttributes.GetString(MemorizedSpellFromSanctumSlot4NameTextOnly)))
                .AddStaticImage(new AssetLocation("dravolor", "dialogs/highlightedslot.png"), spellSlot4, Operator.Over)
                .EndIf()
                .AddIf(!OwningPlayer.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly).Equals("nospell") && OwningPlayer.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly).Equals(OwningPlayer.WatchedAttributes.GetString(MemorizedSpellFromSanctumSlot5NameTextOnly)))
                .AddStaticImage(new AssetLocation("dravolor", "dialogs/highlightedslot.png"), spellSlot5, Operator.Over)
                .EndIf()
                .AddIf(!OwningPlayer.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly).Equals("nospell") && OwningPlayer.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly).Equals(OwningPlayer.WatchedAttributes.GetString(MemorizedSpellFromSanctumSlot6NameTextOnly)))
                .AddStaticImage(new AssetLocation("dravolor", "dialogs/highlightedslot.png"), spellSlot6, Operator.Over)
                .EndIf()
                .EndChildElements()
                .Compose()
                ;
            lastRedrawMs = capi.ElapsedMilliseconds;
        }

        /// <summary>
        /// Builds the stats panel for the spell described by the selected-spell attributes. It runs
        /// after the memorized panel inside RunAllSetupDialogs, and also on every 3D frame from
        /// OnBeforeRenderFrame3D. The shown values therefore follow the watched attributes and
        /// modifier results without any separate refresh. It must not run before the memorized
        /// composer exists, because it parents its bounds to that composer.
        /// </summary>
        private void SetupDialogSpellInfo()
        {
            // Panel layout in unscaled pixels, 544 x 216. The text rows are mana cost at (154,
            // 120), cast time at (154, 136), a damage or stat line at (300, 120) and a duration,
            // stability or range line at (300, 136).
            ElementBounds spellinfoList = ElementBounds.Fixed(0, 0, 544, 216);
            ElementBounds spellinfoClipping = ElementBounds.Fill.WithFixedPadding(0);
            spellinfoClipping.BothSizing = ElementSizing.FitToChildren;
            spellinfoClipping.WithChildren(spellinfoList);
            // Centered and moved 205 pixels up. The bounds are later given the memorized panel's
            // bounds as parent.
            ElementBounds dlgBounds = ElementStdBounds.AutosizedMainDialog
                .WithAlignment(EnumDialogArea.CenterMiddle)
                .WithFixedAlignmentOffset(0, -205);
            ElementBounds spellinfoContent = ElementBounds.Fixed(0, 0, 544, 216);
            // The spell icon box is 64 x 64 at (62, 24). The name, essence, school and description
            // texts start at x 145 to its right, with essence and school above the name at y 8.
            ElementBounds spellinfoName = ElementBounds.Fixed(62, 24, 64, 64);
            ElementBounds spellinfoInfoSpellName = ElementBounds.Fixed(145, 24, 300, 48);
            ElementBounds spellinfoInfoSpellNameEssenceType = ElementBounds.Fixed(145, 8, 150, 48);
            ElementBounds spellinfoInfoSpellNameSchoolType = ElementBounds.Fixed(384, 8, 150, 48);
            ElementBounds spellinfoSpellDescription = ElementBounds.Fixed(145, 64, 320, 48);
            ElementBounds spellinfoTextArea = ElementBounds.Fixed(55, 17, 434, 97);
            // Mana cost row. If the mana cost attribute (1 when absent) is above 0 and the name
            // lacks 'lifetap', the modified mana cost is shown. If the cost is exactly 0 and the
            // name contains 'lifetap', a health cost taken from the selected damage attribute is
            // shown in the same spot.
            ElementBounds spellinfoManaCost = ElementBounds.Fixed(154, 120, 300, 48);
            // Cast time row. It shows the modified cast time when the cast-time attribute (1 when
            // absent) is above 0 and the name lacks 'lifetap'.
            ElementBounds spellinfoCastTime = ElementBounds.Fixed(154, 136, 300, 48);
            // Damage row. It shows the modified damage when damage is above 0 and the name lacks
            // 'lifeta', which is 'lifetap' with its last character removed. Lifetap names use this
            // spot for the max-mana line, stats × 100 truncated, so stats 0.5 shows 50. Stat lines
            // added after the chain share this spot too.
            ElementBounds spellinfoDamage = ElementBounds.Fixed(300, 120, 200, 48);
            // Shared by the duration line (when duration is above 0), lifetap's fixed stability
            // cost of 20, and range. Range shows for any selected spell other than nospell whose
            // range is above or below GlobalConstants.DefaultPickingRange, that is, not equal to
            // it. A missing range reads as 0 and is compared the same way.
            ElementBounds spellinfoStats = ElementBounds.Fixed(300, 136, 200, 48);
            ElementBounds spellinfoIconBack = ElementBounds.Fixed(73, 115, 42, 42);
            ItemSlot rightHandSlot = OwningPlayer.RightHandItemSlot;
            // Every FullSpellDictionary lookup below uses the selected name as the key. A name
            // that is not a key is therefore replaced with 'nospell' in the watched attributes
            // first. From then on the panel renders nospell, which has to be a dictionary key
            // itself.
            if (!DravoLor.FullSpellDictionary.ContainsKey(OwningPlayer.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly)))
            {
                OwningPlayer.WatchedAttributes.SetString(CastingToolCurrentlySelectedSpellNameTextOnly, ESpellNames.nospell.ToString());
            }
            ElementBounds spellinfoIcon = ElementBounds.Fixed(14, 44, 48, 48);
            // Two tier images form the base: 'dialogs/selectedspellinfotier' + Tier and a matching
            // overlay. Name, essence, school and description come from one of four blocks: three
            // for transmutation names, chosen by staff tier, and one for all other names.
            // Transmutation keys append the name directly after a prefix. For example,
            // transmutation3 on an '-archmage-' staff reads
            // 'dravolor:item-grimoire-supremetransmutation3', and '-magician-' uses 'greater'
            // instead. Other spells use 'dravolor:item-grimoire-' + name, with the dictionary's
            // Description as the description key. Essence and school keys are 'dravolor:gui-' plus
            // the lowercased enum name.
            Composers[GuiDialogToolStaffSpellInfoTextOnly] =
                capi.Gui.CreateCompo(GuiDialogToolStaffSpellInfoTextOnly, dlgBounds)
            .AddShadedDialogBG(spellinfoClipping, true, 5.0, 0.75f)
            .BeginChildElements(spellinfoClipping)
            .AddStaticImage(new AssetLocation("dravolor", "dialogs/selectedspellinfotier" + DravoLor.FullSpellDictionary[OwningPlayer.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly)].Tier + ".png"), spellinfoContent, Operator.Over)//rootimage
            .AddStaticImage(new AssetLocation("dravolor", "dialogs/selectedspellinfooverlaytier" + DravoLor.FullSpellDictionary[OwningPlayer.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly)].Tier + ".png"), spellinfoContent, Operator.Over)//rootimage
            //transmutation
            .AddIf(OwningPlayer.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly).Contains("transmutation") && Staff.Code.Path.Contains("-archmage-"))
             .AddImage(spellinfoName, new AssetLocation("dravolor", "items/spells/" + OwningPlayer.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly) + ".png"))//spellicon
             .AddStaticText(Lang.Get("dravolor:item-grimoire-supreme" + OwningPlayer.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly)), CairoFont.WhiteSmallishText().WithFontSize(18).WithWeight(Cairo.FontWeight.Bold).WithColor(ColorUtil.BlackArgbDouble), spellinfoInfoSpellName, null)
             .AddStaticText(Lang.Get("dravolor:gui-" + DravoLor.FullSpellDictionary[OwningPlayer.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly)].EssenceType.ToString().ToLower()), CairoFont.WhiteSmallishText().WithFontSize(14).WithWeight(Cairo.FontWeight.Bold).WithColor(ColorUtil.BlackArgbDouble), spellinfoInfoSpellNameEssenceType, null)
             .AddStaticText(Lang.Get("dravolor:gui-" + DravoLor.FullSpellDictionary[OwningPlayer.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly)].School.ToString().ToLower()), CairoFont.WhiteSmallishText().WithFontSize(14).WithWeight(Cairo.FontWeight.Bold).WithColor(ColorUtil.BlackArgbDouble), spellinfoInfoSpellNameSchoolType, null)
             .AddStaticText(Lang.Get("dravolor:spell-description-supreme" + OwningPlayer.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly)), CairoFont.WhiteDetailText().WithWeight(Cairo.FontWeight.Bold).WithColor(ColorUtil.BlackArgbDouble), spellinfoSpellDescription, null)
            .EndIf()
            .AddIf(OwningPlayer.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly).Contains("transmutation") && Staff.Code.Path.Contains("-magician-"))
             .AddImage(spellinfoName, new AssetLocation("dravolor", "items/spells/" + OwningPlayer.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly) + ".png"))//spellicon
             .AddStaticText(Lang.Get("dravolor:item-grimoire-greater" + OwningPlayer.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly)), CairoFont.WhiteSmallishText().WithFontSize(18).WithWeight(Cairo.FontWeight.Bold).WithColor(ColorUtil.BlackArgbDouble), spellinfoInfoSpellName, null)
             .AddStaticText(Lang.Get("dravolor:gui-" + DravoLor.FullSpellDictionary[OwningPlayer.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly)].EssenceType.ToString().ToLower()), CairoFont.WhiteSmallishText().WithFontSize(14).WithWeight(Cairo.FontWeight.Bold).WithColor(ColorUtil.BlackArgbDouble), spellinfoInfoSpellNameEssenceType, null)
             .AddStaticText(Lang.Get("dravolor:gui-" + DravoLor.FullSpellDictionary[OwningPlayer.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly)].School.ToString().ToLower()), CairoFont.WhiteSmallishText().WithFontSize(14).WithWeight(Cairo.FontWeight.Bold).WithColor(ColorUtil.BlackArgbDouble), spellinfoInfoSpellNameSchoolType, null)
             .AddStaticText(Lang.Get("dravolor:spell-description-greater" + OwningPlayer.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly)), CairoFont.WhiteDetailText().WithWeight(Cairo.FontWeight.Bold).WithColor(ColorUtil.BlackArgbDouble), spellinfoSpellDescription, null)
            .EndIf()
            .AddIf(OwningPlayer.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly).Contains("transmutation") && Staff.Code.Path.Contains("-apprentice-"))
             .AddImage(spellinfoName, new AssetLocation("dravolor", "items/spells/" + OwningPlayer.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly) + ".png"))//spellicon
             .AddStaticText(Lang.Get("dravolor:item-grimoire-" + OwningPlayer.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly)), CairoFont.WhiteSmallishText().WithFontSize(18).WithWeight(Cairo.FontWeight.Bold).WithColor(ColorUtil.BlackArgbDouble), spellinfoInfoSpellName, null)
             .AddStaticText(Lang.Get("dravolor:gui-" + DravoLor.FullSpellDictionary[OwningPlayer.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly)].EssenceType.ToString().ToLower()), CairoFont.WhiteSmallishText().WithFontSize(14).WithWeight(Cairo.FontWeight.Bold).WithColor(ColorUtil.BlackArgbDouble), spellinfoInfoSpellNameEssenceType, null)
             .AddStaticText(Lang.Get("dravolor:gui-" + DravoLor.FullSpellDictionary[OwningPlayer.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly)].School.ToString().ToLower()), CairoFont.WhiteSmallishText().WithFontSize(14).WithWeight(Cairo.FontWeight.Bold).WithColor(ColorUtil.BlackArgbDouble), spellinfoInfoSpellNameSchoolType, null)
             .AddStaticText(Lang.Get("dravolor:spell-description-" + OwningPlayer.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly)), CairoFont.WhiteDetailText().WithWeight(Cairo.FontWeight.Bold).WithColor(ColorUtil.BlackArgbDouble), spellinfoSpellDescription, null)
            .EndIf()
            //want to always be displayed unless transmutation.
            .AddIf(!OwningPlayer.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly).Contains("transmutation"))
             .AddImage(spellinfoName, new AssetLocation("dravolor", "items/spells/" + OwningPlayer.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly) + ".png"))//spellicon
             .AddStaticText(Lang.Get("dravolor:item-grimoire-" + OwningPlayer.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly)), CairoFont.WhiteSmallishText().WithFontSize(18).WithWeight(Cairo.FontWeight.Bold).WithColor(ColorUtil.BlackArgbDouble), spellinfoInfoSpellName, null)
             .AddStaticText(Lang.Get("dravolor:gui-" + DravoLor.FullSpellDictionary[OwningPlayer.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly)].EssenceType.ToString().ToLower()), CairoFont.WhiteSmallishText().WithFontSize(14).WithWeight(Cairo.FontWeight.Bold).WithColor(ColorUtil.BlackArgbDouble), spellinfoInfoSpellNameEssenceType, null)
             .AddStaticText(Lang.Get("dravolor:gui-" + DravoLor.FullSpellDictionary[OwningPlayer.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly)].School.ToString().ToLower()), CairoFont.WhiteSmallishText().WithFontSize(14).WithWeight(Cairo.FontWeight.Bold).WithColor(ColorUtil.BlackArgbDouble), spellinfoInfoSpellNameSchoolType, null)
             .AddStaticText(Lang.Get(DravoLor.FullSpellDictionary[OwningPlayer.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly)].Description), CairoFont.WhiteDetailText().WithWeight(Cairo.FontWeight.Bold).WithColor(ColorUtil.BlackArgbDouble), spellinfoSpellDescription, null)
            .EndIf()
            // Mana Cost
            .AddIf(OwningPlayer.WatchedAttributes.GetInt(CastingToolCurrentlySelectedSpellManaCostTextOnly, 1) > 0 && !OwningPlayer.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly).Contains(ESpellNames.lifetap.ToString()))
                .AddRichtext(Lang.Get("dravolor:gui-manacost", SpellcastingModifiersRM.GetModifiedManaCost(capi.World.Player.Entity, OwningPlayer.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly), 1.0f, "", "", "#")), CairoFont.WhiteDetailText().WithWeight(Cairo.FontWeight.Bold).WithColor(ColorUtil.WhiteArgbDouble), spellinfoManaCost, null)
            .EndIf()
            .AddIf(OwningPlayer.WatchedAttributes.GetInt(CastingToolCurrentlySelectedSpellManaCostTextOnly, 1) == 0 && OwningPlayer.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly).Contains(ESpellNames.lifetap.ToString()))
                .AddStaticText(Lang.Get("dravolor:gui-spellcasting-healthcost", OwningPlayer.WatchedAttributes.GetFloat(CastingToolCurrentlySelectedSpellDamageTextOnly, 0f)), CairoFont.WhiteDetailText().WithWeight(Cairo.FontWeight.Bold).WithColor(ColorUtil.WhiteArgbDouble), spellinfoManaCost, null)
            .EndIf()
            // Cast Time
            .AddIf(OwningPlayer.WatchedAttributes.GetFloat(CastingToolCurrentlySelectedSpellCastTimeTextOnly, 1.0f) > 0f && !OwningPlayer.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly).Contains(ESpellNames.lifetap.ToString()))
                .AddRichtext(Lang.Get("dravolor:gui-casttime", SpellcastingModifiersRM.GetModifiedCastTime(capi.World.Player.Entity, OwningPlayer.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly))), CairoFont.WhiteDetailText().WithWeight(Cairo.FontWeight.Bold).WithColor(ColorUtil.WhiteArgbDouble), spellinfoCastTime, null)
            .EndIf()
             // Duration
             .AddIf((OwningPlayer.WatchedAttributes.GetFloat(CastingToolCurrentlySelectedSpellDurationTextOnly, 0f) > 0f))
                .AddRichtext(Lang.Get("dravolor:gui-duration", SpellcastingModifiersRM.GetModifiedDuration(capi.World.Player.Entity, OwningPlayer.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly))), CairoFont.WhiteDetailText().WithWeight(Cairo.FontWeight.Bold).WithColor(ColorUtil.WhiteArgbDouble), spellinfoStats, null)
            .EndIf()
            // Damage
            .AddIf(OwningPlayer.WatchedAttributes.GetFloat(CastingToolCurrentlySelectedSpellDamageTextOnly, 0f) > 0f && !OwningPlayer.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly).Contains(ESpellNames.lifetap.ToString().Substring(0, ESpellNames.lifetap.ToString().Length - 1)))
                .AddRichtext(Lang.Get("dravolor:gui-damage", SpellcastingModifiersRM.GetModifiedDamage(OwningPlayer, OwningPlayer.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly))), CairoFont.WhiteDetailText().WithWeight(Cairo.FontWeight.Bold).WithColor(ColorUtil.WhiteArgbDouble), spellinfoDamage, null)
            .EndIf()
            .AddIf(OwningPlayer.WatchedAttributes.GetFloat(CastingToolCurrentlySelectedSpellStatsTextOnly, 0f) > 0f && OwningPlayer.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly).Contains(ESpellNames.lifetap.ToString()))
                .AddStaticText(Lang.Get("dravolor:gui-spellcasting-effectmaxmana", (int)(OwningPlayer.WatchedAttributes.GetFloat(CastingToolCurrentlySelectedSpellStatsTextOnly, 0f) * 100)), CairoFont.WhiteDetailText().WithWeight(Cairo.FontWeight.Bold).WithColor(ColorUtil.WhiteArgbDouble), spellinfoDamage, null)
            .EndIf()
            .AddIf(OwningPlayer.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly).Contains(ESpellNames.lifetap.ToString()))
                .AddStaticText(Lang.Get("dravolor:gui-spellcasting-stabilitycost", 20), CairoFont.WhiteDetailText().WithWeight(Cairo.FontWeight.Bold).WithColor(ColorUtil.WhiteArgbDouble), spellinfoStats, null)
            .EndIf()
             // Range
             .AddIf(!OwningPlayer.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly).Equals(ESpellNames.nospell.ToString())
             && (OwningPlayer.WatchedAttributes.GetFloat(CastingToolCurrentlySelectedSpellRangeTextOnly, 0f) > GlobalConstants.DefaultPickingRange || OwningPlayer.WatchedAttributes.GetFloat(CastingToolCurrentlySelectedSpellRangeTextOnly, 0f) < GlobalConstants.DefaultPickingRange))
                .AddRichtext(Lang.Get("dravolor:gui-spellcasting-range", OwningPlayer.WatchedAttributes.GetFloat(CastingToolCurrentlySelectedSpellRangeTextOnly, 0f)), CairoFont.WhiteDetailText().WithWeight(Cairo.FontWeight.Bold).WithColor(ColorUtil.WhiteArgbDouble), spellinfoStats, null)
            .EndIf()
            ;
            // Adds one extra stat line only when the stats attribute is positive. The else-if
            // chain tests prefixes in order, and the first match wins. Each prefix is an enum name
            // with its last character removed, so 'hydration1' becomes 'hydration' and a name like
            // hydration2 also matches. Names that match none of them fall through to the generic
            // 'dravolor:gui-stats' line.
            if (OwningPlayer.WatchedAttributes.GetFloat(CastingToolCurrentlySelectedSpellStatsTextOnly, 0f) > 0f)
            {
                if (OwningPlayer.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly).Contains(ESpellNames.befriendanimal1.ToString().Substring(0, ESpellNames.befriendanimal1.ToString().Length - 1)))
                {
                    // Shows the raw stats value with no modifier, truncated by the int cast, so
                    // 2.9 shows as 2.
                    Composers[GuiDialogToolStaffSpellInfoTextOnly].AddRichtext(Lang.Get("dravolor:gui-spellcasting-generation", (int)OwningPlayer.WatchedAttributes.GetFloat(CastingToolCurrentlySelectedSpellStatsTextOnly, 0f)), CairoFont.WhiteDetailText().WithWeight(Cairo.FontWeight.Bold).WithColor(ColorUtil.WhiteArgbDouble), spellinfoDamage, null);
                }
                else if (OwningPlayer.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly).Contains(ESpellNames.hydration1.ToString().Substring(0, ESpellNames.hydration1.ToString().Length - 1)))
                {
                    // Stats are a fraction turned into a percentage and truncated, so 0.5 shows as
                    // 50.
                    Composers[GuiDialogToolStaffSpellInfoTextOnly].AddRichtext(Lang.Get("dravolor:gui-spellcasting-hydration", (int)(OwningPlayer.WatchedAttributes.GetFloat(CastingToolCurrentlySelectedSpellStatsTextOnly, 0f) * 100)), CairoFont.WhiteDetailText().WithWeight(Cairo.FontWeight.Bold).WithColor(ColorUtil.WhiteArgbDouble), spellinfoDamage, null);
                }
                else if (OwningPlayer.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly).Contains(ESpellNames.fertilize1.ToString().Substring(0, ESpellNames.fertilize1.ToString().Length - 1)))
                {
                    // The value comes from GetModifiedStats with multiplier 1.0 and the strings
                    // '+', '%' and '#'.
                    Composers[GuiDialogToolStaffSpellInfoTextOnly].AddRichtext(Lang.Get("dravolor:gui-spellcasting-nutrient", SpellcastingModifiersRM.GetModifiedStats(capi.World.Player.Entity, OwningPlayer.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly), 1.0f, "+", "%", "#")), CairoFont.WhiteDetailText().WithWeight(Cairo.FontWeight.Bold).WithColor(ColorUtil.WhiteArgbDouble), spellinfoDamage, null);
                }
                else if (OwningPlayer.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly).Contains(ESpellNames.nourishingaura1.ToString().Substring(0, ESpellNames.nourishingaura1.ToString().Length - 1)))
                {
                    // The same call with multiplier 100 and '-' in place of '+'.
                    Composers[GuiDialogToolStaffSpellInfoTextOnly].AddRichtext(Lang.Get("dravolor:gui-spellcasting-hungerrate", SpellcastingModifiersRM.GetModifiedStats(capi.World.Player.Entity, OwningPlayer.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly), 100.0f, "-", "%", "#")), CairoFont.WhiteDetailText().WithWeight(Cairo.FontWeight.Bold).WithColor(ColorUtil.WhiteArgbDouble), spellinfoDamage, null);
                }
                else if (OwningPlayer.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly).Contains(ESpellNames.flashheal1.ToString().Substring(0, ESpellNames.flashheal1.ToString().Length - 1)))
                {
                    // Multiplier 1.0 and '+', with an empty second string and '#.#' as the last
                    // argument. temperance uses the same arguments.
                    Composers[GuiDialogToolStaffSpellInfoTextOnly].AddRichtext(Lang.Get("dravolor:gui-spellcasting-health", SpellcastingModifiersRM.GetModifiedStats(capi.World.Player.Entity, OwningPlayer.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly), 1.0f, "+", "", "#.#")), CairoFont.WhiteDetailText().WithWeight(Cairo.FontWeight.Bold).WithColor(ColorUtil.WhiteArgbDouble), spellinfoDamage, null);
                }
                else if (OwningPlayer.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly).Contains(ESpellNames.ignite1.ToString().Substring(0, ESpellNames.ignite1.ToString().Length - 1)))
                {
                    // This branch and the surfaceascent, growth, regeneration and barrier branches
                    // all show the raw stats value truncated to an int, with no modifier applied.
                    Composers[GuiDialogToolStaffSpellInfoTextOnly].AddRichtext(Lang.Get("dravolor:gui-spellcasting-heat", (int)OwningPlayer.WatchedAttributes.GetFloat(CastingToolCurrentlySelectedSpellStatsTextOnly, 0f)), CairoFont.WhiteDetailText().WithWeight(Cairo.FontWeight.Bold).WithColor(ColorUtil.WhiteArgbDouble), spellinfoDamage, null);
                }
                else if (OwningPlayer.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly).Contains(ESpellNames.surfaceascent1.ToString().Substring(0, ESpellNames.surfaceascent1.ToString().Length - 1)))
                {
                    Composers[GuiDialogToolStaffSpellInfoTextOnly].AddRichtext(Lang.Get("dravolor:gui-spellcasting-depth", (int)OwningPlayer.WatchedAttributes.GetFloat(CastingToolCurrentlySelectedSpellStatsTextOnly, 0f)), CairoFont.WhiteDetailText().WithWeight(Cairo.FontWeight.Bold).WithColor(ColorUtil.WhiteArgbDouble), spellinfoDamage, null);
                }
                else if (OwningPlayer.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly).Contains(ESpellNames.growth1.ToString().Substring(0, ESpellNames.growth1.ToString().Length - 1)))
                {
                    Composers[GuiDialogToolStaffSpellInfoTextOnly].AddRichtext(Lang.Get("dravolor:gui-spellcasting-stage", (int)OwningPlayer.WatchedAttributes.GetFloat(CastingToolCurrentlySelectedSpellStatsTextOnly, 0f)), CairoFont.WhiteDetailText().WithWeight(Cairo.FontWeight.Bold).WithColor(ColorUtil.WhiteArgbDouble), spellinfoDamage, null);
                }
                else if (OwningPlayer.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly).Contains(ESpellNames.regeneration1.ToString().Substring(0, ESpellNames.regeneration1.ToString().Length - 1)))
                {
                    Composers[GuiDialogToolStaffSpellInfoTextOnly].AddRichtext(Lang.Get("dravolor:gui-spellcasting-healthpertick", (int)OwningPlayer.WatchedAttributes.GetFloat(CastingToolCurrentlySelectedSpellStatsTextOnly, 0f)), CairoFont.WhiteDetailText().WithWeight(Cairo.FontWeight.Bold).WithColor(ColorUtil.WhiteArgbDouble), spellinfoDamage, null);
                }
                else if (OwningPlayer.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly).Contains(ESpellNames.barrier1.ToString().Substring(0, ESpellNames.barrier1.ToString().Length - 1)))
                {
                    Composers[GuiDialogToolStaffSpellInfoTextOnly].AddRichtext(Lang.Get("dravolor:gui-spellcasting-absorbs", (int)OwningPlayer.WatchedAttributes.GetFloat(CastingToolCurrentlySelectedSpellStatsTextOnly, 0f)), CairoFont.WhiteDetailText().WithWeight(Cairo.FontWeight.Bold).WithColor(ColorUtil.WhiteArgbDouble), spellinfoDamage, null);
                }
                else if (OwningPlayer.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly).Contains(ESpellNames.temperance1.ToString().Substring(0, ESpellNames.temperance1.ToString().Length - 1)))
                {
                    Composers[GuiDialogToolStaffSpellInfoTextOnly].AddRichtext(Lang.Get("dravolor:gui-spellcasting-maxhealth", SpellcastingModifiersRM.GetModifiedStats(capi.World.Player.Entity, OwningPlayer.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly), 1.0f, "+", "", "#.#")), CairoFont.WhiteDetailText().WithWeight(Cairo.FontWeight.Bold).WithColor(ColorUtil.WhiteArgbDouble), spellinfoDamage, null);
                }
                else
                {
                    // Fallback for every name no prefix matched: multiplier 100 with '+', '%' and
                    // '#'.
                    Composers[GuiDialogToolStaffSpellInfoTextOnly].AddRichtext(Lang.Get("dravolor:gui-stats", SpellcastingModifiersRM.GetModifiedStats(capi.World.Player.Entity, OwningPlayer.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly), 100.0f, "+", "%", "#")), CairoFont.WhiteDetailText().WithWeight(Cairo.FontWeight.Bold).WithColor(ColorUtil.WhiteArgbDouble), spellinfoDamage, null);
                }
            }
            // Positions the info panel relative to the memorized panel. This reads the memorized
            // composer, so SetupDialogMemorizedSpells must have run at least once before.
            Composers[GuiDialogToolStaffSpellInfoTextOnly].Bounds.WithParent(Composers[GuiDialogToolStaffMemorizedSpellsTextOnly].Bounds);
            // Compose only after the stat line above has been added, so that line is part of the
            // built panel.
            Composers[GuiDialogToolStaffSpellInfoTextOnly]
            .Compose()
            ;
            lastRedrawMs = capi.ElapsedMilliseconds;
        }

        /// <summary>
        /// Called before each 3D frame. It rebuilds the info panel so its values follow the watched
        /// attributes, then checks whether the dialog should close.
        /// </summary>
        public override void OnBeforeRenderFrame3D(float deltaTime)
        {
            SetupDialogSpellInfo();
            // Closes when the right hand is empty or the player tries to move. Testing Empty first
            // means Itemstack is set in the else branch.
            if (OwningPlayer.RightHandItemSlot.Empty || OwningPlayer.Controls.TriesToMove)
            {
                TryClose();
            }
            else
            {
                // Closes when the held item is not a casting tool.
                if (!(OwningPlayer.RightHandItemSlot.Itemstack.Item is ItemToolSpellcastingRM))
                {
                    TryClose();
                }
                // Compares full code paths, so switching to another casting tool with a different
                // path, such as another tier, closes the dialog.
                string OwnerRHIName = OwningPlayer.RightHandItemSlot.Itemstack.Collectible.Code.Path;
                string TemplateName = Staff.Code.Path;
                if (!OwnerRHIName.Equals(TemplateName))
                {
                    TryClose();
                }
            }
        }
        /// <summary>
        /// Does the spawning of the spell icons, NOT the functional icons but the icons that appear in the circle grid. Adds tooltips as well.
        /// </summary>
        /// <param name="selectedspell">The name of the spell whose icon is added.</param>
        /// <param name="skillitemIn">The list of skill items that receives the icon.</param>
        public void SpawnSpellIconsSelect(string selectedspell, List<SkillItemRM> skillitemIn)
        {
            // Appends exactly one SkillItemRM per call. The item code is 'dravolor:spellicon-' +
            // the spell name, so 'lifetap' gives dravolor:spellicon-lifetap.
            double size = 32;
            // The stack is created once and captured by the render closure, so every frame draws
            // this same stack.
            ItemStack stack = new ItemStack(capi.World.GetItem(new AssetLocation("dravolor:spellicon-" + selectedspell)), 1);
            // Name holds the raw spell name. Description is the translation matched for the key
            // that GetSpellDescKey builds from the stack.
            skillitemIn.Add(new SkillItemRM()
            {
                Code = new AssetLocation("dravolor:spellicon-" + selectedspell),
                Name = selectedspell,
                Description = Lang.GetMatching(GetSpellDescKey(stack)),
                RenderHandler = (AssetLocation code, float dt, double posX, double posY) =>
                {
                    // The stack is centered in a square of scaled(size + 12). At GUI scale 1 that
                    // square is 44 wide, so the draw center sits 22 pixels right of and below
                    // posX, posY, and the stack is drawn at scaled(32).
                    double renderSize = GuiElement.scaled(size + 12);
                    capi.Render.RenderItemstackToGui(new DummySlot(stack), posX + renderSize / 2, posY + renderSize / 2, 100, (float)GuiElement.scaled(size), ColorUtil.WhiteArgb, true, false, true);
                },
            });
        }

        /// <summary>
        /// Builds 'domain:tooltip-&lt;class name&gt;-&lt;path&gt;' for the stack's collectible; for
        /// code dravolor:spellicon-lifetap the key starts with 'dravolor:tooltip-' and ends in
        /// '-spellicon-lifetap'. The null-conditional reads turn a missing Collectible or Code into
        /// empty text in the concatenation instead of throwing.
        /// </summary>
        public string GetSpellDescKey(ItemStack stack)
        {
            String itemclassname = stack.Class.Name();
            return stack.Collectible?.Code?.Domain + ":" + "tooltip-" + itemclassname + "-" + stack.Collectible?.Code?.Path;
        }

        /// <summary>
        /// Sends the slot 1 selection to the server, then writes the same values to the local
        /// watched attributes so the panels redraw at once instead of waiting for the server sync.
        /// The gridSlotIndex argument from the grid is not used; the slot number is fixed per handler.
        /// </summary>
        private void OnSlotClickSelectSpellMemorized1(int gridSlotIndex)
        {
            // These defaults are all overwritten below. The fixed slot number 1 is what ties this
            // handler to the slot-1 keys.
            var NameForSelection = "nospell";
            var sanctumnumberSlot1 = 0;
            int inputIntManaCost1 = 0;
            float inputFloatCastTime1 = 0;
            float inputFloatDuration1 = 0;
            float inputFloatDamage1 = 0;
            float inputFloatStats1 = 0;
            float inputFloatEffect1 = 0;
            float inputFloatRange1 = 0;
            HighlightedSpellImage = 1;

            // Reads all eight stored fields for slot 1. Absent attributes come back as the
            // accessors' default values.
            NameForSelection = OwningPlayer.WatchedAttributes.GetString(MemorizedSpellFromSanctumSlot1NameTextOnly);
            sanctumnumberSlot1 = 1;
            inputIntManaCost1 = OwningPlayer.WatchedAttributes.GetInt(MemorizedSpellFromSanctumSlot1ManaCostTextOnly);
            inputFloatCastTime1 = OwningPlayer.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot1CastTimeTextOnly);
            inputFloatDuration1 = OwningPlayer.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot1DurationTextOnly);
            inputFloatDamage1 = OwningPlayer.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot1DamageTextOnly);
            inputFloatStats1 = OwningPlayer.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot1StatsTextOnly);
            inputFloatEffect1 = OwningPlayer.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot1EffectTextOnly);
            inputFloatRange1 = OwningPlayer.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot1RangeTextOnly);
            // Sends the selection and its stats to the server. The client does not wait for any
            // reply before updating its own copy below.
            NetworkHandlerRM.clientChannel.SendPacket(new PCPlayerCurrentlySelectedSpellSlotNumber()
            {
                inputStringName = NameForSelection,
                inputIntSanctumSlot = sanctumnumberSlot1,
                inputIntManaCost = inputIntManaCost1,
                inputFloatCastTime = inputFloatCastTime1,
                inputFloatDuration = inputFloatDuration1,
                inputFloatDamage = inputFloatDamage1,
                inputFloatStats = inputFloatStats1,
                inputFloatEffect = inputFloatEffect1,
                inputFloatRange = inputFloatRange1
            });
            // Copies the same nine values into the selected-spell keys so SetupDialogSpellInfo and
            // the highlight conditions see the new choice at once. For example, if slot 1 stores
            // mana cost 0 under a name containing lifetap, this rebuild replaces the mana line
            // with the health-cost line.
            OwningPlayer.WatchedAttributes.SetString(CastingToolCurrentlySelectedSpellNameTextOnly, NameForSelection);
            OwningPlayer.WatchedAttributes.SetInt(CastingToolCurrentlySelectedSpellSanctumSlotTextOnly, sanctumnumberSlot1);
            OwningPlayer.WatchedAttributes.SetInt(CastingToolCurrentlySelectedSpellManaCostTextOnly, inputIntManaCost1);
            OwningPlayer.WatchedAttributes.SetFloat(CastingToolCurrentlySelectedSpellCastTimeTextOnly, inputFloatCastTime1);
            OwningPlayer.WatchedAttributes.SetFloat(CastingToolCurrentlySelectedSpellDurationTextOnly, inputFloatDuration1);
            OwningPlayer.WatchedAttributes.SetFloat(CastingToolCurrentlySelectedSpellDamageTextOnly, inputFloatDamage1);
            OwningPlayer.WatchedAttributes.SetFloat(CastingToolCurrentlySelectedSpellStatsTextOnly, inputFloatStats1);
            OwningPlayer.WatchedAttributes.SetFloat(CastingToolCurrentlySelectedSpellEffectTextOnly, inputFloatEffect1);
            OwningPlayer.WatchedAttributes.SetFloat(CastingToolCurrentlySelectedSpellRangeTextOnly, inputFloatRange1);
            // Each call recomposes both panels from the attributes just written, memorized panel
            // first.
            RunAllSetupDialogs();
            RunAllSetupDialogs();
            // Cast-bar HUDs are found by type among the loaded GUIs. ToList copies LoadedGuis, so
            // the loop walks a snapshot of the list.
            if (OwningPlayer.World.Side.IsClient())
            {
                // Refreshes the selected spell icon on the cast bar.
                foreach (GuiDialog element in capi.Gui.LoadedGuis.ToList())
                {
                    // Each HudPlayerCastBarRM recomposes its selected-spell icon so it shows the
                    // new choice.
                    if (element is HudPlayerCastBarRM)
                    {
                        ((HudPlayerCastBarRM)element).ComposeGuisSelectedSpellIcon();
                    }
                }
            }
        }

        /// <summary>
        /// Same sequence as OnSlotClickSelectSpellMemorized1, using the slot-2 keys and sanctum
        /// slot 2: read, send, copy locally, rebuild, refresh cast bars. This slot's grid is
        /// present on every staff tier.
        /// </summary>
        private void OnSlotClickSelectSpellMemorized2(int gridSlotIndex)
        {
            var nameforselection = "nospell";
            var sanctumnumberslot2 = 0;
            int inputIntManaCost1 = 0;
            float inputFloatCastTime1 = 0;
            float inputFloatDuration1 = 0;
            float inputFloatDamage1 = 0;
            float inputFloatStats1 = 0;
            float inputFloatEffect1 = 0;
            float inputFloatRange1 = 0;

            // The highlight number follows the slot, here 2.
            HighlightedSpellImage = 2;
            // All eight values come from the slot-2 stored keys.
            nameforselection = OwningPlayer.WatchedAttributes.GetString(MemorizedSpellFromSanctumSlot2NameTextOnly);
            sanctumnumberslot2 = 2;
            inputIntManaCost1 = OwningPlayer.WatchedAttributes.GetInt(MemorizedSpellFromSanctumSlot2ManaCostTextOnly);
            inputFloatCastTime1 = OwningPlayer.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot2CastTimeTextOnly);
            inputFloatDuration1 = OwningPlayer.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot2DurationTextOnly);
            inputFloatDamage1 = OwningPlayer.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot2DamageTextOnly);
            inputFloatStats1 = OwningPlayer.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot2StatsTextOnly);
            inputFloatEffect1 = OwningPlayer.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot2EffectTextOnly);
            inputFloatRange1 = OwningPlayer.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot2RangeTextOnly);
            // The packet goes out first, then the values are copied locally, as for slot 1.
            NetworkHandlerRM.clientChannel.SendPacket(new PCPlayerCurrentlySelectedSpellSlotNumber()
            {
                inputStringName = nameforselection,
                inputIntSanctumSlot = sanctumnumberslot2,
                inputIntManaCost = inputIntManaCost1,
                inputFloatCastTime = inputFloatCastTime1,
                inputFloatDuration = inputFloatDuration1,
                inputFloatDamage = inputFloatDamage1,
                inputFloatStats = inputFloatStats1,
                inputFloatEffect = inputFloatEffect1,
                inputFloatRange = inputFloatRange1
            });
            // Copies the nine values into the selected-spell keys so the next rebuild highlights
            // slot 2.
            OwningPlayer.WatchedAttributes.SetString(CastingToolCurrentlySelectedSpellNameTextOnly, nameforselection);
            OwningPlayer.WatchedAttributes.SetInt(CastingToolCurrentlySelectedSpellSanctumSlotTextOnly, sanctumnumberslot2);
            OwningPlayer.WatchedAttributes.SetInt(CastingToolCurrentlySelectedSpellManaCostTextOnly, inputIntManaCost1);
            OwningPlayer.WatchedAttributes.SetFloat(CastingToolCurrentlySelectedSpellCastTimeTextOnly, inputFloatCastTime1);
            OwningPlayer.WatchedAttributes.SetFloat(CastingToolCurrentlySelectedSpellDurationTextOnly, inputFloatDuration1);
            OwningPlayer.WatchedAttributes.SetFloat(CastingToolCurrentlySelectedSpellDamageTextOnly, inputFloatDamage1);
            OwningPlayer.WatchedAttributes.SetFloat(CastingToolCurrentlySelectedSpellStatsTextOnly, inputFloatStats1);
            OwningPlayer.WatchedAttributes.SetFloat(CastingToolCurrentlySelectedSpellEffectTextOnly, inputFloatEffect1);
            OwningPlayer.WatchedAttributes.SetFloat(CastingToolCurrentlySelectedSpellRangeTextOnly, inputFloatRange1);
            // Recomposes both panels from the updated attributes.
            RunAllSetupDialogs();
            RunAllSetupDialogs();
            // Refreshes the selected-spell icon on every loaded cast-bar HUD.
            if (OwningPlayer.World.Side.IsClient())
            {
                foreach (GuiDialog element in capi.Gui.LoadedGuis.ToList())
                {
                    if (element is HudPlayerCastBarRM)
                    {
                        ((HudPlayerCastBarRM)element).ComposeGuisSelectedSpellIcon();
                    }
                }
            }
        }
        /// <summary>
        /// Same sequence for slot 3 with sanctum slot 3. Its grid is only composed for '-magician-'
        /// and '-archmage-' paths, so this handler is reachable only from those panels.
        /// </summary>
        private void OnSlotClickSelectSpellMemorized3(int gridSlotIndex)
        {
            var nameforselection = "nospell";
            var sanctumnumberslot3 = 0;
            int inputIntManaCost1 = 0;
            float inputFloatCastTime1 = 0;
            float inputFloatDuration1 = 0;
            float inputFloatDamage1 = 0;
            float inputFloatStats1 = 0;
            float inputFloatEffect1 = 0;
            float inputFloatRange1 = 0;

            // The highlight number becomes 3.
            HighlightedSpellImage = 3;
            // Reads the eight slot-3 values.
            nameforselection = OwningPlayer.WatchedAttributes.GetString(MemorizedSpellFromSanctumSlot3NameTextOnly);
            sanctumnumberslot3 = 3;
            inputIntManaCost1 = OwningPlayer.WatchedAttributes.GetInt(MemorizedSpellFromSanctumSlot3ManaCostTextOnly);
            inputFloatCastTime1 = OwningPlayer.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot3CastTimeTextOnly);
            inputFloatDuration1 = OwningPlayer.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot3DurationTextOnly);
            inputFloatDamage1 = OwningPlayer.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot3DamageTextOnly);
            inputFloatStats1 = OwningPlayer.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot3StatsTextOnly);
            inputFloatEffect1 = OwningPlayer.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot3EffectTextOnly);
            inputFloatRange1 = OwningPlayer.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot3RangeTextOnly);
            // Sends the slot-3 selection to the server.
            NetworkHandlerRM.clientChannel.SendPacket(new PCPlayerCurrentlySelectedSpellSlotNumber()
            {
                inputStringName = nameforselection,
                inputIntSanctumSlot = sanctumnumberslot3,
                inputIntManaCost = inputIntManaCost1,
                inputFloatCastTime = inputFloatCastTime1,
                inputFloatDuration = inputFloatDuration1,
                inputFloatDamage = inputFloatDamage1,
                inputFloatStats = inputFloatStats1,
                inputFloatEffect = inputFloatEffect1,
                inputFloatRange = inputFloatRange1
            });
            // Copies the slot-3 values into the selected-spell keys.
            OwningPlayer.WatchedAttributes.SetString(CastingToolCurrentlySelectedSpellNameTextOnly, nameforselection);
            OwningPlayer.WatchedAttributes.SetInt(CastingToolCurrentlySelectedSpellSanctumSlotTextOnly, sanctumnumberslot3);
            OwningPlayer.WatchedAttributes.SetInt(CastingToolCurrentlySelectedSpellManaCostTextOnly, inputIntManaCost1);
            OwningPlayer.WatchedAttributes.SetFloat(CastingToolCurrentlySelectedSpellCastTimeTextOnly, inputFloatCastTime1);
            OwningPlayer.WatchedAttributes.SetFloat(CastingToolCurrentlySelectedSpellDurationTextOnly, inputFloatDuration1);
            OwningPlayer.WatchedAttributes.SetFloat(CastingToolCurrentlySelectedSpellDamageTextOnly, inputFloatDamage1);
            OwningPlayer.WatchedAttributes.SetFloat(CastingToolCurrentlySelectedSpellStatsTextOnly, inputFloatStats1);
            OwningPlayer.WatchedAttributes.SetFloat(CastingToolCurrentlySelectedSpellEffectTextOnly, inputFloatEffect1);
            OwningPlayer.WatchedAttributes.SetFloat(CastingToolCurrentlySelectedSpellRangeTextOnly, inputFloatRange1);
            // Recomposes both panels.
            RunAllSetupDialogs();
            RunAllSetupDialogs();
            // Refreshes the cast-bar HUDs.
            if (OwningPlayer.World.Side.IsClient())
            {
                foreach (GuiDialog element in capi.Gui.LoadedGuis.ToList())
                {
                    if (element is HudPlayerCastBarRM)
                    {
                        ((HudPlayerCastBarRM)element).ComposeGuisSelectedSpellIcon();
                    }
                }
            }
        }

        /// <summary>
        /// Same sequence for slot 4 with sanctum slot 4. Like slot 3, its grid appears only on
        /// magician and archmage paths.
        /// </summary>
        private void OnSlotClickSelectSpellMemorized4(int gridSlotIndex)
        {
            var NameForSelection = "nospell";
            var sanctumnumberSlot4 = 0;
            int inputIntManaCost1 = 0;
            float inputFloatCastTime1 = 0;
            float inputFloatDuration1 = 0;
            float inputFloatDamage1 = 0;
            float inputFloatStats1 = 0;
            float inputFloatEffect1 = 0;
            float inputFloatRange1 = 0;

            // The highlight number becomes 4.
            HighlightedSpellImage = 4;
            // Reads the eight slot-4 values.
            NameForSelection = OwningPlayer.WatchedAttributes.GetString(MemorizedSpellFromSanctumSlot4NameTextOnly);
            sanctumnumberSlot4 = 4;
            inputIntManaCost1 = OwningPlayer.WatchedAttributes.GetInt(MemorizedSpellFromSanctumSlot4ManaCostTextOnly);
            inputFloatCastTime1 = OwningPlayer.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot4CastTimeTextOnly);
            inputFloatDuration1 = OwningPlayer.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot4DurationTextOnly);
            inputFloatDamage1 = OwningPlayer.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot4DamageTextOnly);
            inputFloatStats1 = OwningPlayer.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot4StatsTextOnly);
            inputFloatEffect1 = OwningPlayer.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot4EffectTextOnly);
            inputFloatRange1 = OwningPlayer.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot4RangeTextOnly);
            // Sends the slot-4 selection to the server.
            NetworkHandlerRM.clientChannel.SendPacket(new PCPlayerCurrentlySelectedSpellSlotNumber()
            {
                inputStringName = NameForSelection,
                inputIntSanctumSlot = sanctumnumberSlot4,
                inputIntManaCost = inputIntManaCost1,
                inputFloatCastTime = inputFloatCastTime1,
                inputFloatDuration = inputFloatDuration1,
                inputFloatDamage = inputFloatDamage1,
                inputFloatStats = inputFloatStats1,
                inputFloatEffect = inputFloatEffect1,
                inputFloatRange = inputFloatRange1
            });
            // Copies the slot-4 values into the selected-spell keys.
            OwningPlayer.WatchedAttributes.SetString(CastingToolCurrentlySelectedSpellNameTextOnly, NameForSelection);
            OwningPlayer.WatchedAttributes.SetInt(CastingToolCurrentlySelectedSpellSanctumSlotTextOnly, sanctumnumberSlot4);
            OwningPlayer.WatchedAttributes.SetInt(CastingToolCurrentlySelectedSpellManaCostTextOnly, inputIntManaCost1);
            OwningPlayer.WatchedAttributes.SetFloat(CastingToolCurrentlySelectedSpellCastTimeTextOnly, inputFloatCastTime1);
            OwningPlayer.WatchedAttributes.SetFloat(CastingToolCurrentlySelectedSpellDurationTextOnly, inputFloatDuration1);
            OwningPlayer.WatchedAttributes.SetFloat(CastingToolCurrentlySelectedSpellDamageTextOnly, inputFloatDamage1);
            OwningPlayer.WatchedAttributes.SetFloat(CastingToolCurrentlySelectedSpellStatsTextOnly, inputFloatStats1);
            OwningPlayer.WatchedAttributes.SetFloat(CastingToolCurrentlySelectedSpellEffectTextOnly, inputFloatEffect1);
            OwningPlayer.WatchedAttributes.SetFloat(CastingToolCurrentlySelectedSpellRangeTextOnly, inputFloatRange1);
            // Recomposes both panels.
            RunAllSetupDialogs();
            RunAllSetupDialogs();
            // Refreshes the cast-bar HUDs.
            if (OwningPlayer.World.Side.IsClient())
            {
                foreach (GuiDialog element in capi.Gui.LoadedGuis.ToList())
                {
                    if (element is HudPlayerCastBarRM)
                    {
                        ((HudPlayerCastBarRM)element).ComposeGuisSelectedSpellIcon();
                    }
                }
            }
        }

        /// <summary>
        /// Same sequence for slot 5 with sanctum slot 5. Its grid appears only on '-archmage-'
        /// paths.
        /// </summary>
        private void OnSlotClickSelectSpellMemorized5(int gridSlotIndex)
        {
            var nameforselection = "nospell";
            var sanctumnumberSlot5 = 0;
            int inputIntManaCost1 = 0;
            float inputFloatCastTime1 = 0;
            float inputFloatDuration1 = 0;
            float inputFloatDamage1 = 0;
            float inputFloatStats1 = 0;
            float inputFloatEffect1 = 0;
            float inputFloatRange1 = 0;

            // The highlight number becomes 5.
            HighlightedSpellImage = 5;
            // Reads the eight slot-5 values.
            nameforselection = OwningPlayer.WatchedAttributes.GetString(MemorizedSpellFromSanctumSlot5NameTextOnly);
            sanctumnumberSlot5 = 5;
            inputIntManaCost1 = OwningPlayer.WatchedAttributes.GetInt(MemorizedSpellFromSanctumSlot5ManaCostTextOnly);
            inputFloatCastTime1 = OwningPlayer.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot5CastTimeTextOnly);
            inputFloatDuration1 = OwningPlayer.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot5DurationTextOnly);
            inputFloatDamage1 = OwningPlayer.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot5DamageTextOnly);
            inputFloatStats1 = OwningPlayer.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot5StatsTextOnly);
            inputFloatEffect1 = OwningPlayer.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot5EffectTextOnly);
            inputFloatRange1 = OwningPlayer.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot5RangeTextOnly);
            // Sends the slot-5 selection to the server.
            NetworkHandlerRM.clientChannel.SendPacket(new PCPlayerCurrentlySelectedSpellSlotNumber()
            {
                inputStringName = nameforselection,
                inputIntSanctumSlot = sanctumnumberSlot5,
                inputIntManaCost = inputIntManaCost1,
                inputFloatCastTime = inputFloatCastTime1,
                inputFloatDuration = inputFloatDuration1,
                inputFloatDamage = inputFloatDamage1,
                inputFloatStats = inputFloatStats1,
                inputFloatEffect = inputFloatEffect1,
                inputFloatRange = inputFloatRange1
            });
            // Copies the slot-5 values into the selected-spell keys.
            OwningPlayer.WatchedAttributes.SetString(CastingToolCurrentlySelectedSpellNameTextOnly, nameforselection);
            OwningPlayer.WatchedAttributes.SetInt(CastingToolCurrentlySelectedSpellSanctumSlotTextOnly, sanctumnumberSlot5);
            OwningPlayer.WatchedAttributes.SetInt(CastingToolCurrentlySelectedSpellManaCostTextOnly, inputIntManaCost1);
            OwningPlayer.WatchedAttributes.SetFloat(CastingToolCurrentlySelectedSpellCastTimeTextOnly, inputFloatCastTime1);
            OwningPlayer.WatchedAttributes.SetFloat(CastingToolCurrentlySelectedSpellDurationTextOnly, inputFloatDuration1);
            OwningPlayer.WatchedAttributes.SetFloat(CastingToolCurrentlySelectedSpellDamageTextOnly, inputFloatDamage1);
            OwningPlayer.WatchedAttributes.SetFloat(CastingToolCurrentlySelectedSpellStatsTextOnly, inputFloatStats1);
            OwningPlayer.WatchedAttributes.SetFloat(CastingToolCurrentlySelectedSpellEffectTextOnly, inputFloatEffect1);
            OwningPlayer.WatchedAttributes.SetFloat(CastingToolCurrentlySelectedSpellRangeTextOnly, inputFloatRange1);
            // Recomposes both panels.
            RunAllSetupDialogs();
            RunAllSetupDialogs();
            // Refreshes the cast-bar HUDs.
            if (OwningPlayer.World.Side.IsClient())
            {
                foreach (GuiDialog element in capi.Gui.LoadedGuis.ToList())
                {
                    if (element is HudPlayerCastBarRM)
                    {
                        ((HudPlayerCastBarRM)element).ComposeGuisSelectedSpellIcon();
                    }
                }
            }
        }

        /// <summary>
        /// Same sequence for slot 6 with sanctum slot 6. Its grid is the rightmost frame and
        /// appears only on '-archmage-' paths.
        /// </summary>
        private void OnSlotClickSelectSpellMemorized6(int gridSlotIndex)
        {
            var nameforselection = "nospell";
            var sanctumnumberSlot6 = 0;
            int inputIntManaCost1 = 0;
            float inputFloatCastTime1 = 0;
            float inputFloatDuration1 = 0;
            float inputFloatDamage1 = 0;
            float inputFloatStats1 = 0;
            float inputFloatEffect1 = 0;
            float inputFloatRange1 = 0;
            // The highlight number becomes 6.
            HighlightedSpellImage = 6;
            // Reads the eight slot-6 values.
            nameforselection = OwningPlayer.WatchedAttributes.GetString(MemorizedSpellFromSanctumSlot6NameTextOnly);
            sanctumnumberSlot6 = 6;
            inputIntManaCost1 = OwningPlayer.WatchedAttributes.GetInt(MemorizedSpellFromSanctumSlot6ManaCostTextOnly);
            inputFloatCastTime1 = OwningPlayer.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot6CastTimeTextOnly);
            inputFloatDuration1 = OwningPlayer.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot6DurationTextOnly);
            inputFloatDamage1 = OwningPlayer.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot6DamageTextOnly);
            inputFloatStats1 = OwningPlayer.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot6StatsTextOnly);
            inputFloatEffect1 = OwningPlayer.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot6EffectTextOnly);
            inputFloatRange1 = OwningPlayer.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot6RangeTextOnly);
            // Sends the slot-6 selection to the server.
            NetworkHandlerRM.clientChannel.SendPacket(new PCPlayerCurrentlySelectedSpellSlotNumber()
            {
                inputStringName = nameforselection,
                inputIntSanctumSlot = sanctumnumberSlot6,
                inputIntManaCost = inputIntManaCost1,
                inputFloatCastTime = inputFloatCastTime1,
                inputFloatDuration = inputFloatDuration1,
                inputFloatDamage = inputFloatDamage1,
                inputFloatStats = inputFloatStats1,
                inputFloatEffect = inputFloatEffect1,
                inputFloatRange = inputFloatRange1
            });
            // Copies the slot-6 values into the selected-spell keys.
            OwningPlayer.WatchedAttributes.SetString(CastingToolCurrentlySelectedSpellNameTextOnly, nameforselection);
            OwningPlayer.WatchedAttributes.SetInt(CastingToolCurrentlySelectedSpellSanctumSlotTextOnly, sanctumnumberSlot6);
            OwningPlayer.WatchedAttributes.SetInt(CastingToolCurrentlySelectedSpellManaCostTextOnly, inputIntManaCost1);
            OwningPlayer.WatchedAttributes.SetFloat(CastingToolCurrentlySelectedSpellCastTimeTextOnly, inputFloatCastTime1);
            OwningPlayer.WatchedAttributes.SetFloat(CastingToolCurrentlySelectedSpellDurationTextOnly, inputFloatDuration1);
            OwningPlayer.WatchedAttributes.SetFloat(CastingToolCurrentlySelectedSpellDamageTextOnly, inputFloatDamage1);
            OwningPlayer.WatchedAttributes.SetFloat(CastingToolCurrentlySelectedSpellStatsTextOnly, inputFloatStats1);
            OwningPlayer.WatchedAttributes.SetFloat(CastingToolCurrentlySelectedSpellEffectTextOnly, inputFloatEffect1);
            OwningPlayer.WatchedAttributes.SetFloat(CastingToolCurrentlySelectedSpellRangeTextOnly, inputFloatRange1);
            // Recomposes both panels.
            RunAllSetupDialogs();
            RunAllSetupDialogs();
            // Refreshes the cast-bar HUDs.
            if (OwningPlayer.World.Side.IsClient())
            {
                foreach (GuiDialog element in capi.Gui.LoadedGuis.ToList())
                {
                    if (element is HudPlayerCastBarRM)
                    {
                        ((HudPlayerCastBarRM)element).ComposeGuisSelectedSpellIcon();
                    }
                }
            }
        }

        /// <summary>
        /// Selects the innate transmutation spell that matches the staff tier. Unlike the memorized
        /// handlers, its packet takes values straight from FullSpellDictionary instead of stored
        /// slot attributes, and it sets no sanctum slot field. Only the name is written locally.
        /// The other selected-spell attributes keep their earlier values until something else
        /// updates them.
        /// </summary>
        private void OnInnateSlot1SelectSpellClick(int gridSlotIndex)
        {
            // An else-if chain on the hyphen-ended tier markers. A path with none of them sends
            // nothing and changes no attribute, but the panels are still rebuilt below.
            if (Staff.Code.Path.Contains("-apprentice-"))
            {
                // Mana cost, cast time, duration, damage, stats, effect and range all come from
                // the transmutation1 dictionary entry.
                NetworkHandlerRM.clientChannel.SendPacket(new PCPlayerCurrentlySelectedSpellSlotNumber()
                {
                    inputStringName = ESpellNames.transmutation1.ToString(),
                    inputIntManaCost = DravoLor.FullSpellDictionary[ESpellNames.transmutation1.ToString()].ManaCost,
                    inputFloatCastTime = DravoLor.FullSpellDictionary[ESpellNames.transmutation1.ToString()].CastTime,
                    inputFloatDuration = DravoLor.FullSpellDictionary[ESpellNames.transmutation1.ToString()].Duration,
                    inputFloatDamage = DravoLor.FullSpellDictionary[ESpellNames.transmutation1.ToString()].Damage,
                    inputFloatStats = DravoLor.FullSpellDictionary[ESpellNames.transmutation1.ToString()].Stats,
                    inputFloatEffect = DravoLor.FullSpellDictionary[ESpellNames.transmutation1.ToString()].Effect,
                    inputFloatRange = DravoLor.FullSpellDictionary[ESpellNames.transmutation1.ToString()].Range
                });
                // Writing the name locally makes the innate highlight and the apprentice
                // transmutation block appear on the rebuild.
                OwningPlayer.WatchedAttributes.SetString(CastingToolCurrentlySelectedSpellNameTextOnly, ESpellNames.transmutation1.ToString());
            }
            else if (Staff.Code.Path.Contains("-magician-"))
            {
                // Every packet value is taken from the transmutation2 entry.
                NetworkHandlerRM.clientChannel.SendPacket(new PCPlayerCurrentlySelectedSpellSlotNumber()
                {
                    inputStringName = ESpellNames.transmutation2.ToString(),
                    inputIntManaCost = DravoLor.FullSpellDictionary[ESpellNames.transmutation2.ToString()].ManaCost,
                    inputFloatCastTime = DravoLor.FullSpellDictionary[ESpellNames.transmutation2.ToString()].CastTime,
                    inputFloatDuration = DravoLor.FullSpellDictionary[ESpellNames.transmutation2.ToString()].Duration,
                    inputFloatDamage = DravoLor.FullSpellDictionary[ESpellNames.transmutation2.ToString()].Damage,
                    inputFloatStats = DravoLor.FullSpellDictionary[ESpellNames.transmutation2.ToString()].Stats,
                    inputFloatEffect = DravoLor.FullSpellDictionary[ESpellNames.transmutation2.ToString()].Effect,
                    inputFloatRange = DravoLor.FullSpellDictionary[ESpellNames.transmutation2.ToString()].Range
                });
                // Local name write for the magician tier.
                OwningPlayer.WatchedAttributes.SetString(CastingToolCurrentlySelectedSpellNameTextOnly, ESpellNames.transmutation2.ToString());
            }
            else if (Staff.Code.Path.Contains("-archmage-"))
            {
                // Every packet value is taken from the transmutation3 entry.
                NetworkHandlerRM.clientChannel.SendPacket(new PCPlayerCurrentlySelectedSpellSlotNumber()
                {
                    inputStringName = ESpellNames.transmutation3.ToString(),
                    inputIntManaCost = DravoLor.FullSpellDictionary[ESpellNames.transmutation3.ToString()].ManaCost,
                    inputFloatCastTime = DravoLor.FullSpellDictionary[ESpellNames.transmutation3.ToString()].CastTime,
                    inputFloatDuration = DravoLor.FullSpellDictionary[ESpellNames.transmutation3.ToString()].Duration,
                    inputFloatDamage = DravoLor.FullSpellDictionary[ESpellNames.transmutation3.ToString()].Damage,
                    inputFloatStats = DravoLor.FullSpellDictionary[ESpellNames.transmutation3.ToString()].Stats,
                    inputFloatEffect = DravoLor.FullSpellDictionary[ESpellNames.transmutation3.ToString()].Effect,
                    inputFloatRange = DravoLor.FullSpellDictionary[ESpellNames.transmutation3.ToString()].Range
                });
                // Local name write for the archmage tier.
                OwningPlayer.WatchedAttributes.SetString(CastingToolCurrentlySelectedSpellNameTextOnly, ESpellNames.transmutation3.ToString());
            }
            // A single rebuild after whichever branch ran.
            RunAllSetupDialogs();
            // Refreshes the selected-spell icon on every loaded cast-bar HUD, walking a ToList
            // snapshot.
            if (OwningPlayer.World.Side.IsClient())
            {
                foreach (GuiDialog element in capi.Gui.LoadedGuis.ToList())
                {
                    if (element is HudPlayerCastBarRM)
                    {
                        ((HudPlayerCastBarRM)element).ComposeGuisSelectedSpellIcon();
                    }
                }
            }
        }
        /// <summary>
        /// Recomposes on open so that changes to the watched attributes made while the dialog was
        /// closed are shown.
        /// </summary>
        public override void OnGuiOpened()
        {
            base.OnGuiOpened();
            RunAllSetupDialogs();
        }
        public override void OnGuiClosed()
        {
            base.OnGuiClosed();
        }
        /// <summary>
        /// Called from the title-bar handler and the per-frame close checks. It only passes the
        /// call through to the base class.
        /// </summary>
        public override bool TryClose()
        {
            return base.TryClose();
        }
        public override bool TryOpen()
        {
            return base.TryOpen();
        }
        /// <summary>
        /// Handler given to AddDialogTitleBar for the panel's close button.
        /// </summary>
        private void OnTitleBarClose()
        {
            TryClose();
        }

        /// <summary>
        /// Mouse preference override that sits with DisableMouseGrab at the top of the class.
        /// </summary>
        public override bool PrefersUngrabbedMouse => false;
        /// <summary>
        /// Only passes the call to the base class, which draws the dialog's composers.
        /// </summary>
        public override void OnRenderGUI(float deltaTime)
        {
            base.OnRenderGUI(deltaTime);
        }


    }
}
