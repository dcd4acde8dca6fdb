/*
 * Draws the local player's mana as a cyan HUD statbar, but only once the magic-unlocked watched
 * attribute is true, and keeps it current by polling the player's watched attributes from a game
 * tick listener. The constructor registers the listener, but no bar is built until Player is set,
 * either by OnOwnPlayerDataReceived or by the first tick that finds magic unlocked, which rebuilds
 * the composer under the "manabar" key. After that, each tick re-reads current and total mana,
 * refreshes the hover label and pushes new values into the bar only when either number changed.
 * The configured HUD position picks one of four fixed placements, and TryClose refuses to close
 * the element once it is open.
 */
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;

namespace dravolor.src.client
{

    /// <summary>
    /// Manages and renders the player's current mana HUD bar. Listens for player data updates
    /// and runs periodic updates to keep the HUD in sync.
    /// </summary>
    public class HudPlayerManaBarRM : HudElement
    {
        /// <summary>
        /// Reference to the owning player entity. This may be null until own player data is received.
        /// </summary>
        public EntityPlayer Player;

        /// <summary>
        /// Reassigned each time the composer is rebuilt; UpdateMana writes the bar's values and
        /// label through this handle.
        /// </summary>
        private GuiElementStatbar ManaBar;
        /// <summary>
        /// Handle returned by RegisterGameTickListener, kept so Dispose can remove the tick
        /// callback.
        /// </summary>
        private long listenerId;
        /// <summary>
        /// The last values pushed into the bar; both start at 0, so a first reading of 0 / 0 counts
        /// as unchanged and SetValues is skipped.
        /// </summary>
        private float lastCurrentMana;
        private float lastMaxMana;

        /// <summary>
        /// Starts false and is set true on the first tick that finds magic unlocked, and that tick
        /// rebuilds the bar; nothing sets it back to false, so later ticks never recompose through
        /// this path.
        /// </summary>
        private bool lastCouldNotUseMana;

        /// <summary>
        /// Input order for the HUD element; used to determine rendering priority relative to other HUD elements.
        /// </summary>
        public override double InputOrder
        {
            get { return 1; }
        }

        /// <summary>
        /// Toggle key combination for the HUD element. This HUD element does not respond to key toggles (returns null).
        /// </summary>
        public override string ToggleKeyCombinationCode
        {
            get { return null; }
        }

        /// <summary>
        /// Indicates whether this HUD element can receive keyboard focus. This HUD element is not focusable.
        /// </summary>
        public override bool Focusable
        {
            get { return false; }
        }

        /// <summary>
        /// Key used to check whether magic abilities are unlocked for the player.
        /// </summary>
        protected string IsMagicUnlockedTextOnly { get; } = "entitybehavior-player-ismagicunlocked_rm";

        /// <summary>
        /// Key for current mana in the player's entity watched attributes.
        /// </summary>
        protected string CurrentManaTextOnly { get; } = "entitybehavior-resource-currentmana_rm";

        /// <summary>
        /// Key for total max mana in the player's entity watched attributes.
        /// </summary>
        protected string TotalMaxManaTextOnly { get; } = "entitybehavior-resource-totalmaxmana_rm";

        /// <summary>
        /// Key for current experience toward the next max mana level.
        /// </summary>
        protected string CurrentManaExpTextOnly { get; } = "entitybehavior-resource-currentexptonextmaxmanalevel_rm";

        /// <summary>
        /// Key for max experience needed for the next max mana level.
        /// </summary>
        protected string TotalMaxManaExpTextOnly { get; } = "entitybehavior-resource-maxexptonextmaxmanalevel_rm";

        /// <summary>
        /// Key for the active meditation state.
        /// </summary>
        protected string MeditationActiveTextOnly { get; } = "entitybehavior-meditation-active_rm";

        /// <summary>
        /// Key for the player's maximum mana value stored in watched attributes.
        /// </summary>
        protected string PlayerMaxManaTextOnly { get; } = "entitybehavior-resource-playermaxmana_rm";

        /// <summary>
        /// Constructs the HUD element and registers a game tick listener for periodic updates.
        /// </summary>
        /// <param name="capi">Client API instance used to access game subsystems and rendering.</param>
        public HudPlayerManaBarRM(ICoreClientAPI capi) : base(capi)
        {
            // Asks for a callback every 20 ms, which keeps running for the life of the element
            // until Dispose removes it.
            listenerId = capi.Event.RegisterGameTickListener(OnGameTick, 20);
            lastCouldNotUseMana = false;

            // Player is still null at this point, so this call returns without building anything;
            // composition really happens once player data or an unlocked tick arrives.
            ComposeGuisAll();
        }

