/*
 * Draws a thin white HUD statbar that shows the player's progress toward the next maximum-mana
 * level as a percentage. A 20 ms tick listener reads the current and required experience from
 * watched attributes, turns them into a 0 to 100 percentage and pushes that into the bar only when
 * it changes. The bar is built only once Player is known and magic is unlocked. Its position
 * follows the same HUD_MANABAR_POSITION setting as the mana bar, placed 25 units higher and 4
 * high. Once the player's own max mana reaches the configured achievable total, the label switches
 * to a fixed message.
 */
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace dravolor.src.client
{
    /// <summary>
    /// Handles the maximum mana experience bar HUD element, displaying
    /// current experience toward max mana and the total for next level.
    /// </summary>
    public class HudPlayerMaxManaExpBarRM : HudElement
    {
        /// <summary>
        /// Reference to the owning player entity.
        /// </summary>
        public EntityPlayer Player;

        /// <summary>
        /// Handle to the composed statbar; set in ComposeGuisMaxManaExpBar and written to on every
        /// unlocked tick.
        /// </summary>
        private GuiElementStatbar MaxManaExpBar;
        /// <summary>
        /// Kept so Dispose can remove the tick callback.
        /// </summary>
        private long listenerId;

        /// <summary>
        /// Starts false; the first tick that finds magic unlocked recomposes the bar and sets it
        /// true, and nothing resets it, so that path runs once per element.
        /// </summary>
        private bool lastCouldNotUseMana;
        /// <summary>
        /// The last percentage and maximum pushed into the bar; the maximum is always 100, so only
        /// the percentage really decides whether the bar is redrawn.
        /// </summary>
        private float lastCurrentManaExp;
        private float lastMaxManaExp;

        /// <summary>
        /// Input order for the HUD element; used to determine rendering priority relative to other HUD elements.
        /// </summary>
        public override double InputOrder
        {
            get { return 1; }
        }

        /// <summary>
        /// Toggle key combination for the HUD element.
        /// Returning null indicates this HUD element does not respond to key toggles.
        /// </summary>
        public override string ToggleKeyCombinationCode
        {
            get { return null; }
        }

        /// <summary>
        /// Indicates whether this HUD element can receive keyboard focus.
        /// This HUD element is not focusable.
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
        /// Constructs the max mana experience HUD element and registers a periodic update listener.
        /// </summary>
        /// <param name="capi">Client API instance used to access game subsystems and rendering.</param>
        public HudPlayerMaxManaExpBarRM(ICoreClientAPI capi) : base(capi)
        {
            // Asks for a callback every 20 ms for the life of the element.
            listenerId = capi.Event.RegisterGameTickListener(OnGameTick, 20);
            lastCouldNotUseMana = false;

            // Player has not been assigned yet, so this returns without composing.
            ComposeGuisAll();
        }

        /// <summary>
        /// Called when player data becomes available; updates the player reference and rebuilds GUI.
        /// </summary>
        public override void OnOwnPlayerDataReceived()
        {
            base.OnOwnPlayerDataReceived();
            // Player is assigned first, because composition does nothing while the field is null.
            Player = capi.World.Player.Entity;
            ComposeGuisAll();
        }

        /// <summary>
        /// Builds GUI components for this HUD element.
        /// </summary>
        private void ComposeGuisAll()
        {
            ComposeGuisMaxManaExpBar();
        }

        /// <summary>
        /// Called on each game tick; updates the max mana exp HUD bar.
        /// </summary>
        /// <param name="dt">Delta time in seconds since last tick.</param>
        private void OnGameTick(float dt)
        {
            UpdateMaxManaExp();
        }

        /// <summary>
        /// Composes, initializes and opens the statbar GUI element when magic is unlocked
        /// for the player. Returns immediately if Player is null.
        /// </summary>
        public void ComposeGuisMaxManaExpBar()
        {
            // Returns until Player has been set by OnOwnPlayerDataReceived or UpdateMaxManaExp.
            if (Player == null) { return; }
            Player = capi.World.Player.Entity;

            // Nothing is built unless the unlock attribute exists and is true.
            if (Player.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly))
            {
                if (Player.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly, false))
                {

                    IRenderAPI rpi = capi.Render;
                    double basemitigator = 850;
                    // Container 850 wide and 100 tall, centred horizontally and moved down 5.
                    ElementBounds textBounds = new ElementBounds { Alignment = EnumDialogArea.CenterFixed, BothSizing = ElementSizing.FitToChildren, fixedWidth = basemitigator, fixedHeight = 100 }.WithFixedAlignmentOffset(0, 5);

                    // Statbar 348.5 wide (850 * 0.41), right-aligned within the container before
                    // the branches below fix its height and position.
                    ElementBounds statbarBounds = ElementStdBounds.Statbar(EnumDialogArea.RightFixed, basemitigator * 0.41).WithFixedAlignmentOffset(-1, -20);
                    // Each position value places this bar 25 units above the mana bar at the same
                    // setting, for example (-501, 10) against (-501, 35) for value 0; height is 4
                    // in every branch, and values outside 0 to 3 match value 0.
                    if (DravoLor.config.HUD_MANABAR_POSITION == 0)
                    {
                        statbarBounds = statbarBounds.WithFixedHeight(4);
                        statbarBounds = statbarBounds.WithFixedPosition(-501, 10);
                    }
                    else if (DravoLor.config.HUD_MANABAR_POSITION == 1)
                    {
                        statbarBounds = statbarBounds.WithFixedHeight(4);
                        statbarBounds = statbarBounds.WithFixedPosition(-1, 10);
                    }
                    else if (DravoLor.config.HUD_MANABAR_POSITION == 2)
                    {
                        statbarBounds = statbarBounds.WithFixedHeight(4);
                        statbarBounds = statbarBounds.WithFixedPosition(-1, 0);
                    }
                    else if (DravoLor.config.HUD_MANABAR_POSITION == 3)
                    {
                        statbarBounds = statbarBounds.WithFixedHeight(4);
                        statbarBounds = statbarBounds.WithFixedPosition(-256, 0);
                    }
                    else
                    {
                        statbarBounds = statbarBounds.WithFixedHeight(4);
                        statbarBounds = statbarBounds.WithFixedPosition(-501, 10);
                    }


                    ElementBounds iconBoundsMana = ElementBounds.Fixed(0 + 1, -24, 20, 20);

                    string statbarKey = "maxmanaexpbar";
                    // Drops any earlier composer under this key, so recomposing does not leave a
                    // stale GUI behind.
                    DisposeComposer(statbarKey);
                    // The container is a copy grown by 20 vertically; "maxmanaexpstatbar" must
                    // match the key passed to GetStatbar.
                    Composers[statbarKey] =
                        capi.Gui
                        .CreateCompo("maxmanaexp-statbar", textBounds.FlatCopy().FixedGrow(0, 20))
                        .BeginChildElements(textBounds)
                        .AddStatbar(statbarBounds, ColorUtil.Hex2Doubles("#ffffff", 1), "maxmanaexpstatbar")
                        .EndChildElements()
                        .Compose();

                    MaxManaExpBar = Composers[statbarKey].GetStatbar("maxmanaexpstatbar");


                    // Shown only after the unlock check and the composition above have both run.
                    TryOpen();
                }
            }
        }

        /// <summary>
        /// Updates the max mana experience HUD bar based on the player's stored experience values.
        /// This reads CurrentManaExpTextOnly and TotalMaxManaExpTextOnly from watched attributes
        /// and only performs UI updates when values change.
        /// </summary>
        private void UpdateMaxManaExp()
        {
            // Ticks that run before the player entity exists are skipped.
            if (capi.World.Player.Entity == null) { return; }
            Player = capi.World.Player.Entity;

            if (Player.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly))
            {
                if (Player.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly, false))
                {
                    if (Player.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly, false))
                    {

                        // The first unlocked tick rebuilds the bar, which covers a player who
                        // unlocks magic after player data has already arrived.
                        if (lastCouldNotUseMana == false)
                        {
                            ComposeGuisAll();
                        }
                        lastCouldNotUseMana = true;

                        // Experience values are stored as floats, and missing attributes read as
                        // 0.
                        float cur = Player.WatchedAttributes.GetFloat(CurrentManaExpTextOnly, 0.0f);
                        float total = Player.WatchedAttributes.GetFloat(TotalMaxManaExpTextOnly, 0.0f);

                        // Percentage of the way to the next level: 45 of 180 gives 25. When total
                        // is 0 or less the percentage is taken as 0.
                        float currentmana = total > 0f ? ((cur / total) * 100) : 0f;
                        // The bar always runs from 0 to 100 percent.
                        float maxexppercenttolevel = 100f;

                        // When the player's own max mana has reached the configured achievable
                        // total, the label shows only message1; the bar values below are still
                        // updated.
                        if (Player.WatchedAttributes.GetInt("entitybehavior-resource-playermaxmana_rm", 0) >= DravoLor.config.ENTITYBEHAVIOR_MAXMANA_TOTALACHIEVABLEPLAYERMANA)
                        {
                            MaxManaExpBar.onGetStatbarValue = () => Lang.Get("dravolor:gui-hudmanaexpbar-message1");
                        }
                        else
                        {
                            // At 25 percent the label shows message2 followed by " 25 / 100%";
                            // rounding keeps one decimal, so 33.333 becomes 33.3.
                            MaxManaExpBar.onGetStatbarValue = () => Lang.Get("dravolor:gui-hudmanaexpbar-message2") + " " + (float)(Math.Round(currentmana, 1)) + " / " + (int)(maxexppercenttolevel) + "%";
                        }

                        // The label has already been refreshed, so SetValues is skipped when the
                        // percentage is unchanged.
                        if (lastCurrentManaExp == currentmana && lastMaxManaExp == maxexppercenttolevel) { return; }

                        if (MaxManaExpBar != null)
                        {

                            // Draws a divider line every 1 percent.
                            MaxManaExpBar.SetLineInterval(1);

                            // Fills the bar from 0 to 100 by the computed percentage.
                            MaxManaExpBar.SetValues(currentmana, 0, maxexppercenttolevel);

                            lastCurrentManaExp = currentmana;
                            lastMaxManaExp = maxexppercenttolevel;
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Closes this HUD element using the base behaviour.
        /// </summary>
        /// <returns>The result of the base close attempt.</returns>
        public override bool TryClose()
        {
            // Defers to the base, so, unlike the mana bar, this HUD can be closed.
            return base.TryClose();
        }

        /// <summary>
        /// Indicates whether the HUD element should receive keyboard events.
        /// </summary>
        /// <returns>Always false.</returns>
        public override bool ShouldReceiveKeyboardEvents()
        {
            return false;
        }

        /// <summary>
        /// Renders the HUD element.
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
            // Stops the tick callback before the base tears down the composers it writes to.
            capi.Event.UnregisterGameTickListener(listenerId);


            base.Dispose();
        }

        /// <summary>
        /// Disposes a named composer and removes it from the composers dictionary.
        /// </summary>
        /// <param name="composerName">Name of the composer to dispose.</param>
        private void DisposeComposer(string composerName)
        {
            // A missing key is a no-op, as on the first composition.
            if (!Composers.ContainsKey(composerName)) { return; }
            Composers[composerName].Dispose();
            Composers.Remove(composerName);
        }
    }

}
