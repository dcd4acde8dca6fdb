/*
 * Hooks each player's toolbelt inventory, and their character inventory when one exists, so that
 * any slot change republishes the toolbelt to that player's watched attributes. Per-player state
 * lives in syncStates, keyed by player UID. EnsureSyncHooks replaces the old hooks whenever either
 * inventory instance changes. OnPlayerLeave drops a player's hooks and entry, and Dispose detaches
 * every hook and both server events.
 */
using System;
using System.Collections.Generic;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Server;

namespace Toolbelt
{
    /// <summary>
    /// The sync half of ToolbeltServer: keeps each playing player's watched toolbelt attributes in
    /// step with their toolbelt and character inventories, and tears everything down on dispose.
    /// </summary>
    public sealed partial class ToolbeltServer
    {
        /// <summary>
        /// Set once PlayerLeave is subscribed, so repeated EnsureSyncHooks calls add the handler a
        /// single time and Dispose removes it only if it was added.
        /// </summary>
        private bool leaveHooked;

        private void EnsureSyncHooks(IServerPlayer player, ToolbeltInventory inv)
        {
            if (disposed || player == null || inv == null) return;

            string uid = player.PlayerUID ?? "server";
            IInventory charInv = player.InventoryManager?.GetOwnInventory(GlobalConstants.characterInvClassName);

            if (syncStates.TryGetValue(uid, out var existing))
            {
                // With the same inventory instances the handlers are already attached, so only the
                // player reference is refreshed. A different instance means the old handlers are
                // detached before new ones are added.
                if (ReferenceEquals(existing.Inv, inv) && ReferenceEquals(existing.CharacterInv, charInv))
                {
                    existing.Player = player;
                    return;
                }
                Unhook(existing);
            }

            var st = new PlayerSyncState { Player = player, Inv = inv, CharacterInv = charInv };
            // The closure captures this state object, so it publishes for whatever Player the
            // state holds when the event fires. Keeping the delegate lets Unhook remove that exact
            // instance.
            st.ToolbeltSlotModifiedHandler = _ => OnTrackedSlotModified(st);
            inv.SlotModified += st.ToolbeltSlotModifiedHandler;

            if (charInv != null)
            {
                st.CharacterSlotModifiedHandler = _ => OnTrackedSlotModified(st);
                charInv.SlotModified += st.CharacterSlotModifiedHandler;
            }

            syncStates[uid] = st;

            if (!leaveHooked)
            {
                sapi.Event.PlayerLeave += OnPlayerLeave;
                leaveHooked = true;
            }
        }

        private void OnTrackedSlotModified(PlayerSyncState st)
        {
            if (disposed) return;
            PublishToolbeltToWatchedAttributes(st.Player, st.Inv);
        }

        private void OnPlayerLeave(IServerPlayer player)
        {
            if (player?.PlayerUID == null) return;
            if (syncStates.TryGetValue(player.PlayerUID, out var st))
            {
                Unhook(st);
                syncStates.Remove(player.PlayerUID);
            }
        }

        private static void Unhook(PlayerSyncState st)
        {
            if (st.Inv != null && st.ToolbeltSlotModifiedHandler != null) st.Inv.SlotModified -= st.ToolbeltSlotModifiedHandler;
            if (st.CharacterInv != null && st.CharacterSlotModifiedHandler != null) st.CharacterInv.SlotModified -= st.CharacterSlotModifiedHandler;
            // Nulling the handlers turns a second Unhook on the same state into a no-op.
            st.ToolbeltSlotModifiedHandler = null;
            st.CharacterSlotModifiedHandler = null;
        }

        public void Dispose()
        {
            if (disposed) return;
            // Setting this flag first also makes any later slot event skip publishing.
            disposed = true;

            sapi.Event.PlayerNowPlaying -= OnPlayerNowPlaying;
            if (leaveHooked) sapi.Event.PlayerLeave -= OnPlayerLeave;
            leaveHooked = false;

            foreach (var st in syncStates.Values) if (st != null) Unhook(st);
            syncStates.Clear();
            transformChannel = null;
        }
    }
}
