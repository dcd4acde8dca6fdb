/*
 * Holds client-side state for hiding equipped gear: the local player's choices, loaded from and
 * saved to a file, and other players' choices received from the server, keyed by player UID.
 * Render patches call ShouldRenderSlot, which maps an inventory slot to an equipment slot through
 * a chain of resolvers, then consults the owner's stored state and the server's permissions. Local
 * changes are saved, sent to the server and trigger a reshape of the local entity. Incoming
 * packets update the dictionary and reshape the affected player.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Vanity.Command;
using Vanity.Data;
using Vanity.Gui;
using Vanity.Net;
using Vanity.Util;
using HarmonyLib;
using Vintagestory.API;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Server;

namespace Vanity.System {

    public sealed class VanitySystemClient {

        private readonly ICoreClientAPI api;

        private readonly VanityState clientState;
        private readonly GuiDialogVanityOptions dialog;

        private readonly Dictionary<string, VanityState> playerStates = [];

        private readonly IClientNetworkChannel channel;

        /// <summary>
        /// Starts as deny-all, so no slot is actually hidden until a permissions packet arrives or
        /// OnPlayerJoin finds no server channel.
        /// </summary>
        private VanityPermissions serverPermissions = VanityPermissions.DenyAll();

        internal VanitySystemClient (ICoreClientAPI api) {
            this.api = api;
            clientState = VanityState.FromFile(api, "Vanity.json");
            // The dialog gets the initial deny-all object; each later replacement is pushed to it
            // through SetServerPermissions.
            dialog = new GuiDialogVanityOptions(api, clientState, serverPermissions);
            channel = api.Network.RegisterChannel(VanitySystem.ModId)
                .RegisterMessageType<VanityStatePacket>()
                .RegisterMessageType<VanitySlotPacket>()
                .RegisterMessageType<VanityPermissionsPacket>()
                .SetMessageHandler<VanityStatePacket>(HandleVanityStatePacket)
                .SetMessageHandler<VanitySlotPacket>(HandleVanitySlotPacket)
                .SetMessageHandler<VanityPermissionsPacket>(HandleVanityPermissionsPacket);
            // The built-in resolver is subscribed first, so it is asked before any resolver added
            // through AddEquipmentSlotResolver.
            EquipmentSlotResolver += ResolveEquipmentSlot;
            api.Event.PlayerJoin += OnPlayerJoin;
            api.Event.PlayerLeave += OnPlayerLeave;
            _ = new VanityClientCommands(api, this);
        }

        /// <summary>
        /// When true, the local player's own gear is drawn regardless of their stored choices;
        /// other players are unaffected.
        /// </summary>
        public bool ForceRenderOwnGear { get; set; }

        private event Func<ItemSlot, EquipmentSlot?> EquipmentSlotResolver;

        public void AddEquipmentSlotResolver (Func<ItemSlot, EquipmentSlot?> resolver) {
            EquipmentSlotResolver += resolver;
        }

        public bool ShouldRenderSlot (Entity entity, ItemSlot slot) {
            // Resolvers run in subscription order, and the lazy Select stops at the first non-null
            // answer. With no resolvers, or none that recognise the slot, the slot is drawn.
            EquipmentSlot? equipment = EquipmentSlotResolver?.GetInvocationList()
                .Select(r => ((Func<ItemSlot, EquipmentSlot?>)r).Invoke(slot))
                .FirstOrDefault(r => r != null);
            return equipment == null || ShouldRenderSlot(entity, equipment.Value);
        }

        public bool ShouldRenderSlot (Entity entity, EquipmentSlot slot) {
            // Gear is hidden only for a player entity whose state is known and marks the slot
            // invisible, and only if the server lets that slot be hidden. For example, a Head slot
            // marked invisible still renders under deny-all permissions. Non-player entities
            // always render.
            if (entity is EntityPlayer player && (player.PlayerUID != api.World.Player.PlayerUID || !ForceRenderOwnGear) &&
                playerStates.TryGetValue(player.PlayerUID, out VanityState state) && !state.IsSlotVisible(slot)) {
                return !CanSetSlotVisibility(slot);
            }
            return true;
        }

        public void SetSlotVisible (EquipmentSlot slot, bool visible) {
            // A false result means the state did not change, so repeated requests are not saved,
            // sent or reshaped.
            if (!clientState.SetSlotVisible(slot, visible)) {
                return;
            }
            clientState.Store();
            // Without a connected channel the change is still stored and shown locally.
            if (channel.Connected) {
                channel.SendPacket(new VanitySlotPacket {
                    Slot = slot,
                    Visible = visible
                });
            }
            MarkShapeModified(api.World.Player);
        }

        public bool IsSlotVisible (EquipmentSlot slot) {
            return clientState.IsSlotVisible(slot);
        }

        public bool CanSetSlotVisibility (EquipmentSlot slot) {
            return serverPermissions.CanSetSlotVisibility(slot);
        }

        private EquipmentSlot? ResolveEquipmentSlot (ItemSlot slot) {
            if (slot is ItemSlotCharacter characterSlot && characterSlot.Type != EnumCharacterDressType.Unknown) {
                return characterSlot.Type.ToEquipmentSlot();
            }
            if (slot is ItemSlotBackpack) {
                return EquipmentSlot.Back;
            }
            return null;
        }

        private void OnPlayerJoin (IClientPlayer player) {
            string playerUID = player.PlayerUID;
            // Only the local player's join is handled here; other players' states arrive as
            // packets.
            if (playerUID != api.World.Player.PlayerUID) {
                return;
            }
            // The very clientState object is stored, so later SetSlotVisible calls on it are seen
            // by ShouldRenderSlot without another update.
            playerStates[playerUID] = clientState;
            if (channel.Connected) {
                channel.SendPacket(new VanityStatePacket { State = clientState });
            } else {
                // The channel is not connected because the server has no matching channel. Every
                // slot is then allowed to be hidden, and the change is seen only on this client.
                api.ShowChatMessage(VanitySystem.GetLang("servermissingvanity"));
                serverPermissions = VanityPermissions.AllowAll();
                dialog.SetServerPermissions(serverPermissions);
            }
        }

        private void OnPlayerLeave (IClientPlayer player) {
            _ = playerStates.Remove(player.PlayerUID);
        }

        private void HandleVanityPermissionsPacket (VanityPermissionsPacket packet) {
            serverPermissions = packet.Permissions;
            dialog.SetServerPermissions(serverPermissions);
        }

        private void HandleVanityStatePacket (VanityStatePacket packet) {
            string playerUID = packet.PlayerUID;
            // Replaces any earlier state for that UID.
            playerStates[playerUID] = packet.State;
            MarkShapeModified(playerUID);
        }

        private void HandleVanitySlotPacket (VanitySlotPacket packet) {
            string playerUID = packet.PlayerUID;
            // A slot update for a player with no stored state is dropped, as is one that changes
            // nothing.
            if (playerStates.TryGetValue(playerUID, out VanityState state) && state.SetSlotVisible(packet.Slot, packet.Visible)) {
                MarkShapeModified(playerUID);
            }
        }

        private void MarkShapeModified (string playerUID) {
            // Players the world does not know are skipped.
            if (api.World.PlayerByUid(playerUID) is IPlayer player) {
                MarkShapeModified(player);
            }
        }

        private static void MarkShapeModified (IPlayer player) {
            // A player without an entity is left alone.
            player.Entity?.MarkShapeModified();
        }
    }
}
