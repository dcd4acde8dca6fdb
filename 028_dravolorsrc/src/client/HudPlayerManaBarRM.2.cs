/*
 * Draws a cyan mana statbar on the HUD for a player whose watched attributes mark magic as
 * unlocked. A game tick listener is registered in the constructor with a 20 ms interval and
 * removed in Dispose; it drives UpdateMana, which reads current and total maximum mana from the
 * player's watched attributes and pushes them into the bar. ComposeGuisManaBar builds the bar, but
 * does nothing until the Player field is set and the unlock flag is true. Player is set either by
 * OnOwnPlayerDataReceived or by UpdateMana. The tick path composes at most once, guarded by
 * lastCouldNotUseMana, and TryClose refuses to close the HUD.
 */
using dravolor.src.common;
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;


namespace dravolor.src.client;

public class HudPlayerManaBarRM : HudElement
{
    /// <summary>
    /// Null until OnOwnPlayerDataReceived or a tick assigns it, which makes ComposeGuisManaBar
    /// return early during construction; afterwards it is refreshed from the client world on every
    /// tick.
    /// </summary>
    public EntityPlayer Player;

    /// <summary>
    /// Watched-attribute key for the boolean that gates both composing and updating the bar.
    /// </summary>
    protected string IsMagicUnlockedTextOnly { get; } = "entitybehavior-player-ismagicunlocked_rm";

    /// <summary>
    /// Key for the current mana, read as an int.
    /// </summary>
    protected string CurrentManaTextOnly { get; } = "entitybehavior-resource-currentmana_rm";

    /// <summary>
    /// Key for the total maximum mana, read as an int and used as the bar's upper bound.
    /// </summary>
    protected string TotalMaxManaTextOnly { get; } = "entitybehavior-resource-totalmaxmana_rm";

    protected string CurrentManaExpTextOnly { get; } = "entitybehavior-resource-currentexptonextmaxmanalevel_rm";

    protected string TotalMaxManaExpTextOnly { get; } = "entitybehavior-resource-maxexptonextmaxmanalevel_rm";

    protected string MeditationActiveTextOnly { get; } = "entitybehavior-meditation-active_rm";

    protected string PlayerMaxManaTextOnly { get; } = "entitybehavior-resource-playermaxmana_rm";

    /// <summary>
    /// Fetched from the composer after composition, so it stays null until ComposeGuisManaBar has
    /// built the bar.
    /// </summary>
    private GuiElementStatbar ManaBar;

    private long listenerId;

    /// <summary>
    /// Holds the last value pushed to the bar, together with lastMaxMana; SetValues runs only when
    /// one of the pair changes, and both start at 0.
    /// </summary>
    private float lastCurrentMana;

    private float lastMaxMana;

    /// <summary>
    /// Starts false and becomes true on the first tick that finds magic unlocked, so the tick path
    /// composes the bar only once per instance.
    /// </summary>
    private bool lastCouldNotUseMana;


    public override double InputOrder => 1;
    public override string ToggleKeyCombinationCode => null;
    public override bool Focusable => false;

    /// <summary>
    /// The composition call here returns at once because Player is still null; the tick listener
    /// keeps firing until Dispose unregisters it.
    /// </summary>
    public HudPlayerManaBarRM(ICoreClientAPI capi) : base(capi)
    {
        this.listenerId = capi.Event.RegisterGameTickListener(OnGameTick, 20);
        lastCouldNotUseMana = false;
        ComposeGuisAll();

    }

    /// <summary>
    /// Sets Player once the client has this player's data, so that composing can get past its null
    /// check.
    /// </summary>
    public override void OnOwnPlayerDataReceived()
    {
        base.OnOwnPlayerDataReceived();
        Player = capi.World.Player.Entity;
        ComposeGuisAll();

    }

    private void ComposeGuisAll()
    {
        ComposeGuisManaBar();

    }
    private void OnGameTick(float dt)
    {
        UpdateMana();

    }
    #region HUD Modification

