/*
 * Keeps a per-player toolbelt inventory on the server and mirrors its visible slots, plus a config
 * snapshot and a transforms blob, into each player entity's watched attributes for clients to
 * read. When a player starts playing, OnPlayerNowPlaying publishes the config bytes, finds or
 * creates and opens the toolbelt inventory, calls EnsureSyncHooks, and then publishes the slot
 * contents. The visible slot count comes from the item in character-inventory slot 9, looked up in
 * beltSlotsLookup, which is built from the config. Client transform snapshots arrive on a network
 * channel, are checked against the server's slot count, re-encoded and stored on the entity. An
 * admin upsert edits the config, saves it, rebuilds the lookup and republishes to every player in
 * syncStates.
 */
using System;
using System.Collections.Generic;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Server;

namespace Toolbelt
{
    public sealed partial class ToolbeltServer : IDisposable
    {
        /// <summary>
        /// Used with GetOwnInventory to find a toolbelt inventory the player already has, so one is
        /// created only when this lookup fails.
        /// </summary>
        private const string ToolbeltInvClassName = "toolbelt";

        // Watched attribute keys for client sync
        private const string WatchedKeyWorn = "toolbelt-worn";
        /// <summary>
        /// Holds the visible slot count, which is 0 when no belt is worn or the worn belt has no
        /// rule.
        /// </summary>
        private const string WatchedKeySlotCount = "toolbelt-qslots";
        /// <summary>
        /// The slot index is appended to this prefix, so there is one key per slot from 0 to
        /// slotCount-1.
        /// </summary>
        private const string WatchedKeySlotBytesPrefix = "toolbelt-s"; // toolbelt-s0, toolbelt-s1, ...
        private const string WatchedKeyTransformBytes = "toolbelt-tcfg"; // combined transforms blob
        private const string WatchedKeyConfigBytes = "toolbelt-config"; // snapshot of ToolbeltConfig.json

        // Client->Server full snapshot channel
        private const string TransformChannelName = "toolbelttransforms";
        /// <summary>
        /// Packets larger than this are dropped before any decoding is attempted.
        /// </summary>
        private const int MaxTransformBytes = 65536;

        private readonly ICoreServerAPI sapi;
        /// <summary>
        /// The hard slot cap, at least 1, which every clamp and publish loop in this class uses.
        /// </summary>
        private readonly int slotCount;

        private readonly ToolbeltServerConfig config;
        /// <summary>
        /// A case-insensitive map from belt code to slots; the upsert refills this same instance
        /// because the field is readonly.
        /// </summary>
        private readonly Dictionary<string, int> beltSlotsLookup;
        /// <summary>
        /// Re-emitted when a player joins and after each upsert; it can be empty, because
        /// ToSnapshotBytes returns an empty array on failure.
        /// </summary>
        private byte[] configSnapshotBytes;

        /// <summary>
        /// Per-player record stored in syncStates; the republish loop reads its Player and Inv.
        /// </summary>
        private sealed class PlayerSyncState
        {
            public IServerPlayer Player = null!;
            public ToolbeltInventory Inv = null!;

            public Action<int>? ToolbeltSlotModifiedHandler;

            public IInventory? CharacterInv;
            public Action<int>? CharacterSlotModifiedHandler;
        }

        private readonly Dictionary<string, PlayerSyncState> syncStates =
            new Dictionary<string, PlayerSyncState>();

        // Gate async callbacks after dispose/shutdown
        private bool disposed;

        // Channel for transform snapshots (client -> server)
        private IServerNetworkChannel? transformChannel;

        /// <summary>
        /// A slotCount of 0 or below becomes 1, and a null config becomes a default-constructed one
        /// with an empty rule list, so every belt then gets 0 slots. The lookup and snapshot are
        /// computed once here and are rebuilt only by the upsert.
        /// </summary>
        public ToolbeltServer(ICoreServerAPI sapi, int slotCount, ToolbeltServerConfig config)
        {
            this.sapi = sapi;
            this.slotCount = Math.Max(1, slotCount);

            this.config = config ?? new ToolbeltServerConfig();
            beltSlotsLookup = this.config.BuildLookup(this.slotCount);
            configSnapshotBytes = this.config.ToSnapshotBytes(indented: true);

            // Ensure connecting players publish config snapshot.
            sapi.Event.PlayerNowPlaying += OnPlayerNowPlaying;

            // Register transform sync channel.
            transformChannel = sapi.Network
                .RegisterChannel(TransformChannelName)
                .RegisterMessageType<ToolbeltTransformsUpdatePacket>()
                .SetMessageHandler<ToolbeltTransformsUpdatePacket>(OnTransformsUpdateFromClient);
        }

