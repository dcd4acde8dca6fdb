/*
 * Shows a HUD list of the status effects on the player's active companion, and lets the player
 * click a removable buff to ask the server to remove it. A 50 ms tick finds the companion from the
 * player's watched attributes, registers attribute listeners on it, restores infinite effects,
 * counts timed effects down and rebuilds the GUI only when a per-second state string changes or a
 * dirty flag is set. BuffList is the shared state: AddOrRefreshEffect, the attribute listeners and
 * RestoreRuntimePersistentEffects write to it, the countdown removes expired rows, and the two
 * composers draw it. A faster 25 ms tick tracks which row the mouse is over, so a removable buff
 * can show its remove label, and OnMouseDown uses the same row bounds to send the removal packet.
 */
using Cairo;
using dravolor.src.client.dialog;
using dravolor.src.common.entity;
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
using Vintagestory.GameContent;

namespace dravolor.src.client
{
    public class HudCompanionBuffListRM : HudElement
    {
        /// <summary>
        /// Refreshed from the client world on every list tick and every list compose; null means
        /// the HUD closes and clears.
        /// </summary>
        public EntityPlayer Player;

        /// <summary>
        /// The companion whose effects are shown; a change to a different entity wipes BuffList,
        /// hover state and listener bookkeeping.
        /// </summary>
        private EntityCompanionRM ActiveCompanion;
        /// <summary>
        /// The companion that the effect listeners in registeredEffectListeners belong to, so
        /// listeners are registered once per companion.
        /// </summary>
        private EntityCompanionRM RegisteredEffectCompanion;

        /// <summary>
        /// Tick listener ids, kept so Dispose can unregister them; 0 marks an id already
        /// unregistered.
        /// </summary>
        private long hoverListenerId;
        private long listenerId2;

        /// <summary>
        /// Points at the most recently constructed instance and is cleared only when that same
        /// instance is disposed.
        /// </summary>
        public static HudCompanionBuffListRM Current { get; private set; }

        /// <summary>
        /// Keyed by effect id, which is also the spell key in DravoLor.FullSpellDictionary
        /// and the icon file name; a RemainingDuration below zero marks an infinite effect.
        /// </summary>
        public IDictionary<string, BuffTimersRM> BuffList = new SortedDictionary<string, BuffTimersRM>();

        /// <summary>
        /// Screen rectangles of each drawn row, rebuilt on every list compose and read by the hover
        /// tick and mouse clicks.
        /// </summary>
        private readonly Dictionary<string, ElementBounds> buffHoverBounds = new Dictionary<string, ElementBounds>();
        /// <summary>
        /// Effect ids that already have watched-attribute listeners on RegisteredEffectCompanion,
        /// so repeated ticks do not stack duplicate listeners.
        /// </summary>
        private readonly HashSet<string> registeredEffectListeners = new HashSet<string>();

        private readonly StatusEffectsRM StatusEffects = new StatusEffectsRM();

        /// <summary>
        /// False until the first list compose; the base dialog only draws its background and title
        /// bar once this is true.
        /// </summary>
        private bool ShouldRenderBar { get; set; }

        public override double InputOrder => 1d;

        public override string ToggleKeyCombinationCode => null;

        public override bool Focusable => false;

        public override EnumDialogType DialogType => EnumDialogType.HUD;

        public override bool DisableMouseGrab => false;

        public override bool PrefersUngrabbedMouse => true;

        /// <summary>
        /// Effect id of the row under the mouse, or null; a hovered removable buff is drawn with
        /// the remove label instead of its name.
        /// </summary>
        private string hoveredBuffId = null;

        /// <summary>
        /// Last state string from GetCurrentHudState; emptying it, together with buffHudDirty,
        /// forces the next tick to recompose.
        /// </summary>
        private string lastHudState = string.Empty;
        private bool buffHudDirty = true;

        /// <summary>
        /// Player is not set yet here, so both compose calls return straight away; the HUD first
        /// appears from OnOwnPlayerDataReceived or a later tick.
        /// </summary>
        public HudCompanionBuffListRM(ICoreClientAPI capi) : base(capi)
        {
            Current = this;

            // GenerateBuffList runs every 50 ms after a 100 ms delay and drives countdown and
            // redraw.
            listenerId2 = capi.Event.RegisterGameTickListener(GenerateBuffList, 50, 100);
            // Hover polling runs twice as often so the remove label follows the mouse quickly.
            hoverListenerId = capi.Event.RegisterGameTickListener(CheckBuffHover, 25, 100);

            ShouldRenderBar = false;

            ComposeGuisBuffListBase();
            ComposeGuisAll();
        }

