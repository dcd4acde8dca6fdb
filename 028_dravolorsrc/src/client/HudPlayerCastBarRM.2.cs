/*
 * Shows a client HUD with a cast progress bar, selected-slot numbers, the selected spell's name
 * and a strip of spell icons whenever the right hand holds one of four casting-tool item classes.
 * A 20 ms game-tick listener set up in the constructor rebuilds the composers when the held item's
 * code path changes, checking about every quarter second of accumulated time, and on every tick
 * calls UpdateCast to move the bar. ComposeGuisAll first recalculates the maximum cast time and
 * then builds the bar composer and the text composer; the text composer in turn builds the icon
 * composer for casting tools. All values come from the player entity's WatchedAttributes, and the
 * methods share the cached Player, Maxcasttime, Currentcasttime and CastBar fields plus the
 * Composers entries keyed by string. RemoveCastbar disposes all four composer keys and closes the
 * HUD whenever the held item stops qualifying.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cairo;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using dravolor.src;
using dravolor.src.client.dialog;
using dravolor.src.common.block.station.extra;
using dravolor.src.common.item;
using dravolor.src.common.item.tool;
using dravolor.src.system.enums.spells;
using dravolor.src.system.spells;

namespace dravolor.src.client
{
    /// <summary>
    /// HUD element drawn above the hotbar; it opens itself with TryOpen after composing and closes
    /// itself through RemoveCastbar, so its visibility follows what the player holds rather than a
    /// key press.
    /// </summary>
    public class HudPlayerCastBarRM : HudElement
    {
        // Unchangeables
        public override double InputOrder { get { return 1; } }

        /// <summary>
        /// Returning null means no hotkey toggles this HUD; only the compose and remove paths in
        /// this class open or close it.
        /// </summary>
        public override string ToggleKeyCombinationCode { get { return null; } }

        /// <summary>
        /// The HUD never takes input focus, which together with the empty mouse and focus overrides
        /// keeps it from capturing clicks meant for the game.
        /// </summary>
        public override bool Focusable { get { return false; } }

        // Public Shared Values
        public SpellcastingModifierSystemRM SpellcastingModifiersRM;
        /// <summary>
        /// Cached player entity; nearly every method reassigns it from capi.World.Player.Entity
        /// before use, so a stale value from an earlier call is replaced rather than relied on.
        /// </summary>
        public EntityPlayer Player;

        // Self Values
        protected string IsMagicUnlockedTextOnly { get; } = "entitybehavior-player-ismagicunlocked_rm";
        protected string MeditationActiveTextOnly { get; } = "entitybehavior-meditation-active_rm";

        protected string CurrentSpellCastTimerTextOnly { get; } = "entitybehavior-currentspellcasttimer_rm";

        /// <summary>
        /// Keys into the player's WatchedAttributes; the staff key holds the selected spell name,
        /// and each wand tier has its own key so switching between wand tiers shows that tier's own
        /// selection.
        /// </summary>
        protected string CastingToolCurrentlySelectedSpellNameTextOnly { get; } = "entitybehavior-castingtool-currentlyselectedspell-name_rm";
        protected string CastingToolCurrentlySelectedWandTier1SpellNameTextOnly { get; } = "entitybehavior-castingtoolwandtier1-currentlyselectedspell-name_rm";
        protected string CastingToolCurrentlySelectedWandTier2SpellNameTextOnly { get; } = "entitybehavior-castingtoolwandtier2-currentlyselectedspell-name_rm";
        protected string CastingToolCurrentlySelectedWandTier3SpellNameTextOnly { get; } = "entitybehavior-castingtoolwandtier3-currentlyselectedspell-name_rm";

        /// <summary>
        /// Upper bound of the cast bar and the basis of the remaining-seconds text; written by
        /// RecalculateMaxCasttime and UpdateCast using the same precedence of overrides.
        /// </summary>
        protected float Maxcasttime { get; set; }
        /// <summary>
        /// Progress of the current cast, read each tick in UpdateCast from the
        /// current-spell-cast-timer watched attribute; it is compared against Maxcasttime to pick
        /// the bar's line interval and the timer text.
        /// </summary>
        protected float Currentcasttime { get; set; }
        private bool UpdateCastBarColor { get; set; }

        // Classes
        private GuiElementStatbar CastBar;
        /// <summary>
        /// Handle returned by RegisterGameTickListener; Dispose needs it to stop the tick,
        /// otherwise OnGameTick would keep firing after the HUD is gone.
        /// </summary>
        private long listenerId;

        // Cast
        private float lastCastTimer;
        /// <summary>
        /// Values last pushed into CastBar; UpdateCast calls SetValues only when the current or
        /// maximum time differs from these, so an idle bar is not rewritten every tick.
        /// </summary>
        private float lastMaxCastTimer;
        /// <summary>
        /// Starts false so UpdateCast rebuilds all composers on each tick until the first tick that
        /// gets past the global-cooldown check, which sets it true and stops those per-tick
        /// rebuilds.
        /// </summary>
        private bool lastCouldNotUseCast;
        /// <summary>
        /// Code path of the item seen at the last throttled check; "-" marks an empty hand, and any
        /// change from the stored value triggers a rebuild in OnGameTick.
        /// </summary>
        private string PreviousItemPath;

        // Calculation Helpers
        private float oneSecAccum1 = 0;

        // Bounds

        private ElementBounds boundsRoot;
        /// <summary>
        /// Layout bounds built once in the constructor; boundsRoot anchors both the bar composer
        /// and the text composer, and boundsCastbar places the statbar inside it.
        /// </summary>
        private ElementBounds boundsCastbar;
        private ElementBounds boundsMainBG;
        private ElementBounds boundsBG;


        /// <summary>
        /// Registers the tick, creates the modifier system used for cast-time calculation, builds
        /// the shared bounds and composes once; if the player entity is not available yet, each
        /// compose step returns early and OnOwnPlayerDataReceived composes again later.
        /// </summary>
        public HudPlayerCastBarRM(ICoreClientAPI capi) : base(capi)
        {

            // "A" differs from both a real item path and the "-" empty-hand marker, so the first
            // throttled tick sees a change and rebuilds no matter what the player holds.
            PreviousItemPath = "A";

            // Runs OnGameTick every 20 ms; the returned id is kept for unregistering in Dispose.
            listenerId = capi.Event.RegisterGameTickListener(this.OnGameTick, 20);
            lastCouldNotUseCast = false;
            SpellcastingModifiersRM = new SpellcastingModifierSystemRM();

            // Vertical shift added to the root offset: -120 + -40 gives a root placed 160 units up
            // from the bottom-center and 60 units left of center.
            float offsetY = -40;
            float boxWidth = 425;
            if (boundsRoot == null)
            {
                this.boundsRoot = (new ElementBounds()
                {
                    Alignment = EnumDialogArea.CenterBottom,
                    BothSizing = ElementSizing.Fixed,
                    fixedWidth = boxWidth,
                    fixedHeight = 100
                }).WithFixedAlignmentOffset(-60, -120 + offsetY);
            }

            if (boundsCastbar == null)
            {
                // The statbar is half the root width (425 * 0.5 = 212.5), 8 units tall, and sits
                // at (60, -13) relative to the bottom-center alignment.
                boundsCastbar = ElementStdBounds.Statbar(EnumDialogArea.CenterBottom, boxWidth * 0.5).WithFixedHeight(8).WithFixedPosition(60, -13);
            }
            if (boundsMainBG == null)
            {
                boundsMainBG = ElementBounds.Fixed(0, 0, 544, 300);
            }
            if (boundsBG == null)
            {
                // Background bounds fill their parent and size themselves to the 544 by 300 main
                // background child.
                boundsBG = ElementBounds.Fill.WithFixedPadding(0);
                boundsBG.BothSizing = ElementSizing.FitToChildren;
                boundsBG.WithChildren(boundsMainBG);
            }
            // Initial compose; with no player entity yet, every compose method returns at its null
            // check without creating composers.
            ComposeGuisAll();
        }




        #region Core - Overrides
        /// <summary>
        /// Called once the client has the local player's entity, which is the earliest point where
        /// the compose methods can read WatchedAttributes and the held item.
        /// </summary>
        public override void OnOwnPlayerDataReceived() // new entity player
        {
            base.OnOwnPlayerDataReceived();
            Player = capi.World.Player.Entity;
            // Computing the maximum first lets the bar composed next start with a matching upper
            // bound.
            RecalculateMaxCasttime();
            ComposeGuisAll();
        }


        #endregion
        #region Compose


        /// <summary>
        /// Order matters: Maxcasttime is refreshed before the bar is composed, because
        /// ComposeGuisManaBar seeds the statbar with it and ComposeGuisManaStats derives the
        /// remaining-seconds text from it.
        /// </summary>
        public void ComposeGuisAll()
        {
            RecalculateMaxCasttime();
            ComposeGuisManaBar();
            ComposeGuisManaStats();
        }

        


        #endregion
        #region OnGameTick update
        /// <summary>
        /// Per-tick driver; dt is added to an accumulator, and once it passes 0.25 s the held item
        /// is re-examined. With 20 ms ticks (dt = 0.02), 12 ticks give 0.24 and the 13th gives
        /// 0.26, so the check runs roughly every 13 ticks.
        /// </summary>
        private void OnGameTick(float dt)
        {
            // Without a player entity, nothing is checked and UpdateCast is not run for this tick.
            if (capi.World.Player.Entity == null) { return; }

            Player = capi.World.Player.Entity;

            // For increment
            oneSecAccum1 += dt;
            if (oneSecAccum1 > 0.25f)
            {
                // Resetting to zero rather than subtracting 0.25 drops the overshoot, so the
                // interval drifts slightly longer than a quarter second.
                oneSecAccum1 = 0f;

                ItemSlot holding = Player.ActiveHandItemSlot;

                // With magic locked, only a held spell scroll keeps the HUD; any other item
                // removes every composer and returns before UpdateCast for this tick.
                bool ismagicunlocked = Player.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly, false);
                if(!ismagicunlocked)
                {

                    // The null-conditional chain yields null for an empty slot, and null != true,
                    // so an empty hand also lands in the removal branch.
                    if(holding?.Itemstack?.Collectible?.Code?.Path?.Contains("toolspellscroll-") != true)
                    {
                        RemoveCastbar();
                        return;
                    }
                }

                if (!holding.Empty && holding.Itemstack != null)
                {
                    if (holding.Empty || holding.Itemstack == null)
                    {
                        return;
                    }
                    // Logs and returns without storing the path, so the same item is examined
                    // again at the next quarter-second check.
                    if (holding?.Itemstack?.Collectible?.Code == null)
                    {
                        capi.Logger.Warning("Null detected in Collectible or Code for itemstack: " + holding?.Itemstack?.GetName());
                        return;
                    }
                    string CheckPath = holding?.Itemstack?.Collectible?.Code?.Path ?? "game:rot";
                    // Rebuilds only when the code path changes; swapping to another stack of the
                    // same item code does not rebuild here, and later changes are picked up
                    // through UpdateCast.
                    if (!CheckPath.Equals(this.PreviousItemPath))
                    {
                        string activespell = this.Player.WatchedAttributes.GetString(this.CastingToolCurrentlySelectedSpellNameTextOnly, ESpellNames.transmutation1.ToString()); ;
                        this.PreviousItemPath = CheckPath;
                        // The explicit icon compose after ComposeGuisAll rebuilds the icon strip
                        // for the new item; for casting tools ComposeGuisManaStats has already
                        // built it once during ComposeGuisAll.
                        ComposeGuisAll();
                        ComposeGuisSelectedSpellIcon();
                    }
                }
                else
                {

                    // Stores "-" on the transition to an empty hand, so the rebuild happens once
                    // rather than at every check while the hand stays empty.
                    if (!this.PreviousItemPath.Equals("-"))
                    {
                        this.PreviousItemPath = "-";
                        ComposeGuisAll();
                        ComposeGuisSelectedSpellIcon();
                    }
                }
            }
            // Runs on every tick outside the throttle so the bar follows the cast timer at tick
            // rate.
            UpdateCast();
        }


        #endregion
        #region Compose Guis


        /// <summary>
        /// Disposes and removes the four composer keys used by this class, both the "_rm" and
        /// "_rmtest" variants, then clears CastBar and closes the HUD. The ContainsKey checks mean
        /// a repeat call with nothing composed only clears CastBar and calls TryClose.
        /// </summary>
        private void RemoveCastbar()
        {
            string key1 = "gui-hud-castbar-castbar_rm";
            if (Composers.ContainsKey(key1))
            {
                Composers[key1].Dispose(); // Ensures proper cleanup
                Composers.Remove(key1);
            }
            string key2 = "gui-hud-castbar-selectedspellicon_rm";
            if (Composers.ContainsKey(key2))
            {
                Composers[key2].Dispose(); // Ensures proper cleanup
                Composers.Remove(key2);
            }
            string key3 = "gui-hud-castbar-castbar_rmtest";
            if (Composers.ContainsKey(key3))
            {
                Composers[key3].Dispose(); // Ensures proper cleanup
                Composers.Remove(key3);
            }
            string key4 = "gui-hud-castbar-selectedspellicon_rmtest";
            if (Composers.ContainsKey(key4))
            {
                Composers[key4].Dispose(); // Ensures proper cleanup
                Composers.Remove(key4);
            }
            // Clearing the reference makes UpdateCast skip its SetValues call until
            // ComposeGuisManaBar fetches a new statbar from a freshly composed element.
            CastBar = null;
            TryClose();
        }
        /// <summary>
        /// Builds the composer holding only the cast statbar, under a key that RemoveCastbar also
        /// disposes; it seeds the bar with the current and maximum cast times already stored in the
        /// fields.
        /// </summary>
        public void ComposeGuisManaBar()
        {
            Player = capi.World?.Player?.Entity;
            if (Player == null)
            {
                return;
            }

            SyncedTreeAttribute treeAttr = Player.WatchedAttributes;
            if (treeAttr == null)
            {
                return;
            }

            // No item in the right hand removes the whole HUD; every compose method and UpdateCast
            // starts with this same check.
            if(Player.RightHandItemSlot == null || Player.RightHandItemSlot.Empty || Player.RightHandItemSlot.Itemstack == null)
            {
                RemoveCastbar();
                return;
            }

            Item isinrighthand = Player.RightHandItemSlot?.Itemstack?.Item;
            bool HasProtoWand = isinrighthand is ItemToolProtoWandRM;
            bool HasStaff = isinrighthand is ItemToolSpellcastingRM;
            bool HasScroll = isinrighthand is ItemToolSpellScrollRM;
            bool HasBasicWand = isinrighthand is ItemToolBasicWandRM;
            // Only the proto wand, spellcasting staff, spell scroll and basic wand item classes
            // keep the HUD; anything else is treated like an empty hand.
            if (!HasProtoWand && !HasStaff && !HasScroll && !HasBasicWand)
            {
                RemoveCastbar();
                return;
            }

            ElementBounds iconbounds2 = ElementBounds.Fixed(386, 74, 48, 32);

            ElementBounds currentcasttimer = ElementBounds.Fixed(
                121,
                -8,
                32, 32).WithScale(2);
            ElementBounds nextspellinslot = ElementBounds.Fixed(
                324,
                0,
                32, 32).WithScale(1);
            ElementBounds previousspellinslot = ElementBounds.Fixed(
                192,
                0,
                32, 32).WithScale(1);

            ElementBounds selectedSpellNamebounds = ElementBounds.Fixed(
                62,
                -70,
                200, 42).WithScale(1).WithAlignment(EnumDialogArea.CenterMiddle);


            // RemoveCastbar disposes this "_rmtest" key as well as the "_rm" one.
            string key = "gui-hud-castbar-castbar_rmtest";
            // Creating a composer under an existing key replaces the dictionary entry; the statbar
            // is registered under the element key "caststatbar" so GetStatbar can fetch it below.
            Composers[key] =
            capi.Gui
                .CreateCompo(key, boundsRoot)
                .AddIf(!Player.RightHandItemSlot.Empty && Player.RightHandItemSlot.Itemstack.Class.Equals(EnumItemClass.Item) && (Player.RightHandItemSlot.Itemstack.Item is ItemToolSpellcastingRM || Player.RightHandItemSlot.Itemstack.Item is ItemToolBasicWandRM || Player.RightHandItemSlot.Itemstack.Item is ItemToolProtoWandRM || Player.RightHandItemSlot.Itemstack.Item is ItemToolSpellScrollRM))
                .AddStatbar(boundsCastbar, ColorUtil.Hex2Doubles("#00e0ff", 1), "caststatbar")
                .EndIf();

                // CastBar is the element UpdateCast writes to each tick; it comes from the
                // composer now stored under this key.
                CastBar = Composers[key].GetStatbar("caststatbar");

            Composers[key].Compose();
            if (CastBar != null)
            {
                // A full cast (current at or above maximum) gets a line interval of 0.1, an
                // unfinished one 100, matching the switch UpdateCast makes as the timer advances.
                CastBar.SetLineInterval(Currentcasttime >= Maxcasttime ? 0.1f : 100f);
                CastBar.SetValues(Currentcasttime, 0, Maxcasttime);
            }

            // Opening after composing makes the HUD visible again if RemoveCastbar had closed it.
            TryOpen();
        }
        /// <summary>
        /// Builds the text composer: remaining cast seconds, the selected slot number with its
        /// neighbours for staffs and proto wands, and the localized name of the selected spell; for
        /// casting tools it also triggers the icon composer.
        /// </summary>
        public void ComposeGuisManaStats()
        {
            Player = capi.World?.Player?.Entity;
            if (Player == null)
            {
                return;
            }

            SyncedTreeAttribute treeAttr = Player.WatchedAttributes;
            if (treeAttr == null)
            {
                return;
            }

            

            if(Player.RightHandItemSlot == null || Player.RightHandItemSlot.Empty || Player.RightHandItemSlot.Itemstack == null)
            {
                RemoveCastbar();
                return;
            }

            Item isinrighthand = Player.RightHandItemSlot?.Itemstack?.Item;
            bool HasProtoWand = isinrighthand is ItemToolProtoWandRM;
            bool HasStaff = isinrighthand is ItemToolSpellcastingRM;
            bool HasScroll = isinrighthand is ItemToolSpellScrollRM;
            bool HasBasicWand = isinrighthand is ItemToolBasicWandRM;
            if (!HasProtoWand && !HasStaff && !HasScroll && !HasBasicWand)
            {
                RemoveCastbar();
                return;
            }
            string currentItemPath = Player.RightHandItemSlot.Itemstack?.Collectible?.Code?.Path ?? "";
            // Staff slot count comes from the tier word in the item path: apprentice 2, magician
            // 4, archmage 6, and 6 for any path without those words.
            int maxslots = 6;

            // Determine max slots
            if (currentItemPath.Contains("toolspellcasting-apprentice-")) maxslots = 2;
            else if (currentItemPath.Contains("toolspellcasting-magician-")) maxslots = 4;
            else if (currentItemPath.Contains("toolspellcasting-archmage-")) maxslots = 6;

            // Staff slot values
            int staffcurrentSlot = treeAttr.GetInt("entitybehavior-castingtool-currentlyselectedspell-sanctumslot_rm", 0) + 1;
            // The stored slot index is 0-based and the displayed numbers are 1-based, wrapping
            // around. With 4 slots and a stored index of 3: current 4, next (4 % 4) + 1 = 1,
            // previous ((4 - 2 + 4) % 4) + 1 = 3.
            int staffnextSlot = (staffcurrentSlot % maxslots) + 1;
            int staffprevSlot = ((staffcurrentSlot - 2 + maxslots) % maxslots) + 1;


            // Defaults to 3 slots and the tier-1 stored index; a proto wand path with a tier
            // suffix replaces both with that tier's slot count and its own stored index.
            int maxslotsinWand = 3;

            // Wand slot values
            int wandcurrentSlot = treeAttr.GetInt("entitybehavior-castingtoolwandtier1-currentlyselectedspell-sanctumslot_rm", 0) + 1;
            if (currentItemPath.Contains("toolprotowand-") && currentItemPath.Contains("-tier1"))
            {
                maxslotsinWand = 1;
                wandcurrentSlot = treeAttr.GetInt("entitybehavior-castingtoolwandtier1-currentlyselectedspell-sanctumslot_rm", 0) + 1;
            }
            else if (currentItemPath.Contains("toolprotowand-") && currentItemPath.Contains("-tier2")) 
            {
                maxslotsinWand = 2;
                wandcurrentSlot = treeAttr.GetInt("entitybehavior-castingtoolwandtier2-currentlyselectedspell-sanctumslot_rm", 0) + 1;
            }
            else if (currentItemPath.Contains("toolprotowand-") && currentItemPath.Contains("-tier3"))
            {
                maxslotsinWand = 3;
                wandcurrentSlot = treeAttr.GetInt("entitybehavior-castingtoolwandtier3-currentlyselectedspell-sanctumslot_rm", 0) + 1;

            }
            // Same 1-based wrap as the staff. Tier 2 with stored index 1: current 2, next (2 % 2)
            // + 1 = 1, previous ((2 - 2 + 2) % 2) + 1 = 1; with one slot every value is 1.
            int wandnextSlot = (wandcurrentSlot % maxslotsinWand) + 1;
            int wandprevSlot = ((wandcurrentSlot - 2 + maxslotsinWand) % maxslotsinWand) + 1;

            // Centered bounds for the remaining-seconds text.
            ElementBounds iconbounds2 = ElementBounds.Fixed(
                64,
                72,
                48, 32).WithScale(1).WithAlignment(EnumDialogArea.CenterMiddle);

            // Bounds of the "Slot N" label, drawn at scale 2; the two bounds below hold the
            // previous and next slot numbers to either side.
            ElementBounds currentcasttimer = ElementBounds.Fixed(
                121,
                -8,
                32, 32).WithScale(2);
            ElementBounds nextspellinslot = ElementBounds.Fixed(
                324,
                0,
                32, 32).WithScale(1);
            ElementBounds previousspellinslot = ElementBounds.Fixed(
                192,
                0,
                32, 32).WithScale(1);

            // Centered bounds above the bar for the localized name of the selected spell.
            ElementBounds selectedSpellNamebounds = ElementBounds.Fixed(
                62,
                -70,
                200, 42).WithScale(1).WithAlignment(EnumDialogArea.CenterMiddle);


            string key = "gui-hud-castbar-castbar_rm";

            // Elements are added to this composer with plain if blocks, so each element exists
            // only when its branch runs; Compose is called once after all of them.
            Composers[key] = capi.Gui.CreateCompo(key, boundsRoot);
            GuiComposer acompo = Composers[key];

            if (!Player.RightHandItemSlot.Empty && Player.RightHandItemSlot.Itemstack.Class.Equals(EnumItemClass.Item) && (Player.RightHandItemSlot.Itemstack.Item is ItemToolSpellcastingRM || Player.RightHandItemSlot.Itemstack.Item is ItemToolBasicWandRM || Player.RightHandItemSlot.Itemstack.Item is ItemToolProtoWandRM || Player.RightHandItemSlot.Itemstack.Item is ItemToolSpellScrollRM))  
            {

                // The two timer branches cover different ranges of remaining time: more than one
                // second uses the first text style, and more than zero up to one second uses a
                // second color. Math.Floor drops the fraction, so 2.7 s left shows "2s" and 0.6 s
                // shows "0s"; at zero or less nothing is shown.
                if ((Maxcasttime > Currentcasttime) && ((Maxcasttime - Currentcasttime) > 1f))
                {
                    acompo.AddDynamicText(
                    Math.Floor(Maxcasttime - Currentcasttime).ToString("0") + "s",
                    CairoFont.WhiteDetailText().WithFontSize(17).WithWeight(FontWeight.Bold).WithColor(ColorUtil.WhiteArgbDouble).WithStroke(ColorUtil.BlackArgbDouble, 3.0).WithOrientation(EnumTextOrientation.Center),
                    iconbounds2, "casttimershow1");
                }
                if ((Maxcasttime > Currentcasttime) && ((Maxcasttime - Currentcasttime) <= 1f))
                {
                    acompo.AddDynamicText(
                    Math.Floor(Maxcasttime - Currentcasttime).ToString("0") + "s",
                    CairoFont.WhiteDetailText().WithFontSize(17).WithWeight(FontWeight.Bold).WithColor(ColorUtil.Hex2Doubles("#ff8484")).WithStroke(ColorUtil.BlackArgbDouble, 3.0).WithOrientation(EnumTextOrientation.Center),
                    iconbounds2, "casttimershow2");
                }
                // Staff
                if (Player.RightHandItemSlot.Itemstack.Item is ItemToolSpellcastingRM)
                {
                    acompo.AddDynamicText(
                    "Slot " + staffcurrentSlot.ToString(),
                    CairoFont.WhiteDetailText().WithFontSize(17).WithWeight(FontWeight.Bold).WithColor(ColorUtil.Hex2Doubles("#ffffff")).WithStroke(ColorUtil.BlackArgbDouble, 3.0).WithOrientation(EnumTextOrientation.Center),
                    currentcasttimer, "selectedspellcurrent");

                    acompo.AddDynamicText(
                    staffprevSlot.ToString(),
                    CairoFont.WhiteDetailText().WithFontSize(17).WithWeight(FontWeight.Bold).WithColor(ColorUtil.Hex2Doubles("#ffffff")).WithStroke(ColorUtil.BlackArgbDouble, 3.0).WithOrientation(EnumTextOrientation.Center),
                    previousspellinslot, "selectedspellprev");
                    acompo.AddDynamicText(
                    staffnextSlot.ToString(),
                    CairoFont.WhiteDetailText().WithFontSize(17).WithWeight(FontWeight.Bold).WithColor(ColorUtil.Hex2Doubles("#ffffff")).WithStroke(ColorUtil.BlackArgbDouble, 3.0).WithOrientation(EnumTextOrientation.Center),
                    nextspellinslot, "selectedspellnext");

                    acompo.AddDynamicText(Lang.Get("dravolor:item-grimoire-" + treeAttr.GetString("entitybehavior-castingtool-currentlyselectedspell-name_rm", ESpellNames.nospell.ToString())),
                    CairoFont.WhiteDetailText().WithFontSize(17).WithWeight(FontWeight.Bold).WithColor(ColorUtil.Hex2Doubles("#00ffc9")).WithStroke(ColorUtil.BlackArgbDouble, 3.0).WithOrientation(EnumTextOrientation.Center),
                    selectedSpellNamebounds, "staffselectedspellcurrentname");
                }
                // Proto Wand
                if (Player.RightHandItemSlot.Itemstack.Item is ItemToolProtoWandRM)
                {
                    // A tier-1 proto wand shows only the current slot and name, since with one
                    // slot the neighbours would repeat it; tiers 2 and 3 add previous and next
                    // numbers, each tier with its own element keys.
                    if (Player.RightHandItemSlot.Itemstack.Collectible.Code.Path.Contains("-tier1"))
                    {
                        acompo.AddDynamicText(
                        "Slot " + wandcurrentSlot.ToString(),
                        CairoFont.WhiteDetailText().WithFontSize(17).WithWeight(FontWeight.Bold).WithColor(ColorUtil.Hex2Doubles("#ffffff")).WithStroke(ColorUtil.BlackArgbDouble, 3.0).WithOrientation(EnumTextOrientation.Center),
                        currentcasttimer, "wandselectedspellcurrent-tier1");

                        acompo.AddDynamicText(Lang.Get("dravolor:item-grimoire-" + treeAttr.GetString("entitybehavior-castingtoolwandtier1-currentlyselectedspell-name_rm", ESpellNames.nospell.ToString())),
                        CairoFont.WhiteDetailText().WithFontSize(17).WithWeight(FontWeight.Bold).WithColor(ColorUtil.Hex2Doubles("#00ffc9")).WithStroke(ColorUtil.BlackArgbDouble, 3.0).WithOrientation(EnumTextOrientation.Center),
                        selectedSpellNamebounds, "wandselectedspellcurrentname-tier1");
                    }
                    else if (Player.RightHandItemSlot.Itemstack.Collectible.Code.Path.Contains("-tier2"))
                    {
                        acompo.AddDynamicText(
                        "Slot " + wandcurrentSlot.ToString(),
                        CairoFont.WhiteDetailText().WithFontSize(17).WithWeight(FontWeight.Bold).WithColor(ColorUtil.Hex2Doubles("#ffffff")).WithStroke(ColorUtil.BlackArgbDouble, 3.0).WithOrientation(EnumTextOrientation.Center),
                        currentcasttimer, "wandselectedspellcurrent-tier2");
                        acompo.AddDynamicText(
                        wandprevSlot.ToString(),
                        CairoFont.WhiteDetailText().WithFontSize(17).WithWeight(FontWeight.Bold).WithColor(ColorUtil.Hex2Doubles("#ffffff")).WithStroke(ColorUtil.BlackArgbDouble, 3.0).WithOrientation(EnumTextOrientation.Center),
                        previousspellinslot, "selectedspellprev-tier2");
                        acompo.AddDynamicText(
                        wandnextSlot.ToString(),
                        CairoFont.WhiteDetailText().WithFontSize(17).WithWeight(FontWeight.Bold).WithColor(ColorUtil.Hex2Doubles("#ffffff")).WithStroke(ColorUtil.BlackArgbDouble, 3.0).WithOrientation(EnumTextOrientation.Center),
                        nextspellinslot, "selectedspellnext-tier2");

                        acompo.AddDynamicText(Lang.Get("dravolor:item-grimoire-" + treeAttr.GetString("entitybehavior-castingtoolwandtier2-currentlyselectedspell-name_rm", ESpellNames.nospell.ToString())),
                        CairoFont.WhiteDetailText().WithFontSize(17).WithWeight(FontWeight.Bold).WithColor(ColorUtil.Hex2Doubles("#00ffc9")).WithStroke(ColorUtil.BlackArgbDouble, 3.0).WithOrientation(EnumTextOrientation.Center),
                        selectedSpellNamebounds, "wandselectedspellcurrentname-tier2");
                    }
                    else if (Player.RightHandItemSlot.Itemstack.Collectible.Code.Path.Contains("-tier3"))
                    {
                        acompo.AddDynamicText(
                        "Slot " + wandcurrentSlot.ToString(),
                        CairoFont.WhiteDetailText().WithFontSize(17).WithWeight(FontWeight.Bold).WithColor(ColorUtil.Hex2Doubles("#ffffff")).WithStroke(ColorUtil.BlackArgbDouble, 3.0).WithOrientation(EnumTextOrientation.Center),
                        currentcasttimer, "wandselectedspellcurrent-tier3");
                        acompo.AddDynamicText(
                        wandprevSlot.ToString(),
                        CairoFont.WhiteDetailText().WithFontSize(17).WithWeight(FontWeight.Bold).WithColor(ColorUtil.Hex2Doubles("#ffffff")).WithStroke(ColorUtil.BlackArgbDouble, 3.0).WithOrientation(EnumTextOrientation.Center),
                        previousspellinslot, "selectedspellprev-tier3");
                        acompo.AddDynamicText(
                        wandnextSlot.ToString(),
                        CairoFont.WhiteDetailText().WithFontSize(17).WithWeight(FontWeight.Bold).WithColor(ColorUtil.Hex2Doubles("#ffffff")).WithStroke(ColorUtil.BlackArgbDouble, 3.0).WithOrientation(EnumTextOrientation.Center),
                        nextspellinslot, "selectedspellnext-tier3");

                        acompo.AddDynamicText(Lang.Get("dravolor:item-grimoire-" + treeAttr.GetString("entitybehavior-castingtoolwandtier3-currentlyselectedspell-name_rm", ESpellNames.nospell.ToString())),
                        CairoFont.WhiteDetailText().WithFontSize(17).WithWeight(FontWeight.Bold).WithColor(ColorUtil.Hex2Doubles("#00ffc9")).WithStroke(ColorUtil.BlackArgbDouble, 3.0).WithOrientation(EnumTextOrientation.Center),
                        selectedSpellNamebounds, "wandselectedspellcurrentname-tier3");
                    }
                }


                // A scroll's spell is the second part of its item code; the name appears only if
                // that part is a key of FullSpellDictionary.
                if (Player.RightHandItemSlot.Itemstack.Item is ItemToolSpellScrollRM && DravoLor.FullSpellDictionary.ContainsKey(Player.RightHandItemSlot.Itemstack.Collectible.FirstCodePart(1)))
                {
                    acompo.AddDynamicText(Lang.Get("dravolor:item-grimoire-" + Player.RightHandItemSlot.Itemstack?.Collectible.FirstCodePart(1)),
                    CairoFont.WhiteDetailText().WithFontSize(17).WithWeight(FontWeight.Bold).WithColor(ColorUtil.Hex2Doubles("#00ffc9")).WithStroke(ColorUtil.BlackArgbDouble, 3.0).WithOrientation(EnumTextOrientation.Center),
                    selectedSpellNamebounds, "scrollselectedspellcurrentname");
                }



                // For casting tools the icon strip is rebuilt here, so every ComposeGuisAll also
                // refreshes the icons.
                this.ComposeGuisSelectedSpellIcon();
            }

            Composers[key] = acompo;
            Composers[key].Compose(true);

            TryOpen();
        }

        /// <summary>
        /// Builds the icon strip under the "selectedspellicon_rm" key. With magic unlocked it draws
        /// the background for the tool tier plus previous, current and next spell icons; with magic
        /// locked it draws only a held spell scroll's icon and otherwise adds nothing.
        /// </summary>
        public void ComposeGuisSelectedSpellIcon()
        {
            Player = capi.World?.Player?.Entity;
            if (Player == null)
            {
                return;
            }

            SyncedTreeAttribute treeAttr = Player.WatchedAttributes;
            if (treeAttr == null)
            {
                return;
            }

            if (Player.RightHandItemSlot == null || Player.RightHandItemSlot.Empty || Player.RightHandItemSlot.Itemstack == null)
            {
                RemoveCastbar();
                return;
            }

            Item isinrighthand = Player.RightHandItemSlot?.Itemstack?.Item;
            bool HasProtoWand = isinrighthand is ItemToolProtoWandRM;
            bool HasStaff = isinrighthand is ItemToolSpellcastingRM;
            bool HasScroll = isinrighthand is ItemToolSpellScrollRM;
            bool HasBasicWand = isinrighthand is ItemToolBasicWandRM;
            if (!HasProtoWand && !HasStaff && !HasScroll && !HasBasicWand)
            {
                RemoveCastbar();
                return;
            }

            // Magic counts as unlocked only when the attribute exists and is true.
            bool ismagicunlocked = Player.WatchedAttributes.HasAttribute(this.IsMagicUnlockedTextOnly) && Player.WatchedAttributes.GetBool(this.IsMagicUnlockedTextOnly, false);

            // Staff and Wand
            if(ismagicunlocked)
            {
                if ((Player.RightHandItemSlot.Itemstack != null) == false)
                {
                    float offsetY = 40;
                    ElementBounds root = ElementStdBounds.AutosizedMainDialog.WithAlignment(EnumDialogArea.CenterBottom);
                    ElementBounds bounds = ElementBounds.Fixed(0, 64 + offsetY, 200, 100);

                    ElementBounds bgBounds = ElementBounds.Fill.WithFixedPadding(0);
                    bgBounds.BothSizing = ElementSizing.FitToChildren;
                    bgBounds.WithChildren(bounds);

                    ElementBounds iconbounds3 = ElementBounds.Fixed(34, 0, 32, 32);

                    if (!DravoLor.FullSpellDictionary.ContainsKey(treeAttr.GetString(this.CastingToolCurrentlySelectedSpellNameTextOnly, null)))
                    {
                        treeAttr.SetString(this.CastingToolCurrentlySelectedSpellNameTextOnly, ESpellNames.nospell.ToString());
                    }

                    string key = "gui-hud-castbar-selectedspellicon_rm";
                    Composers[key] = capi.Gui.CreateCompo(key, root)
                    .BeginChildElements(bgBounds)
                        .EndChildElements()
                    .Compose(true);
                    TryOpen();
                }
                // Non-Empty (Wand and Staff)
                else
                {
                    // Layout for the tool strip: the 222 by 100 background sits at (4, 9); the
                    // current icon lands at (42.25 + 7.5, 3.5 + 8) = (49.75, 11.5) scaled 1.75,
                    // next at (165, 32) and previous at (33, 32).
                    float offsetY = 80;
                    ElementBounds root = ElementStdBounds.AutosizedMainDialog.WithAlignment(EnumDialogArea.CenterBottom);
                    ElementBounds bounds = ElementBounds.Fixed(0, 64 + offsetY, 230, 120);

                    ElementBounds bgBounds = ElementBounds.Fill.WithFixedPadding(0);
                    bgBounds.BothSizing = ElementSizing.FitToChildren;
                    bgBounds.WithChildren(bounds);

                    ElementBounds iconbounds3 = ElementBounds.Fixed(4, 9, 222, 100).WithScale(1);

                    float offsetadd = 15;
                    float offsetmultiply = 16;
                    ElementBounds iconbounds2 = ElementBounds.Fixed(
                        42.25f + offsetadd * 0.5f,
                        3.5f + offsetmultiply * 0.5f,
                        32, 32).WithScale(1.75);
                    ElementBounds nextspellbounds = ElementBounds.Fixed(
                        150f + offsetadd,
                        16f + offsetmultiply,
                        32, 32).WithScale(1);
                    ElementBounds previousspellbounds = ElementBounds.Fixed(
                        18f + offsetadd,
                        16f + offsetmultiply,
                        32, 32).WithScale(1);

                    // An unknown selected spell name is overwritten with the nospell name in the
                    // watched attributes, so the current-icon path built below points at the
                    // nospell image instead of a missing file.
                    if (!DravoLor.FullSpellDictionary.ContainsKey(treeAttr.GetString(this.CastingToolCurrentlySelectedSpellNameTextOnly, "")))
                    {
                        treeAttr.SetString(this.CastingToolCurrentlySelectedSpellNameTextOnly, ESpellNames.nospell.ToString());
                    }

                    // Staff slot values
                    int maxslots = 6;
                    // These checks run in sequence without else, so a path containing more than
                    // one tier word ends with the last matching count.
                    if (!Player.RightHandItemSlot.Empty && Player.RightHandItemSlot.Itemstack.Collectible.Code.Path.Contains("-apprentice-")) maxslots = 2;
                    if (!Player.RightHandItemSlot.Empty && Player.RightHandItemSlot.Itemstack.Collectible.Code.Path.Contains("-magician-")) maxslots = 4;
                    if (!Player.RightHandItemSlot.Empty && Player.RightHandItemSlot.Itemstack.Collectible.Code.Path.Contains("-archmage-")) maxslots = 6;

                    // Kept 0-based here, unlike ComposeGuisManaStats; the neighbours wrap with
                    // modulo and get +1 only when forming the memorized-spell attribute key. With
                    // 2 slots and index 1: next (1 + 1) % 2 = 0 and previous (1 - 1 + 2) % 2 = 0,
                    // so both read slot 1's spell.
                    int staffcurrentSlot = treeAttr.GetInt("entitybehavior-castingtool-currentlyselectedspell-sanctumslot_rm", 0);
                    int staffnextSlot = (staffcurrentSlot + 1) % maxslots;
                    int staffprevSlot = (staffcurrentSlot - 1 + maxslots) % maxslots;
                    // Each sanctum slot stores its memorized spell name under its own key; an
                    // empty slot yields the nospell name and hence the nospell image.
                    string staffnextSpell = treeAttr.GetString("entitybehavior-memorizedspellfromsanctum-slot" + (staffnextSlot + 1) + "-name_rm", ESpellNames.nospell.ToString());
                    string staffprevSpell = treeAttr.GetString("entitybehavior-memorizedspellfromsanctum-slot" + (staffprevSlot + 1) + "-name_rm", ESpellNames.nospell.ToString());

                    // Wand slot values
                    int maxslotsinWand = 1;
                    // Tier-1 defaults: with one slot, (0 + 1) % 1 = 0 and (0 - 1 + 1) % 1 = 0, so
                    // next and previous both read slot 1.
                    int wandcurrentSlot = treeAttr.GetInt("entitybehavior-castingtoolwandtier1-currentlyselectedspell-sanctumslot_rm", 0);
                    int wandnextSlot = (wandcurrentSlot + 1) % maxslotsinWand;
                    int wandprevSlot = (wandcurrentSlot - 1 + maxslotsinWand) % maxslotsinWand;
                    string wandnextSpell = treeAttr.GetString("entitybehavior-memorizedspellfromwandtier1-slot" + (wandnextSlot + 1) + "-name_rm", ESpellNames.nospell.ToString());
                    string wandprevSpell = treeAttr.GetString("entitybehavior-memorizedspellfromwandtier1-slot" + (wandprevSlot + 1) + "-name_rm", ESpellNames.nospell.ToString());
                    if (!Player.RightHandItemSlot.Empty && Player.RightHandItemSlot.Itemstack.Collectible.Code.Path.Contains("-tier1"))
                    {
                        maxslotsinWand = 1;
                        wandcurrentSlot = treeAttr.GetInt("entitybehavior-castingtoolwandtier1-currentlyselectedspell-sanctumslot_rm", 0);
                        wandnextSlot = (wandcurrentSlot + 1) % maxslotsinWand;
                        wandprevSlot = (wandcurrentSlot - 1 + maxslotsinWand) % maxslotsinWand;
                        wandnextSpell = treeAttr.GetString("entitybehavior-memorizedspellfromwandtier1-slot" + (wandnextSlot + 1) + "-name_rm", ESpellNames.nospell.ToString());
                        wandprevSpell = treeAttr.GetString("entitybehavior-memorizedspellfromwandtier1-slot" + (wandprevSlot + 1) + "-name_rm", ESpellNames.nospell.ToString());
                    }
                    // Tier 2 and tier 3 replace the defaults with their own slot count, stored
                    // index and memorized-spell keys; as independent ifs, a later match overwrites
                    // an earlier one.
                    if (!Player.RightHandItemSlot.Empty && Player.RightHandItemSlot.Itemstack.Collectible.Code.Path.Contains("-tier2"))
                    {
                        maxslotsinWand = 2;
                        // The default is 0 for every tier, matching ComposeGuisManaStats and
                        // UpdateCast.
                        wandcurrentSlot = treeAttr.GetInt("entitybehavior-castingtoolwandtier2-currentlyselectedspell-sanctumslot_rm", 0);
                        wandnextSlot = (wandcurrentSlot + 1) % maxslotsinWand;
                        wandprevSlot = (wandcurrentSlot - 1 + maxslotsinWand) % maxslotsinWand;
                        wandnextSpell = treeAttr.GetString("entitybehavior-memorizedspellfromwandtier2-slot" + (wandnextSlot + 1) + "-name_rm", ESpellNames.nospell.ToString());
                        wandprevSpell = treeAttr.GetString("entitybehavior-memorizedspellfromwandtier2-slot" + (wandprevSlot + 1) + "-name_rm", ESpellNames.nospell.ToString());
                    }
                    if (!Player.RightHandItemSlot.Empty && Player.RightHandItemSlot.Itemstack.Collectible.Code.Path.Contains("-tier3"))
                    {
                        maxslotsinWand = 3;
                        wandcurrentSlot = treeAttr.GetInt("entitybehavior-castingtoolwandtier3-currentlyselectedspell-sanctumslot_rm", 0);
                        wandnextSlot = (wandcurrentSlot + 1) % maxslotsinWand;
                        wandprevSlot = (wandcurrentSlot - 1 + maxslotsinWand) % maxslotsinWand;
                        wandnextSpell = treeAttr.GetString("entitybehavior-memorizedspellfromwandtier3-slot" + (wandnextSlot + 1) + "-name_rm", ESpellNames.nospell.ToString());
                        wandprevSpell = treeAttr.GetString("entitybehavior-memorizedspellfromwandtier3-slot" + (wandprevSlot + 1) + "-name_rm", ESpellNames.nospell.ToString());
                    }

                    string key = "gui-hud-castbar-selectedspellicon_rm";
                    // Each AddIf/EndIf pair adds its images only when its condition holds, and
                    // images are layered in the order added with Operator.Over, so backgrounds
                    // come before spell icons.
                    GuiComposer acompo = capi.Gui.CreateCompo(key, root)
                    .BeginChildElements(bgBounds)
                    // Scroll spell
                        .AddIf(!Player.RightHandItemSlot.Empty && Player.RightHandItemSlot.Itemstack.Collectible.Code.Path.Contains("toolspellscroll-") && DravoLor.FullSpellDictionary.ContainsKey(Player.RightHandItemSlot.Itemstack.Collectible.FirstCodePart(1)))
                        .AddStaticImage(new AssetLocation("dravolor:huds/hudspellscroll-bg.png"), iconbounds3, Operator.Over)
                        .AddStaticImage(new AssetLocation("dravolor:items/spells/" + Player.RightHandItemSlot.Itemstack.Collectible.FirstCodePart(1) + ".png"), iconbounds2, Operator.Over)
                        .EndIf()

                    // Wand Proto
                        .AddIf(!Player.RightHandItemSlot.Empty && Player.RightHandItemSlot.Itemstack.Item is ItemToolProtoWandRM && Player.RightHandItemSlot.Itemstack.Collectible.Code.Path.Contains("-tier1"))
                        .AddStaticImage(new AssetLocation("dravolor", "huds/hudwandspell-tier1-bg.png"), iconbounds3, Operator.Over)
                        .AddStaticImage(new AssetLocation("dravolor:items/spells/" + ESpellNames.transmutation1.ToString() + ".png"), iconbounds2, Operator.Over)
                        .EndIf()
                        .AddIf(!Player.RightHandItemSlot.Empty && Player.RightHandItemSlot.Itemstack.Item is ItemToolProtoWandRM && Player.RightHandItemSlot.Itemstack.Collectible.Code.Path.Contains("-tier2"))
                        .AddStaticImage(new AssetLocation("dravolor", "huds/hudwandspell-tier2-bg.png"), iconbounds3, Operator.Over)
                        .AddStaticImage(new AssetLocation("dravolor:items/spells/" + wandnextSpell + ".png"), nextspellbounds, Operator.Over)
                        .AddStaticImage(new AssetLocation("dravolor:items/spells/" + treeAttr.GetString(this.CastingToolCurrentlySelectedWandTier2SpellNameTextOnly, null) + ".png"), iconbounds2, Operator.Over)
                        .AddStaticImage(new AssetLocation("dravolor:items/spells/" + wandprevSpell + ".png"), previousspellbounds, Operator.Over)
                        .EndIf()
                        .AddIf(!Player.RightHandItemSlot.Empty && Player.RightHandItemSlot.Itemstack.Item is ItemToolProtoWandRM && Player.RightHandItemSlot.Itemstack.Collectible.Code.Path.Contains("-tier3"))
                        .AddStaticImage(new AssetLocation("dravolor", "huds/hudwandspell-tier3-bg.png"), iconbounds3, Operator.Over)
                        .AddStaticImage(new AssetLocation("dravolor:items/spells/" + wandnextSpell + ".png"), nextspellbounds, Operator.Over)
                        .AddStaticImage(new AssetLocation("dravolor:items/spells/" + treeAttr.GetString(this.CastingToolCurrentlySelectedWandTier3SpellNameTextOnly, null) + ".png"), iconbounds2, Operator.Over)
                        .AddStaticImage(new AssetLocation("dravolor:items/spells/" + wandprevSpell + ".png"), previousspellbounds, Operator.Over)
                        .EndIf()

                    // Staff
                        .AddIf(!Player.RightHandItemSlot.Empty && Player.RightHandItemSlot.Itemstack.Item is ItemToolSpellcastingRM && Player.RightHandItemSlot.Itemstack.Collectible.Code.Path.Contains("-apprentice-"))
                        .AddStaticImage(new AssetLocation("dravolor", "huds/hudstaffspell-tier1-bg.png"), iconbounds3, Operator.Over)
                        .EndIf()
                        .AddIf(!Player.RightHandItemSlot.Empty && Player.RightHandItemSlot.Itemstack.Item is ItemToolSpellcastingRM && Player.RightHandItemSlot.Itemstack.Collectible.Code.Path.Contains("-magician-"))
                        .AddStaticImage(new AssetLocation("dravolor", "huds/hudstaffspell-tier2-bg.png"), iconbounds3, Operator.Over)
                        .EndIf()
                        .AddIf(!Player.RightHandItemSlot.Empty && Player.RightHandItemSlot.Itemstack.Item is ItemToolSpellcastingRM && Player.RightHandItemSlot.Itemstack.Collectible.Code.Path.Contains("-archmage-"))
                        .AddStaticImage(new AssetLocation("dravolor", "huds/hudstaffspell-tier3-bg.png"), iconbounds3, Operator.Over)
                        .EndIf()
                        .AddIf(!Player.RightHandItemSlot.Empty && Player.RightHandItemSlot.Itemstack.Item is ItemToolSpellcastingRM && !Player.RightHandItemSlot.Itemstack.Collectible.Code.Path.Contains("-inert"))
                        .AddStaticImage(new AssetLocation("dravolor", "items/spells/" + staffnextSpell + ".png"), nextspellbounds, Operator.Over)
                        .AddStaticImage(new AssetLocation("dravolor", ("items/spells/" + treeAttr.GetString(this.CastingToolCurrentlySelectedSpellNameTextOnly, null) + ".png")), iconbounds2, Operator.Over)
                        .AddStaticImage(new AssetLocation("dravolor", "items/spells/" + staffprevSpell + ".png"), previousspellbounds, Operator.Over)
                        .EndIf();

                    // Selected slot lies beyond what the staff tier can use
                    bool isUnusableSlot = (!Player.RightHandItemSlot.Empty && Player.RightHandItemSlot.Itemstack.Item is ItemToolSpellcastingRM && Player.RightHandItemSlot.Itemstack.Collectible.Code.Path.Contains("-apprentice-") && staffcurrentSlot >= 2)
                        || (Player.RightHandItemSlot.Itemstack.Collectible.Code.Path.Contains("-magician-") && staffcurrentSlot >= 4)
                        || (Player.RightHandItemSlot.Itemstack.Collectible.Code.Path.Contains("-archmage-") && staffcurrentSlot >= 6);

                    // The overlay is added last inside the same child group, so it draws over the
                    // center icon. With an apprentice staff and stored index 3, 3 >= 2 adds it;
                    // with a magician path and index 4, 4 >= 4 adds it.
                    Composers[key] = acompo
                        .AddIf(isUnusableSlot)
                        .AddStaticImage(new AssetLocation("dravolor", "huds/hudstaffspell-unusablespell.png"), iconbounds2, Operator.Over)
                        .EndIf()
                        .EndChildElements()
                    .Compose(true);

                    TryOpen();
                }
            }
            // Scroll
            else
            {

                // Reached only with magic locked: the gate checks the active hand for a spell
                // scroll, while the AddIf below checks the right hand before drawing the icon.
                ItemSlot activeslot = Player.ActiveHandItemSlot;
                bool ismagicunlocked2 = Player.WatchedAttributes.GetBool(this.IsMagicUnlockedTextOnly, false);
                if(!ismagicunlocked2)
                {
                    if(activeslot?.Itemstack?.Collectible?.Code?.Path?.Contains("toolspellscroll-") == true)
                    {
                        float offsetY = 80;
                        ElementBounds root = ElementStdBounds.AutosizedMainDialog.WithAlignment(EnumDialogArea.CenterBottom);
                        ElementBounds bounds = ElementBounds.Fixed(0, 64 + offsetY, 230, 120);

                        ElementBounds bgBounds = ElementBounds.Fill.WithFixedPadding(0);
                        bgBounds.BothSizing = ElementSizing.FitToChildren;
                        bgBounds.WithChildren(bounds);

                        ElementBounds iconbounds3 = ElementBounds.Fixed(4, 9, 222, 100).WithScale(1);

                        float offsetadd = 15;
                        float offsetmultiply = 16;
                        ElementBounds iconbounds = ElementBounds.Fixed(34, 0, 32, 32);

                        if (!DravoLor.FullSpellDictionary.ContainsKey(treeAttr.GetString(this.CastingToolCurrentlySelectedSpellNameTextOnly, "")))
                        {
                            treeAttr.SetString(this.CastingToolCurrentlySelectedSpellNameTextOnly, ESpellNames.nospell.ToString());
                        }

                        ElementBounds iconbounds2 = ElementBounds.Fixed(
                            42.25f + offsetadd * 0.5f,
                            3.5f + offsetmultiply * 0.5f,
                            32, 32).WithScale(1.75);

                        // Shares its key with the tool strip, so at most one icon composer exists
                        // and a new compose replaces the previous entry.
                        string key = "gui-hud-castbar-selectedspellicon_rm";
                        Composers[key] = capi.Gui.CreateCompo(key, root)
                              .BeginChildElements(bgBounds)
                              .AddIf(!Player.RightHandItemSlot.Empty && Player.RightHandItemSlot.Itemstack.Collectible.Code.Path.Contains("toolspellscroll-") && DravoLor.FullSpellDictionary.ContainsKey(Player.RightHandItemSlot.Itemstack.Collectible.FirstCodePart(1)))
                               .AddStaticImage(new AssetLocation("dravolor:huds/hudspellscroll-bg.png"), iconbounds3, Operator.Over)
                               .AddStaticImage(new AssetLocation("dravolor:items/spells/" + Player.RightHandItemSlot.Itemstack.Collectible.FirstCodePart(1) + ".png"), iconbounds2, Operator.Over)
                               .EndIf()
                              .EndChildElements()
                             .Compose(true);

                        TryOpen();
                        return;

                    }
                    else
                    {
                        // Do not display anything
                        return;
                    }
                }
            }
        }

        


        #endregion
        #region OnGameTick functions
        

        /// <summary>
        /// Per-tick update of the bar: after the same held-item checks as the compose methods, it
        /// reads the cast timer, recomputes the maximum with the same precedence as
        /// RecalculateMaxCasttime, and writes both to CastBar when either changed.
        /// </summary>
        public void UpdateCast()
        {

            Player = capi.World?.Player?.Entity;
            if (Player == null)
            {
                return;
            }

            SyncedTreeAttribute treeAttr = Player.WatchedAttributes;
            if (treeAttr == null)
            {
                return;
            }

            if(Player.RightHandItemSlot == null || Player.RightHandItemSlot.Empty || Player.RightHandItemSlot.Itemstack == null)
            {
                RemoveCastbar();
                return;
            }

            Item isinrighthand = Player.RightHandItemSlot?.Itemstack?.Item;
            bool HasProtoWand = isinrighthand is ItemToolProtoWandRM;
            bool HasStaff = isinrighthand is ItemToolSpellcastingRM;
            bool HasScroll = isinrighthand is ItemToolSpellScrollRM;
            bool HasBasicWand = isinrighthand is ItemToolBasicWandRM;
            if (!HasProtoWand && !HasStaff && !HasScroll && !HasBasicWand)
            {
                RemoveCastbar();
                return;
            }

            // The bar updates only with magic unlocked or while a spell scroll is held in the
            // right hand; otherwise the composers stay as they are.
            if ((treeAttr.HasAttribute(this.IsMagicUnlockedTextOnly) && treeAttr.GetBool(this.IsMagicUnlockedTextOnly, false)) ||
            (!Player.RightHandItemSlot.Empty && Player.RightHandItemSlot.Itemstack.Class == EnumItemClass.Item && Player.RightHandItemSlot.Itemstack.Item is ItemToolSpellScrollRM))
            {
                // Until the flag is set, every tick rebuilds all composers, including every tick
                // during a global cooldown because the cooldown return comes before the flag is
                // set.
                if(lastCouldNotUseCast == false)
                {
                    this.ComposeGuisAll();
                }
                // While a global-cooldown attribute exists, the cast values are not read and the
                // bar keeps its last values.
                if (treeAttr.HasAttribute(ESpellNames.globalcooldown.ToString()))
                {
                    return;
                }




                lastCouldNotUseCast = true;

                Currentcasttime = Player.WatchedAttributes.GetFloat("entitybehavior-currentspellcasttimer_rm", 0);
                // Starting value: the staff's selected spell (default transmutation1) run through
                // the spellcasting modifier system; the overrides below replace it for specific
                // tools and places.
                Maxcasttime = SpellcastingModifiersRM.CalculateModifiedSpellAttributeCastTime(Player, Player.WatchedAttributes.GetString("entitybehavior-castingtool-currentlyselectedspell-name_rm", "transmutation1"));


                // A scroll uses the configured base cast time; only when that is zero or less does
                // it fall back to the spell's own CastTime times the tier modifier. With a base of
                // 0, a CastTime of 2 and a tier-2 modifier of 1.5, the maximum becomes 3.
                if (!Player.RightHandItemSlot.Empty && Player.RightHandItemSlot.Itemstack.Class == EnumItemClass.Item && Player.RightHandItemSlot.Itemstack.Item is ItemToolSpellScrollRM)
                {
                    Maxcasttime = DravoLor.config.ITEMSPELLSCROLL_BASE_CASTTIME;
                    string activeSpell = Player.RightHandItemSlot.Itemstack?.Collectible.FirstCodePart(1);
                    if (Maxcasttime <= 0)
                    {
                        if (DravoLor.FullSpellDictionary.ContainsKey(activeSpell))
                        {
                            Maxcasttime = DravoLor.FullSpellDictionary[activeSpell].CastTime;
                            if (DravoLor.FullSpellDictionary[activeSpell].Tier == 1)
                            {
                                Maxcasttime = Maxcasttime * DravoLor.config.ITEMSPELLSCROLL_BASE_CASTTIMETIER1_MODIFIER;
                            }
                            else if (DravoLor.FullSpellDictionary[activeSpell].Tier == 2)
                            {
                                Maxcasttime = Maxcasttime * DravoLor.config.ITEMSPELLSCROLL_BASE_CASTTIMETIER2_MODIFIER;
                            }
                            else if (DravoLor.FullSpellDictionary[activeSpell].Tier == 3)
                            {
                                Maxcasttime = Maxcasttime * DravoLor.config.ITEMSPELLSCROLL_BASE_CASTTIMETIER3_MODIFIER;
                            }
                        }
                    }
                }

                // USUALLY INSIDE SPELLCASTRM
                if (capi.World.BlockAccessor.GetBlock(Player.Pos.AsBlockPos) != null && capi.World.BlockAccessor.GetBlock(Player.Pos.AsBlockPos) is BlockStationDuplicationArrayRM)
                {
                    // Standing in a duplication-array block with a scroll of binding in the left
                    // hand, any selected spell whose name lacks "transmutation" uses the
                    // configured creation cast time; the wand overrides below still take
                    // precedence.
                    if (!Player.LeftHandItemSlot.Empty && Player.LeftHandItemSlot.Itemstack.Class == EnumItemClass.Item && Player.LeftHandItemSlot.Itemstack.Item is ItemToolScrollOfBindingRM)
                    {
                        if (!Player.WatchedAttributes.GetString("entitybehavior-castingtool-currentlyselectedspell-name_rm", ESpellNames.nospell.ToString()).Contains("transmutation"))
                        {
                            Maxcasttime = DravoLor.config.ITEMSPELLSCROLL_COST_CREATIONCASTTIME;
                        }
                    }
                }

                // A basic wand uses the fixed cast time of the magiciansbrick0 entry; the
                // dictionary indexer throws KeyNotFoundException if that key is absent.
                if (!Player.RightHandItemSlot.Empty && Player.RightHandItemSlot.Itemstack.Class == EnumItemClass.Item && Player.RightHandItemSlot.Itemstack.Item is ItemToolBasicWandRM)
                {
                    Maxcasttime = DravoLor.FullSpellDictionary[ESpellNames.magiciansbrick0.ToString()].CastTime;
                }

                if (!Player.RightHandItemSlot.Empty && Player.RightHandItemSlot.Itemstack.Class == EnumItemClass.Item && Player.RightHandItemSlot.Itemstack.Item is ItemToolProtoWandRM)
                {
                    // The tier checks are independent ifs, so the last suffix found in the path
                    // decides the maximum.
                    string wandName = Player?.RightHandItemSlot?.Itemstack?.Collectible?.Code?.Path ?? "";

                    // Determine correct tier and fetch spell cast time
                    if (wandName.Contains("-tier1"))
                    {
                        // The stored 0-based index plus one forms the slot number in the key; tier
                        // 1 with index 0 reads slot 1's spell name, and that name must be a
                        // dictionary key or the indexer throws.
                        Maxcasttime = DravoLor.FullSpellDictionary[treeAttr.GetString("entitybehavior-memorizedspellfromwandtier1-slot" + (treeAttr.GetInt("entitybehavior-castingtoolwandtier1-currentlyselectedspell-sanctumslot_rm", 0) + 1) + "-name_rm", ESpellNames.nospell.ToString())].CastTime;
                    }
                    if (wandName.Contains("-tier2"))
                    {
                        Maxcasttime = DravoLor.FullSpellDictionary[treeAttr.GetString("entitybehavior-memorizedspellfromwandtier2-slot" + (treeAttr.GetInt("entitybehavior-castingtoolwandtier2-currentlyselectedspell-sanctumslot_rm", 0) + 1) + "-name_rm", ESpellNames.nospell.ToString())].CastTime;
                    }
                    if (wandName.Contains("-tier3"))
                    {
                        Maxcasttime = DravoLor.FullSpellDictionary[treeAttr.GetString("entitybehavior-memorizedspellfromwandtier3-slot" + (treeAttr.GetInt("entitybehavior-castingtoolwandtier3-currentlyselectedspell-sanctumslot_rm", 0) + 1) + "-name_rm", ESpellNames.nospell.ToString())].CastTime;
                    }
                }

                // Compares against the last pushed values; when CastBar is null the stored values
                // are left unchanged, so the update is attempted again once the bar exists.
                if (Currentcasttime != lastCastTimer || Maxcasttime != lastMaxCastTimer)
                {
                    if (CastBar != null)
                    {
                        // The interval is reset to 100 before the full-cast check, so a bar goes
                        // back to the coarse interval as soon as a new cast starts below the
                        // maximum.
                        CastBar.SetLineInterval(100f);
                        if (Currentcasttime >= Maxcasttime)
                        {
                            CastBar.SetLineInterval(0.1f);
                        }
                        CastBar.SetValues(Currentcasttime, 0, Maxcasttime);
                        lastCastTimer = Currentcasttime;
                        lastMaxCastTimer = Maxcasttime;
                    }
                }
            }
        }
        

        

        #endregion
        #region Core Dispose


        public override bool TryClose() => base.TryClose();

        /// <summary>
        /// Keyboard input is never routed to this HUD.
        /// </summary>
        public override bool ShouldReceiveKeyboardEvents() => false;
        
        public override void OnRenderGUI(float deltaTime)
        {
            base.OnRenderGUI(deltaTime);
        }

        /// <summary>
        /// Focus changes are ignored, which suits an element that is never focusable.
        /// </summary>
        protected override void OnFocusChanged(bool on)
        {}

        /// <summary>
        /// Mouse presses on the HUD do nothing, so clicks over it reach nothing in this class.
        /// </summary>
        public override void OnMouseDown(MouseEvent args)
        {}

        /// <summary>
        /// Unregistering the tick after base disposal stops OnGameTick and UpdateCast from running
        /// against a disposed HUD.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            capi.Event.UnregisterGameTickListener(listenerId);
        }

        #endregion Core Dispose
        #region Functions
        #region Recalculaters

        /// <summary>
        /// Recomputes Maxcasttime with the same sequence of overrides as UpdateCast, but without
        /// the global-cooldown and magic checks and without reading the current timer or touching
        /// CastBar; ComposeGuisAll calls it first so the new bar starts with this bound.
        /// </summary>
        public void RecalculateMaxCasttime()
        {
            Player = capi.World?.Player?.Entity;
            if (Player == null) { return; }

            Maxcasttime = SpellcastingModifiersRM.CalculateModifiedSpellAttributeCastTime(Player, Player.WatchedAttributes.GetString("entitybehavior-castingtool-currentlyselectedspell-name_rm", "transmutation1"));


                // Scroll rule as in UpdateCast: the configured base time, or, when that is zero or
                // less, the spell's CastTime times its tier modifier, with no change for a spell
                // not in the dictionary.
                if (!Player.RightHandItemSlot.Empty && Player.RightHandItemSlot.Itemstack.Class == EnumItemClass.Item && Player.RightHandItemSlot.Itemstack.Item is ItemToolSpellScrollRM)
                {
                    Maxcasttime = DravoLor.config.ITEMSPELLSCROLL_BASE_CASTTIME;
                    string activeSpell = Player.RightHandItemSlot.Itemstack?.Collectible.FirstCodePart(1);
                    if (Maxcasttime <= 0)
                    {
                        if (DravoLor.FullSpellDictionary.ContainsKey(activeSpell))
                        {
                            Maxcasttime = DravoLor.FullSpellDictionary[activeSpell].CastTime;
                            if (DravoLor.FullSpellDictionary[activeSpell].Tier == 1)
                            {
                                Maxcasttime = Maxcasttime * DravoLor.config.ITEMSPELLSCROLL_BASE_CASTTIMETIER1_MODIFIER;
                            }
                            else if (DravoLor.FullSpellDictionary[activeSpell].Tier == 2)
                            {
                                Maxcasttime = Maxcasttime * DravoLor.config.ITEMSPELLSCROLL_BASE_CASTTIMETIER2_MODIFIER;
                            }
                            else if (DravoLor.FullSpellDictionary[activeSpell].Tier == 3)
                            {
                                Maxcasttime = Maxcasttime * DravoLor.config.ITEMSPELLSCROLL_BASE_CASTTIMETIER3_MODIFIER;
                            }
                        }
                    }
                }

                // USUALLY INSIDE SPELLCASTRM
                if (capi.World.BlockAccessor.GetBlock(Player.Pos.AsBlockPos) != null && capi.World.BlockAccessor.GetBlock(Player.Pos.AsBlockPos) is BlockStationDuplicationArrayRM)
                {
                    // The duplication-array rule runs after the scroll rule, so it can replace a
                    // scroll's time, while the wand rules after it replace it in turn.
                    if (!Player.LeftHandItemSlot.Empty && Player.LeftHandItemSlot.Itemstack.Class == EnumItemClass.Item && Player.LeftHandItemSlot.Itemstack.Item is ItemToolScrollOfBindingRM)
                    {
                        if (!Player.WatchedAttributes.GetString("entitybehavior-castingtool-currentlyselectedspell-name_rm", ESpellNames.nospell.ToString()).Contains("transmutation"))
                        {
                            Maxcasttime = DravoLor.config.ITEMSPELLSCROLL_COST_CREATIONCASTTIME;
                        }
                    }
                }

                // Basic wands always take the magiciansbrick0 cast time, matching UpdateCast.
                if (!Player.RightHandItemSlot.Empty && Player.RightHandItemSlot.Itemstack.Class == EnumItemClass.Item && Player.RightHandItemSlot.Itemstack.Item is ItemToolBasicWandRM)
                {
                    Maxcasttime = DravoLor.FullSpellDictionary[ESpellNames.magiciansbrick0.ToString()].CastTime;
                }

                // Proto wands take the cast time of the spell memorized in the selected slot of
                // the tier named in the item path, looked up with the same keys as UpdateCast.
                if (!Player.RightHandItemSlot.Empty && Player.RightHandItemSlot.Itemstack.Class == EnumItemClass.Item && Player.RightHandItemSlot.Itemstack.Item is ItemToolProtoWandRM)
                {
                    string wandName = Player?.RightHandItemSlot?.Itemstack?.Collectible?.Code?.Path ?? "";

                    // Determine correct tier and fetch spell cast time
                    if (wandName.Contains("-tier1"))
                    {
                        // Tier-specific slot index plus one selects the memorized-spell key; the
                        // resulting name indexes FullSpellDictionary directly, so a name absent
                        // from it throws.
                        Maxcasttime = DravoLor.FullSpellDictionary[Player.WatchedAttributes.GetString("entitybehavior-memorizedspellfromwandtier1-slot" + (Player.WatchedAttributes.GetInt("entitybehavior-castingtoolwandtier1-currentlyselectedspell-sanctumslot_rm", 0) + 1) + "-name_rm", ESpellNames.nospell.ToString())].CastTime;
                    }
                    if (wandName.Contains("-tier2"))
                    {
                        Maxcasttime = DravoLor.FullSpellDictionary[Player.WatchedAttributes.GetString("entitybehavior-memorizedspellfromwandtier2-slot" + (Player.WatchedAttributes.GetInt("entitybehavior-castingtoolwandtier2-currentlyselectedspell-sanctumslot_rm", 0) + 1) + "-name_rm", ESpellNames.nospell.ToString())].CastTime;
                    }
                    if (wandName.Contains("-tier3"))
                    {
                        Maxcasttime = DravoLor.FullSpellDictionary[Player.WatchedAttributes.GetString("entitybehavior-memorizedspellfromwandtier3-slot" + (Player.WatchedAttributes.GetInt("entitybehavior-castingtoolwandtier3-currentlyselectedspell-sanctumslot_rm", 0) + 1) + "-name_rm", ESpellNames.nospell.ToString())].CastTime;
                    }
                }
        }


        #endregion Recalculaters
        #endregion Functions
    }
}
