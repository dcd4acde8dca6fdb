/*
 * Shows the local player's timed spell effects as a HUD list, counts them down once per second,
 * and regularly sends their names and remaining seconds to the server. A one-second tick listener
 * calls ComposeGuisAll, which rebuilds the whole list composer every time. The base composer,
 * which holds the position and an optional title bar, is rebuilt only when the list switches
 * between empty and non-empty. Shared state lives in the static BuffList, keyed by spell name, and
 * each entry records the player it affects. Both compose methods return early while Player is
 * null, so nothing appears until OnOwnPlayerDataReceived sets it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cairo;
using dravolor.src.client.dialog;
using dravolor.src.system;
using dravolor.src.system.effects;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace dravolor.src.client;

public class HudPlayerBuffListRM : HudElement
{
    /// <summary>
    /// Static, so every instance of this HUD reads and edits the same effects. Entries are keyed by
    /// spell name. Only entries whose EffectedPlayerID matches the local player are counted down,
    /// shown or saved.
    /// </summary>
    public static IDictionary<string, BuffTimersRM> BuffList = new SortedDictionary<string, BuffTimersRM>();
    /// <summary>
    /// Counts list rebuilds while at least one effect exists. It triggers a save to the server when
    /// it reaches 5. It resets to 0 after each save and whenever the list becomes empty.
    /// </summary>
    private int oneSecAccum1 = 0;

    public EntityPlayer Player;

    private GuiElementStatbar ManaBar;
    private long listenerId2;

    private float lastCurrentMana;
    private float lastMaxMana;
    private bool lastCouldNotUseMana;

    /// <summary>
    /// HUD settings: no toggle key, no focus, and keyboard events are refused further down, so the
    /// list never takes input away from gameplay.
    /// </summary>
    public override double InputOrder => 1.0;

    public override string ToggleKeyCombinationCode => null;
    public override bool Focusable => false;

    public override EnumDialogType DialogType => EnumDialogType.HUD;

    public override bool DisableMouseGrab => false;
    public override bool PrefersUngrabbedMouse => true;
    /// <summary>
    /// True while the base composer is drawn with a shaded background and title bar. It is switched
    /// only when BuffList changes between empty and non-empty, so the base is not rebuilt every
    /// second.
    /// </summary>
    private bool ShouldRenderBar { get; set; }
    /// <summary>
    /// Setting this from elsewhere forces a save on the next tick, without waiting for the
    /// five-tick counter.
    /// </summary>
    public static bool SaveBuffToPlayer { get; set; }

    /// <summary>
    /// Filled in step with serializedBuffListDuration during a save. Index i of each list describes
    /// the same effect.
    /// </summary>
    [ProtoBuf.ProtoMemberAttribute(1)]
    public List<string> serializedBuffListName = new List<string>();

    [ProtoBuf.ProtoMemberAttribute(2)]
    public List<string> serializedBuffListDuration = new List<string>();


    public HudPlayerBuffListRM(ICoreClientAPI capi) : base(capi)
    {
        // The listener fires every 1000 ms. Each countdown step below subtracts a fixed 1.0
        // second, so this interval is what makes the displayed times match real seconds.
        listenerId2 = capi.Event.RegisterGameTickListener(GenerateBuffList, 1000, 100); // Every second
        lastCouldNotUseMana = false;
        ShouldRenderBar = false;
        // Player is still null at this point, so both compose calls return at once. The real first
        // composition happens in OnOwnPlayerDataReceived.
        ComposeGuisBuffListBase();
        ComposeGuisAll();
    }

    public override void OnOwnPlayerDataReceived()
    {
        base.OnOwnPlayerDataReceived();
        // Player must be set before composing, and the base composer must exist before the list
        // composer, because the list bounds use Composers["statuslistbase"] as their parent.
        Player = capi.World.Player.Entity;
        ComposeGuisBuffListBase();
        ComposeGuisAll();
    }

    private void ComposeGuisAll()
    {
        ComposeGuisBuffList();
    }

    private void GenerateBuffList(float dt)
    {
        ComposeGuisAll();
    }

    /// <summary>
    /// Creates the anchor composer that the effect list is placed inside. Width is 280 and height
    /// is 34, offset 10,10 from the chosen screen area.
    /// </summary>
    public void ComposeGuisBuffListBase()
    {
        if (Player == null)
        {
            return;
        }

        Player = capi.World.Player.Entity;
        IRenderAPI render = capi.Render;
        double div = 280;
        ElementBounds bounds =
            new ElementBounds
                {
                    Alignment = EnumDialogArea.LeftTop,
                    BothSizing = ElementSizing.Fixed,
                    fixedWidth = div,
                    fixedHeight = 34
                }
                .WithFixedAlignmentOffset(10.0, 10.0);
        // Position setting: 1 is top-left, 2 is screen centre, and 0 or any other value is
        // left-middle.
        if (DravoLor.config.HUD_EFFECTSLIST_POSITION == 0)
        {
            bounds.WithAlignment(EnumDialogArea.LeftMiddle);
        }
        else if (DravoLor.config.HUD_EFFECTSLIST_POSITION == 1)
        {
            bounds.WithAlignment(EnumDialogArea.LeftTop);
        }
        else if (DravoLor.config.HUD_EFFECTSLIST_POSITION == 2)
        {
            bounds.WithAlignment(EnumDialogArea.CenterMiddle);
        }
        else
        {
            bounds.WithAlignment(EnumDialogArea.LeftMiddle);
        }

        string baseComposer = "statuslistbase";
        // Recreating the composer under the same key replaces the previous base each time this
        // runs.
        Composers[baseComposer] = capi.Gui.CreateCompo("statuslist-main1", bounds.FlatCopy());

        // The shaded background and localized title bar are added only while effects exist. An
        // empty list leaves an invisible anchor.
        if (ShouldRenderBar)
        {
            Composers[baseComposer]
                .AddShadedDialogBG(bounds.WithFixedPosition(-12f, 0f), false)
                .AddDialogTitleBar(Lang.Get("dravolor:gui-hudbufflist-effectslist"), null);
        }

        Composers[baseComposer]
            .BeginChildElements(bounds)
            .EndChildElements()
            .Compose();

        TryOpen();

    }

    /// <summary>
    /// Called once per second. It counts down and removes expired effects for the local player,
    /// saves them to the server every fifth tick, then rebuilds the "statuslist" composer with one
    /// row per remaining effect.
    /// </summary>
    public void ComposeGuisBuffList()
    {
        if (Player == null)
        {
            return;
        }

        Player = capi.World.Player.Entity;

        IDictionary<string, BuffTimersRM> buffsFiltered = new SortedDictionary<string, BuffTimersRM>();

        // Parses through and counts down effects. Destroys effects that reach 0.
        if (BuffList.Count > 0)
        {
            if (!ShouldRenderBar)
            {
                ShouldRenderBar = true;
                ComposeGuisBuffListBase();
            }

            // Loops through main dictionary
            foreach (KeyValuePair<string, BuffTimersRM> kvp in BuffList.ToList())
            {
                // Only the local player's entries count down. Example: an entry with 3 s left
                // shows 2s, then 1s, and is removed on the third tick.
                if (kvp.Value.EffectedPlayerID.Equals(Player.PlayerUID))
                {
                    kvp.Value.RemainingDuration -= 1.0f;
                    if (kvp.Value.RemainingDuration <= 0f && BuffList.ContainsKey(kvp.Key))
                    {
                        // The loop runs over a copy of the dictionary, so expired entries can be
                        // removed here while the remaining effects keep counting down.
                        BuffList.Remove(kvp);
                    }
                }
            }

            // Collects the local player's surviving entries. This filtered set decides the row
            // count and height, while the branch further down still tests the unfiltered BuffList.
            foreach (KeyValuePair<string, BuffTimersRM> kvp in BuffList)
            {
                if (kvp.Value.EffectedPlayerID.Equals(Player.PlayerUID))
                {
                    if (kvp.Value.EffectedPlayerID.Equals(Player.PlayerUID))
                    {
                        buffsFiltered.Add(kvp.Key, kvp.Value);
                    }
                }
            }

            // With the counter reset to 0 after a save and incremented on every tick, saves happen
            // on every fifth tick while effects exist, or at once when SaveBuffToPlayer is set.
            if (oneSecAccum1 >= 5 || SaveBuffToPlayer)
            {
                serializedBuffListName = new List<string>();
                serializedBuffListDuration = new List<string>();

                string buffListNameStr = "";
                string buffListDurationNameStr = "";
                // A spell is saved only when it has a positive configured Duration, its name
                // appears inside a watched attribute key, that attribute holds a non-zero long,
                // and BuffList still has time left for it on this player.
                foreach (string item in Player.WatchedAttributes.Keys)
                {
                    foreach (string spell in DravoLor.FullSpellDictionary.Keys)
                    {
                        if (item.Contains(spell) && DravoLor.FullSpellDictionary[spell].Duration > 0)
                        {
                            try
                            {
                                // FirstOrDefault returns 0 when no matching entry exists, and the
                                // remainingDuration > 0 check then skips that spell.
                                float remainingDuration = BuffList
                                    .Where(kvp => kvp.Key == spell &&
                                                  kvp.Value.EffectedPlayerID == Player.PlayerUID)
                                    .Select(kvp => kvp.Value.RemainingDuration)
                                    .FirstOrDefault();
                                Int64 testSpellLong = Player.WatchedAttributes.GetLong(item, 0);
                                if (testSpellLong != 0 && remainingDuration > 0)
                                {
                                    serializedBuffListName.Add(spell);
                                    // Durations are truncated to whole seconds. For example, 12.9
                                    // s is sent as "12".
                                    serializedBuffListDuration.Add((int)remainingDuration + "");
                                }
                            }
                            catch (Exception e)
                            {
                            }
                        }
                    }
                }

                if (serializedBuffListName.Count > 0)
                {
                    // Both lists are joined with ";" so positions line up. For example, names
                    // "a;b" pair with durations "40;7". Nothing is sent when no spell qualified.
                    buffListNameStr = string.Join(";", serializedBuffListName);
                    buffListDurationNameStr = string.Join(";", serializedBuffListDuration);
                    RMHelpers.SendPacketToServerSyncBuffListOnLogout(Player, buffListNameStr,
                        buffListDurationNameStr);
                }

                oneSecAccum1 = 0;
                SaveBuffToPlayer = false;
            }

            oneSecAccum1++;
        }
        else
        {
            if (ShouldRenderBar)
            {
                ShouldRenderBar = false;
                ComposeGuisBuffListBase();
            }

            // Restarts the save counter so the next set of effects waits five ticks before its
            // first save.
            if (oneSecAccum1 > 0)
            {
                oneSecAccum1 = 0;
            }

            // Clears old data.
            if (Player.WatchedAttributes
                    .GetString("player-watchedattributes-bufflistname-fromlastlogout_rm", "")
                    .Length > 0)
            {
                RMHelpers.SendPacketToServerSyncBuffListOnLogout(Player, "", "");
            }
        }

        IRenderAPI render = capi.Render;
        double div = 280;
        // List bounds hang under the base composer's bounds and are resized below to fit the row
        // count.
        ElementBounds bounds =
            new ElementBounds
                {
                    Alignment = EnumDialogArea.CenterTop,
                    BothSizing = ElementSizing.Fixed,
                    fixedWidth = div,
                    fixedHeight = 450,
                }
                .WithParent(Composers["statuslistbase"].Bounds);

        var numBuffsandDebuffs = buffsFiltered.Count;
        // Rows are ordered by remaining duration, longest first, with ties broken by spell name.
        // They are then laid out in the resulting enumeration order.
        buffsFiltered = buffsFiltered
            .OrderByDescending(kvp => kvp.Value.RemainingDuration)
            .ThenBy(pair => pair.Key)
            .ToDictionary(pair => pair.Key, pair => pair.Value);

        double BUFFLIST_Top = 34;
        double BUFFLIST_Left = 9;
        // Height grows by 20 per row. For example, 3 effects give a list height of 60 + 60 + 10 =
        // 130 and an inset height of 30 + 60 + 10 = 100.
        bounds.WithFixedHeight((60 + 20 * numBuffsandDebuffs) + 10);
        ElementBounds inset = ElementBounds.Fixed(2, 0 + BUFFLIST_Top, 276, (30 + 20 * numBuffsandDebuffs) + 10);
        ElementBounds addEffectListTextBounds =
            ElementBounds.Fixed(0 + BUFFLIST_Left - 4, 5 + BUFFLIST_Top, 274, 10);
        Composers["statuslist"] = capi.Gui
            .CreateCompo("statuslist-main", bounds.FlatCopy())
            .BeginChildElements(bounds);
        int numBuffs = 0;
        // With no effects at all, an empty list composer is still built and opened, replacing the
        // previous list so stale rows disappear.
        if (BuffList.Count == 0)
        {
            Composers["statuslist"]
                .EndChildElements()
                .Compose();
            TryOpen();
        }
        else
        {
            // Template bounds for row 0. Each row below copies them shifted down by 20 × row
            // index.
            ElementBounds removeButtonBounds = ElementBounds.Fixed(7, 20 + BUFFLIST_Top, 16, 16);
            ElementBounds averageBoundsForImage = ElementBounds.Fixed(30, 25 + BUFFLIST_Top, 280, 10);
            ElementBounds overBoundsForImage = ElementBounds.Fixed(-7, 25 + BUFFLIST_Top, 280, 10);
            // If BuffList only holds other players' entries, no inset or header is drawn, and the
            // composer is finished empty.
            if (buffsFiltered.Count > 0)
            {
                Composers["statuslist"]
                    .AddInset(inset, 4)
                    .AddRichtext(Lang.Get("dravolor:gui-hudbufflist-buffsdebuffs"),
                        CairoFont.WhiteSmallishText().WithFontSize(16f).WithWeight(FontWeight.Bold)
                            .WithStroke(ColorUtil.BlackArgbDouble, 1) // Text Shadow
                            .WithOrientation(EnumTextOrientation.Center), addEffectListTextBounds)
                    .AddRichtext(
                        "____________________________",
                        CairoFont.WhiteSmallishText().WithFontSize(16f).WithWeight(FontWeight.Bold)
                            .WithStroke(ColorUtil.BlackArgbDouble, 1) // Text Shadow
                            .WithOrientation(EnumTextOrientation.Center),
                        addEffectListTextBounds.BelowCopy(0, -3));

                foreach (KeyValuePair<string, BuffTimersRM> buff in buffsFiltered)
                {
                    if (!buff.Value.EffectedPlayerID.Equals(Player.PlayerUID))
                    {
                        continue;
                    }

                    // Effects in the list below use orange names. All other effects use light
                    // blue.
                    string colorPrefix = "<font color=\"#99c9f9\">";
                    if (buff.Key.Equals(ESpellNames.globalcooldownforpetspawning.ToString()) ||
                        buff.Key.Equals(ESpellNames.globalcooldownforgatewayteleport.ToString()) ||
                        buff.Key.Equals(ESpellNames.essenceexhaustion.ToString()) ||
                        buff.Key.Equals(ESpellNames.spellscrollexhaustion.ToString()) ||
                        buff.Key.Equals(ESpellNames.blind.ToString()) ||
                        buff.Key.Equals(ESpellNames.confusion.ToString()) ||
                        buff.Key.Equals(ESpellNames.disarm.ToString()) ||
                        buff.Key.Equals(ESpellNames.drift.ToString()) ||
                        buff.Key.Equals(ESpellNames.fatigue.ToString()) ||
                        buff.Key.Equals(ESpellNames.flickerfire.ToString()) ||
                        buff.Key.Equals(ESpellNames.frozen.ToString()) ||
                        buff.Key.Equals(ESpellNames.lucentagony.ToString()) ||
                        buff.Key.Equals(ESpellNames.manaburn.ToString()) ||
                        buff.Key.Equals(ESpellNames.overgrowth.ToString()) ||
                        buff.Key.Equals(ESpellNames.paralysis.ToString()) ||
                        buff.Key.Equals(ESpellNames.recoil.ToString()) ||
                        buff.Key.Equals(ESpellNames.rustsickness.ToString()) ||
                        buff.Key.Equals(ESpellNames.silence.ToString()) ||
                        buff.Key.Equals(ESpellNames.soulrot.ToString()) ||
                        buff.Key.Equals(ESpellNames.stasis.ToString()) ||
                        buff.Key.Equals(ESpellNames.umbralagony.ToString()) ||
                        buff.Key.Equals(ESpellNames.weakness.ToString()) ||
                        buff.Key.Equals(ESpellNames.weighted.ToString()) ||
                        buff.Key.Equals(ESpellNames.wither.ToString()))
                    {
                        colorPrefix = "<font color=\"#ff6a00\">";
                    }

                    string colorPrefixTimer = "<font color=\"#e4d9ca\">";
                    // The timer turns red once 30 seconds or less remain.
                    if (buff.Value.RemainingDuration <= 30)
                    {
                        colorPrefixTimer = "<font color=\"#ff8484\">";
                    }

                    // An invisible full-row button, widened by 250, removes that effect when
                    // clicked. It is named after the spell key so each row's element gets its own
                    // name.
                    Composers["statuslist"].AddSmallButton(
                        Lang.Get(""),
                        () => OnToggleRemoveSpecificBuff(buff.Key),
                        removeButtonBounds.BelowCopy(fixedDeltaY: (20 * numBuffs), fixedDeltaWidth: 250),
                        EnumButtonStyle.None, "buttonforspellremoval-" + buff.Key);

                    // These bounds must be resolved against the list composer to get absolute
                    // coordinates for the hover test. Hover is only checked during this rebuild,
                    // so the remove prompt appears or vanishes at most once per second.
                    var removeRectangleBounds = removeButtonBounds.BelowCopy(fixedDeltaY: (20 * numBuffs), fixedDeltaWidth: (250));
                    removeRectangleBounds.WithParent(Composers["statuslist"].Bounds);
                    removeRectangleBounds.CalcWorldBounds();
                    // Hovering over a row of a known spell swaps its icon and name for a "no
                    // spell" image and a red remove prompt, showing what a click will do.
                    if (IsMouseInside(removeRectangleBounds, capi) &&
                        DravoLor.FullSpellDictionary.ContainsKey(buff.Key))
                    {
                        Composers["statuslist"].AddStaticImage(new AssetLocation("dravolor", "items/spells/nospell.png"),
                            removeButtonBounds.BelowCopy(fixedDeltaY: (20 * numBuffs)), blendMode: Operator.Over)
                            .AddRichtext(
                                Lang.Get("dravolor:gui-hudbufflist-removebuff"),
                                CairoFont.WhiteDetailText().WithFontSize(14f).WithWeight(FontWeight.Bold).WithColor(ColorUtil.Hex2Doubles("#ff8484"))
                                    .WithStroke(ColorUtil.Hex2Doubles("#000000"), 3), averageBoundsForImage.BelowCopy(fixedDeltaY: (20 * numBuffs)));
                    }
                    else
                    {
                        // The icon and localized name are both looked up from the spell key, so
                        // each key needs a matching png and a lang entry.
                        Composers["statuslist"].AddStaticImage(
                            new AssetLocation("dravolor",
                                "items/spells/" + buff.Key + ".png"),
                            removeButtonBounds.BelowCopy(fixedDeltaY: (20 * numBuffs)), blendMode: Operator.Over)
                            .AddRichtext(
                                colorPrefix + Lang.Get("dravolor:item-grimoire-" + buff.Key) +
                                "</font>",
                                CairoFont.WhiteSmallishText().WithFontSize(15f).WithWeight(FontWeight.Bold)
                                    .WithOrientation(EnumTextOrientation.Left)
                                    .WithStroke(ColorUtil.BlackArgbDouble, 1), // Text Shadow
                                averageBoundsForImage.BelowCopy(fixedDeltaY: (20 * numBuffs)));
                    }

                    // Barrier rows also show the barrier's remaining hit points, read from a
                    // watched attribute and formatted to one decimal, before the timer.
                    if (buff.Key.Equals(ESpellNames.barrier1.ToString()) ||
                        buff.Key.Equals(ESpellNames.barrier2.ToString()))
                    {
                        Composers["statuslist"].AddRichtext(
                            colorPrefixTimer + "(" +
                            Player.WatchedAttributes.GetFloat("entitybehavior-spell-healthbarrier_rm",
                                0).ToString("0.0") + " hp) " +
                            GetRemainingTime(buff.Value.MaxDuration, buff.Value.RemainingDuration) + "</font>",
                            CairoFont.WhiteSmallishText().WithFontSize(15f).WithWeight(FontWeight.Bold)
                                .WithOrientation(EnumTextOrientation.Right)
                                .WithStroke(ColorUtil.BlackArgbDouble, 1),
                            overBoundsForImage.BelowCopy(fixedDeltaY: (20 * numBuffs)));
                    }
                    else
                    {
                        Composers["statuslist"].AddRichtext(
                            colorPrefixTimer +
                            GetRemainingTime(buff.Value.MaxDuration, buff.Value.RemainingDuration) + "</font>",
                            CairoFont.WhiteSmallishText().WithFontSize(15f).WithWeight(FontWeight.Bold)
                                .WithOrientation(EnumTextOrientation.Right)
                                .WithStroke(ColorUtil.BlackArgbDouble, 1),
                            overBoundsForImage.BelowCopy(fixedDeltaY: (20 * numBuffs)));
                    }

                    // Advances the row index that every BelowCopy offset above multiplies by 20.
                    numBuffs += 1;
                }
            }

            Composers["statuslist"]
                .EndChildElements()
                .Compose();
            TryOpen();
        }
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

    public override void OnMouseDown(MouseEvent args)
    {
        base.OnMouseDown(args);
    }

    public override void Dispose()
    {
        // Unregistering the tick listener stops the once-per-second rebuild when the HUD is
        // disposed.
        base.Dispose();
        capi.Event.UnregisterGameTickListener(listenerId2);
    }

    /// <summary>
    /// Formats a remaining time in seconds. The expression simplifies to remainingduration × 1000
    /// ms, so maxduration cancels out. Larger units are shown only when non-zero, and the leading
    /// unit gets two digits once it passes 9. For example, 3725 s gives "1h 02m 05s", 45 s gives
    /// "45s", and 0 or less gives "0s".
    /// </summary>
    public static string GetRemainingTime(float maxduration, float remainingduration)
    {
        float durationProgress = (maxduration - (maxduration - remainingduration)) * 1000;
        if (durationProgress <= 0)
        {
            return "0s";
        }

        TimeSpan time = TimeSpan.FromMilliseconds(durationProgress);
        if (time.Hours > 9)
        {
            return $"{time.Hours:D2}h {time.Minutes:D2}m {time.Seconds:D2}s";
        }
        else if (time.Hours > 0)
        {
            return $"{time.Hours:D1}h {time.Minutes:D2}m {time.Seconds:D2}s";
        }
        else if (time.Minutes > 9)
        {
            return $"{time.Minutes:D2}m {time.Seconds:D2}s";
        }
        else if (time.Minutes > 0)
        {
            return $"{time.Minutes:D1}m {time.Seconds:D2}s";
        }
        else if (time.Seconds > 9)
        {
            return $"{time.Seconds:D2}s";
        }

        return $"{time.Seconds:D1}s";
    }

    private void OnTitleBarClose()
    {
        TryClose();
    }

    /// <summary>
    /// Returns true in every case. Keys that are not in the spell dictionary are ignored. Otherwise
    /// the removal request goes to the server and this client resets that spell's stat changes
    /// right away.
    /// </summary>
    private bool OnToggleRemoveSpecificBuff(string buffIn)
    {
        StatusEffects se = new StatusEffects();
        if (!DravoLor.FullSpellDictionary.ContainsKey(buffIn))
        {
            return true;
        }

        RMHelpers.SendPacketPlayerBuffListRemoveFromEffectList(Player.World, Player, buffIn);
        se.ResetStatsForSpecificSpell(Player, buffIn);
        return true;
    }
    
    /// <summary>
    /// Compares the current mouse position with the bounds' absolute origin plus their fixed width
    /// and height, edges included.
    /// </summary>
    private bool IsMouseInside(ElementBounds bounds, ICoreClientAPI capi)
    {
        double mouseX = capi.Input.MouseX;
        double mouseY = capi.Input.MouseY;
            
        // Check if the mouse coordinates are within the bounds rectangle
        return mouseX >= bounds.absX && mouseX <= bounds.absX + bounds.fixedWidth &&
               mouseY >= bounds.absY && mouseY <= bounds.absY + bounds.fixedHeight;
    }
}