        /// <summary>
        /// Resets all row state for the newly received player, then, if a companion is already
        /// known, registers listeners, restores infinite effects and composes at once instead of
        /// waiting for the tick.
        /// </summary>
        public override void OnOwnPlayerDataReceived()
        {
            base.OnOwnPlayerDataReceived();

            Player = capi.World?.Player?.Entity;
            if (Player == null) return;

            BuffList.Clear();
            lastHudState = string.Empty;
            buffHudDirty = true;
            ShouldRenderBar = false;

            ActiveCompanion = GetActiveCompanionEntity();
            // Without a companion nothing is composed; the tick picks it up once the player's
            // companion attributes point at a loaded entity.
            if (ActiveCompanion == null) return;

            RegisterEffectAttributeListeners();
            RestoreRuntimePersistentEffects();

            ComposeGuisBuffListBase();
            ComposeGuisAll();
        }

        private void ComposeGuisAll()
        {
            ComposeGuisBuffList();
        }

        /// <summary>
        /// Main 50 ms tick: closes the HUD when there is no player or companion, resets on
        /// companion change, syncs effects, counts down and recomposes only when something visible
        /// changed.
        /// </summary>
        private void GenerateBuffList(float dt)
        {
            Player = capi.World?.Player?.Entity;

            if (Player == null)
            {
                CloseAndClear();
                return;
            }

            EntityCompanionRM activeCompanion = GetActiveCompanionEntity();
            if (activeCompanion == null)
            {
                CloseAndClear();
                return;
            }

            // Reference comparison: a resummoned companion is a new entity, so old rows and
            // listener records must not carry over.
            if (ActiveCompanion != activeCompanion)
            {
                ActiveCompanion = activeCompanion;
                RegisteredEffectCompanion = null;
                registeredEffectListeners.Clear();
                BuffList.Clear();
                lastHudState = string.Empty;
                buffHudDirty = true;
                hoveredBuffId = null;
            }

            // Called every tick; both methods skip work already done, so only new effects cost
            // anything.
            RegisterEffectAttributeListeners();
            RestoreRuntimePersistentEffects();

            // dt is the tick's elapsed time in seconds, subtracted from each timed row.
            UpdateBuffRemainingDurations(dt);

            string currentHudState = GetCurrentHudState();
            // Timed rows only change the state string when their ceiling second changes, so a
            // steady countdown recomposes about once per second rather than every 50 ms.
            if (!buffHudDirty && currentHudState.Equals(lastHudState))
            {
                return;
            }

            buffHudDirty = false;
            lastHudState = currentHudState;

            ComposeGuisAll();
        }

        /// <summary>
        /// Builds a string that changes exactly when the drawn text would, for example
        /// "barrier1:13" for 12.3 seconds left, with "|" between rows and -1 for infinite rows.
        /// </summary>
        private string GetCurrentHudState()
        {
            if (ActiveCompanion == null) return string.Empty;

            if (BuffList.Count == 0)
            {
                // Including the entity id makes the empty state differ between companions, so a
                // switch still triggers a rebuild.
                return "companion-no-effects:" + ActiveCompanion.EntityId;
            }

            List<string> pieces = new List<string>();
            foreach (var pair in BuffList)
            {
                int seconds = pair.Value.RemainingDuration < 0
                    ? -1
                    : (int)Math.Ceiling(pair.Value.RemainingDuration);

                pieces.Add(pair.Key + ":" + seconds);
            }

            return string.Join("|", pieces);
        }

        /// <summary>
        /// Builds the anchor dialog, 280 by 34 units, at the right middle of the screen shifted 20
        /// left and 130 down; the effect list composer is parented to its bounds.
        /// </summary>
        public void ComposeGuisBuffListBase()
        {
            if (Player == null || ActiveCompanion == null) return;

            double widthPerEntry = 200 + 40 + 40;
            double heightPerEntry = 34;

            ElementBounds dialogBounds =
                new ElementBounds
                {
                    Alignment = EnumDialogArea.RightMiddle,
                    BothSizing = ElementSizing.Fixed,
                    fixedWidth = widthPerEntry,
                    fixedHeight = heightPerEntry
                }
                .WithFixedAlignmentOffset(-20, 130);

            ElementBounds bgBounds = ElementBounds.Fixed(0, 0, widthPerEntry, heightPerEntry);
            ElementBounds textBounds = ElementBounds.Fixed(0, 0, widthPerEntry, heightPerEntry);

            string composerCode = "companionstatuslistbase";
            // Disposing first lets this be called repeatedly without leaking the previous composer
            // under the same key.
            DisposeComposer(composerCode);

            Composers[composerCode] =
                capi.Gui.CreateCompo("companionstatuslist-main1", dialogBounds);

            // The background and title only appear after the first list compose has set
            // ShouldRenderBar.
            if (ShouldRenderBar)
            {
                Composers[composerCode]
                    .AddShadedDialogBG(bgBounds, false)
                    .AddDialogTitleBar(Lang.Get("dravolor:gui-hudbufflist-companioneffectslist"), null);
            }

            Composers[composerCode]
                .BeginChildElements(textBounds)
                .EndChildElements()
                .Compose();

            this.TryOpen();
        }