        /// <summary>
        /// Ensures that composers are rebuilt when local player data becomes available.
        /// </summary>
        public override void OnOwnPlayerDataReceived()
        {
            base.OnOwnPlayerDataReceived();
            // Player has to be assigned before composing, because ComposeGuisManaBar returns at
            // once while the field is null.
            Player = capi.World.Player.Entity;
            ComposeGuisAll();
        }

        /// <summary>
        /// Composes all GUI components for the mana HUD.
        /// </summary>
        private void ComposeGuisAll()
        {
            ComposeGuisManaBar();
        }

        /// <summary>
        /// Called on each game tick. Performs periodic updates of the mana HUD elements.
        /// </summary>
        /// <param name="dt">Delta time in seconds since last tick.</param>
        private void OnGameTick(float dt)
        {
            UpdateMana();
        }

        /// <summary>
        /// Builds the visual statbar composer for current mana based on configuration
        /// and player attributes. No-op if <see cref="Player"/> is null.
        /// </summary>
        public void ComposeGuisManaBar()
        {
            // The guard tests the field, not the world player, so no bar is built until
            // OnOwnPlayerDataReceived or UpdateMana has set it.
            if (Player == null) { return; }
            Player = capi.World.Player.Entity;

            // Both checks must pass: the attribute has to exist and be true; otherwise any earlier
            // composer is left untouched and the element is not opened.
            if (Player.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly))
            {
                if (Player.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly, false))
                {

                    IRenderAPI rpi = capi.Render;
                    double basemitigator = 850;
                    // Outer container, 850 wide and 120 tall, centred horizontally and moved down
                    // 5; the statbar is laid out inside it as a child.
                    ElementBounds textBounds = new ElementBounds { Alignment = EnumDialogArea.CenterFixed, BothSizing = ElementSizing.FitToChildren, fixedWidth = basemitigator, fixedHeight = 120 }.WithFixedAlignmentOffset(0, 5);

                    // Standard statbar 850 * 0.41 = 348.5 wide, right-aligned inside the
                    // container; the branches below then fix its height and position.
                    ElementBounds statbarBounds = ElementStdBounds.Statbar(EnumDialogArea.RightFixed, basemitigator * 0.41).WithFixedAlignmentOffset(-1, -20);
                    // HUD_MANABAR_POSITION values 0 to 3 each pick a fixed spot, for example 1
                    // gives (-1, 35) and 3 gives (-256, 25); every branch sets height 8, and any
                    // value outside 0 to 3 falls back to the same placement as 0.
                    if (DravoLor.config.HUD_MANABAR_POSITION == 0)
                    {
                        statbarBounds = statbarBounds.WithFixedHeight(8);
                        statbarBounds = statbarBounds.WithFixedPosition(-501, 35);
                    }
                    else if (DravoLor.config.HUD_MANABAR_POSITION == 1)
                    {
                        statbarBounds = statbarBounds.WithFixedHeight(8);
                        statbarBounds = statbarBounds.WithFixedPosition(-1, 35);
                    }
                    else if (DravoLor.config.HUD_MANABAR_POSITION == 2)
                    {
                        statbarBounds = statbarBounds.WithFixedHeight(8);
                        statbarBounds = statbarBounds.WithFixedPosition(-1, 25);
                    }
                    else if (DravoLor.config.HUD_MANABAR_POSITION == 3)
                    {
                        statbarBounds = statbarBounds.WithFixedHeight(8);
                        statbarBounds = statbarBounds.WithFixedPosition(-256, 25);
                    }
                    else
                    {
                        statbarBounds = statbarBounds.WithFixedHeight(8);
                        statbarBounds = statbarBounds.WithFixedPosition(-501, 35);
                    }

                    //icon on left of the hudbar
                    ElementBounds iconBoundsMana = ElementBounds.Fixed(0 + 1, -11, 20, 20);

                    string statbarKey = "manabar";
                    // Disposing the previous composer first lets this method run again, on player
                    // data and on the first unlocked tick, without leaving the earlier GUI alive
                    // under the same key.
                    DisposeComposer(statbarKey);
                    // The container bounds are a copy grown by 20 vertically; the key
                    // "manastatbar" must match the one passed to GetStatbar below.
                    Composers[statbarKey] =
                        capi.Gui
                        .CreateCompo("mana-statbar", textBounds.FlatCopy().FixedGrow(0, 20))
                        .BeginChildElements(textBounds)
                        .AddStatbar(statbarBounds, ColorUtil.Hex2Doubles("#00e0ff", 1), "manastatbar")
                        .EndChildElements()
                        .Compose();

                    // Keeps a direct handle to the statbar so UpdateMana can set its values
                    // without looking it up every tick.
                    ManaBar = Composers[statbarKey].GetStatbar("manastatbar");


                    // Opens the HUD so it renders; because TryClose returns false, it then stays
                    // open for the life of this element.
                    TryOpen();
                }
            }
        }

        /// <summary>
        /// Updates the mana HUD bar to reflect the player's current mana and max mana values.
        /// This check the player's watched attributes and only updates when values change.
        /// </summary>
        private void UpdateMana()
        {
            // Early ticks can run before the player entity exists, so they are skipped.
            if (capi.World.Player.Entity == null) { return; }
            Player = capi.World.Player.Entity;

            if (Player.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly))
            {
                if (Player.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly, false))
                {
                    if (Player.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly, false))
                    {


                        // Rebuilds only on the first unlocked tick, so the bar also appears when
                        // magic is unlocked after player data has already arrived.
                        if (lastCouldNotUseMana == false)
                        {
                            ComposeGuisAll();
                        }
                        lastCouldNotUseMana = true;

                        // Mana is read as whole numbers and widened to float, and missing
                        // attributes read as 0.
                        float cur = Player.WatchedAttributes.GetInt(CurrentManaTextOnly, 0);
                        float max = Player.WatchedAttributes.GetInt(TotalMaxManaTextOnly, 0);

                        // Reassigned on every tick: cur and max are captured from this tick, while
                        // the three breakdown values are read when the label is requested. For
                        // example, cur 37 and max 120 show message1, then " 37 / 120", then
                        // message2 with the player value, and so on.
                        ManaBar.onGetStatbarValue = () => Lang.Get("dravolor:gui-hudmanabar-message1") + " " + (float)(Math.Round(cur, 1)) + " / " + (int)(max)
                            + Lang.Get("dravolor:gui-hudmanabar-message2") + " " + (float)Player.WatchedAttributes.GetInt("entitybehavior-resource-playermaxmana_rm", 0)
                            + ", " + Lang.Get("dravolor:gui-hudmanabar-message3") + " " + (float)Player.WatchedAttributes.GetInt("entitybehavior-resource-researchedmaxmana_rm", 0)
                            + ", " + Lang.Get("dravolor:gui-hudmanabar-message4") + " " + (float)Player.WatchedAttributes.GetInt("entitybehavior-resource-armormaxmana_rm", 0);

                        // The label has already been refreshed above, so the redraw is skipped
                        // when neither number has changed since the last push.
                        if (lastCurrentMana == cur && lastMaxMana == max) { return; }

                        if (ManaBar != null)
                        {
                            // Draws a divider line every 1 mana unit along the bar.
                            ManaBar.SetLineInterval(1);

                            // Fills the bar from 0 to max; 37 of 120 leaves it about 31 percent
                            // full.
                            ManaBar.SetValues(cur, 0, max);

                            lastCurrentMana = cur;
                            lastMaxMana = max;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Prevents attempts to close this HUD element.
        /// </summary>
        /// <returns>Always returns false to indicate the element cannot be closed programmatically.</returns>
        public override bool TryClose()
        {
            // Returning false keeps the mana bar on screen; nothing in this element hides it once
            // TryOpen has run.
            return false;
        }

        /// <summary>
        /// Indicates whether the HUD element should receive keyboard events. This implementation returns false.
        /// </summary>
        /// <returns>Always false.</returns>
        public override bool ShouldReceiveKeyboardEvents()
        {
            return false;
        }

        /// <summary>
        /// Renders the HUD element using standard rendering.
        /// </summary>
        /// <param name="deltaTime">Elapsed time since the last render frame in seconds.</param>
        public override void OnRenderGUI(float deltaTime)
        {
            base.OnRenderGUI(deltaTime);
        }

        /// <summary>
        /// Responds to focus changes for the HUD element. This element does not track focus state.
        /// </summary>
        /// <param name="on">True if the element gains focus; false if it loses focus.</param>
        protected override void OnFocusChanged(bool on)
        {

        }

        /// <summary>
        /// Handles mouse input for the HUD element. This HUD element does not respond to mouse events.
        /// </summary>
        /// <param name="args">Mouse event arguments.</param>
        public override void OnMouseDown(MouseEvent args)
        {

        }

        /// <summary>
        /// Cleans up resources when the HUD element is disposed. Unregisters listeners.
        /// </summary>
        public override void Dispose()
        {
            // Removes the tick callback before the base disposal, so OnGameTick cannot fire on a
            // disposed element and touch its composers.
            capi.Event.UnregisterGameTickListener(listenerId);

            base.Dispose();
        }

        /// <summary>
        /// Disposes a named composer and removes it from the composers dictionary.
        /// </summary>
        /// <param name="composerName">Name of the composer to dispose.</param>
        private void DisposeComposer(string composerName)
        {
            // A missing key is a no-op, which covers the very first composition.
            if (!Composers.ContainsKey(composerName)) { return; }
            Composers[composerName].Dispose();
            Composers.Remove(composerName);
        }
    
    }

}
