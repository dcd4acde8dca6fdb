/*
 * Keeps a client-side table of the local player's active status effects and draws it as a HUD
 * panel, with one row per effect showing an icon, a name and the remaining time. A 50 ms tick
 * counts the timers down, drops expired entries and rebuilds the panel only when a dirty flag is
 * set or the per-second snapshot of the list has changed. A 25 ms tick tracks which row is under
 * the mouse. Entries come from watched-attribute listeners and from a restore pass that rebuilds
 * timers once player data arrives. Two composers are used: a base one for the background and
 * title, and a list one parented to it.
 */
using Cairo;
using dravolor.src.client.dialog;
using dravolor.src.system;
using dravolor.src.system.abstracts;
using dravolor.src.system.effects;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using System;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace dravolor.src.client
{
    public class HudPlayerBuffListRM : HudElement
    {
        public EntityPlayer Player;
        /// <summary>
        /// Points at the most recently constructed instance until that instance is disposed.
        /// </summary>
        public static HudPlayerBuffListRM Current { get; private set; }

        

        /// <summary>
        /// Hit zones for each drawn row, keyed by effect id. They are cleared and refilled on every
        /// list compose, so they always match the rows on screen.
        /// </summary>
        private readonly Dictionary<string, ElementBounds> buffHoverBounds = new();
        /// <summary>
        /// Effect ids whose attribute listeners are already registered. This keeps callbacks from
        /// being added twice when player data is received again.
        /// </summary>
        private readonly HashSet<string> registeredEffectListeners = new();
        private readonly StatusEffectsRM StatusEffects = new StatusEffectsRM();
        /// <summary>
        /// Effect id under the mouse, or null. CheckBuffHover sets it, and composing reads it to
        /// give that row its removal look.
        /// </summary>
        private string? hoveredBuffId = null;

        /// <summary>
        /// Sorted by effect id. Entries for other player ids can sit here, but every pass that
        /// filters on EffectedPlayerID skips them.
        /// </summary>
        public IDictionary<string, BuffTimersRM> BuffList = new SortedDictionary<string, BuffTimersRM>();
        private long hoverListenerId;
        /// <summary>
        /// Snapshot from GetCurrentHudState at the last redraw. Comparing against it limits redraws
        /// to about once per displayed second.
        /// </summary>
        private string lastHudState = string.Empty;
        /// <summary>
        /// Id of the 50 ms timer tick; it is 0 after Dispose.
        /// </summary>
        private long listenerId2;
        /// <summary>
        /// Forces the next GenerateBuffList tick to redraw even if the snapshot is unchanged. It
        /// starts true so the first tick draws.
        /// </summary>
        private bool buffHudDirty = true;
        /// <summary>
        /// Whether the base composer currently carries the background and title bar. It flips only
        /// when the list goes between empty and non-empty.
        /// </summary>
        private bool ShouldRenderBar { get; set; }
        /// <summary>
        /// Set once the restore pass has run, so GenerateBuffList does not repeat it every tick.
        /// </summary>
        private bool restoredPersistentEffects;
        public override double InputOrder => 1;
        public override string? ToggleKeyCombinationCode => null;

        public override bool Focusable => false;

        public override EnumDialogType DialogType => EnumDialogType.HUD;
        public override bool DisableMouseGrab => false;

        public override bool PrefersUngrabbedMouse => true;

        /// <summary>
        /// Registers the timer tick every 50 ms and the hover tick every 25 ms, each first firing
        /// after 100 ms. Their ids are kept so Dispose can unregister them. ComposeGuisBuffListBase
        /// returns early here, because the Player field is always still null at this point.
        /// </summary>
        public HudPlayerBuffListRM(ICoreClientAPI capi) : base(capi)
        {
            Current = this;
            listenerId2 = capi.Event.RegisterGameTickListener(GenerateBuffList, 50, 100);
            hoverListenerId = capi.Event.RegisterGameTickListener(CheckBuffHover, 25, 100);
            ShouldRenderBar = false;
            ComposeGuisBuffListBase();
            ComposeGuisAll();
        }

        /// <summary>
        /// Resets all list state and takes the player entity first, because listener registration,
        /// the restore pass and the base composer all return early while Player is null. Setting
        /// restoredPersistentEffects afterwards stops the tick from restoring a second time.
        /// </summary>
        public override void OnOwnPlayerDataReceived()
        {
            base.OnOwnPlayerDataReceived();
            BuffList.Clear();
            lastHudState = string.Empty;
            buffHudDirty = true;
            ShouldRenderBar = false;
            Player = capi.World.Player.Entity;
            RegisterEffectAttributeListeners();
            RestoreRuntimePersistentEffects();
            restoredPersistentEffects = true;
            ComposeGuisBuffListBase();
            ComposeGuisAll();
        }

        private void ComposeGuisAll()
        {
            ComposeGuisBuffList();
        }

        /// <summary>
        /// Per-tick driver. For example, a row at 12.3 s snapshots as "id:13" and stays that way
        /// until the timer drops to 12.0 or below. The panel is therefore rebuilt about once a
        /// second rather than every 50 ms.
        /// </summary>
        private void GenerateBuffList(float dt)
        {
            if (!restoredPersistentEffects)
            {
                RestoreRuntimePersistentEffects();
                restoredPersistentEffects = true;
            }

            UpdateBuffRemainingDurations(dt);

            string currentHudState = GetCurrentHudState();
            if (!buffHudDirty && currentHudState.Equals(lastHudState)) return;

            buffHudDirty = false;
            lastHudState = currentHudState;
            ComposeGuisAll();
        }

        /// <summary>
        /// Builds "id:seconds" pairs joined by "|" for the local player's entries, with seconds
        /// rounded up and infinite timers written as -1, e.g. "a:-1|b:13". It returns an empty
        /// string when there is no player or no entries, which matches the reset value of
        /// lastHudState.
        /// </summary>
        private string GetCurrentHudState()
        {
            if (Player == null || BuffList.Count == 0) return string.Empty;

            List<string> parts = new();
            foreach (var pair in BuffList)
            {
                if (!pair.Value.EffectedPlayerID.Equals(Player.PlayerUID)) continue;
                int roundedRemainingDuration = pair.Value.RemainingDuration < 0
                    ? -1
                    : (int)Math.Ceiling(pair.Value.RemainingDuration);
                parts.Add($"{pair.Key}:{roundedRemainingDuration}");
            }

            return string.Join("|", parts);
        }

        /// <summary>
        /// Builds the outer "statuslistbase" composer, whose bounds the list composer is parented
        /// to. The old composer is disposed before being replaced so no stale one stays open.
        /// </summary>
        public void ComposeGuisBuffListBase()
        {
            if (Player == null) return;
            Player = capi.World.Player.Entity;
            IRenderAPI r = capi.Render;
            var dialogWidth = 280f;

            var dialogBounds = new ElementBounds()
            {
                Alignment = EnumDialogArea.LeftTop,
                BothSizing = ElementSizing.Fixed,
                fixedWidth = dialogWidth,
                fixedHeight = 34
            }
            .WithFixedAlignmentOffset(10, 10);
            // Config value 1 anchors the panel left-top and 2 center-middle; 0 or any other value
            // anchors it left-middle. This overwrites the alignment set in the initializer.
            if (DravoLor.config.HUD_EFFECTSLIST_POSITION == 0)
                dialogBounds.WithAlignment(EnumDialogArea.LeftMiddle);
            else if (DravoLor.config.HUD_EFFECTSLIST_POSITION == 1)
                dialogBounds.WithAlignment(EnumDialogArea.LeftTop);
            else if (DravoLor.config.HUD_EFFECTSLIST_POSITION == 2)
                dialogBounds.WithAlignment(EnumDialogArea.CenterMiddle);
            else
                dialogBounds.WithAlignment(EnumDialogArea.LeftMiddle);
            const string composerName = "statuslistbase";
            DisposeComposer(composerName);
            Composers[composerName] = capi.Gui.CreateCompo("statuslist-main1", dialogBounds.FlatCopy());
            // The background and title bar are added only while there are entries, so an empty
            // list draws an empty composer.
            if (ShouldRenderBar)
            {
                Composers[composerName]
                  .AddShadedDialogBG(dialogBounds.WithFixedPosition(-12, 0), false, 5.0f)
                  .AddDialogTitleBar(Lang.Get("dravolor:gui-hudbufflist-playereffectslist"),
                    null, CairoFont.WhiteSmallishText());
            }
            Composers[composerName]
              .BeginChildElements(dialogBounds);
              Composers[composerName].EndChildElements().Compose();
            TryOpen();
        }

        /// <summary>
        /// Builds the "statuslist" composer with one row per local-player entry. It may first
        /// recompose the base composer when the list switches between empty and non-empty, because
        /// the list bounds read Composers["statuslistbase"].Bounds.
        /// </summary>
        public void ComposeGuisBuffList()
        {
            Player = capi.World?.Player?.Entity;
            if (Player == null) return;
            buffHoverBounds.Clear();

            IDictionary<string, BuffTimersRM> FilteredBuffList = new SortedDictionary<string, BuffTimersRM>();
            if (BuffList.Count > 0)
            {

                if (!ShouldRenderBar)
                {
                    ShouldRenderBar = true;
                    ComposeGuisBuffListBase();
                }

                foreach (var buff in BuffList)
                {
                    if (buff.Value.EffectedPlayerID.Equals(Player.PlayerUID))
                        FilteredBuffList.Add(buff.Key, buff.Value);
                }
            }
            else
            {
                
                if (ShouldRenderBar)
                {
                    ShouldRenderBar = false;
                    ComposeGuisBuffListBase();
                }
            }
            IRenderAPI r = capi.Render;
            var dialogWidth = 280f;

            var dialogBounds = new ElementBounds()
            {
                Alignment = EnumDialogArea.CenterTop,
                BothSizing = ElementSizing.Fixed,
                fixedWidth = dialogWidth,
                fixedHeight = 450
}
               .WithParent(Composers["statuslistbase"].Bounds);


            // Debuffs sort first (key 0). Buffs, other types and ids missing from the spell
            // dictionary share key 1. Ties sort by localized name ignoring case, so the order can
            // differ between languages.
            List<KeyValuePair<string, BuffTimersRM>> sortedBuffList = FilteredBuffList
                            .OrderBy(pair =>
                            {
                                if (DravoLor.FullSpellDictionary.TryGetValue(pair.Key, out var spell) &&
                                    spell.BuffType == dravolor.src.system.enums.EnumBuffType.debuff)
                                    return 0;

                                return 1;
                            })
                            .ThenBy<KeyValuePair<string, BuffTimersRM>, string>(
                                 pair => Lang.Get("dravolor:item-grimoire-" + pair.Key),
                                                                   StringComparer.OrdinalIgnoreCase
                                                )
                                                .ToList();

            // The panel grows 20 units per row. With 3 rows the height is 60 + 60 + 10 = 130, and
            // the inset inside is 30 + 60 + 10 = 100 tall.
            int index = FilteredBuffList.Count;
            dialogBounds.WithFixedHeight(60 + (20 * index) + 10);
            double titleXOffset = 9;
            double y = 34;


            ElementBounds internalinsetBetweenTitleandDetails = ElementBounds.Fixed(2, 0 + y, 276, 30 + (20 * index) + 10);
            ElementBounds textBounds_Title = ElementBounds.Fixed(0 + titleXOffset - 4, 5 + y, 274, 10);
            ElementBounds textBounds = ElementBounds.Fixed(30, 25 + y, 280, 10);
            ElementBounds remTimeText = ElementBounds.Fixed(-7, 25 + y, 280, 10);
            ElementBounds imageBounds = ElementBounds.Fixed(7, 20 + y, 16, 16);
            const string composerName = "statuslist";
            DisposeComposer(composerName);
            Composers[composerName] = capi.Gui.CreateCompo("statuslist-main", dialogBounds.FlatCopy())
              .BeginChildElements(dialogBounds);

            int i = 0;
            // With no entries at all, the composer is still created and opened, but left empty.
            if(BuffList.Count == 0) {
                Composers[composerName].EndChildElements().Compose();
                TryOpen();
                return;
            }

            if (FilteredBuffList.Count > 0)
            {
                Composers[composerName]
                .AddInset(internalinsetBetweenTitleandDetails, 4, 0.5f)
                .AddRichtext(Lang.Get("dravolor:gui-hudbufflist-buffsdebuffs"),
                CairoFont.WhiteSmallishText().WithFontSize(16).WithWeight(Cairo.FontWeight.Bold).WithStroke(ColorUtil.BlackArgbDouble, 1).WithOrientation(EnumTextOrientation.Center), textBounds_Title
                )
                .AddRichtext("____________________________", CairoFont.WhiteSmallishText().WithFontSize(16).WithWeight(Cairo.FontWeight.Bold).WithStroke(ColorUtil.BlackArgbDouble, 1).WithOrientation(EnumTextOrientation.Center), textBounds_Title.BelowCopy(0, -3, 0, 0));

                // i counts only the rows actually drawn, so row k sits 20·k below the first row.
                foreach (var buff in sortedBuffList)
                {
                    if (buff.Value.EffectedPlayerID.Equals(Player.PlayerUID))
                    {
                        // Starts with the default buff colour for the name; it is replaced for
                        // debuffs and for infinite non-debuffs.
                        string color = "<font color=\"" + "#99c9f9" + "\">";


                        bool buffTypeIsDebuff = DravoLor.FullSpellDictionary.TryGetValue(buff.Key, out var spell) &&
                                                spell.BuffType == EnumBuffType.debuff;

                        

                        if (buffTypeIsDebuff)
                        {
                            color = "<font color=\"" + "#ff6a00" + "\">";
                        }

                        string attributeKey = StatusEffects.GetInfiniteEffectAttribute(buff.Key);
                        // The timer counts as infinite when it is negative or when the effect's
                        // infinite watched attribute is set. GetBuffRemainingTime applies the same
                        // test to choose the text.
                        bool infiniteDuration = buff.Value.RemainingDuration < 0 || Player.WatchedAttributes.GetBool(attributeKey, false);

                        var myColor = "<font color=\"" + "#e4d9ca" + "\">";

                        if (infiniteDuration)
                        {
                            if (!buffTypeIsDebuff)
                                color = "<font color=\"" + "#39d5c7" + "\">";

                            myColor = "<font color=\"" + "#72ff72" + "\">";
                        }
                        else if (buff.Value.RemainingDuration <= 30)
                        {
                            myColor = "<font color=\"" + "#ff8484" + "\">";
                        }

                        // The hit zone is the row's icon bounds widened by 250 so it also covers
                        // the name. It is parented to the list composer and resolved with
                        // CalcWorldBounds so its absolute position is valid for IsMouseInside.
                        ElementBounds imageFor = imageBounds.BelowCopy(0, 20 * i, 250, 0);
                        imageFor.WithParent(Composers["statuslist"].Bounds);
                        imageFor.CalcWorldBounds();
                        buffHoverBounds[buff.Key] = imageFor;

                        // A hovered row switches to the removal icon and label only if
                        // CanPlayerRemoveEffect allows it; debuff rows keep their normal look.
                        bool shouldShowRemoveHover = hoveredBuffId == buff.Key && CanPlayerRemoveEffect(buff.Key);

                        if (shouldShowRemoveHover)
                        {
                            dialog.GuiComposerHelpers.AddStaticImage(Composers[composerName],
                            new AssetLocation("dravolor", "items/spells/nospell.png"),
                            imageBounds.BelowCopy(0, 20 * i),
                            Operator.Over)
                            .AddRichtext(Lang.Get("dravolor:gui-hudbufflist-removebuff"), CairoFont.WhiteDetailText().WithFontSize(14).WithWeight(Cairo.FontWeight.Bold).WithColor(ColorUtil.Hex2Doubles("#ff8484")).WithStroke(ColorUtil.Hex2Doubles("#000000"), 3), textBounds.BelowCopy(0, 20 * i), null);
                        }
                        else
                        {
                            dialog.GuiComposerHelpers.AddStaticImage(Composers[composerName],
                            new AssetLocation("dravolor", $"items/spells/{buff.Key}.png"),
                            imageBounds.BelowCopy(0, 20 * i),
                            Operator.Over)
                            .AddRichtext(
                            color + Lang.Get("dravolor:item-grimoire-" + buff.Key) + "</font>",
                            CairoFont.WhiteSmallishText().WithFontSize(15).WithWeight(Cairo.FontWeight.Bold).WithOrientation(EnumTextOrientation.Left).WithStroke(ColorUtil.BlackArgbDouble, 1),
                            textBounds.BelowCopy(0, 20 * i), null);
                        }


                        // Barrier rows show the watched health-barrier value with one decimal
                        // before the time, e.g. "(12.5 hp) 40s".
                        if (buff.Key.Equals(ESpellNames.barrier1.ToString()) || buff.Key.Equals(ESpellNames.barrier2.ToString()))
                        {
                            Composers[composerName]
                            .AddRichtext(myColor + "(" + Player.WatchedAttributes.GetFloat("entitybehavior-spell-healthbarrier_rm", 0).ToString("0.0") + " hp) " + GetBuffRemainingTime(buff.Key, buff.Value) + "</font>",
                            CairoFont.WhiteSmallishText().WithFontSize(15).WithWeight(Cairo.FontWeight.Bold).WithOrientation(EnumTextOrientation.Right).WithStroke(ColorUtil.BlackArgbDouble, 1),
                            remTimeText.BelowCopy(0, 20 * i), null);
                        }
                        else
                        {
                            Composers[composerName]
                            .AddRichtext(myColor + GetBuffRemainingTime(buff.Key, buff.Value) + "</font>",
                            CairoFont.WhiteSmallishText().WithFontSize(15).WithWeight(Cairo.FontWeight.Bold).WithOrientation(EnumTextOrientation.Right).WithStroke(ColorUtil.BlackArgbDouble, 1),
                            remTimeText.BelowCopy(0, 20 * i), null);
                        }

                        i++;

                    }
                }

            }

            Composers[composerName].EndChildElements().Compose();
            TryOpen();
        }

        public override bool TryClose()
        {
            return base.TryClose();
        }

        public override bool ShouldReceiveKeyboardEvents()
        {
            return false;
        }

        public override void OnRenderGUI(float deltaTime)
        {
            base.OnRenderGUI(deltaTime);
        }

        protected override void OnFocusChanged(bool on)
        {
        }

        /// <summary>
        /// The first hit zone containing the cursor wins. The click is marked handled even when
        /// removal is refused, so clicks on a debuff row never reach the base handler.
        /// </summary>
        public override void OnMouseDown(MouseEvent args)
        {
            if (args.Button == EnumMouseButton.Left)
            {
                string clickedBuffId = null;

               
                foreach (var kv in buffHoverBounds)
                {
                    if (IsMouseInside(kv.Value, capi))
                    {
                        clickedBuffId = kv.Key;
                        break;
                    }
                }

                if (clickedBuffId != null)
                {
                    args.Handled = true;
                    OnToggleRemoveSpecificBuff(clickedBuffId);
                    return;
                }
            }

            base.OnMouseDown(args);
        }

        /// <summary>
        /// Current is cleared only if it still points at this instance, so disposing an older
        /// instance leaves a newer one reachable. Listener ids are zeroed so a second Dispose does
        /// not unregister them again.
        /// </summary>
        public override void Dispose()
        {
            BuffList.Clear();
            buffHoverBounds.Clear();
            if (Current == this)
                Current = null;
            if (listenerId2 != 0)
            {
                capi.Event.UnregisterGameTickListener(listenerId2);
                listenerId2 = 0;
            }
            if (hoverListenerId != 0)
            {
                capi.Event.UnregisterGameTickListener(hoverListenerId);
                hoverListenerId = 0;
            }
            base.Dispose();

        }


        /// <summary>
        /// Returns the localized infinite label under the same test used for row colours; otherwise
        /// returns the formatted countdown.
        /// </summary>
        private string GetBuffRemainingTime(string buffId, BuffTimersRM buffTimer)
        {


            string attributeKey = StatusEffects.GetInfiniteEffectAttribute(buffId);
            bool infiniteDuration = buffTimer.RemainingDuration < 0 || Player.WatchedAttributes.GetBool(attributeKey, false);

            if (infiniteDuration)
            {
                return Lang.Get("dravolor:gui-hudbufflist-infinite");
            }
            else
                return GetRemainingTime(buffTimer.RemainingDuration);
        }

        /// <summary>
        /// Adds 900 ms before formatting, so fractional seconds mostly round up: 4.2 s shows "5s",
        /// 0.05 s shows "0s", and 3725 s shows "1h 02m 05s". Inputs at or below -0.9 s return "0s"
        /// directly. The leading unit is padded to two digits only when it exceeds 9; lower units
        /// always have two digits.
        /// </summary>
        public string GetRemainingTime(float remainingduration)
        {
            float overalltotals = remainingduration * 1000 + 900;
            if (overalltotals <= 0) return (0).ToString() + "s";

            TimeSpan result = TimeSpan.FromMilliseconds((double)overalltotals);

            if (result.Hours > 9)
                return string.Format($"{result.Hours:D2}h {result.Minutes:D2}m {result.Seconds:D2}s");
            else if (result.Hours > 0)
                return string.Format($"{result.Hours:D1}h {result.Minutes:D2}m {result.Seconds:D2}s");
            else if (result.Minutes > 9)
                return string.Format($"{result.Minutes:D2}m {result.Seconds:D2}s");
            else if (result.Minutes > 0)
                return string.Format($"{result.Minutes:D1}m {result.Seconds:D2}s");
            else if (result.Seconds > 9)
                return string.Format($"{result.Seconds:D2}s");
            else
                return string.Format($"{result.Seconds:D1}s");
        }

        private void OnTitleBarClose()
        {
            TryClose();
        }

        /// <summary>
        /// Refuses ids missing from the spell dictionary and ids that are not removable. It then
        /// tells the server, ends the effect locally, drops the row, clears the hover and redraws
        /// at once instead of waiting for the tick. Clearing lastHudState makes the next tick
        /// compare against a fresh value.
        /// </summary>
        private bool OnToggleRemoveSpecificBuff(string buffIn)
        {
            if (!DravoLor.FullSpellDictionary.TryGetValue(buffIn, out var spell))
                return false;

            if (!CanPlayerRemoveEffect(buffIn))
                return false;

            
            RMHelpers.SendPacketPlayerBuffListRemoveFromEffectList(Player.World, Player, buffIn);
            StatusEffects.RemoveEffect(Player, buffIn);
            BuffList.Remove(buffIn);
            hoveredBuffId = null;
            lastHudState = string.Empty;
            ComposeGuisBuffList();
            return true;
        }

        /// <summary>
        /// Edges are inclusive. Width and height come from the bounds' scaled outer size, and the absolute
        /// position must already have been calculated.
        /// </summary>
        private bool IsMouseInside(ElementBounds bounds, ICoreClientAPI capi)
        {
            double mouseX = capi.Input.MouseX;
            double mouseY = capi.Input.MouseY;

            return mouseX >= bounds.absX && mouseX <= bounds.absX + bounds.OuterWidth &&
                   mouseY >= bounds.absY && mouseY <= bounds.absY + bounds.OuterHeight;
        }

        /// <summary>
        /// Expired ids are collected first and removed after the loop, because a SortedDictionary
        /// cannot be changed while it is being enumerated.
        /// </summary>
        private void UpdateBuffRemainingDurations(float deltaTime)
        {
            if (Player == null || BuffList.Count <= 0) return;

            List<string> buffsToClear = new();

            foreach (var buffPair in BuffList)
            {
                if (!buffPair.Value.EffectedPlayerID.Equals(Player.PlayerUID)) continue;

                // The watched infinite flag overrides the spell's own duration type and pins the
                // timer at -1 with no expiry time.
                string attributeKey = StatusEffects.GetInfiniteEffectAttribute(buffPair.Key);
                bool infiniteDuration = Player.WatchedAttributes.GetBool(attributeKey, false);
                if (infiniteDuration)
                {
                    buffPair.Value.RemainingDuration = -1f;
                    buffPair.Value.ExpirationTimeMilliseconds = 0;
                    continue;
                }

                if (DravoLor.FullSpellDictionary.TryGetValue(buffPair.Key, out SpellBase spell))
                {
                    if (spell.BuffDurationType == EnumBuffDurationType.timed)
                    {
                        // Timed spells count down and are clamped to 0 before being queued for
                        // clearing.
                        buffPair.Value.RemainingDuration -= deltaTime;
                        if (buffPair.Value.RemainingDuration <= 0f)
                        {
                            buffPair.Value.RemainingDuration = 0f;
                            buffsToClear.Add(buffPair.Key);
                        }
                        continue;
                    }
                    if (spell.BuffDurationType == EnumBuffDurationType.infinite)
                    {
                        buffPair.Value.RemainingDuration = -1f;
                        buffPair.Value.ExpirationTimeMilliseconds = 0;
                        continue;
                    }
                }

                // Ids not in the spell dictionary, or with another duration type, count down
                // without clamping. A -1 timer here drops below 0 on the next tick and is cleared.
                buffPair.Value.RemainingDuration -= deltaTime;
                if (buffPair.Value.RemainingDuration <= 0f)
                    buffsToClear.Add(buffPair.Key);
            }

            foreach (string effectId in buffsToClear)
            {
                // Client cleanup runs for every expired id even if the row is already gone; only
                // an actual removal marks the HUD dirty.
                StatusEffects.RunClientEffectExpirationCleanup(Player, effectId);

                if (BuffList.Remove(effectId))
                    buffHudDirty = true;
            }
        }

        /// <summary>
        /// Redraws only when the hovered id changes, so steady hovering or no hovering costs no
        /// recompose. The first matching zone wins.
        /// </summary>
        private void CheckBuffHover(float dt)
        {
            if (Player == null || buffHoverBounds.Count == 0)
            {
                // Clear hover state if no mouse over any
                if (hoveredBuffId != null)
                {
                    hoveredBuffId = null;
                    ComposeGuisBuffList();  // update without red icons
                }
                return;
            }

            // Check if mouse is over any bounds, and find which buff key
            string currentHover = null;
            foreach (var kv in buffHoverBounds)
            {
                if (IsMouseInside(kv.Value, capi))
                {
                    currentHover = kv.Key;
                    break;
                }
            }

            if (currentHover == hoveredBuffId)
                return; // no change

            hoveredBuffId = currentHover;
            ComposeGuisBuffList(); // update to show red icon on hovered buff
        }

        /// <summary>
        /// Rebuilds entries for effects already active on the player, skipping ids that are already
        /// listed, and adds them through StatusEffects.AttemptBuffListRemoveAndAdd. Infinite
        /// effects are added with -1, and timed ones with positive remaining time are converted to
        /// seconds, e.g. 12500 ms becomes 12.5. Other duration types and expired timers are
        /// skipped.
        /// </summary>
        private void RestoreRuntimePersistentEffects()
        {
            if (Player == null) return;

            foreach (var pair in DravoLor.FullSpellDictionary)
            {
                string effectId = pair.Key;
                SpellBase spell = pair.Value;

                if (!StatusEffects.IsEffectActive(Player, effectId))
                    continue;

                if (BuffList.ContainsKey(effectId))
                    continue;

                if (StatusEffects.IsEffectInfinite(Player, effectId))
                {
                    StatusEffects.AttemptBuffListRemoveAndAdd(Player, effectId, -1f);
                    continue;
                }

                if (spell.BuffDurationType != EnumBuffDurationType.timed)
                    continue;

                long remainingMilliseconds = StatusEffects.GetEffectRemainingMilliseconds(Player, effectId);
                if (remainingMilliseconds <= 0)
                    continue;

                float remainingDurationSeconds = remainingMilliseconds / 1000f;
                StatusEffects.AttemptBuffListRemoveAndAdd(
                    Player,
                    effectId,
                    remainingDurationSeconds
                );
            }

            // Marks the HUD dirty whenever the list is non-empty afterwards, whether or not this
            // pass added anything.
            if (BuffList.Count > 0)
                buffHudDirty = true;
        }

        /// <summary>
        /// Only spells of type buff can be removed by the player; debuffs, type none and unknown
        /// ids cannot.
        /// </summary>
        private bool CanPlayerRemoveEffect(string effectId)
        {
            if (!DravoLor.FullSpellDictionary.TryGetValue(effectId, out var spell))
                return false;

            return spell.BuffType == EnumBuffType.buff;
        }

        /// <summary>
        /// Runs on the client only. Each effect with a buff type gets two listeners, one on its
        /// active key and one on its infinite key, and both call OnEffectStateChanged. The HashSet
        /// turns this into a no-op for ids already registered.
        /// </summary>
        private void RegisterEffectAttributeListeners()
        {
            if (Player == null || Player.World == null || !Player.World.Side.IsClient())
                return;

            foreach (var pair in DravoLor.FullSpellDictionary)
            {
                string effectId = pair.Key;
                SpellBase spell = pair.Value;
                if (spell == null || spell.BuffType == EnumBuffType.none)
                    continue;

                if (!registeredEffectListeners.Add(effectId))
                    continue;

                string effectActiveKey = StatusEffects.GetEffectActiveKey(effectId);
                Player.WatchedAttributes.RegisterModifiedListener(
                    effectActiveKey,
                    () => OnEffectStateChanged(effectId)
                );

                string infiniteKey = StatusEffects.GetInfiniteEffectAttribute(effectId);
                Player.WatchedAttributes.RegisterModifiedListener(
                    infiniteKey,
                    () => OnEffectStateChanged(effectId)
                );
            }
        }

        /// <summary>
        /// Deactivation removes the row, and activation as infinite replaces the row with a -1
        /// timer for the local player. Activation of a timed effect leaves the list unchanged here.
        /// </summary>
        private void OnEffectStateChanged(string effectId)
        {
            if (Player == null || string.IsNullOrWhiteSpace(effectId))
                return;

            bool isActive = StatusEffects.IsEffectActive(Player, effectId);
            if (!isActive)
            {
                if (BuffList.Remove(effectId))
                    buffHudDirty = true;
                return;
            }

            bool isInfinite = StatusEffects.IsEffectInfinite(Player, effectId);
            if (!isInfinite)
                return;

            BuffList[effectId] = new BuffTimersRM(effectId, -1f, -1f, Player.PlayerUID, 0);
            buffHudDirty = true;
        }

        /// <summary>
        /// Makes the next timer tick redraw even when the snapshot is unchanged.
        /// </summary>
        public void MarkBuffHudDirty()
        {
            buffHudDirty = true;
        }

        /// <summary>
        /// Does nothing if no composer is stored under that name.
        /// </summary>
        private void DisposeComposer(string composerName)
        {
            if (!Composers.ContainsKey(composerName)) return;

            Composers[composerName].Dispose();
            Composers.Remove(composerName);
        }
    }
}
