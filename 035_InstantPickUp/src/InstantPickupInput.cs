using System;
using Vintagestory.API.Client;

namespace InstantPickUp
{
    // keeping it simple, we don't actually need full permissions to be on the server. Just on the client.
    // we just pass along what the player wants to do to the server. We do need to keep track of the state
    // on the client so we can display the correct message.
    internal sealed class InstantPickupInput
    {
        private readonly ICoreClientAPI capi;
        private readonly IClientNetworkChannel channel;
        private readonly Action<bool> onLocalToggle; // called with new desired state
        private const string Hotkey = "instantpickup-toggle";

        /// <summary>
        /// The hotkey is registered here in the constructor, so only one instance should exist per
        /// client.
        /// </summary>
        public InstantPickupInput(ICoreClientAPI capi, IClientNetworkChannel channel, Action<bool> onLocalToggle)
        {
            this.capi = capi;
            this.channel = channel;
            this.onLocalToggle = onLocalToggle;

            capi.Input.RegisterHotKey(Hotkey, "Instant Pickup: Toggle", GlKeys.CapsLock, HotkeyType.CharacterControls);
            capi.Input.SetHotKeyHandler(Hotkey, (_) =>
            {
                // Reads the mirrored attribute the server last sent; any missing link in the chain
                // counts as off, so the first press predicts on.
                bool current = capi.World?.Player?.Entity?.WatchedAttributes?.GetBool("instantpickup:on", false) == true;
                bool desired = !current;

                // update client just to grab the eventual state
                onLocalToggle(desired);
                     
                // The packet carries no desired state; the server flips its own record, so two
                // quick presses cancel out rather than both setting on.
                channel.SendPacket(new ToggleMsg()); // server checks latest state
                return true;
            });
        }
    }
}