        /// <summary>
        /// Silently ignores the packet after dispose, when the sender has no entity, when the data
        /// is null, empty or over MaxTransformBytes, when decoding fails, or when the decoded slot
        /// count differs from the server's.
        /// </summary>
        private void OnTransformsUpdateFromClient(IServerPlayer fromPlayer, ToolbeltTransformsUpdatePacket packet)
        {
            if (disposed) return;
            if (fromPlayer?.Entity == null) return;
            if (packet == null) return;

            byte[] data = packet.Data ?? Array.Empty<byte>();
            if (data.Length == 0) return;
            if (data.Length > MaxTransformBytes) return;

            // Decode with current format (self-describing slotCount).
            if (!ToolbeltTransformCodec.TryDecodeAny(
                    data,
                    out int clientSlotCount,
                    out ToolbeltSlotTransformManager.SlotTransform[] defaults,
                    out Dictionary<EnumTool, ToolbeltSlotTransformManager.SlotTransform>[] allMap,
                    out Dictionary<string, ToolbeltSlotTransformManager.SlotTransform>[] perItemMap))
            {
                // An undecodable blob leaves the previously stored transforms unchanged.
                return;
            }

            // Only accept snapshots that match the server's slot count.
            // If they don't, ignore (prevents mismatched slot counts desync).
            if (clientSlotCount != slotCount) return;

            // Flatten with stronger types.
            var perTool = new List<(int slotIndex, EnumTool tool, ToolbeltSlotTransformManager.SlotTransform transform)>();
            // The slot index comes from the array position, and null per-slot dictionaries are
            // skipped. For example, allMap[1] = {Axe: t} yields the tuple (1, Axe, t).
            for (int slot = 0; slot < allMap.Length; slot++)
            {
                var dict = allMap[slot];
                if (dict == null) continue;
                foreach (var kv in dict)
                {
                    perTool.Add((slot, kv.Key, kv.Value));
                }
            }

            var perItem = new List<(int slotIndex, string itemCode, ToolbeltSlotTransformManager.SlotTransform transform)>();
            // perItemMap may be null or empty, which leaves perItem empty; a null item code is
            // stored as "".
            if (perItemMap != null && perItemMap.Length > 0)
            {
                for (int slot = 0; slot < perItemMap.Length; slot++)
                {
                    var dict = perItemMap[slot];
                    if (dict == null) continue;
                    foreach (var kv in dict)
                    {
                        string code = kv.Key ?? "";
                        perItem.Add((slot, code, kv.Value));
                    }
                }
            }

            // Re-encode the client data in the latest format (defaults + all + perItem) and publish it.
            byte[] latest = ToolbeltTransformCodec.EncodeLatest(defaults, perTool, perItem);
            // Replaces the whole blob, so the last accepted snapshot from this player wins.
            fromPlayer.Entity.WatchedAttributes.SetBytes(WatchedKeyTransformBytes, latest);
        }

        private void OnPlayerNowPlaying(IServerPlayer player)
        {
            if (disposed) return;

            // Always publish config so clients can pick per-belt slot overrides.
            if (player?.Entity != null)
            {
                // Sent even if the snapshot is an empty array.
                player.Entity.WatchedAttributes.SetBytes(WatchedKeyConfigBytes, configSnapshotBytes);
            }

            // Runs even when the entity is null, because EnsureToolbeltInventory checks only the
            // InventoryManager.
            EnsureToolbeltInventory(player);
        }

        /// <summary>
        /// Finds or creates the player's toolbelt inventory, makes sure it is open, then attaches
        /// sync hooks and does the first publish.
        /// </summary>
        private void EnsureToolbeltInventory(IServerPlayer player)
        {
            if (player?.InventoryManager == null) return;

            IInventory inv = player.InventoryManager.GetOwnInventory(ToolbeltInvClassName);
            ToolbeltInventory toolbeltInv;

            if (inv is ToolbeltInventory existing)
            {
                toolbeltInv = existing;
            }
            else
            {
                // Falls back to "server" as the inventory id when the player has no UID.
                string invId = player.PlayerUID ?? "server";
                toolbeltInv = new ToolbeltInventory(invId, sapi, slotCount);
                player.InventoryManager.OpenInventory(toolbeltInv);
            }

            // Keep capacity synced to current loaded/generated config.
            toolbeltInv.EnsureSlotCount(slotCount);

            // Opens the inventory a second time only when it is not already open for this player,
            // which also covers an inventory found by GetOwnInventory but never opened.
            if (!toolbeltInv.HasOpened(player))
            {
                // Ensure both player and toolbelt inventories are truly "open" for transfers/actions.
                player.InventoryManager.OpenInventory(toolbeltInv);
            }

            // Hooks are attached before the first publish.
            EnsureSyncHooks(player, toolbeltInv);
            PublishToolbeltToWatchedAttributes(player, toolbeltInv);
        }

