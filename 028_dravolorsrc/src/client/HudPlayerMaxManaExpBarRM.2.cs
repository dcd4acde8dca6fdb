/*
 * Draws a thin white statbar that shows, as a percentage, the player's progress toward the next
 * maximum-mana level once the watched attributes mark magic as unlocked. A tick listener is
 * registered in the constructor with a 20 ms interval and removed in Dispose; it runs
 * UpdateMaxManaExp, which divides current experience by required experience and scales the result
 * to 0..100. ComposeGuisMaxManaExpBar builds the bar only after Player is set by
 * OnOwnPlayerDataReceived or by a tick, and lastCouldNotUseMana limits the tick path to one
 * composition. Placement follows the same HUD_MANABAR_POSITION setting as the mana bar, with
 * height 4 and y offsets 25 smaller.
 */
using dravolor.src.common;
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;


namespace dravolor.src.client;

public class HudPlayerMaxManaExpBarRM : HudElement
{
    /// <summary>
    /// Null until player data arrives or a tick assigns it; while it is null, composing is skipped.
    /// </summary>
    public EntityPlayer Player;

    protected string IsMagicUnlockedTextOnly { get; } = "entitybehavior-player-ismagicunlocked_rm";

    protected string CurrentManaTextOnly { get; } = "entitybehavior-resource-currentmana_rm";

    protected string TotalMaxManaTextOnly { get; } = "entitybehavior-resource-totalmaxmana_rm";

    /// <summary>
    /// Key for the experience gathered toward the next maximum-mana level, read as a float.
    /// </summary>
    protected string CurrentManaExpTextOnly { get; } = "entitybehavior-resource-currentexptonextmaxmanalevel_rm";

    /// <summary>
    /// Key for the experience that level requires, which serves as the divisor of the percentage.
    /// </summary>
    protected string TotalMaxManaExpTextOnly { get; } = "entitybehavior-resource-maxexptonextmaxmanalevel_rm";

    protected string MeditationActiveTextOnly { get; } = "entitybehavior-meditation-active_rm";

    protected string PlayerMaxManaTextOnly { get; } = "entitybehavior-resource-playermaxmana_rm";

    private long listenerId;

    /// <summary>
    /// Starts false and becomes true on the first tick with magic unlocked, so the tick path
    /// composes only once.
    /// </summary>
    private bool lastCouldNotUseMana;

    private GuiElementStatbar MaxManaExpBar;

    /// <summary>
    /// Holds the last percentage pushed to the bar, together with lastMaxManaExp. Because the range
    /// is always 100, only a change in percentage (or the first tick, when both start at 0)
    /// triggers SetValues.
    /// </summary>
    private float lastCurrentManaExp;

    private float lastMaxManaExp;


    public override double InputOrder => 1;
    public override string ToggleKeyCombinationCode => null;
    public override bool Focusable => false;

    /// <summary>
    /// The composition call returns at once here because Player is not yet set.
    /// </summary>
    public HudPlayerMaxManaExpBarRM(ICoreClientAPI capi) : base(capi)
    {
        this.listenerId = capi.Event.RegisterGameTickListener(OnGameTick, 20);
        lastCouldNotUseMana = false;
        ComposeGuisAll();

    }

    public override void OnOwnPlayerDataReceived()
    {
        base.OnOwnPlayerDataReceived();
        Player = capi.World.Player.Entity;
        ComposeGuisAll();

    }

    private void ComposeGuisAll()
    {
        ComposeGuisMaxManaExpBar();

    }
    private void OnGameTick(float dt)
    {
        UpdateMaxManaExp();

    }
    #region HUD Modification

