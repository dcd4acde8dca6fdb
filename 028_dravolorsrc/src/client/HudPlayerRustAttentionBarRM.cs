/*
 * Shows a rust-coloured HUD statbar for the player's rust attention value, clamped to 0 to 100.
 * The bar is visible only while the local player is in creative mode or has the arcanesight1
 * status effect active. Unlike the mana bars, it is composed as soon as a player entity exists,
 * with no magic-unlock check, and a 20 ms tick listener decides on each tick whether the element
 * should be open. Opening and closing happen only when that decision flips, which lastShouldShow
 * tracks, and bar values are pushed only when the clamped reading changes. The label text is built
 * directly in English rather than through Lang.
 */
using System;
using dravolor.src.system.enums.spells;
using dravolor.src.system.effects;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;

namespace dravolor.src.client
{

    /// <summary>
    /// Manages and renders the player's rust attention HUD bar. Listens for player data updates
    /// and runs periodic updates to keep the HUD in sync.
    /// </summary>
    public class HudPlayerRustAttentionBarRM : HudElement
    {
        /// <summary>
        /// Reference to the owning player entity. This may be null until own player data is received.
        /// </summary>
        public EntityPlayer Player;

        /// <summary>
        /// Set each time the composer is built; if it is null while the bar should show, the tick
        /// recomposes.
        /// </summary>
        private GuiElementStatbar RustAttentionBar;
        /// <summary>
        /// Kept so Dispose can remove the tick callback.
        /// </summary>
        private long listenerId;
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
        /// Key for the player's Rustwatcher behaviors attention level in their entity.
        /// </summary>
        protected string RustAttentionTextOnly { get; } = "entitybehavior-rustwatcher-rustattention_rm";

        /// <summary>
        /// Used only to ask whether the sight effect is active on the player.
        /// </summary>
        private readonly StatusEffectsRM StatusEffects = new StatusEffectsRM();
        /// <summary>
        /// Starts at -1, outside the clamped 0 to 100 range, so the first reading, even 0, always
        /// reaches SetValues.
        /// </summary>
        private float lastRustAttention = -1f;
        /// <summary>
        /// The open state last applied; it is compared on each tick so TryOpen and TryClose run
        /// only when the state changes.
        /// </summary>
        private bool lastShouldShow = false;

        /// <summary>
        /// Constructs the HUD element and registers a game tick listener for periodic updates.
        /// </summary>
        /// <param name="capi">Client API instance used to access game subsystems and rendering.</param>
        public HudPlayerRustAttentionBarRM(ICoreClientAPI capi) : base(capi)
        {
            // Callback every 20 ms until Dispose.
            listenerId = capi.Event.RegisterGameTickListener(OnGameTick, 20);

            // Unlike the other HUD bars, this call can already build the bar, because composition
            // reads the world player directly.
            ComposeGuisAll();
        }

        /// <summary>
        /// Ensures that composers are rebuilt when local player data becomes available.
        /// </summary>
        public override void OnOwnPlayerDataReceived()
        {
            base.OnOwnPlayerDataReceived();
            // Null-conditional, because the world player may not exist yet.
            Player = capi.World.Player?.Entity;
            ComposeGuisAll();
        }

        /// <summary>
        /// Composes all GUI components for the rust attention HUD.
        /// </summary>
        private void ComposeGuisAll()
        {
            ComposeGuisRustAttentionBar();
        }

        /// <summary>
        /// Called on each game tick. Performs periodic updates of the rust attention HUD element.
        /// </summary>
        /// <param name="dt">Delta time in seconds since last tick.</param>
        private void OnGameTick(float dt)
        {
            UpdateRustAttention();
        }