        /// <summary>
        /// Clamps a configured or requested count to 0..slotCount; with slotCount 4, -3 becomes 0
        /// and 10 becomes 4.
        /// </summary>
        private int ClampVisibleSlots(int slots)
        {
            if (slots < 0) return 0;
            if (slots > slotCount) return slotCount;
            return slots;
        }

        /// <summary>
        /// wornBeltCode is set whenever slot 9 holds an item with a non-blank code, even if that
        /// code has no rule and the result is 0.
        /// </summary>
        private int GetVisibleSlotsForPlayer(IServerPlayer player, out string? wornBeltCode)
        {
            wornBeltCode = null;

            if (player?.InventoryManager == null) return 0;

            // Player's own character inventory
            IInventory? inv = player.InventoryManager.GetOwnInventory(GlobalConstants.characterInvClassName);
            if (inv == null) return 0;

            // Waist slot index
            int waistIndex = 9;
            // The unsigned cast rejects both negative indexes and indexes at or past Count in a
            // single comparison.
            if ((uint)waistIndex >= (uint)inv.Count) return 0;

            ItemSlot? waistSlot = inv[waistIndex];
            ItemStack? stack = waistSlot?.Itemstack;

            if (stack?.Collectible == null) return 0;

            string beltCode = stack.Collectible.Code?.ToString() ?? "";
            if (string.IsNullOrWhiteSpace(beltCode)) return 0;

            beltCode = beltCode.Trim();
            if (beltCode.Length == 0) return 0;

            wornBeltCode = beltCode;

            // A belt without a rule gives 0 slots. The value is clamped again, so a lookup entry
            // of 6 with slotCount 4 gives 4.
            if (!beltSlotsLookup.TryGetValue(beltCode, out int configured)) return 0;
            return ClampVisibleSlots(configured);
        }

        /// <summary>
        /// Writes the worn flag, the visible count and exactly slotCount per-slot byte keys on
        /// every call, so slots that become hidden are overwritten with empty bytes.
        /// </summary>
        private void PublishToolbeltToWatchedAttributes(IServerPlayer player, ToolbeltInventory inv)
        {
            if (disposed) return;
            if (player?.Entity == null) return;

            EntityPlayer plr = player.Entity;

            int visible = GetVisibleSlotsForPlayer(player, out string? wornBeltCode);
            // A belt whose rule has 0 slots therefore publishes worn as false.
            bool worn = visible > 0;

            plr.WatchedAttributes.SetBool(WatchedKeyWorn, worn);
            plr.WatchedAttributes.SetInt(WatchedKeySlotCount, visible);

            // Publish only unlocked slots; locked slots become empty bytes.
            for (int i = 0; i < slotCount; i++)
            {
                byte[] data = Array.Empty<byte>();

                // The check against inv.Count guards against an inventory that holds fewer slots
                // than slotCount.
                if (worn && i < visible && i < inv.Count)
                {
                    ItemSlot slot = inv[i];
                    if (slot != null && !slot.Empty && slot.Itemstack != null)
                    {
                        // If serialization throws, that slot is published as empty and the loop
                        // still goes on to the other slots.
                        try
                        {
                            data = slot.Itemstack.ToBytes();
                        }
                        catch
                        {
                            data = Array.Empty<byte>();
                        }
                    }
                }

                plr.WatchedAttributes.SetBytes(WatchedKeySlotBytesPrefix + i, data);
            }
        }