        /// <summary>
        /// Rebuilds the effect list composer from scratch: header, then one 20-unit row per effect
        /// with icon, coloured name and remaining time, and records each row's hover bounds.
        /// </summary>
        public void ComposeGuisBuffList()
        {
            Player = capi.World?.Player?.Entity;
            if (Player == null || ActiveCompanion == null) return;

            buffHoverBounds.Clear();

            // Works on a copy of BuffList so the rows drawn and counted come from one consistent
            // snapshot.
            IDictionary<string, BuffTimersRM> newBuffs = new SortedDictionary<string, BuffTimersRM>();

            foreach (var pair in BuffList)
                newBuffs[pair.Key] = pair.Value;

            // The first list compose turns the title bar on and rebuilds the base, which must
            // exist before its Bounds are used below.
            if (!ShouldRenderBar)
            {
                ShouldRenderBar = true;
                ComposeGuisBuffListBase();
            }

            IRenderAPI render = capi.Render;

            float widthPerEntry = 200f + 40f + 40f;

            ElementBounds dialogBounds =
                new ElementBounds
                {
                    Alignment = EnumDialogArea.CenterTop,
                    BothSizing = ElementSizing.Fixed,
                    fixedWidth = widthPerEntry,
                    fixedHeight = 450
                }
                .WithParent(Composers["companionstatuslistbase"].Bounds);

            // Debuffs sort first (key 0) and everything else, including ids not found in the spell
            // dictionary, after (key 1); within each group rows sort by localised name, ignoring
            // case.
            var orderedBuffs =
                newBuffs
                    .OrderBy(
                        pair =>
                            DravoLor.FullSpellDictionary.TryGetValue(pair.Key, out var spell)
                            && spell.BuffType == EnumBuffType.debuff
                                ? 0
                                : 1)
                    .ThenBy(
                        pair => Lang.Get("dravolor:item-grimoire-" + pair.Key),
                        StringComparer.OrdinalIgnoreCase
                    )
                    .ToList();

            // An empty list still reserves one row for the "No active effects" line.
            int buffEntryCount = Math.Max(1, newBuffs.Count);
            // Height is 60 for the header area plus 20 per row plus 10 padding, so three effects
            // give 60 + 60 + 10 = 130.
            dialogBounds.WithFixedHeight(
                20 * 3
                + 20 * buffEntryCount
                + 10);

            // Row element offsets below are relative to the list composer; heightOf = 34 pushes
            // everything below the base dialog's title bar.
            double xQuarter = 9;
            double heightOf = 34;

            // The inset frame starts at y 34 and is 30 + 20 per row + 10 tall, so three rows give
            // 100.
            ElementBounds outlineInsetBounds =
                ElementBounds.Fixed(2, heightOf, widthPerEntry - 4, 30 + 20 * buffEntryCount + 10);

            ElementBounds buffHeaderTitleBounds =
                ElementBounds.Fixed(xQuarter - 4, 0 + 5 + heightOf, widthPerEntry - 6, 18);

            ElementBounds buffIconBounds =
                ElementBounds.Fixed(7, 20 + heightOf, 16, 16);

            ElementBounds buffTextBounds =
                ElementBounds.Fixed(30, 17 + heightOf, widthPerEntry - 110, 18);

            ElementBounds durationBounds =
                ElementBounds.Fixed(0, 20 + heightOf, widthPerEntry - 10, 18);

            string composerCode = "companionstatuslist";
            DisposeComposer(composerCode);

            // The composer gets a flat copy of the dialog bounds, with an inner fixed rectangle of
            // the same size for its child elements.
            ElementBounds recipeBounds = dialogBounds.FlatCopy();
            ElementBounds composerBounds =
                ElementBounds.Fixed(0, 0, recipeBounds.fixedWidth, recipeBounds.fixedHeight);

            // The composer is stored before rows are added, so row hover bounds below can parent
            // to its Bounds.
            var composer = Composers[composerCode] =
                capi.Gui.CreateCompo("companionstatuslist-main", recipeBounds)
                    .BeginChildElements(composerBounds);

            int buffDisplayIndex = 0;

            // Empty list: draw the header, underline and placeholder text, then open and stop,
            // leaving buffHoverBounds empty so nothing is hoverable or clickable.
            if (newBuffs.Count == 0)
            {
                composer
                    .AddInset(outlineInsetBounds, 4, 0.5f)
                    .AddRichtext(
                        Lang.Get("dravolor:gui-hudbufflist-buffsdebuffs"),
                        CairoFont.WhiteSmallishText()
                            .WithFontSize(16)
                            .WithWeight(FontWeight.Bold)
                            .WithStroke(ColorUtil.BlackArgbDouble, 1)
                            .WithOrientation(EnumTextOrientation.Center),
                        buffHeaderTitleBounds
                    )
                    .AddRichtext(
                        "____________________________",
                        CairoFont.WhiteSmallishText()
                            .WithFontSize(16)
                            .WithWeight(FontWeight.Bold)
                            .WithStroke(ColorUtil.BlackArgbDouble, 1)
                            .WithOrientation(EnumTextOrientation.Center),
                        buffHeaderTitleBounds.BelowCopy(0, -12, 0, 0)
                    )
                    .AddRichtext(
                        "No active effects",
                        CairoFont.WhiteSmallishText()
                            .WithFontSize(15)
                            .WithOrientation(EnumTextOrientation.Center)
                            .WithColor(ColorUtil.Hex2Doubles("#b7aea4")),
                        buffTextBounds
                            .BelowCopy(28, 20 * buffDisplayIndex, 0, 0)
                    )
                    .EndChildElements()
                    .Compose();

                this.TryOpen();
                return;
            }
            else
            {
                // ------- BUFFS/DEBUFFS HEADER -------
                if (newBuffs.Count > 0)
                {
                    composer
                        .AddInset(outlineInsetBounds, 4, 0.5f)
                        .AddRichtext(
                            Lang.Get("dravolor:gui-hudbufflist-buffsdebuffs"),
                            CairoFont.WhiteSmallishText()
                                .WithFontSize(16)
                                .WithWeight(FontWeight.Bold)
                                .WithStroke(ColorUtil.BlackArgbDouble, 1)
                                .WithOrientation(EnumTextOrientation.Center),
                            buffHeaderTitleBounds
                        )
                        .AddRichtext(
                            "____________________________",
                            CairoFont.WhiteSmallishText()
                                .WithFontSize(16)
                                .WithWeight(FontWeight.Bold)
                                .WithStroke(ColorUtil.BlackArgbDouble, 1)
                                .WithOrientation(EnumTextOrientation.Center),
                            buffHeaderTitleBounds.BelowCopy(0, -12, 0, 0)
                        );
                }

                // buffDisplayIndex counts drawn rows and sets each row's vertical offset of 20
                // units.
                foreach (var pair in orderedBuffs)
                {
                    string buffTitleColor = "<font color=\"#99c9f9\">";

                    // A debuff is an id whose spell entry has BuffType debuff; ids missing from
                    // the dictionary are treated as buffs for colouring.
                    bool isDebuff = DravoLor.FullSpellDictionary.TryGetValue(
                                        pair.Key,
                                        out var debuffSpell)
                                    && debuffSpell.BuffType == EnumBuffType.debuff;

                    if (isDebuff)
                    {
                        buffTitleColor = "<font color=\"#ff6a00\">";
                    }


                    string infiniteAttribute = StatusEffects.GetInfiniteEffectAttribute(pair.Key);
                    // A row is infinite if its timer is negative or the companion's infinite
                    // attribute for this effect is set, whichever is seen first.
                    bool isInfinite =
                        pair.Value.RemainingDuration < 0
                        || ActiveCompanion.WatchedAttributes.GetBool(infiniteAttribute, false);

                    string buffTimeColor = "<font color=\"#e4d9ca\">";
                    // Infinite buffs get their own title colour (debuffs keep theirs) and infinite
                    // time text gets a separate colour; timed rows at 30 seconds or less switch to
                    // the warning colour.
                    if (isInfinite)
                    {
                        if (!isDebuff)
                            buffTitleColor = "<font color=\"#39d5c7\">";

                        buffTimeColor = "<font color=\"#72ff72\">";
                    }
                    else if (pair.Value.RemainingDuration <= 30)
                    {
                        buffTimeColor = "<font color=\"#ff8484\">";
                    }

                    // Hover rectangle starts at the row's icon and is widened by 250 units to
                    // cover the name, so the 16-unit icon plus 250 gives a 266-unit hit area.
                    ElementBounds hoverBounds =
                        buffIconBounds.BelowCopy(0, 20 * buffDisplayIndex, 250, 0);

                    hoverBounds.WithParent(Composers["companionstatuslist"].Bounds);
                    // Computing world bounds now fills absX and absY, which IsMouseInside reads
                    // before the row is ever rendered.
                    hoverBounds.CalcWorldBounds();
                    buffHoverBounds[pair.Key] = hoverBounds;

                    // Only removable buffs swap to the remove icon and label on hover; hovered
                    // debuffs keep their normal look.
                    if (hoveredBuffId == pair.Key && CanRemoveCompanionEffect(pair.Key))
                    {
                        composer
                            .AddStaticImage(
                                new AssetLocation(
                                    "dravolor",
                                    "items/spells/nospell.png"),
                                buffIconBounds.BelowCopy(0, 20 * buffDisplayIndex, 0, 0),
                                Operator.Over)
                            .AddRichtext(
                                Lang.Get("dravolor:gui-hudbufflist-removebuff"),
                                CairoFont.WhiteDetailText()
                                    .WithFontSize(14)
                                    .WithWeight(FontWeight.Bold)
                                    .WithColor(ColorUtil.Hex2Doubles("#ff8484"))
                                    .WithStroke(ColorUtil.Hex2Doubles("#000000"), 3),
                                buffTextBounds.BelowCopy(0, 20 * buffDisplayIndex, 0, 0)
                            );
                    }
                    else
                    {
                        composer
                            .AddStaticImage(
                                new AssetLocation(
                                    "dravolor",
                                    "items/spells/" + pair.Key + ".png"),
                                buffIconBounds.BelowCopy(0, 20 * buffDisplayIndex, 0, 0),
                                Operator.Over)
                            .AddRichtext(
                                buffTitleColor + Lang.Get("dravolor:item-grimoire-" + pair.Key) + "</font>",
                                CairoFont.WhiteSmallishText()
                                    .WithFontSize(15)
                                    .WithWeight(FontWeight.Bold)
                                    .WithOrientation(EnumTextOrientation.Left)
                                    .WithStroke(ColorUtil.BlackArgbDouble, 1),
                                buffTextBounds.BelowCopy(0, 20 * buffDisplayIndex, 0, 0)
                            );
                    }

                    // Barrier effects also show the companion's remaining barrier health, read
                    // from a watched attribute and formatted to one decimal, before the time.
                    switch (pair.Key)
                    {
                        case nameof(ESpellNames.barrier1):
                        case nameof(ESpellNames.barrier2):
                            composer
                                .AddRichtext(
                                    buffTimeColor
                                    + "("
                                    + ActiveCompanion.WatchedAttributes
                                        .GetFloat(
                                            "entitybehavior-spell-healthbarrier_rm",
                                            0).ToString("0.0")
                                    + " hp) "
                                    + GetBuffRemainingTime(pair.Key, pair.Value)
                                    + "</font>",
                                    CairoFont.WhiteSmallishText()
                                        .WithFontSize(15)
                                        .WithWeight(FontWeight.Bold)
                                        .WithOrientation(EnumTextOrientation.Right)
                                        .WithStroke(ColorUtil.BlackArgbDouble, 1),
                                    durationBounds
                                        .BelowCopy(0, 20 * buffDisplayIndex, 0, 0)
                                );
                            break;

                        default:
                            composer
                                .AddRichtext(
                                    buffTimeColor + GetBuffRemainingTime(pair.Key, pair.Value) + "</font>",
                                    CairoFont.WhiteSmallishText()
                                        .WithFontSize(15)
                                        .WithWeight(FontWeight.Bold)
                                        .WithOrientation(EnumTextOrientation.Right)
                                        .WithStroke(ColorUtil.BlackArgbDouble, 1),
                                    durationBounds
                                        .BelowCopy(0, 20 * buffDisplayIndex, 0, 0)
                                );
                            break;
                    }

                    buffDisplayIndex++;
                }
            }

            // Rows were added inside the child element block opened at creation, so it must be
            // closed before Compose.
            composer.EndChildElements().Compose();
            this.TryOpen();
        }

