/*
 * Shows, at the bottom centre of the client screen, a cast progress bar, a seconds-left label, the
 * selected spell's name and slot numbers, and a spell icon panel for whichever magic tool the
 * local player holds in the right hand. A 20 ms game tick listener drives everything. Every
 * quarter second it checks whether magic is unlocked or a spell scroll is held, and it rebuilds
 * the composers when the held item or the summoning staff's current action changes. On every tick,
 * UpdateCast copies the cast timer and duration from the player's watched attributes into the
 * statbar. ComposeGuisAll first predicts the cast duration through RecalculateMaxCasttime, then
 * builds the statbar composer and the text composer, and the text composer in turn builds the icon
 * composer. Maxcasttime, Currentcasttime, CastBar and castGuiComposed are shared across these
 * methods, and RemoveCastbar tears everything down and closes the HUD.
 */
using System;
using Cairo;
using dravolor.src.client.dialog;
using dravolor.src.common.block.station.extra;
using dravolor.src.common.item;
using dravolor.src.common.item.tool.spellcasting;
using dravolor.src.system.effects;
using dravolor.src.system.enums.spells;
using dravolor.src.system.spells;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace dravolor.src.client
{
    /// <summary>
    /// HUD that never takes focus, receives no keyboard input and has no toggle key. It opens and
    /// closes itself through TryOpen and TryClose as the held item changes.
    /// </summary>
    public class HudPlayerCastBarRM : HudElement
    {
        /// <summary>
        /// Computes modified cast times, both for the selected staff spell and for summoning staff
        /// actions, in RecalculateMaxCasttime.
        /// </summary>
        public SpellcastingModifierSystemRM SpellcastingModifiersRM;
        /// <summary>
        /// Local player's entity. Most methods refresh it first because it is null until the
        /// player's own data has arrived.
        /// </summary>
        public EntityPlayer Player;
        /// <summary>
        /// Cast duration in seconds. RecalculateMaxCasttime predicts it while composing, UpdateCast
        /// overwrites it each tick from the duration attribute, and ComposeGuisManaStats reads it
        /// for the seconds-left label.
        /// </summary>
        protected float Maxcasttime { get; set; }
        /// <summary>
        /// Elapsed cast time, read from the timer attribute in UpdateCast and clamped to
        /// 0..Maxcasttime while a cast is running.
        /// </summary>
        protected float Currentcasttime { get; set; }
        /// <summary>
        /// Watched attribute keys. Other methods also spell some of these keys out literally, so
        /// renaming a key means changing both places.
        /// </summary>
        protected string IsMagicUnlockedTextOnly { get; } = "entitybehavior-player-ismagicunlocked_rm";
        protected string MeditationActiveTextOnly { get; } = "entitybehavior-meditation-active_rm";
        protected string CurrentSpellCastTimerTextOnly { get; } = "entitybehavior-currentspellcasttimer_rm";
        protected string CastingToolCurrentlySelectedSpellNameTextOnly { get; } = "entitybehavior-castingtool-currentlyselectedspell-name_rm";
        protected string CastingToolCurrentlySelectedWandTier1SpellNameTextOnly { get; } = "entitybehavior-castingtoolwandtier1-currentlyselectedspell-name_rm";
        protected string CastingToolCurrentlySelectedWandTier2SpellNameTextOnly { get; } = "entitybehavior-castingtoolwandtier2-currentlyselectedspell-name_rm";
        protected string CastingToolCurrentlySelectedWandTier3SpellNameTextOnly { get; } = "entitybehavior-castingtoolwandtier3-currentlyselectedspell-name_rm";
        protected string CurrentSpellCastDurationTextOnly { get; } = "entitybehavior-currentspellcastduration_rm";

        /// <summary>
        /// Queried in UpdateCast for the globalcooldown effect; while that effect is active the bar
        /// is frozen.
        /// </summary>
        protected readonly StatusEffectsRM StatusEffects = new();

        /// <summary>
        /// Statbar inside the gui-hud-castbar-castbar_rmtest composer. It is null after
        /// RemoveCastbar, and UpdateCast checks for null before touching it.
        /// </summary>
        private GuiElementStatbar CastBar;

        /// <summary>
        /// Handle returned by RegisterGameTickListener, kept so that Dispose can stop OnGameTick.
        /// </summary>
        private long listenerId;
        
        public override double InputOrder => 1;
        /// <summary>
        /// Null means no hotkey toggles this HUD.
        /// </summary>
        public override string ToggleKeyCombinationCode => null;
        public override bool Focusable => false;
        
        /// <summary>
        /// Last values pushed into the statbar. UpdateCast skips SetValues when both new values are
        /// within 0.001 of these.
        /// </summary>
        private float lastCastTimer;
        private float lastMaxCastTimer;
        /// <summary>
        /// False until UpdateCast has rebuilt the composers once. RemoveCastbar resets it, so the
        /// next valid tick rebuilds them.
        /// </summary>
        private bool castGuiComposed;

        public HudPlayerCastBarRM(ICoreClientAPI capi) : base(capi)
        {
            // "A" differs from the "-" empty-hand marker used in OnGameTick, so the first
            // throttled tick recomposes even if the hand is empty.
            PreviousItemPath = "A";
            // Empty means no summoning staff was held at the last check.
            PreviousSummoningStaffSpell = string.Empty;
            
            // Calls OnGameTick about every 20 ms; the listener stays registered until Dispose.
            listenerId = capi.Event.RegisterGameTickListener(OnGameTick, 20);
            
            castGuiComposed = false;
            
            
            SpellcastingModifiersRM = new SpellcastingModifierSystemRM();
            
            // With -40 the root offset below becomes (-60, -160): 60 px left of centre and 160 px
            // up from the bottom edge.
            float VerticalSpacingBetweenHudElements = -40f;
            // The root is 425 px wide and the statbar half of that, 212.5 px.
            float NaturalCastbarWidth = 425f;

            if (boundsRoot == null)
            {
                boundsRoot =
                    new ElementBounds
                    {
                        Alignment = EnumDialogArea.CenterBottom,
                        BothSizing = ElementSizing.Fixed,
                        fixedWidth = NaturalCastbarWidth,
                        fixedHeight = 100
                    }.WithFixedAlignmentOffset(-60, -120 + VerticalSpacingBetweenHudElements);
            }

            if (boundsCastbar == null)
            {
                // Statbar 8 px tall, placed at (60, -13) within the screen's centre-bottom area.
                boundsCastbar = ElementStdBounds.Statbar(EnumDialogArea.CenterBottom, NaturalCastbarWidth / 2).WithFixedHeight(8).WithFixedPosition(60, -14 + 1);
            }


            if (boundsMainBG == null)
            {
                boundsMainBG =
                    ElementBounds.Fixed(0, 0, 544, 300);
            }

            if (boundsBG == null)
            {
                boundsBG =
                    ElementBounds.Fill.WithFixedPadding(0);
                boundsBG.BothSizing = ElementSizing.FitToChildren;
                boundsBG.WithChildren(boundsMainBG);
            }
            
            // Composes before the player entity may exist. Each Compose method returns early while
            // Player is null, and OnOwnPlayerDataReceived repeats this call.
            ComposeGuisAll();
        }

        /// <summary>
        /// Called once the client has the local player's data. Only now is World.Player.Entity set,
        /// so the cast time and all composers are rebuilt.
        /// </summary>
        public override void OnOwnPlayerDataReceived()
        {
            base.OnOwnPlayerDataReceived();
            
            Player = capi.World.Player.Entity;

            RecalculateMaxCasttime();
            ComposeGuisAll();
        }

        /// <summary>
        /// Recomputes the predicted duration first because ComposeGuisManaStats writes it into the
        /// seconds-left label. The statbar composer is built before the text composer, and the text
        /// composer also rebuilds the icon composer.
        /// </summary>
        public void ComposeGuisAll()
        {
            RecalculateMaxCasttime();
            
            ComposeGuisManaBar();
            ComposeGuisManaStats();
        }

        /// <summary>
        /// Runs every 20 ms. The item and summoning staff checks are throttled to four per second,
        /// while UpdateCast runs on every tick that gets past them.
        /// </summary>
        private void OnGameTick(float dt)
        {
            if (capi.World.Player.Entity == null) return;

            Player = capi.World.Player.Entity;

            // throttled checks (not every frame)
            oneSecAccum1 += dt;
            // Accumulates tick deltas. After more than 0.25 s (about 13 ticks of 20 ms) the checks
            // run and the counter restarts at zero, dropping any overshoot.
            if (oneSecAccum1 > 0.25f)
            {
                oneSecAccum1 = 0;

                // Uses ActiveHandItemSlot here, while the Compose methods and UpdateCast read
                // RightHandItemSlot.
                ItemSlot playerRightHand = Player.ActiveHandItemSlot;
                bool IsMagicUnlocked =
                    Player.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm");

                // hide HUD when not appropriate
                bool scrollInRightHand =
                    playerRightHand?.Itemstack?.Collectible?.Code?.Path?.Contains("toolspellscroll-") == true;

                // Magic locked and no scroll held: everything is removed and the tick ends early,
                // so UpdateCast does not run. A held scroll keeps the HUD even for a player
                // without magic.
                if (!IsMagicUnlocked && !scrollInRightHand)
                {
                    RemoveCastbar(); 
                    return;
                }

                if (!playerRightHand.Empty && playerRightHand.Itemstack != null)
                {
                    // Logs a warning and ends the tick, so UpdateCast is skipped until the item
                    // has a code again.
                    if (playerRightHand?.Itemstack?.Collectible?.Code == null)
                    {
                        capi.Logger.Warning($"Null detected in Collectible or Code for itemstack: {playerRightHand?.Itemstack?.GetName()}");
                        return;
                    }

                    // Recomposes only when the held item's code path differs from the last one
                    // seen. Swapping between two stacks with the same path therefore does not
                    // rebuild.
                    string itemPath = playerRightHand.Itemstack.Collectible.Code.Path;

                    // equipped item changed >> recompose
                    if (!itemPath.Equals(PreviousItemPath))
                    {
                        PreviousItemPath = itemPath;
                        
                        ComposeGuisAll();
                        ComposeGuisSelectedSpellIcon();
                    }
                }
                else
                {
                    // unequipped >> recompose once
                    if (!PreviousItemPath.Equals("-"))
                    {
                        // "-" marks an empty hand, so the empty-hand rebuild runs once rather than
                        // every quarter second.
                        PreviousItemPath = "-";

                        ComposeGuisAll();
                        ComposeGuisSelectedSpellIcon();
                    }
                }

                // summoning staff managed summon or unbind spell
                if (!playerRightHand.Empty && playerRightHand?.Itemstack?.Item is ItemToolSummoningStaffRM)
                {
                    // The summoning staff's action depends on the locked spell, the active
                    // companion, the hovered entity and sneaking. It can therefore change while
                    // the item stays the same, which is why it is polled here.
                    string newSummoningStaffSpell = GetSummoningStaffSpellName();
                    if (!newSummoningStaffSpell.Equals(PreviousSummoningStaffSpell))
                    {
                        PreviousSummoningStaffSpell = newSummoningStaffSpell;

                        RecalculateMaxCasttime();               // update max cast time
                        ComposeGuisAll();                       // full rebuild
                        ComposeGuisSelectedSpellIcon();         // selected spell icon
                    }
                }
                else
                {
                    // GetSummoningStaffSpellName never returns an empty or blank string. Clearing
                    // this field therefore makes the next summoning staff check always see a
                    // change.
                    PreviousSummoningStaffSpell = string.Empty;
                }
            }

            // update once/tick
            UpdateCast();
        }

        /// <summary>
        /// Disposes every composer name this HUD may hold; DisposeComposer ignores absent names. It
        /// then drops the statbar reference and closes the HUD. Clearing castGuiComposed makes
        /// UpdateCast rebuild everything once a usable tool is held again.
        /// </summary>
        private void RemoveCastbar()
        {
            DisposeComposer("gui-hud-castbar-castbar_rm");
            DisposeComposer("gui-hud-castbar-castbar_rmtest");
            DisposeComposer("gui-hud-castbar-selectedspellicon_rm");
            DisposeComposer("gui-hud-castbar-selectedspellicon_rmtest");
            
            this.CastBar = null;

            castGuiComposed = false;

            TryClose();
        }
        
        /// <summary>
        /// Builds the gui-hud-castbar-castbar_rmtest composer, which holds only the cyan statbar,
        /// and stores that statbar in CastBar for UpdateCast. Returns unchanged while the player or
        /// its attributes are missing. Removes everything for an empty hand or for an item that is
        /// none of the five tool types.
        /// </summary>
        public void ComposeGuisManaBar()
        {
            Player = capi.World?.Player?.Entity;
            if (Player == null)
            {
                return;
            }

            SyncedTreeAttribute playerAttribute = Player.WatchedAttributes;
            if (playerAttribute == null)
            {
                return;
            }

            ItemSlot rightHand = Player.RightHandItemSlot;
            // Same empty-hand guard as in the other Compose methods and in UpdateCast.
            if (rightHand == null || rightHand.Empty || rightHand.Itemstack == null)
            {
                RemoveCastbar();
                return;
            }

            Item item = rightHand?.Itemstack?.Item;
            bool IsStaff = item is ItemToolProtoWandRM;
            bool IsProtoWand = item is ItemToolStaffRM;
            bool IsSummoningStaff = item is ItemToolSummoningStaffRM;
            bool IsSpellScroll = item is ItemToolSpellScrollRM;
            bool IsBasicSpellcastingFocus = item is ItemToolBasicWandRM;
            // Only the combined result of the five type tests is used. Any item other than a proto
            // wand, staff, summoning staff, spell scroll or basic wand removes the HUD.
            if (!IsStaff && !IsProtoWand && !IsSummoningStaff && !IsSpellScroll && !IsBasicSpellcastingFocus)
            {
                RemoveCastbar();
                return;
            }

            float YPositionNaturalAsSetting = 74f;
            ElementBounds elementBoundsNaturalShift = ElementBounds.Fixed(386, YPositionNaturalAsSetting, 48, 32);  // colored cast seperator

            ElementBounds elementBoundsRight = ElementBounds.Fixed(121, -8, 32, 32).WithScale(2);       // right larger one (slot)


            ElementBounds elementBoundsRight0 = ElementBounds.Fixed(324, 0, 32, 32).WithScale(1);       // right smaller one (slot)

            ElementBounds elementBoundsStaff2 = ElementBounds.Fixed(192, 0, 32, 32).WithScale(1);       // left smaller one (slot)

            ElementBounds textBounds = ElementBounds.Fixed(62, -70, 200, 42).WithScale(1).WithAlignment(EnumDialogArea.CenterMiddle);

            string composerName = "gui-hud-castbar-castbar_rmtest";
            // Disposes the old composer under this name before creating the new one, so a rebuild
            // never leaves the previous composer registered.
            DisposeComposer(composerName);
            Composers[composerName] = capi.Gui.CreateCompo(composerName, boundsRoot);
            GuiComposer composer = Composers[composerName];

            // mana bar
            if (!Player.RightHandItemSlot.Empty && Player.RightHandItemSlot.Itemstack.Class.Equals(EnumItemClass.Item) && (Player.RightHandItemSlot.Itemstack.Item is ItemToolStaffRM || Player.RightHandItemSlot.Itemstack.Item is ItemToolSummoningStaffRM || Player.RightHandItemSlot.Itemstack.Item is ItemToolBasicWandRM || Player.RightHandItemSlot.Itemstack.Item is ItemToolProtoWandRM || Player.RightHandItemSlot.Itemstack.Item is ItemToolSpellScrollRM))
            {
                // Cyan statbar keyed caststatbar, placed at the 212.5×8 px castbar bounds.
                composer.AddStatbar(boundsCastbar, ColorUtil.Hex2Doubles("#00e0ff", 1), "caststatbar");
            }
            // Looks the statbar up by the key given to AddStatbar.
            CastBar = composer.GetStatbar("caststatbar");
            // The new statbar holds no values yet, so the next UpdateCast draws it even when the
            // cast times are unchanged.
            lastCastTimer = -1f;
            lastMaxCastTimer = -1f;


            Composers[composerName] = composer;
            Composers[composerName].Compose(true);
            // Opens the HUD if it is closed, so every rebuild also makes it visible.
            TryOpen();
        }
        
        /// <summary>
        /// Builds the gui-hud-castbar-castbar_rm composer: the seconds-left label, the selected
        /// slot number with its wrap-around neighbours, and the selected spell's localized name,
        /// all chosen by the held tool's type and tier. It then rebuilds the icon composer. This
        /// text is fixed when the composer is built; only the statbar changes from tick to tick.
        /// </summary>
        public void ComposeGuisManaStats()
        {
            Player = capi.World?.Player?.Entity;
            if (Player == null)
            {
                return;
            }

            SyncedTreeAttribute playerAttribute = Player.WatchedAttributes;
            if (playerAttribute == null)
            {
                return;
            }

            // Same player, attribute, empty-hand and tool-type guards as ComposeGuisManaBar.
            ItemSlot rightHand = Player.RightHandItemSlot;
            if (rightHand == null || rightHand.Empty || rightHand.Itemstack == null)
            {
                RemoveCastbar();
                return;
            }

            Item item = rightHand?.Itemstack?.Item;
            bool IsStaff = item is ItemToolProtoWandRM;
            bool IsProtoWand = item is ItemToolStaffRM;
            bool IsSummoningStaff = item is ItemToolSummoningStaffRM;
            bool IsSpellScroll = item is ItemToolSpellScrollRM;
            bool IsBasicSpellcastingFocus = item is ItemToolBasicWandRM;
            if (!IsStaff && !IsProtoWand && !IsSummoningStaff && !IsSpellScroll && !IsBasicSpellcastingFocus)
            {
                RemoveCastbar();
                return;
            }

            // A missing code yields an empty path, which keeps the default of 6 slots.
            string itemCode = rightHand.Itemstack?.Collectible?.Code?.Path ?? "";
            // Number of spell slots on the held staff, taken from the tier in its code path:
            // apprentice 2, magician 4, archmage 6. Any other path keeps 6.
            int staffChargeFrame = 6;

            if (itemCode.Contains("toolspellcasting-apprentice-") || itemCode.Contains("toolstaff-apprentice-"))
            {
                staffChargeFrame = 2;
            }
            else if (itemCode.Contains("toolspellcasting-magician-") || itemCode.Contains("toolstaff-magician-"))
            {
                staffChargeFrame = 4;
            }
            else if (itemCode.Contains("toolspellcasting-archmage-") || itemCode.Contains("toolstaff-archmage-"))
            {
                staffChargeFrame = 6;
            }

            // Turns the 0-based selected slot s into 1-based neighbour numbers that wrap around
            // the tier's slot count. For a magician staff (4 slots) with s = 0, the offset is 1,
            // current is (1 % 4) + 1 = 2 and previous is ((1 - 2 + 4) % 4) + 1 = 4, so the labels
            // read 4, Slot 1, 2. With s = 3 they read 3, Slot 4, 1.
            int wandWandChargeIndexOffsetForPrevious = playerAttribute.GetInt("entitybehavior-castingtool-currentlyselectedspell-sanctumslot_rm") + 1;
            int wandChargeCurrent = (wandWandChargeIndexOffsetForPrevious % staffChargeFrame) + 1;
            int wandChargePrev = ((wandWandChargeIndexOffsetForPrevious - 2 + staffChargeFrame) % staffChargeFrame) + 1;
            
            // -------------

            int magicChargeFrame = 3;
            // Defaults to three slots read from the tier 1 attribute. The checks below replace
            // both the count and the attribute for tier 1, 2 and 3 proto wands.
            int wandTier1WandChargeIndexOffsetForPrevious = playerAttribute.GetInt("entitybehavior-castingtoolwandtier1-currentlyselectedspell-sanctumslot_rm") + 1;

            if (itemCode.Contains("toolprotowand-") && itemCode.Contains("-tier1"))
            {
                magicChargeFrame = 1;
                wandTier1WandChargeIndexOffsetForPrevious = playerAttribute.GetInt("entitybehavior-castingtoolwandtier1-currentlyselectedspell-sanctumslot_rm") + 1;
            }
            else if (itemCode.Contains("toolprotowand-") && itemCode.Contains("-tier2"))
            {
                magicChargeFrame = 2;
                wandTier1WandChargeIndexOffsetForPrevious = playerAttribute.GetInt("entitybehavior-castingtoolwandtier2-currentlyselectedspell-sanctumslot_rm") + 1;
            }
            else if (itemCode.Contains("toolprotowand-") && itemCode.Contains("-tier3"))
            {
                magicChargeFrame = 3;
                wandTier1WandChargeIndexOffsetForPrevious = playerAttribute.GetInt("entitybehavior-castingtoolwandtier3-currentlyselectedspell-sanctumslot_rm") + 1;
            }
            
            // Same wrap-around as the staff numbers. A tier 2 wand (2 slots) with s = 1 gives
            // offset 2, current (2 % 2) + 1 = 1 and previous ((2 - 2 + 2) % 2) + 1 = 1, so both
            // neighbours show 1. With a single slot, both always show 1.
            int wandTier1WandChargeCurrent = (wandTier1WandChargeIndexOffsetForPrevious % magicChargeFrame) + 1;
            int wandTier1WandChargePrev = ((wandTier1WandChargeIndexOffsetForPrevious - 2 + magicChargeFrame) % magicChargeFrame) + 1;

            // Bounds for the seconds-left label, centred in the root.
            ElementBounds elementBoundsNaturalShift = ElementBounds.Fixed(64, 72, 48, 32).WithScale(1).WithAlignment(EnumDialogArea.CenterMiddle);  // colored cast seperator

            ElementBounds elementBoundsRight = ElementBounds.Fixed(121, -8, 32, 32).WithScale(2);       // right larger one (slot)

            ElementBounds elementBoundsRight0 = ElementBounds.Fixed(324, 0, 32, 32).WithScale(1);       // right smaller one (slot)

            ElementBounds elementBoundsStaff2 = ElementBounds.Fixed(192, 0, 32, 32).WithScale(1);       // left smaller one (slot)


            // Spell name line, 70 px above the centre.
            ElementBounds textBounds = ElementBounds.Fixed(62, -70, 200, 42).WithScale(1).WithAlignment(EnumDialogArea.CenterMiddle);

            string composerName = "gui-hud-castbar-castbar_rm";
            DisposeComposer(composerName);
            Composers[composerName] = capi.Gui.CreateCompo(composerName, boundsRoot);
            GuiComposer composer = Composers[composerName];

            if (!Player.RightHandItemSlot.Empty && Player.RightHandItemSlot.Itemstack.Class.Equals(EnumItemClass.Item) && (Player.RightHandItemSlot.Itemstack.Item is ItemToolStaffRM || Player.RightHandItemSlot.Itemstack.Item is ItemToolSummoningStaffRM || Player.RightHandItemSlot.Itemstack.Item is ItemToolBasicWandRM || Player.RightHandItemSlot.Itemstack.Item is ItemToolProtoWandRM || Player.RightHandItemSlot.Itemstack.Item is ItemToolSpellScrollRM))
            {
                // The two ranges are disjoint, so at most one label is added. None is added once
                // Maxcasttime ≤ Currentcasttime, including when no cast is set and both are 0. The
                // remaining time is floored: 3.5 - 1.2 = 2.3 shows "2s" in white, while 0.6 left
                // shows "0s" in the reddish colour of the second branch.
                if (Maxcasttime > Currentcasttime && Maxcasttime - Currentcasttime > 1)
                {
                    composer.AddDynamicText(Math.Floor(Maxcasttime - Currentcasttime).ToString("0") + "s", CairoFont.WhiteDetailText().WithFontSize(17).WithWeight(FontWeight.Bold).WithColor(ColorUtil.WhiteArgbDouble).WithStroke(ColorUtil.BlackArgbDouble, 3).WithOrientation(EnumTextOrientation.Center), elementBoundsNaturalShift, "casttimershow1");
                }
                if (Maxcasttime > Currentcasttime && Maxcasttime - Currentcasttime <= 1)
                {
                    composer.AddDynamicText(Math.Floor(Maxcasttime - Currentcasttime).ToString("0") + "s", CairoFont.WhiteDetailText().WithFontSize(17).WithWeight(FontWeight.Bold).WithColor(ColorUtil.Hex2Doubles("#ff8484")).WithStroke(ColorUtil.BlackArgbDouble, 3).WithOrientation(EnumTextOrientation.Center), elementBoundsNaturalShift, "casttimershow2");
                }

                // Staff: the large label shows s + 1 and the small left and right labels show the
                // wrap-around neighbours. The name comes from the key
                // dravolor:item-grimoire-{spell}, falling back to the nospell entry when the
                // attribute is absent.
                if (Player.RightHandItemSlot.Itemstack.Item is ItemToolStaffRM)
                {
                    composer.AddDynamicText($"Slot {playerAttribute.GetInt("entitybehavior-castingtool-currentlyselectedspell-sanctumslot_rm") + 1}", CairoFont.WhiteDetailText().WithFontSize(17).WithWeight(FontWeight.Bold).WithColor(ColorUtil.Hex2Doubles("#ffffff")).WithStroke(ColorUtil.BlackArgbDouble, 3).WithOrientation(EnumTextOrientation.Center), elementBoundsRight, "selectedspellcurrent");
                    composer.AddDynamicText($"{wandChargePrev}", CairoFont.WhiteDetailText().WithFontSize(17).WithWeight(FontWeight.Bold).WithColor(ColorUtil.Hex2Doubles("#ffffff")).WithStroke(ColorUtil.BlackArgbDouble, 3).WithOrientation(EnumTextOrientation.Center), elementBoundsStaff2, "selectedspellprev");
                    composer.AddDynamicText($"{wandChargeCurrent}", CairoFont.WhiteDetailText().WithFontSize(17).WithWeight(FontWeight.Bold).WithColor(ColorUtil.Hex2Doubles("#ffffff")).WithStroke(ColorUtil.BlackArgbDouble, 3).WithOrientation(EnumTextOrientation.Center), elementBoundsRight0, "selectedspellnext");
                    composer.AddDynamicText(Lang.Get($"dravolor:item-grimoire-{playerAttribute.GetString("entitybehavior-castingtool-currentlyselectedspell-name_rm", ESpellNames.nospell.ToString())}"), CairoFont.WhiteDetailText().WithFontSize(17).WithWeight(FontWeight.Bold).WithColor(ColorUtil.Hex2Doubles("#00ffc9")).WithStroke(ColorUtil.BlackArgbDouble, 3).WithOrientation(EnumTextOrientation.Center), textBounds, "staffselectedspellcurrentname");
                }
                
                if (Player.RightHandItemSlot.Itemstack.Item is ItemToolSummoningStaffRM)
                {
                    // Shows the current action name from GetSummoningStaffSpellName.
                    string activeSummoningStaffSpell = GetSummoningStaffSpellName();
                    composer.AddDynamicText(Lang.Get($"dravolor:item-grimoire-{activeSummoningStaffSpell}"), CairoFont.WhiteDetailText().WithFontSize(17).WithWeight(FontWeight.Bold).WithColor(ColorUtil.Hex2Doubles("#00ffc9")).WithStroke(ColorUtil.BlackArgbDouble, 3).WithOrientation(EnumTextOrientation.Center), textBounds, "summoningstaffselectedspellcurrentname");
                }
                
                // Proto wands get text only when their code path contains -tier1, -tier2 or
                // -tier3. The Slot label uses the offset, which is already 1-based, for the wand's
                // tier.
                if (Player.RightHandItemSlot.Itemstack.Item is ItemToolProtoWandRM)
                {
                    // Tier 1 wands have one slot, so they get no neighbour labels.
                    if (Player.RightHandItemSlot.Itemstack.Collectible.Code.Path.Contains("-tier1"))
                    {
                        composer.AddDynamicText($"Slot {wandTier1WandChargeIndexOffsetForPrevious}", CairoFont.WhiteDetailText().WithFontSize(17).WithWeight(FontWeight.Bold).WithColor(ColorUtil.Hex2Doubles("#ffffff")).WithStroke(ColorUtil.BlackArgbDouble, 3).WithOrientation(EnumTextOrientation.Center), elementBoundsRight, "wandselectedspellcurrent-tier1");
                        composer.AddDynamicText(Lang.Get($"dravolor:item-grimoire-{playerAttribute.GetString("entitybehavior-castingtoolwandtier1-currentlyselectedspell-name_rm", ESpellNames.nospell.ToString())}"), CairoFont.WhiteDetailText().WithFontSize(17).WithWeight(FontWeight.Bold).WithColor(ColorUtil.Hex2Doubles("#00ffc9")).WithStroke(ColorUtil.BlackArgbDouble, 3).WithOrientation(EnumTextOrientation.Center), textBounds, "wandselectedspellcurrentname-tier1");
                    }
                    else if (Player.RightHandItemSlot.Itemstack.Collectible.Code.Path.Contains("-tier2"))
                    {
                        composer.AddDynamicText($"Slot {wandTier1WandChargeIndexOffsetForPrevious}", CairoFont.WhiteDetailText().WithFontSize(17).WithWeight(FontWeight.Bold).WithColor(ColorUtil.Hex2Doubles("#ffffff")).WithStroke(ColorUtil.BlackArgbDouble, 3).WithOrientation(EnumTextOrientation.Center), elementBoundsRight, "wandselectedspellcurrent-tier2");
                        composer.AddDynamicText($"{wandTier1WandChargePrev}", CairoFont.WhiteDetailText().WithFontSize(17).WithWeight(FontWeight.Bold).WithColor(ColorUtil.Hex2Doubles("#ffffff")).WithStroke(ColorUtil.BlackArgbDouble, 3).WithOrientation(EnumTextOrientation.Center), elementBoundsStaff2, "selectedspellprev-tier2");
                        composer.AddDynamicText($"{wandTier1WandChargeCurrent}", CairoFont.WhiteDetailText().WithFontSize(17).WithWeight(FontWeight.Bold).WithColor(ColorUtil.Hex2Doubles("#ffffff")).WithStroke(ColorUtil.BlackArgbDouble, 3).WithOrientation(EnumTextOrientation.Center), elementBoundsRight0, "selectedspellnext-tier2");
                        composer.AddDynamicText(Lang.Get($"dravolor:item-grimoire-{playerAttribute.GetString("entitybehavior-castingtoolwandtier2-currentlyselectedspell-name_rm", ESpellNames.nospell.ToString())}"), CairoFont.WhiteDetailText().WithFontSize(17).WithWeight(FontWeight.Bold).WithColor(ColorUtil.Hex2Doubles("#00ffc9")).WithStroke(ColorUtil.BlackArgbDouble, 3).WithOrientation(EnumTextOrientation.Center), textBounds, "wandselectedspellcurrentname-tier2");
                    }
                    else if (Player.RightHandItemSlot.Itemstack.Collectible.Code.Path.Contains("-tier3"))
                    {
                        composer.AddDynamicText($"Slot {wandTier1WandChargeIndexOffsetForPrevious}", CairoFont.WhiteDetailText().WithFontSize(17).WithWeight(FontWeight.Bold).WithColor(ColorUtil.Hex2Doubles("#ffffff")).WithStroke(ColorUtil.BlackArgbDouble, 3).WithOrientation(EnumTextOrientation.Center), elementBoundsRight, "wandselectedspellcurrent-tier3");
                        composer.AddDynamicText($"{wandTier1WandChargePrev}", CairoFont.WhiteDetailText().WithFontSize(17).WithWeight(FontWeight.Bold).WithColor(ColorUtil.Hex2Doubles("#ffffff")).WithStroke(ColorUtil.BlackArgbDouble, 3).WithOrientation(EnumTextOrientation.Center), elementBoundsStaff2, "selectedspellprev-tier3");
                        composer.AddDynamicText($"{wandTier1WandChargeCurrent}", CairoFont.WhiteDetailText().WithFontSize(17).WithWeight(FontWeight.Bold).WithColor(ColorUtil.Hex2Doubles("#ffffff")).WithStroke(ColorUtil.BlackArgbDouble, 3).WithOrientation(EnumTextOrientation.Center), elementBoundsRight0, "selectedspellnext-tier3");
                        composer.AddDynamicText(Lang.Get($"dravolor:item-grimoire-{playerAttribute.GetString("entitybehavior-castingtoolwandtier3-currentlyselectedspell-name_rm", ESpellNames.nospell.ToString())}"), CairoFont.WhiteDetailText().WithFontSize(17).WithWeight(FontWeight.Bold).WithColor(ColorUtil.Hex2Doubles("#00ffc9")).WithStroke(ColorUtil.BlackArgbDouble, 3).WithOrientation(EnumTextOrientation.Center), textBounds, "wandselectedspellcurrentname-tier3");
                    }
                }
                
                if (Player.RightHandItemSlot.Itemstack.Item is ItemToolSpellScrollRM)
                {
                    // FirstCodePart(1) is the second dash-separated part of the item's code path,
                    // e.g. foo for toolspellscroll-foo. The name is shown only when that part is a
                    // known spell key.
                    if(DravoLor.FullSpellDictionary.ContainsKey(Player.RightHandItemSlot.Itemstack.Collectible.FirstCodePart(1)))
                    {
                        composer.AddDynamicText(Lang.Get($"dravolor:item-grimoire-{Player.RightHandItemSlot.Itemstack?.Collectible.FirstCodePart(1)}"), CairoFont.WhiteDetailText().WithFontSize(17).WithWeight(FontWeight.Bold).WithColor(ColorUtil.Hex2Doubles("#00ffc9")).WithStroke(ColorUtil.BlackArgbDouble, 3).WithOrientation(EnumTextOrientation.Center), textBounds, "scrollselectedspellcurrentname");
                    }
                }
                
                // Runs while this composer is still being built; it replaces only its own icon
                // composer, not this one.
                ComposeGuisSelectedSpellIcon();
            }

            Composers[composerName] = composer;
            Composers[composerName].Compose(true);
            TryOpen();
        }
        
        /// <summary>
        /// Builds the gui-hud-castbar-selectedspellicon_rm composer: a tool-specific background
        /// plus the selected spell icon. Staffs and tier 2/3 proto wands also get the neighbouring
        /// slots' icons on the left and right. With magic unlocked every tool type is handled;
        /// otherwise only a held spell scroll gets its background and icon, and nothing is rebuilt
        /// for other tools.
        /// </summary>
        public void ComposeGuisSelectedSpellIcon()
        {
            Player = capi.World?.Player?.Entity;
            if (Player == null)
            {
                return;
            }

            SyncedTreeAttribute playerAttribute = Player.WatchedAttributes;
            if (playerAttribute == null)
            {
                return;
            }

            ItemSlot rightHand = Player.RightHandItemSlot;
            if (rightHand == null || rightHand.Empty || rightHand.Itemstack == null)
            {
                RemoveCastbar();
                return;
            }

            Item item = rightHand?.Itemstack?.Item;
            bool IsStaff = item is ItemToolProtoWandRM;
            bool IsProtoWand = item is ItemToolStaffRM;
            bool IsSummoningStaff = item is ItemToolSummoningStaffRM;
            bool IsSpellScroll = item is ItemToolSpellScrollRM;
            bool IsBasicSpellcastingFocus = item is ItemToolBasicWandRM;
            if (!IsStaff && !IsProtoWand && !IsSummoningStaff && !IsSpellScroll && !IsBasicSpellcastingFocus) 
            {
                RemoveCastbar();
                return;
            }

            // Requires the attribute to exist and be true; a missing attribute falls through to
            // the scroll-only branch.
            if (playerAttribute.HasAttribute(IsMagicUnlockedTextOnly) && playerAttribute.GetBool(IsMagicUnlockedTextOnly))
            {
                if(Player.RightHandItemSlot.Itemstack == null)
                {
                    float VerticalSpacingBetweenHudElements = 40;

                    ElementBounds boundsRoot = ElementStdBounds.AutosizedMainDialog.WithAlignment(EnumDialogArea.CenterBottom);

                    ElementBounds boundsMain = ElementBounds.Fixed(0, 64 + VerticalSpacingBetweenHudElements, 200, 100);
                    ElementBounds boundsButtons = ElementBounds.Fill.WithFixedPadding(0, 0);
                    boundsButtons.BothSizing = ElementSizing.FitToChildren;
                    boundsButtons.WithChildren(boundsMain);


                    ElementBounds boundsSpellIcon = ElementBounds.Fixed(34, 0, 32, 32);    // shared one for scrolls, has no strict slot count or positions

                    if(!DravoLor.FullSpellDictionary.ContainsKey(playerAttribute.GetString(CastingToolCurrentlySelectedSpellNameTextOnly)))
                    {
                        playerAttribute.SetString(CastingToolCurrentlySelectedSpellNameTextOnly, ESpellNames.nospell.ToString());
                    }


                    string composerName = "gui-hud-castbar-selectedspellicon_rm";
                    DisposeComposer(composerName);
                    Composers[composerName] =
                        capi.Gui
                        .CreateCompo(composerName, boundsRoot)
                        .BeginChildElements(boundsButtons)
                        .EndChildElements()
                        .Compose(true);
                    
                    TryOpen();
                    return;
                }

                float VerticalSpacingBetweenHudElements2 = 80;
                float GrimoireBgYPadding = 9;

                // Icon panel with a 230×120 main area at y = 144 (64 + 80), aligned to the
                // screen's bottom centre.
                ElementBounds boundsRoot2 = ElementStdBounds.AutosizedMainDialog.WithAlignment(EnumDialogArea.CenterBottom);
                ElementBounds boundsMain2 = ElementBounds.Fixed(0, 64 + VerticalSpacingBetweenHudElements2, 230, 120);
                ElementBounds boundsButtons2 = ElementBounds.Fill.WithFixedPadding(0, 0);
                boundsButtons2.BothSizing = ElementSizing.FitToChildren;
                boundsButtons2.WithChildren(boundsMain2);

                // The background image covers 222×100 px starting at (4, 9).
                ElementBounds boundsGrimoireBG2 = ElementBounds.Fixed(0 + 4, GrimoireBgYPadding, 222, 100).WithScale(1);    // spell scroll bg image bounds
                float OverlayIconXPadding = 15;
                float OverlayIconYPadding = 16;

                // The centre icon sits at (42.25 + 7.5, 3.5 + 8) = (49.75, 11.5), 32 px scaled by
                // 1.75 to 56 px. The side icons are 32 px, at (165, 32) on the right and (33, 32)
                // on the left.
                ElementBounds boundsSpellIcon2 = ElementBounds.Fixed(42.25f + (OverlayIconXPadding * 0.5f), 3.5f + (OverlayIconYPadding * 0.5f), 32, 32).WithScale(1.75);    // shared one for scrolls, has no strict slot count or positions

                ElementBounds boundsSelectedSpellIcon2 = ElementBounds.Fixed(150 + OverlayIconXPadding, 16 + OverlayIconYPadding, 32, 32).WithScale(1);     // right side selected staff icon bounds
                ElementBounds boundsPreviousSpellIcon2 = ElementBounds.Fixed(18 + OverlayIconXPadding, 16 + OverlayIconYPadding, 32, 32).WithScale(1);  // left side selected staff icon bounds

                // Writes nospell into the watched attributes when the selected staff spell name is
                // not a known spell. The centre staff icon below is then built from nospell
                // instead of the unknown name.
                if(!DravoLor.FullSpellDictionary.ContainsKey(playerAttribute.GetString(CastingToolCurrentlySelectedSpellNameTextOnly)))
                {
                    playerAttribute.SetString(CastingToolCurrentlySelectedSpellNameTextOnly, ESpellNames.nospell.ToString());
                }

                // Staff slot counts again, this time matched on the tier part alone. These are
                // separate ifs, so if a path contains several tier parts the last match wins.
                int staffChargeFrame2 = 6;

                if (!Player.RightHandItemSlot.Empty && Player.RightHandItemSlot.Itemstack.Collectible.Code.Path.Contains("-apprentice-")) { staffChargeFrame2 = 2; }
                if (!Player.RightHandItemSlot.Empty && Player.RightHandItemSlot.Itemstack.Collectible.Code.Path.Contains("-magician-")) { staffChargeFrame2 = 4; }
                if (!Player.RightHandItemSlot.Empty && Player.RightHandItemSlot.Itemstack.Collectible.Code.Path.Contains("-archmage-")) { staffChargeFrame2 = 6; }

                // This wrap-around is 0-based: next = (s + 1) % n and previous = (s - 1 + n) % n,
                // and adding 1 to each gives the slotN attribute key. A magician staff (n = 4)
                // with s = 3 reads slot1 as next and slot3 as previous; with s = 0 it reads slot2
                // and slot4.
                int wandWandChargeIndexOffsetForPrevious2 = playerAttribute.GetInt("entitybehavior-castingtool-currentlyselectedspell-sanctumslot_rm");
                int wandChargeCurrent2 = (wandWandChargeIndexOffsetForPrevious2 + 1) % staffChargeFrame2;
                int wandChargePrev2 = (wandWandChargeIndexOffsetForPrevious2 - 1 + staffChargeFrame2) % staffChargeFrame2;

                string wandStaffNextSpell = playerAttribute.GetString($"entitybehavior-memorizedspellfromsanctum-slot{wandChargeCurrent2 + 1}-name_rm", ESpellNames.nospell.ToString());
                string wandStaffPrevSpell = playerAttribute.GetString($"entitybehavior-memorizedspellfromsanctum-slot{wandChargePrev2 + 1}-name_rm", ESpellNames.nospell.ToString());

                // -------------

                int magicChargeFrame2 = 1;

                // With one slot both indexes are always 0, so both names are read from slot1.
                // wandTier1SelectedSpell ends up holding the following slot's spell and
                // wandTier1NextSpell the preceding slot's spell; they are drawn on the right and
                // left icons respectively.
                int wandTier1WandChargeIndexOffsetForPrevious2 = playerAttribute.GetInt("entitybehavior-castingtoolwandtier1-currentlyselectedspell-sanctumslot_rm");
                int wandTier1WandChargeCurrent2 = (wandTier1WandChargeIndexOffsetForPrevious2 + 1) % magicChargeFrame2;
                int wandTier1WandChargePrev2 = (wandTier1WandChargeIndexOffsetForPrevious2 - 1 + magicChargeFrame2) % magicChargeFrame2;

                string wandTier1SelectedSpell = playerAttribute.GetString($"entitybehavior-memorizedspellfromwandtier1-slot{wandTier1WandChargeCurrent2 + 1}-name_rm", ESpellNames.nospell.ToString());
                string wandTier1NextSpell = playerAttribute.GetString($"entitybehavior-memorizedspellfromwandtier1-slot{wandTier1WandChargePrev2 + 1}-name_rm", ESpellNames.nospell.ToString());

                // The tier blocks replace the values above. Tier 2 and tier 3 use slot index 0,
                // like the text layer and the cast time, when the attribute is missing.
                if (!Player.RightHandItemSlot.Empty && Player.RightHandItemSlot.Itemstack.Collectible.Code.Path.Contains("-tier1"))
                {
                    magicChargeFrame2 = 1;

                    wandTier1WandChargeIndexOffsetForPrevious2 = playerAttribute.GetInt("entitybehavior-castingtoolwandtier1-currentlyselectedspell-sanctumslot_rm");
                    wandTier1WandChargeCurrent2 = (wandTier1WandChargeIndexOffsetForPrevious2 + 1) % magicChargeFrame2;
                    wandTier1WandChargePrev2 = (wandTier1WandChargeIndexOffsetForPrevious2 - 1 + magicChargeFrame2) % magicChargeFrame2;

                    wandTier1SelectedSpell = playerAttribute.GetString($"entitybehavior-memorizedspellfromwandtier1-slot{wandTier1WandChargeCurrent2 + 1}-name_rm", ESpellNames.nospell.ToString());
                    wandTier1NextSpell = playerAttribute.GetString($"entitybehavior-memorizedspellfromwandtier1-slot{wandTier1WandChargePrev2 + 1}-name_rm", ESpellNames.nospell.ToString());
                }
                // Tier 2 with s = 1: next is (1 + 1) % 2 = 0 and previous is (1 - 1 + 2) % 2 = 0,
                // so both side icons come from slot1.
                if (!Player.RightHandItemSlot.Empty && Player.RightHandItemSlot.Itemstack.Collectible.Code.Path.Contains("-tier2"))
                {
                    magicChargeFrame2 = 2;

                    wandTier1WandChargeIndexOffsetForPrevious2 = playerAttribute.GetInt("entitybehavior-castingtoolwandtier2-currentlyselectedspell-sanctumslot_rm", 0);
                    wandTier1WandChargeCurrent2 = (wandTier1WandChargeIndexOffsetForPrevious2 + 1) % magicChargeFrame2;
                    wandTier1WandChargePrev2 = (wandTier1WandChargeIndexOffsetForPrevious2 - 1 + magicChargeFrame2) % magicChargeFrame2;

                    wandTier1SelectedSpell = playerAttribute.GetString($"entitybehavior-memorizedspellfromwandtier2-slot{wandTier1WandChargeCurrent2 + 1}-name_rm", ESpellNames.nospell.ToString());
                    wandTier1NextSpell = playerAttribute.GetString($"entitybehavior-memorizedspellfromwandtier2-slot{wandTier1WandChargePrev2 + 1}-name_rm", ESpellNames.nospell.ToString());
                }
                // Tier 3 with s = 2: next is (2 + 1) % 3 = 0, giving slot1, and previous is (2 - 1
                // + 3) % 3 = 1, giving slot2.
                if (!Player.RightHandItemSlot.Empty && Player.RightHandItemSlot.Itemstack.Collectible.Code.Path.Contains("-tier3"))
                {
                    magicChargeFrame2 = 3;

                    wandTier1WandChargeIndexOffsetForPrevious2 = playerAttribute.GetInt("entitybehavior-castingtoolwandtier3-currentlyselectedspell-sanctumslot_rm", 0);
                    wandTier1WandChargeCurrent2 = (wandTier1WandChargeIndexOffsetForPrevious2 + 1) % magicChargeFrame2;
                    wandTier1WandChargePrev2 = (wandTier1WandChargeIndexOffsetForPrevious2 - 1 + magicChargeFrame2) % magicChargeFrame2;

                    wandTier1SelectedSpell = playerAttribute.GetString($"entitybehavior-memorizedspellfromwandtier3-slot{wandTier1WandChargeCurrent2 + 1}-name_rm", ESpellNames.nospell.ToString());
                    wandTier1NextSpell = playerAttribute.GetString($"entitybehavior-memorizedspellfromwandtier3-slot{wandTier1WandChargePrev2 + 1}-name_rm", ESpellNames.nospell.ToString());
                }


                string composerName2 = "gui-hud-castbar-selectedspellicon_rm";
                DisposeComposer(composerName2);
                // Each AddIf block adds its images only when its condition holds. A scroll with a
                // known spell gets the scroll background and its icon; a tier 1 proto wand gets a
                // fixed transmutation1 icon; tier 2 and 3 wands get the following, selected and
                // preceding spell icons. Staffs get a tier background and, unless the path
                // contains -inert, three slot icons. A slot index at or beyond 2, 4 or 6 for
                // apprentice, magician or archmage paths adds the unusable-spell image at the
                // centre icon; for example, an apprentice staff with s = 2. A summoning staff gets
                // its current action's icon.
                Composers[composerName2] =
                    capi.Gui
                    .CreateCompo(composerName2, boundsRoot2)
                    .BeginChildElements(boundsButtons2)

                        .AddIf(!Player.RightHandItemSlot.Empty && Player.RightHandItemSlot.Itemstack.Collectible.Code.Path.Contains("toolspellscroll-") && DravoLor.FullSpellDictionary.ContainsKey(Player.RightHandItemSlot.Itemstack.Collectible.FirstCodePart(1)))
                            .AddStaticImage(new AssetLocation("dravolor:huds/hudspellscroll-bg.png"), boundsGrimoireBG2, Operator.Over)
                            .AddStaticImage(new AssetLocation($"dravolor:items/spells/{Player.RightHandItemSlot.Itemstack.Collectible.FirstCodePart(1)}.png"), boundsSpellIcon2, Operator.Over)
                        .EndIf()


                        .AddIf(!Player.RightHandItemSlot.Empty && Player.RightHandItemSlot.Itemstack.Item is ItemToolProtoWandRM && Player.RightHandItemSlot.Itemstack.Collectible.Code.Path.Contains("-tier1"))
                            .AddStaticImage(new AssetLocation("dravolor", "huds/hudwandspell-tier1-bg.png"), boundsGrimoireBG2, Operator.Over)
                            .AddStaticImage(new AssetLocation($"dravolor:items/spells/{ESpellNames.transmutation1.ToString()}.png"), boundsSpellIcon2, Operator.Over)
                        .EndIf()


                        .AddIf(!Player.RightHandItemSlot.Empty && Player.RightHandItemSlot.Itemstack.Item is ItemToolProtoWandRM && Player.RightHandItemSlot.Itemstack.Collectible.Code.Path.Contains("-tier2"))
                            .AddStaticImage(new AssetLocation("dravolor", "huds/hudwandspell-tier2-bg.png"), boundsGrimoireBG2, Operator.Over)
                            .AddStaticImage(new AssetLocation($"dravolor:items/spells/{wandTier1SelectedSpell}.png"), boundsSelectedSpellIcon2, Operator.Over)
                            .AddStaticImage(new AssetLocation($"dravolor:items/spells/{playerAttribute.GetString(CastingToolCurrentlySelectedWandTier2SpellNameTextOnly)}.png"), boundsSpellIcon2, Operator.Over)
                            .AddStaticImage(new AssetLocation($"dravolor:items/spells/{wandTier1NextSpell}.png"), boundsPreviousSpellIcon2, Operator.Over)
                        .EndIf()


                        .AddIf(!Player.RightHandItemSlot.Empty && Player.RightHandItemSlot.Itemstack.Item is ItemToolProtoWandRM && Player.RightHandItemSlot.Itemstack.Collectible.Code.Path.Contains("-tier3"))
                            .AddStaticImage(new AssetLocation("dravolor", "huds/hudwandspell-tier3-bg.png"), boundsGrimoireBG2, Operator.Over)
                            .AddStaticImage(new AssetLocation($"dravolor:items/spells/{wandTier1SelectedSpell}.png"), boundsSelectedSpellIcon2, Operator.Over)
                            .AddStaticImage(new AssetLocation($"dravolor:items/spells/{playerAttribute.GetString(CastingToolCurrentlySelectedWandTier3SpellNameTextOnly)}.png"), boundsSpellIcon2, Operator.Over)
                            .AddStaticImage(new AssetLocation($"dravolor:items/spells/{wandTier1NextSpell}.png"), boundsPreviousSpellIcon2, Operator.Over)
                        .EndIf()


                        .AddIf(!Player.RightHandItemSlot.Empty && Player.RightHandItemSlot.Itemstack.Item is ItemToolStaffRM && Player.RightHandItemSlot.Itemstack.Collectible.Code.Path.Contains("-apprentice-"))
                            .AddStaticImage(new AssetLocation("dravolor", "huds/hudstaffspell-tier1-bg.png"), boundsGrimoireBG2, Operator.Over)
                        .EndIf()


                        .AddIf(!Player.RightHandItemSlot.Empty && Player.RightHandItemSlot.Itemstack.Item is ItemToolStaffRM && Player.RightHandItemSlot.Itemstack.Collectible.Code.Path.Contains("-magician-"))
                            .AddStaticImage(new AssetLocation("dravolor", "huds/hudstaffspell-tier2-bg.png"), boundsGrimoireBG2, Operator.Over)
                        .EndIf()


                        .AddIf(!Player.RightHandItemSlot.Empty && Player.RightHandItemSlot.Itemstack.Item is ItemToolStaffRM && Player.RightHandItemSlot.Itemstack.Collectible.Code.Path.Contains("-archmage-"))
                            .AddStaticImage(new AssetLocation("dravolor", "huds/hudstaffspell-tier3-bg.png"), boundsGrimoireBG2, Operator.Over)
                        .EndIf()


                        .AddIf(!Player.RightHandItemSlot.Empty && Player.RightHandItemSlot.Itemstack.Item is ItemToolStaffRM && !Player.RightHandItemSlot.Itemstack.Collectible.Code.Path.Contains("-inert"))
                            .AddStaticImage(new AssetLocation("dravolor", $"items/spells/{wandStaffNextSpell}.png"), boundsSelectedSpellIcon2, Operator.Over)
                            .AddStaticImage(new AssetLocation("dravolor", $"items/spells/{playerAttribute.GetString(CastingToolCurrentlySelectedSpellNameTextOnly)}.png"), boundsSpellIcon2, Operator.Over)
                            .AddStaticImage(new AssetLocation("dravolor", $"items/spells/{wandStaffPrevSpell}.png"), boundsPreviousSpellIcon2, Operator.Over)
                        .EndIf()


                        // selected slot beyond the staff's usable slot count
                        .AddIf((!Player.RightHandItemSlot.Empty && Player.RightHandItemSlot.Itemstack.Item is ItemToolStaffRM && Player.RightHandItemSlot.Itemstack.Collectible.Code.Path.Contains("-apprentice-") && wandWandChargeIndexOffsetForPrevious2 >= 2)
                            || (Player.RightHandItemSlot.Itemstack.Collectible.Code.Path.Contains("-magician-") && wandWandChargeIndexOffsetForPrevious2 >= 4)
                            || (Player.RightHandItemSlot.Itemstack.Collectible.Code.Path.Contains("-archmage-") && wandWandChargeIndexOffsetForPrevious2 >= 6))
                            .AddStaticImage(new AssetLocation("dravolor", "huds/hudstaffspell-unusablespell.png"), boundsSpellIcon2, Operator.Over)
                        .EndIf()


                        .AddIf(!Player.RightHandItemSlot.Empty && Player.RightHandItemSlot.Itemstack.Class.Equals(EnumItemClass.Item) && Player.RightHandItemSlot.Itemstack.Item is ItemToolSummoningStaffRM)
                            .AddStaticImage(new AssetLocation("dravolor:huds/hudsummoningstaffspell-tier1-bg.png"), boundsGrimoireBG2, Operator.Over)
                            .AddStaticImage(new AssetLocation($"dravolor:items/spells/{GetSummoningStaffSpellName()}.png"), boundsSpellIcon2, Operator.Over)
                        .EndIf()
                    .EndChildElements()
                    .Compose(true);
                
                // Opens the HUD, so holding a tool with magic unlocked keeps it visible.
                TryOpen();

                return;
            }
            else
            {
                // Magic not unlocked: only a held spell scroll is shown. Without a scroll, this
                // method leaves the existing icon composer as it is.
                ItemSlot playerRightHand = Player.ActiveHandItemSlot;
                bool IsMagicUnlocked = Player.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm");
                bool fullCondition = playerRightHand?.Itemstack?.Collectible?.Code?.Path?.Contains("toolspellscroll-") == true;

                if (!IsMagicUnlocked && fullCondition)
                {
                    float VerticalSpacingBetweenHudElements2 = 80;
                    float GrimoireBgYPadding = 9;

                    ElementBounds boundsRoot2 = ElementStdBounds.AutosizedMainDialog.WithAlignment(EnumDialogArea.CenterBottom);
                    ElementBounds boundsMain2 = ElementBounds.Fixed(0, 64 + VerticalSpacingBetweenHudElements2, 230, 120);
                    ElementBounds boundsButtons2 = ElementBounds.Fill.WithFixedPadding(0, 0);
                    boundsButtons2.BothSizing = ElementSizing.FitToChildren;
                    boundsButtons2.WithChildren(boundsMain2);

                    ElementBounds boundsGrimoireBG2 = ElementBounds.Fixed(0 + 4, GrimoireBgYPadding, 222, 100).WithScale(1);    // spell scroll bg image bounds
                    float OverlayIconXPadding = 15;
                    float OverlayIconYPadding = 16;

                    ElementBounds boundsSpellIcon = ElementBounds.Fixed(34, 0, 32, 32);

                    // Same sanitizing of the selected staff spell name as in the unlocked branch.
                    if(!DravoLor.FullSpellDictionary.ContainsKey(playerAttribute.GetString(CastingToolCurrentlySelectedSpellNameTextOnly)))
                    {
                        playerAttribute.SetString(CastingToolCurrentlySelectedSpellNameTextOnly, ESpellNames.nospell.ToString());
                    }

                    ElementBounds boundsSpellIcon2 = ElementBounds.Fixed(42.25f + (OverlayIconXPadding * 0.5f), 3.5f + (OverlayIconYPadding * 0.5f), 32, 32).WithScale(1.75);    // shared one for scrolls, has no strict slot count or positions


                    string composerName = "gui-hud-castbar-selectedspellicon_rm";
                    DisposeComposer(composerName);
                    // Only the scroll block exists here, drawn at the same background and
                    // centre-icon bounds as in the unlocked branch.
                    Composers[composerName] =
                        capi.Gui
                        .CreateCompo(composerName, boundsRoot2)
                        .BeginChildElements(boundsButtons2)

                            .AddIf(!Player.RightHandItemSlot.Empty && Player.RightHandItemSlot.Itemstack.Collectible.Code.Path.Contains("toolspellscroll-") && DravoLor.FullSpellDictionary.ContainsKey(Player.RightHandItemSlot.Itemstack.Collectible.FirstCodePart(1)))
                                .AddStaticImage(new AssetLocation("dravolor:huds/hudspellscroll-bg.png"), boundsGrimoireBG2, Operator.Over)
                                .AddStaticImage(new AssetLocation($"dravolor:items/spells/{Player.RightHandItemSlot.Itemstack.Collectible.FirstCodePart(1)}.png"), boundsSpellIcon2, Operator.Over)
                            .EndIf()
                        .EndChildElements()
                        .Compose(true);
                    
                    TryOpen();
                }
            }
        }
        
        /// <summary>
        /// Per-tick bridge from the watched attributes to the statbar. Removes everything for an
        /// empty hand, for anything other than a proto wand, staff, summoning staff, basic wand or spell
        /// scroll, and for a locked player without a scroll. After a removal it rebuilds once.
        /// Then, outside the global cooldown, it writes the current timer and duration into
        /// CastBar.
        /// </summary>
        public void UpdateCast()
        {
            Player = capi.World?.Player?.Entity;

            if (Player == null) return;

            SyncedTreeAttribute playerAttribute = Player.WatchedAttributes;
            if (playerAttribute == null) return;

            ItemSlot rightHand = Player.RightHandItemSlot;
            if (rightHand == null || rightHand.Empty || rightHand.Itemstack == null)
            {
                RemoveCastbar();  // remove if no item
                return;
            }

            Item item = rightHand.Itemstack.Item;
            bool IsProtoWand = item is ItemToolProtoWandRM;
            bool IsStaff = item is ItemToolStaffRM;
            bool IsSummoningStaff = item is ItemToolSummoningStaffRM;
            bool IsSpellScroll = item is ItemToolSpellScrollRM;
            bool IsBasicSpellcastingFocus = item is ItemToolBasicWandRM;
            if (!IsProtoWand && !IsStaff && !IsSummoningStaff && !IsSpellScroll && !IsBasicSpellcastingFocus)
            {
                RemoveCastbar();
                return;
            }

            bool Ismagicunlocked = playerAttribute.GetBool(IsMagicUnlockedTextOnly);

            // Scrolls work without unlocked magic, matching the check in OnGameTick.
            if (!Ismagicunlocked && !IsSpellScroll)
            {
                RemoveCastbar();
                return;
            }

            // Rebuilds only on the first valid tick after construction or after RemoveCastbar;
            // later rebuilds come from the item checks in OnGameTick.
            if (!castGuiComposed)
            {
                ComposeGuisAll();
                castGuiComposed = true;
            }
            
            // Returns before reading the attributes, so the bar and the cache keep their last
            // values until the cooldown effect ends.
            if (StatusEffects.IsEffectActive(Player, ESpellNames.globalcooldown.ToString()))
            {
                // halt castbar update during spell globalcooldown
                return;
            }
            
            // Both values default to 0 when absent, and a duration of 0 or less is treated as no
            // cast running.
            Currentcasttime = playerAttribute.GetFloat(CurrentSpellCastTimerTextOnly, 0);
            Maxcasttime = playerAttribute.GetFloat(CurrentSpellCastDurationTextOnly, 0);

            bool hasValidMax = Maxcasttime > 0;

            // hide when no cast in progress
            if (!hasValidMax)
            {
                // Shows an empty bar (value 0 in a range of 0 to 1). The caches are reset below so
                // that the next cast is always drawn, even if it starts at the same numbers.
                if(CastBar != null)
                {
                    CastBar.SetValues(0, 0, 1);
                }

                Currentcasttime = 0;
                Maxcasttime = 0;
                lastCastTimer = 0;
                lastMaxCastTimer = 0;
            }
            else
            {
                // Keeps the timer within the bar's range; for example, a timer of 2.7 against a
                // 2.5 duration is drawn as 2.5, a full bar.
                Currentcasttime = GameMath.Clamp(Currentcasttime, 0, Maxcasttime);

                // skip no-change work
                if (Math.Abs(lastCastTimer - Currentcasttime) < 0.001f &&
                    Math.Abs(lastMaxCastTimer - Maxcasttime) < 0.001f)
                {
                    // Both values are within 0.001 of the last drawn ones, so there is nothing to
                    // redraw this tick.
                    return;
                }
                
                // update bar
                if (CastBar != null)
                {
                    // Line interval of 0.1 once the timer reaches the duration, and 100 while it
                    // is still running.
                    CastBar.SetLineInterval(Currentcasttime >= Maxcasttime ? 0.1f : 100f);
                    // The range is 0 to Maxcasttime, so with a 2 s duration and 0.5 s elapsed the
                    // bar is a quarter full. The cache is only updated when CastBar exists, so
                    // without a bar every tick tries again.
                    CastBar.SetValues(Currentcasttime, 0f, Maxcasttime);

                    // keep last for cache skip
                    lastCastTimer = Currentcasttime;
                    lastMaxCastTimer = Maxcasttime;
                }
            }
        }

        /// <summary>
        /// Delegates to the base close; RemoveCastbar calls this after disposing the composers.
        /// </summary>
        public override bool TryClose()
        {
            return base.TryClose();
        }

        /// <summary>
        /// Keyboard events never reach this HUD.
        /// </summary>
        public override bool ShouldReceiveKeyboardEvents()
        {
            return false;
        }

        public override void OnRenderGUI(float deltaTime)
        {
            base.OnRenderGUI(deltaTime);
        }

        /// <summary>
        /// Empty: focus changes do nothing.
        /// </summary>
        protected override void OnFocusChanged(bool on)
        {
        }

        /// <summary>
        /// Empty override: mouse presses do nothing here, and the base handler is not called.
        /// </summary>
        public override void OnMouseDown(MouseEvent args)
        {
        }

        /// <summary>
        /// Stops the 20 ms listener before base disposal, so OnGameTick no longer runs on a
        /// disposed HUD.
        /// </summary>
        public override void Dispose()
        {
            capi.Event.UnregisterGameTickListener(listenerId);
            
            base.Dispose();
        }

        /// <summary>
        /// Predicts the cast duration for the held tool before any cast attribute is set, so the
        /// seconds-left label is meaningful when composing. It starts from the modified cast time
        /// of the selected staff spell (transmutation1 if none is stored). Each later block
        /// overwrites earlier results: for a spell scroll, a binding scroll on a duplication array,
        /// a basic wand, a tier 1/2/3 proto wand, and a known summoning staff action.
        /// </summary>
        public void RecalculateMaxCasttime()
        {
            Player = capi.World?.Player?.Entity;

            if (Player == null) return;

            // predictive update for when player equips a different staff
            Maxcasttime = SpellcastingModifiersRM.CalculateModifiedSpellAttributeCastTime(Player, Player.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly, ESpellNames.transmutation1.ToString()));

            // Scrolls use the configured base cast time. Only when that is 0 or less is the time
            // derived from the spell's own CastTime times its tier modifier; for example, a
            // CastTime of 3 with a modifier of 1.5 gives 4.5. Tiers other than 1 to 3 keep the raw
            // CastTime, and an unknown spell keeps the non-positive config value.
            if (!Player.RightHandItemSlot.Empty && Player.RightHandItemSlot.Itemstack.Class == EnumItemClass.Item && Player.RightHandItemSlot.Itemstack.Item is ItemToolSpellScrollRM)
            {
                // predictive update for when player equips a different spell scroll
                Maxcasttime =
                    DravoLor.config.ITEMSPELLSCROLL_BASE_CASTTIME;
                // Second dash-separated part of the code path, which is the spell key for scrolls.
                string itemCodePath = Player.RightHandItemSlot.Itemstack.Collectible.FirstCodePart(1);
                if (Maxcasttime <= 0)
                {
                    if(DravoLor.FullSpellDictionary.ContainsKey(itemCodePath))
                    {
                        Maxcasttime = DravoLor.FullSpellDictionary[itemCodePath].CastTime;
                        if (DravoLor.FullSpellDictionary[itemCodePath].Tier == 1)
                        {
                            Maxcasttime *= DravoLor.config.ITEMSPELLSCROLL_BASE_CASTTIMETIER1_MODIFIER;
                        }
                        else if (DravoLor.FullSpellDictionary[itemCodePath].Tier == 2)
                        {
                            Maxcasttime *= DravoLor.config.ITEMSPELLSCROLL_BASE_CASTTIMETIER2_MODIFIER;
                        }
                        else if (DravoLor.FullSpellDictionary[itemCodePath].Tier == 3)
                        {
                            Maxcasttime *= DravoLor.config.ITEMSPELLSCROLL_BASE_CASTTIMETIER3_MODIFIER;
                        }
                    }
                }
            }

            // Standing in a duplication array block, with a binding scroll in the left hand and a
            // selected spell whose name lacks "transmutation", switches to the configured creation
            // cast time. This replaces any scroll time set above.
            if (capi.World.BlockAccessor.GetBlock(Player.Pos.AsBlockPos) != null && capi.World.BlockAccessor.GetBlock(Player.Pos.AsBlockPos) is BlockStationDuplicationArrayRM)
            {
                if (!Player.LeftHandItemSlot.Empty && Player.LeftHandItemSlot.Itemstack.Class == EnumItemClass.Item && Player.LeftHandItemSlot.Itemstack.Item is ItemToolScrollOfBindingRM)
                {
                    if (!Player.WatchedAttributes.GetString("entitybehavior-castingtool-currentlyselectedspell-name_rm", ESpellNames.nospell.ToString()).Contains("transmutation"))
                    {
                        Maxcasttime =
                        DravoLor.config.ITEMSPELLSCROLL_COST_CREATIONCASTTIME;
                    }
                }
            }

            // Basic wands always use magiciansbrick0's cast time, without modifiers.
            if (!Player.RightHandItemSlot.Empty && Player.RightHandItemSlot.Itemstack.Class == EnumItemClass.Item && Player.RightHandItemSlot.Itemstack.Item is ItemToolBasicWandRM)
            {
                // predictive update for when player equips basic spellcasting focus
                Maxcasttime = DravoLor.FullSpellDictionary[ESpellNames.magiciansbrick0.ToString()].CastTime;
            }

            // Proto wands use the unmodified cast time of the spell in slot s + 1 of the wand's
            // tier, where s is the selected slot attribute (0 if absent).
            if (!Player.RightHandItemSlot.Empty && Player.RightHandItemSlot.Itemstack.Class == EnumItemClass.Item && Player.RightHandItemSlot.Itemstack.Item is ItemToolProtoWandRM)
            {
                string itemCode = Player?.RightHandItemSlot?.Itemstack?.Collectible?.Code?.Path ?? "";
                
                if (itemCode.Contains("-tier1"))
                {
                    int activeWandProgressionIndex = Player.WatchedAttributes.GetInt("entitybehavior-castingtoolwandtier1-currentlyselectedspell-sanctumslot_rm");
                    string wandSpellId = Player.WatchedAttributes.GetString($"entitybehavior-memorizedspellfromwandtier1-slot{activeWandProgressionIndex + 1}-name_rm", ESpellNames.nospell.ToString());
                    Maxcasttime = DravoLor.FullSpellDictionary[wandSpellId].CastTime;
                }

                if (itemCode.Contains("-tier2"))
                {
                    int activeWandProgressionIndex = Player.WatchedAttributes.GetInt("entitybehavior-castingtoolwandtier2-currentlyselectedspell-sanctumslot_rm");
                    string wandSpellId = Player.WatchedAttributes.GetString($"entitybehavior-memorizedspellfromwandtier2-slot{activeWandProgressionIndex + 1}-name_rm", ESpellNames.nospell.ToString());
                    Maxcasttime = DravoLor.FullSpellDictionary[wandSpellId].CastTime;
                }

                if (itemCode.Contains("-tier3"))
                {
                    int activeWandProgressionIndex = Player.WatchedAttributes.GetInt("entitybehavior-castingtoolwandtier3-currentlyselectedspell-sanctumslot_rm");
                    string wandSpellId = Player.WatchedAttributes.GetString($"entitybehavior-memorizedspellfromwandtier3-slot{activeWandProgressionIndex + 1}-name_rm", ESpellNames.nospell.ToString());
                    Maxcasttime = DravoLor.FullSpellDictionary[wandSpellId].CastTime;
                }
            }

            // Summoning staffs use the modified cast time of the current action, but only when it
            // is a known spell; otherwise the earlier value stays.
            if (!Player.RightHandItemSlot.Empty && Player.RightHandItemSlot.Itemstack.Class == EnumItemClass.Item && Player.RightHandItemSlot.Itemstack.Item is ItemToolSummoningStaffRM)
            {
                string activeSummoningStaffSpell = GetSummoningStaffSpellName();
                if (DravoLor.FullSpellDictionary.ContainsKey(activeSummoningStaffSpell))
                {
                    Maxcasttime = SpellcastingModifiersRM.CalculateModifiedSpellAttributeCastTime(Player, activeSummoningStaffSpell);
                }
            }
        }

        /// <summary>
        /// Picks the summoning staff's current action. A locked spell id wins. With no companion id
        /// (0 or below) the action is summoncompanion1. Hovering the active companion gives
        /// unbindcompanionvessel1 while sneaking and dismisscompanion1 otherwise. Any other case
        /// gives recallcompanion1, and a null Player yields nospell.
        /// </summary>
        private string GetSummoningStaffSpellName()
        {
            if (Player == null)
            {
                return ESpellNames.nospell.ToString();
            }

            // A blank or whitespace value counts as not locked.
            string lockedSpellId = Player.WatchedAttributes.GetString("companionstafflockedspell_rm", string.Empty);
            if (!string.IsNullOrWhiteSpace(lockedSpellId))
            {
                return lockedSpellId;
            }

            long activeCompanionEntityId = Player.WatchedAttributes.GetLong("activecompanionentityid_rm", 0);
            if (activeCompanionEntityId <= 0)
            {
                return ESpellNames.summoncompanion1.ToString();
            }

            // Compares the hovered entity's id with the stored companion id.
            Entity currentHoveredEntity = capi.World.Player?.CurrentEntitySelection?.Entity;
            if (currentHoveredEntity != null && currentHoveredEntity.EntityId == activeCompanionEntityId)
            {
                if (Player.Controls.Sneak)
                {
                    return ESpellNames.unbindcompanionvessel1.ToString();
                }

                return ESpellNames.dismisscompanion1.ToString();
            }

            return ESpellNames.recallcompanion1.ToString();
        }

        /// <summary>
        /// Disposes and unregisters a composer by name. Names that are not present are ignored, so
        /// callers can clear composers that were never built.
        /// </summary>
        private void DisposeComposer(string composerName)
        {
            if (Composers.ContainsKey(composerName))
            {
                Composers[composerName].Dispose();
                Composers.Remove(composerName);
            }
        }

        /// <summary>
        /// Code path of the last held item, or "-" after an empty hand. OnGameTick compares against
        /// it to decide whether to recompose.
        /// </summary>
        private string PreviousItemPath;
        /// <summary>
        /// Last summoning staff action name, compared every quarter second to catch action changes.
        /// </summary>
        private string PreviousSummoningStaffSpell;

        /// <summary>
        /// Seconds since the last throttled check; reset once it passes 0.25.
        /// </summary>
        private float oneSecAccum1;

        /// <summary>
        /// Root bounds for the statbar and text composers: 425×100, at the bottom centre.
        /// </summary>
        private ElementBounds boundsRoot;
        private ElementBounds boundsCastbar;
        private ElementBounds boundsMainBG;
        private ElementBounds boundsBG;
    }
}