    /// <summary>
    /// Builds an 850 by 120 container centred on screen holding one statbar 850 * 0.41 = 348.5
    /// wide, then opens the HUD. HUD_MANABAR_POSITION picks the fixed position: 0 gives (-501, 35),
    /// 1 gives (-1, 35), 2 gives (-1, 25) and 3 gives (-256, 25). Any other value uses the same
    /// spot as 0, and every case sets height 8.
    /// </summary>
    public void ComposeGuisManaBar()
    {

        if (Player == null) return;

        Player = capi.World.Player.Entity;

        if (!Player.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly)) return;
        if (!Player.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly, false)) return;
        //dynamicscreensize
        var screen = capi.Render;
        float screenWidth = 850;

        ElementBounds elementBounds = new ElementBounds
        {
            Alignment = EnumDialogArea.CenterMiddle,
            BothSizing = ElementSizing.Fixed,
            fixedWidth = screenWidth,
            fixedHeight = 120
        }.WithFixedAlignmentOffset(0.0, 5);

        ElementBounds elementBounds2 = ElementStdBounds.Statbar(EnumDialogArea.CenterBottom, screenWidth * 0.41).WithFixedAlignmentOffset(-1.0, -20.0);
        //bars position
        if (DravoLor.config.HUD_MANABAR_POSITION == 0) { elementBounds2.WithFixedHeight(8); elementBounds2.WithFixedPosition(-501, 35); }
        else if (DravoLor.config.HUD_MANABAR_POSITION == 1) { elementBounds2.WithFixedHeight(8); elementBounds2.WithFixedPosition(-1, 35); }
        else if (DravoLor.config.HUD_MANABAR_POSITION == 2) { elementBounds2.WithFixedHeight(8); elementBounds2.WithFixedPosition(-1, 25); }
        else if (DravoLor.config.HUD_MANABAR_POSITION == 3) { elementBounds2.WithFixedHeight(8); elementBounds2.WithFixedPosition(-256, 25); }
        else { elementBounds2.WithFixedHeight(8); elementBounds2.WithFixedPosition(-501, 35); }

        ElementBounds elementBoundsMarkers = ElementBounds.Fixed(1, -11, 20, 20);
        ElementBounds elementBoundsMarkers2 = ElementBounds.Fixed(23, -11, 20, 20);


        var name = "manabar";


        // Stores the new composer under the fixed key "manabar", in place of any earlier one under
        // that key; the outer dialog bounds are a copy grown by 20 in height.
        Composers[name] =
            capi.Gui
                .CreateCompo("mana-statbar", elementBounds.FlatCopy().FixedGrow(0.0, 20.0))
                .BeginChildElements(elementBounds)
                .AddStatbar(elementBounds2, ColorUtil.Hex2Doubles("#00e0ff"), "manastatbar")
                .EndChildElements()
                .Compose();


        this.ManaBar = Composers[name].GetStatbar("manastatbar");

        TryOpen();
    }

    /// <summary>
    /// Runs each tick. It exits while the entity is missing or magic is locked, composes once, then
    /// reads the two mana values. Example: current 37 and max 120 set the bar to 37 within 0..120,
    /// and a later tick with the same pair skips SetValues.
    /// </summary>
    private void UpdateMana()
    {
        if (capi.World.Player.Entity == null) return;
        Player = capi.World.Player.Entity;
        if (!Player.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly)) return;
        if (!Player.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly, false)) return;
        if (!Player.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly, false)) return;
        if (!lastCouldNotUseMana)
        {
            ComposeGuisAll();
        }
        lastCouldNotUseMana = true;
        float currentmana = Player.WatchedAttributes.GetInt(CurrentManaTextOnly, 0);
        float maxmana = Player.WatchedAttributes.GetInt(TotalMaxManaTextOnly, 0);
        // Rebound every tick before the change check, so the tooltip text stays current even when
        // the bar values are unchanged. Current and max are captured values, while the player,
        // researched and armor maximum mana attributes are read each time the text is requested.
        ManaBar.onGetStatbarValue = () => Lang.Get("dravolor:gui-hudmanabar-message1") + " " + (float)Math.Round(currentmana, 1) + " / " + ((int)maxmana)
            + Lang.Get("dravolor:gui-hudmanabar-message2") + " " + (float)Player.WatchedAttributes.GetInt("entitybehavior-resource-playermaxmana_rm", 0)
            + ", " + Lang.Get("dravolor:gui-hudmanabar-message3") + " " + (float)Player.WatchedAttributes.GetInt("entitybehavior-resource-researchedmaxmana_rm", 0)
            + ", " + Lang.Get("dravolor:gui-hudmanabar-message4") + " " + (float)Player.WatchedAttributes.GetInt("entitybehavior-resource-armormaxmana_rm", 0);
        if (lastCurrentMana == currentmana && lastMaxMana == maxmana) return;
        if (ManaBar == null) return;
        ManaBar.SetLineInterval(1f);
        ManaBar.SetValues(currentmana, 0, maxmana);
        lastCurrentMana = currentmana;
        lastMaxMana = maxmana;
    }

    #endregion
    #region Non-Visible or No Event Part Of Bar

    /// <summary>
    /// Always returns false, so this HUD cannot be closed through TryClose.
    /// </summary>
    public override bool TryClose()
    {
        return false;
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
    }

    /// <summary>
    /// Unregisters the tick listener so that UpdateMana stops running after disposal.
    /// </summary>
    public override void Dispose()
    {
        base.Dispose();
        capi.Event.UnregisterGameTickListener(this.listenerId);
    }

    #endregion
}