        public override bool TryClose()
        {
            return base.TryClose();
        }

        /// <summary>
        /// The HUD never takes keyboard input; only mouse down is handled below.
        /// </summary>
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
        /// A left click inside any row's hover rectangle requests removal of that effect; the click
        /// is marked handled even when the effect turns out not to be removable.
        /// </summary>
        public override void OnMouseDown(MouseEvent args)
        {
            if (args.Button == EnumMouseButton.Left)
            {
                string clickedBuffId = null;

                foreach (var pair in buffHoverBounds)
                {
                    if (IsMouseInside(pair.Value, capi))
                    {
                        clickedBuffId = pair.Key;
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
        /// Called every tick while there is no player or companion: the first call resets all
        /// state, and later calls, finding everything already empty, only dispose and close again.
        /// </summary>
        private void CloseAndClear()
        {
            if (ActiveCompanion == null && BuffList.Count == 0)
            {
                DisposeComposer("companionstatuslist");
                DisposeComposer("companionstatuslistbase");
                this.TryClose();
                return;
            }

            ResetCompanionBuffHud();
        }

        /// <summary>
        /// Full reset to the no-companion state; ShouldRenderBar goes back to false so the next
        /// compose rebuilds the base with its title bar.
        /// </summary>
        private void ResetCompanionBuffHud()
        {
            ActiveCompanion = null;
            RegisteredEffectCompanion = null;
            registeredEffectListeners.Clear();

            BuffList.Clear();
            buffHoverBounds.Clear();

            hoveredBuffId = null;
            lastHudState = string.Empty;
            buffHudDirty = true;

            ShouldRenderBar = false;

            DisposeComposer("companionstatuslist");
            DisposeComposer("companionstatuslistbase");

            this.TryClose();
        }

        /// <summary>
        /// Ignores names with no composer, so callers can dispose unconditionally.
        /// </summary>
        private void DisposeComposer(string composerName)
        {
            if (!Composers.ContainsKey(composerName)) return;

            Composers[composerName].Dispose();
            Composers.Remove(composerName);
        }

        /// <summary>
        /// Unregisters both tick listeners so no tick runs against a disposed HUD, and releases the
        /// static Current only if it still points here.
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
        /// Returns the localised infinite label for negative timers or when the companion's
        /// infinite attribute is set, otherwise the formatted countdown.
        /// </summary>
        private string GetBuffRemainingTime(
            string buffId,
            BuffTimersRM buffTimer
        )
        {
            string infiniteAttribute = StatusEffects.GetInfiniteEffectAttribute(buffId);

            bool isInfinite =
                buffTimer.RemainingDuration < 0
                || (ActiveCompanion != null
                    && ActiveCompanion.WatchedAttributes
                        .GetBool(infiniteAttribute, false));

            if (isInfinite)
            {
                return Lang.Get("dravolor:gui-hudbufflist-infinite");
            }

            return GetRemainingTime(buffTimer.RemainingDuration);
        }

        /// <summary>
        /// Adds 900 ms before formatting so the shown second rounds up: 4.2 s becomes 5100 ms and
        /// shows "5s", 65 s shows "1m 05s", and anything at or below -0.9 s shows "0s".
        /// </summary>
        public string GetRemainingTime(float remainingduration)
        {
            float milliseconds = remainingduration * 1000 + 900;

            if (milliseconds <= 0)
                return "0s";

            TimeSpan span = TimeSpan.FromMilliseconds(milliseconds);

            // Each larger unit pads the smaller ones to two digits, and the leading unit gets two
            // digits only when it is above 9.
            if (span.Hours > 9)
                return $"{span.Hours:D2}h {span.Minutes:D2}m {span.Seconds:D2}s";

            if (span.Hours > 0)
                return $"{span.Hours:D1}h {span.Minutes:D2}m {span.Seconds:D2}s";

            if (span.Minutes > 9)
                return $"{span.Minutes:D2}m {span.Seconds:D2}s";

            if (span.Minutes > 0)
                return $"{span.Minutes:D1}m {span.Seconds:D2}s";

            if (span.Seconds > 9)
                return $"{span.Seconds:D2}s";

            return $"{span.Seconds:D1}s";
        }

        private void OnTitleBarClose()
        {
            this.TryClose();
        }

        /// <summary>
        /// Sends the removal request for a removable buff that is currently listed, then drops its
        /// row locally without waiting for the server, and returns whether a request was sent.
        /// </summary>
        private bool OnToggleRemoveSpecificBuff(string buffIn)
        {
            if (Player == null
                || ActiveCompanion == null
                || string.IsNullOrWhiteSpace(buffIn))
            {
                return false;
            }

            if (!CanRemoveCompanionEffect(buffIn))
                return false;

            if (!BuffList.ContainsKey(buffIn))
                return false;

            RMHelpers.SendPacketCompanionBuffRemove(
                Player.World,
                ActiveCompanion,
                buffIn
            );

            // If the effect is still active and infinite on the companion afterwards,
            // RestoreRuntimePersistentEffects adds the row back on the next tick.
            BuffList.Remove(buffIn);

            hoveredBuffId = null;
            lastHudState = string.Empty;
            buffHudDirty = true;

            ComposeGuisAll();

            return true;
        }

        /// <summary>
        /// Hit test against the row's absolute position and scaled outer size, with edges counted as
        /// inside.
        /// </summary>
        private bool IsMouseInside(ElementBounds bounds, ICoreClientAPI capi)
        {
            double mouseX = capi.Input.MouseX;
            double mouseY = capi.Input.MouseY;

            return mouseX >= bounds.absX
                   && mouseX <= bounds.absX + bounds.OuterWidth
                   && mouseY >= bounds.absY
                   && mouseY <= bounds.absY + bounds.OuterHeight;
        }

        /// <summary>
        /// Counts timed rows down by deltaTime and removes rows that reach zero; infinite rows are
        /// pinned at -1 with no expiry time.
        /// </summary>
        private void UpdateBuffRemainingDurations(float deltaTime)
        {
            if (ActiveCompanion == null || BuffList.Count <= 0)
                return;

            List<string> buffsToRemove = new List<string>();

            foreach (var pair in BuffList)
            {
                string infiniteAttribute = StatusEffects.GetInfiniteEffectAttribute(pair.Key);

                bool isInfinite =
                    ActiveCompanion.WatchedAttributes
                        .GetBool(infiniteAttribute, false);

                // The companion's infinite attribute takes priority and can turn a previously
                // timed row infinite.
                if (isInfinite)
                {
                    pair.Value.RemainingDuration = -1f;
                    pair.Value.ExpirationTimeMilliseconds = 0L;
                    continue;
                }

                // A spell whose duration type is infinite is also never counted down, even if the
                // attribute is unset.
                bool spellSaysInfinite =
                    DravoLor.FullSpellDictionary.TryGetValue(
                        pair.Key,
                        out var spell)
                    && spell.BuffDurationType == EnumBuffDurationType.infinite;

                if (spellSaysInfinite || pair.Value.RemainingDuration < 0f)
                {
                    pair.Value.RemainingDuration = -1f;
                    pair.Value.ExpirationTimeMilliseconds = 0L;
                    continue;
                }

                pair.Value.RemainingDuration -= deltaTime;

                // A row refreshed with duration 0 is removed on the very next tick, since 0 minus
                // dt is below zero.
                if (pair.Value.RemainingDuration <= 0f)
                {
                    pair.Value.RemainingDuration = 0f;
                    buffsToRemove.Add(pair.Key);
                }
            }

            // Removal happens after the loop because BuffList cannot be changed while it is
            // enumerated.
            for (int i = 0; i < buffsToRemove.Count; i++)
            {
                string buffId = buffsToRemove[i];

                if (BuffList.Remove(buffId))
                {
                    lastHudState = string.Empty;
                    buffHudDirty = true;
                }
            }
        }

        /// <summary>
        /// Recomposes the list only when the hovered row changes, including clearing the hover when
        /// there are no rows or no companion.
        /// </summary>
        private void CheckBuffHover(float dt)
        {
            if (ActiveCompanion == null || buffHoverBounds.Count == 0)
            {
                if (hoveredBuffId != null)
                {
                    hoveredBuffId = null;
                    ComposeGuisBuffList();
                }

                return;
            }

            string newHoveredBuff = null;

            foreach (var pair in buffHoverBounds)
            {
                if (IsMouseInside(pair.Value, capi))
                {
                    newHoveredBuff = pair.Key;
                    break;
                }
            }

            if (newHoveredBuff == hoveredBuffId)
            {
                return;
            }

            hoveredBuffId = newHoveredBuff;
            ComposeGuisBuffList();
        }

        /// <summary>
        /// Scans every spell with a buff type and adds a -1 row for each effect that is active and
        /// infinite on the companion but not yet listed; timed effects are left for
        /// AddOrRefreshEffect.
        /// </summary>
        private void RestoreRuntimePersistentEffects()
        {
            if (ActiveCompanion == null) return;

            foreach (var pair in DravoLor.FullSpellDictionary)
            {
                string effectId = pair.Key;
                SpellBase spell = pair.Value;

                if (spell == null || spell.BuffType == EnumBuffType.none)
                    continue;

                if (!StatusEffects.IsEffectActive(ActiveCompanion, effectId))
                    continue;

                if (BuffList.ContainsKey(effectId))
                    continue;

                // Runtime/rested effects are saved with the companion, but their HUD
                // rows are transient. Restore infinite effects onto the companion HUD.
                if (StatusEffects.IsEffectInfinite(ActiveCompanion, effectId))
                {
                    BuffList[effectId] = new BuffTimersRM(
                        effectId,
                        -1f,
                        -1f,
                        GetCompanionTargetID(),
                        0L
                    );

                    lastHudState = string.Empty;
                    buffHudDirty = true;
                }
            }
        }

        /// <summary>
        /// Target id passed to every row's timer, "companion:" followed by the entity id, or empty
        /// when there is no companion.
        /// </summary>
        private string GetCompanionTargetID()
        {
            return ActiveCompanion == null
                ? string.Empty
                : "companion:" + ActiveCompanion.EntityId;
        }

        /// <summary>
        /// Only ids in the spell dictionary with BuffType buff can be removed by clicking; debuffs
        /// and unknown ids cannot.
        /// </summary>
        private bool CanRemoveCompanionEffect(string effectId)
        {
            if (!DravoLor.FullSpellDictionary.TryGetValue(
                    effectId,
                    out var spell))
            {
                return false;
            }

            return spell.BuffType == EnumBuffType.buff;
        }

        /// <summary>
        /// Registers, once per effect per companion and only on the client side, listeners on the
        /// effect's active key and infinite attribute so changes reach OnEffectStateChanged.
        /// </summary>
        private void RegisterEffectAttributeListeners()
        {
            var registeredCompanion = ActiveCompanion;

            if (registeredCompanion == null
                || registeredCompanion.World == null
                || !registeredCompanion.World.Side.IsClient())
            {
                return;
            }

            // A new companion starts a fresh record; listeners on the old entity are not removed,
            // which is why OnEffectStateChanged checks the source companion.
            if (RegisteredEffectCompanion != registeredCompanion)
            {
                RegisteredEffectCompanion = registeredCompanion;
                registeredEffectListeners.Clear();
            }

            foreach (var pair in DravoLor.FullSpellDictionary)
            {
                string effectId = pair.Key;
                SpellBase effect = pair.Value;

                if (effect == null || effect.BuffType == EnumBuffType.none)
                    continue;

                string dictionaryKey = effectId;

                // HashSet.Add returns false for an id already registered, so each tick only
                // registers effects added since the last one.
                if (!registeredEffectListeners.Add(dictionaryKey))
                    continue;

                string activeKey = StatusEffects.GetEffectActiveKey(effectId);
                string infiniteAttribute = StatusEffects.GetInfiniteEffectAttribute(effectId);

                // The lambda captures this companion, so a later event can be matched against
                // ActiveCompanion.
                registeredCompanion.WatchedAttributes.RegisterModifiedListener(
                    activeKey,
                    () => OnEffectStateChanged(
                        registeredCompanion,
                        effectId));

                registeredCompanion.WatchedAttributes.RegisterModifiedListener(
                    infiniteAttribute,
                    () => OnEffectStateChanged(
                        registeredCompanion,
                        effectId));
            }
        }

        /// <summary>
        /// Ignores events from a companion that is no longer active; otherwise removes the row when
        /// the effect ends, or adds a -1 row when it becomes infinite.
        /// </summary>
        private void OnEffectStateChanged(
            EntityCompanionRM sourceCompanion,
            string effectId)
        {
            if (sourceCompanion == null
                || sourceCompanion != ActiveCompanion
                || string.IsNullOrWhiteSpace(effectId))
            {
                return;
            }

            bool isActive = StatusEffects.IsEffectActive(
                sourceCompanion,
                effectId);

            if (!isActive)
            {
                if (BuffList.Remove(effectId))
                {
                    lastHudState = string.Empty;
                    buffHudDirty = true;
                }

                return;
            }

            // Only infinite state is safe from a watched attribute update.
            // Normal timed effects do not have a duration in the watched attribute,
            // so those must come from the server packet/runtime refresh path.
            bool isInfinite = StatusEffects.IsEffectInfinite(
                sourceCompanion,
                effectId);

            if (isInfinite)
            {
                BuffList[effectId] = new BuffTimersRM(
                    effectId,
                    -1f,
                    -1f,
                    GetCompanionTargetID(),
                    0L
                );

                lastHudState = string.Empty;
                buffHudDirty = true;
            }
        }

        /// <summary>
        /// Forces the next list tick to recompose even if the state string has not changed.
        /// </summary>
        public void MarkBuffHudDirty()
        {
            buffHudDirty = true;
        }

        // ----------------------
        // Helpers
        // ----------------------

        private EntityCompanionRM GetActiveCompanionEntity()
        {
            // Finds the companion only when the player's watched entity id is positive, the
            // watched UID is not blank, the entity is loaded on this client as an
            // EntityCompanionRM and its CompanionUID matches; any other case returns null and the
            // HUD clears.
            if (Player == null) return null;

            long entityId =
                Player.WatchedAttributes.GetLong("activecompanionentityid_rm", 0L);

            string companionUID =
                Player.WatchedAttributes.GetString("activecompanionuid_rm", string.Empty);

            if (entityId <= 0L || string.IsNullOrWhiteSpace(companionUID))
                return null;

            Entity entity = Player.World.GetEntityById(entityId);

            if (entity is not EntityCompanionRM companion)
                return null;

            if (companion.CompanionUID != companionUID)
                return null;

            return companion;
        }

        /// <summary>
        /// Adds or replaces the row for an effect, restarting its countdown; a negative duration
        /// means infinite and is stored as -1.
        /// </summary>
        public void AddOrRefreshEffect(string effectId, float duration)
        {
            if (string.IsNullOrWhiteSpace(effectId)) return;

            // Updates arriving before a companion is known are logged and discarded, not queued.
            if (ActiveCompanion == null)
            {
                RMReferences.Logger(
                    "COMPANION BUFF HUD PACKET DROPPED | Effect="
                    + effectId
                    + " | Duration="
                    + duration
                    + " | Active companion not ready");
                return;
            }

            bool infinite = duration < 0f;
            // Positive durations pass through, so 12.5 stays 12.5, and a negative one becomes -1.
            float clampedDuration = infinite ? -1f : Math.Max(0f, duration);

            // Expiry is the world's elapsed milliseconds plus the duration, so 12.5 s adds 12500
            // ms; infinite rows use 0.
            long expireTime = infinite
                ? 0L
                : ActiveCompanion.World.ElapsedMilliseconds
                  + (long)(clampedDuration * 1000f);

            // Both duration arguments get the same value, so a refresh replaces any partly
            // counted-down timer.
            BuffList[effectId] = new BuffTimersRM(
                effectId,
                clampedDuration,
                clampedDuration,
                GetCompanionTargetID(),
                expireTime
            );

            // Marking the state dirty makes the next 50 ms tick redraw the list with the new row.
            lastHudState = string.Empty;
            buffHudDirty = true;
        }
    }
}