    /// <summary>
    /// Builds an 850 by 100 container centred on screen with one 348.5-wide white statbar.
    /// HUD_MANABAR_POSITION sets its position: 0 gives (-501, 10), 1 gives (-1, 10), 2 gives (-1,
    /// 0) and 3 gives (-256, 0). Any other value reuses the spot for 0. The method returns without
    /// building while Player is null or magic is locked.
    /// </summary>
    public void ComposeGuisMaxManaExpBar()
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
            fixedHeight = 100 
        }.WithFixedAlignmentOffset(0.0, 5);

        ElementBounds elementBounds2 = ElementStdBounds.Statbar(EnumDialogArea.CenterBottom, screenWidth * 0.41).WithFixedAlignmentOffset(-1.0, -20.0);
        //bars position
        if (DravoLor.config.HUD_MANABAR_POSITION == 0) { elementBounds2.WithFixedHeight(4); elementBounds2.WithFixedPosition(-501, 10); }
        else if (DravoLor.config.HUD_MANABAR_POSITION == 1) { elementBounds2.WithFixedHeight(4); elementBounds2.WithFixedPosition(-1, 10); }
        else if (DravoLor.config.HUD_MANABAR_POSITION == 2) { elementBounds2.WithFixedHeight(4); elementBounds2.WithFixedPosition(-1, 0); }
        else if (DravoLor.config.HUD_MANABAR_POSITION == 3) { elementBounds2.WithFixedHeight(4); elementBounds2.WithFixedPosition(-256, 0); }
        else { elementBounds2.WithFixedHeight(4); elementBounds2.WithFixedPosition(-501, 10); }

        ElementBounds elementBoundsMarkers = ElementBounds.Fixed(1, -24, 20, 20);


    var name = "maxmanaexpbar";


        // Stores the composer under the fixed key "maxmanaexpbar", in place of any earlier one
        // under that key.
        Composers[name] =
            capi.Gui
                .CreateCompo("maxmanaexp-statbar", elementBounds.FlatCopy().FixedGrow(0.0, 20.0))
                .BeginChildElements(elementBounds)
                .AddStatbar(elementBounds2, ColorUtil.Hex2Doubles("#ffffff"), "maxmanaexpstatbar")
                .EndChildElements()
                .Compose();


        this.MaxManaExpBar = Composers[name].GetStatbar("maxmanaexpstatbar");

        TryOpen();
    }

    /// <summary>
    /// Runs each tick. It exits early while the entity is missing or magic is locked, composes on
    /// the first unlocked tick, rebinds the label and pushes a new percentage only when it differs
    /// from the last one.
    /// </summary>
    private void UpdateMaxManaExp()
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
        // Gives the percentage of the level gained: 30 of 120 experience yields 30 / 120 * 100 =
        // 25. A required amount of 0 makes the float division produce Infinity, or NaN when both
        // values are 0, instead of throwing.
        float currentmana = Player.WatchedAttributes.GetFloat(CurrentManaExpTextOnly, 0) / Player.WatchedAttributes.GetFloat(TotalMaxManaExpTextOnly, 0) * 100;
        float maxexppercenttolevel = 100;
        // Once the player's own maximum mana reaches the configured achievable total, the label
        // switches to a fixed message without a percentage, while the bar values below are still
        // updated.
        if (Player.WatchedAttributes.GetInt("entitybehavior-resource-playermaxmana_rm", 0) >= DravoLor.config.ENTITYBEHAVIOR_MAXMANA_TOTALACHIEVABLEPLAYERMANA)
        {
           MaxManaExpBar.onGetStatbarValue = () => Lang.Get("dravolor:gui-hudmanaexpbar-message1");
        } else
        {
            MaxManaExpBar.onGetStatbarValue = () => Lang.Get("dravolor:gui-hudmanaexpbar-message2") + " " + (float)Math.Round(currentmana, 1) + " / " + ((int)maxexppercenttolevel) + "%";
        }
        // The empty branch means "unchanged"; only the else path touches the bar and records the
        // new values.
        if (lastCurrentManaExp == currentmana && lastMaxManaExp == maxexppercenttolevel)
        {
        }
        else
        {
            if (MaxManaExpBar == null) return;
            MaxManaExpBar.SetLineInterval(1f);
            MaxManaExpBar.SetValues(currentmana, 0, maxexppercenttolevel);
            lastCurrentManaExp = currentmana;
            lastMaxManaExp = maxexppercenttolevel;
        }
    }

    #endregion
    #region Non-Visible or No Event Part Of Bar

    /// <summary>
    /// Delegates to the base class, so this HUD, unlike the mana bar, can be closed.
    /// </summary>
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
    }

    /// <summary>
    /// Unregisters the tick listener so that no update runs after disposal.
    /// </summary>
    public override void Dispose()
    {
        base.Dispose();
        capi.Event.UnregisterGameTickListener(this.listenerId);
    }

    #endregion
}