        /// <summary>
        /// Returns true for any item in slot 9, whatever the config says.
        /// </summary>
        private static bool IsWearingBeltServer(IServerPlayer player)
        {
            if (player?.InventoryManager == null) return false;

            IInventory? inv = player.InventoryManager.GetOwnInventory(GlobalConstants.characterInvClassName);
            if (inv == null) return false;

            int beltIndex = 9;
            if ((uint)beltIndex >= (uint)inv.Count) return false;

            ItemSlot? slot = inv[beltIndex];
            return slot != null && slot.Itemstack != null;
        }
        /// <summary>
        /// Admin action: set/add mapping using the caller's currently held belt item code.
        /// - slots > 0: add/update mapping.
        /// - slots <= 0: mapping is stored with 0 slots (access disabled).
        ///
        /// Persists to ModConfig/ToolbeltConfig.json and republishes config snapshot + toolbelt slots to all tracked players.
        /// </summary>
        public bool TryUpsertBeltRuleFromHeldItem(IServerPlayer callerPlayer, int requestedSlots, out string beltCode, out int appliedSlots, out string errorMessage)
        {
            // The out values are set first so that every failure return leaves them empty or zero.
            beltCode = "";
            appliedSlots = 0;
            errorMessage = "";

            if (disposed)
            {
                errorMessage = "Toolbelt server is disposed.";
                return false;
            }

            if (callerPlayer == null || callerPlayer.InventoryManager == null)
            {
                errorMessage = "Caller has no inventory manager.";
                return false;
            }

            // Use the active hotbar slot stack (not "belt" slot).
            ItemSlot? activeSlot = callerPlayer.InventoryManager.ActiveHotbarSlot;
            // The item is read from the active hotbar slot, so the belt does not need to be worn.
            if (activeSlot == null || activeSlot.Empty || activeSlot.Itemstack == null || activeSlot.Itemstack.Collectible == null)
            {
                errorMessage = "Hold the belt item in your MAIN HAND (active hotbar slot) before running this command.";
                return false;
            }

            string heldCode = activeSlot.Itemstack.Collectible.Code?.ToString() ?? "";
            heldCode = heldCode.Trim();
            if (heldCode.Length == 0)
            {
                errorMessage = "Held item has no valid code.";
                return false;
            }

            // A request at or below 0 is stored as 0, which disables access for that belt; a
            // request above the cap is stored as slotCount.
            int applied = ClampVisibleSlots(requestedSlots);

            // Ensure config lists exist.
            if (config.BeltSlots == null)
            {
                config.BeltSlots = new List<ToolbeltServerConfig.BeltSlotRule>();
            }

            // Find existing exact match (ordinal-insensitive by code).
            bool found = false;
            // Matches are found trimmed and case-insensitive; the first match is updated and the
            // loop stops.
            for (int i = 0; i < config.BeltSlots.Count; i++)
            {
                var rule = config.BeltSlots[i];
                if (rule == null) continue;

                string c = (rule.BeltCode ?? "").Trim();
                if (c.Length == 0) continue;

                if (string.Equals(c, heldCode, StringComparison.OrdinalIgnoreCase))
                {
                    // Update in place
                    rule.BeltCode = heldCode; // normalize trimmed
                    rule.Slots = applied;
                    found = true;
                    break;
                }
            }

            // Appended at the end, so BuildLookup's last-wins rule favours it over any earlier
            // entry with the same code.
            if (!found)
            {
                config.BeltSlots.Add(new ToolbeltServerConfig.BeltSlotRule
                {
                    BeltCode = heldCode,
                    Slots = applied
                });
            }

            // Re-sanitize to trim/clamp and keep last-wins behavior.
            config.Sanitize(slotCount);

            // Persist to disk.
            if (!ToolbeltServerConfig.TryStoreNow(sapi, config))
            {
                errorMessage = "Failed to write ModConfig/ToolbeltConfig.json.";
                return false;
            }

            // Refresh in-memory lookup from the updated config.
            var rebuilt = config.BuildLookup(slotCount);
            // Clears and refills the dictionary instead of replacing it, so the readonly field
            // keeps the same instance.
            beltSlotsLookup.Clear();
            foreach (var kvp in rebuilt)
            {
                beltSlotsLookup[kvp.Key] = kvp.Value;
            }

            // Publish updated config snapshot so all clients can react.
            configSnapshotBytes = config.ToSnapshotBytes(indented: true);

            // Republish per-player snapshot + toolbelt slot data (visible slots changes immediately).
            RepublishConfigAndToolbeltForAllTrackedPlayers();

            // The results are filled in only after the config has been stored and republished.
            beltCode = heldCode;
            appliedSlots = applied;
            return true;
        }

        /// <summary>
        /// Resends the config bytes and the toolbelt slots to every entry in syncStates, skipping
        /// null states and players without an entity.
        /// </summary>
        private void RepublishConfigAndToolbeltForAllTrackedPlayers()
        {
            foreach (var kvp in syncStates)
            {
                var st = kvp.Value;
                if (st == null) continue;

                IServerPlayer? p = st.Player;
                if (p?.Entity == null) continue;

                // Re-emit config snapshot
                p.Entity.WatchedAttributes.SetBytes(WatchedKeyConfigBytes, configSnapshotBytes);

                // Republish toolbelt fast sync based on current belt
                if (st.Inv != null)
                {
                    // Reads the current waist item again, so a change to visible slots takes
                    // effect at once.
                    PublishToolbeltToWatchedAttributes(p, st.Inv);
                }
            }
        }
    }
}