        /// <summary>
        /// Builds the visual statbar composer for RustAttention based on configuration
        /// and player attributes. No-op if <see cref="Player"/> is null.
        /// </summary>
        public void ComposeGuisRustAttentionBar()
        {
            // Refreshes from the world player rather than relying on the field, and returns
            // without composing when there is no entity.
            Player = capi.World.Player?.Entity;
            if (Player == null) { return; }

            string statbarKey = "rustattentionbar";
            // Disposes the old composer first, since this runs on construction, on player data and
            // whenever the bar handle is null.
            DisposeComposer(statbarKey);

            double basemitigator = 850;
            ElementBounds textBounds = new ElementBounds { Alignment = EnumDialogArea.CenterFixed, BothSizing = ElementSizing.FitToChildren, fixedWidth = basemitigator, fixedHeight = 120 }.WithFixedAlignmentOffset(0, 5);
            // Width 348.5 (850 * 0.41), right-aligned with offset (-1, -30), then fixed at height
            // 8 and position (-501, 23); this placement ignores HUD_MANABAR_POSITION.
            ElementBounds statbarBounds = ElementStdBounds.Statbar(EnumDialogArea.RightFixed, basemitigator * 0.41).WithFixedAlignmentOffset(-1, -30);
            statbarBounds = statbarBounds.WithFixedHeight(8);
            statbarBounds = statbarBounds.WithFixedPosition(-501, 23);


            Composers[statbarKey] = capi.Gui
               .CreateCompo("rust-attention-statbar", textBounds.FlatCopy().FixedGrow(0, 20))
               .BeginChildElements(textBounds)
               .AddStatbar(statbarBounds, ColorUtil.Hex2Doubles("#b84b26", 1), "rustattentionstatbar")
               .EndChildElements()
               .Compose();

            RustAttentionBar = Composers[statbarKey].GetStatbar("rustattentionstatbar");
            lastRustAttention = -1f;
            // Applies the open state right after building and records it, so the next tick does
            // not toggle the element again.
            if (ShouldShowRustAttentionBar())
            {
                this.TryOpen();
                lastShouldShow = true;
            }
            else
            {
                TryClose();
                lastShouldShow = false;
            }

        }

        /// <summary>
        /// Updates the rust attention HUD bar to reflect the player's current attention level.
        /// This checks the player's watched attributes and only updates when the value changes.
        /// </summary>
        private void UpdateRustAttention()
        {
            Player = capi.World.Player?.Entity;
            if (Player == null) { return; }


            // Evaluated on every tick, because game mode and active effects can change at any
            // time.
            bool shouldShow = ShouldShowRustAttentionBar();

            if (shouldShow != lastShouldShow)
            {
                if (shouldShow)
                {
                    TryOpen();
                }
                else
                {
                    TryClose();
                }
                lastShouldShow = shouldShow;
            }

            // While the bar is hidden nothing is read or redrawn, so lastRustAttention keeps its
            // old value.
            if (!shouldShow)
            {
                return;
            }


            // Rebuilds when the bar was never composed, for example when the constructor ran
            // before the player entity existed, and gives up for this tick if the handle is still
            // null.
            if (RustAttentionBar == null)
            {
                ComposeGuisRustAttentionBar();
                if (RustAttentionBar == null)
                {
                    return;
                }
            }


            // A missing attribute reads as 0; clamping keeps the bar and label within 0 to 100, so
            // 130 shows as 100 and -5 as 0.
            float current = Player.WatchedAttributes.GetFloat(RustAttentionTextOnly, 0f);
            current = GameMath.Clamp(current, 0f, 100f);

            // Display value 0-100
            RustAttentionBar.onGetStatbarValue = () => "Rust Attention: " + Math.Round(current, 1) + " / 100";

            // Only update if changed
            if (lastRustAttention == current)
            {
                return;
            }

            // Draws a divider every 10 units, which gives ten segments over the 0 to 100 range.
            RustAttentionBar.SetLineInterval(10);
            RustAttentionBar.SetValues(current, 0, 100);
            lastRustAttention = current;
        }

        /// <summary>
        /// Creative mode is checked first, so a creative player sees the bar without the effect
        /// lookup.
        /// </summary>
        private bool ShouldShowRustAttentionBar()
        {
            if (Player == null) { return false; }

            // Check if player is in creative mode
            IPlayer localPlayer = capi.World.Player;
            // The game mode comes from the local player's world data, not from the entity.
            EnumGameMode gameMode = localPlayer.WorldData.CurrentGameMode;

            if (gameMode == EnumGameMode.Creative)
            {
                return true;
            }

            // Check if player is under the effect of arcane sight
            if (StatusEffects.IsEffectActive(Player, ESpellNames.arcanesight1.ToString()))
            {
                return true;
            }

            // Any other mode without the effect hides the bar.
            return false;
        }

        /// <summary>
        /// Closes this HUD element using the base behaviour.
        /// </summary>
        /// <returns>The result of the base close attempt.</returns>
        public override bool TryClose()
        {
            // Defers to the base, so the tick can hide the bar when neither condition holds.
            return base.TryClose();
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
            // Removes the tick callback before the base disposes the composers it updates.
            capi.Event.UnregisterGameTickListener(listenerId);

            base.Dispose();
        }

        /// <summary>
        /// Disposes a named composer and removes it from the composers dictionary.
        /// </summary>
        /// <param name="composerName">Name of the composer to dispose.</param>
        private void DisposeComposer(string composerName)
        {
            // A no-op when nothing has been composed under the key yet.
            if (!Composers.ContainsKey(composerName)) { return; }
            Composers[composerName].Dispose();
            Composers.Remove(composerName);
        }

    }

}
