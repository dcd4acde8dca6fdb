/*
 * Logs players' container use. Opening a container records an open action and snapshots its slots.
 * A half-second tick then compares each tracked container with its snapshot and logs the items
 * added and removed, slot by slot. Snapshots are keyed by player UID in one dictionary shared by
 * the use handler and the tick, so each player tracks at most one container, the last one used. A
 * snapshot is dropped when it has seen no change for over five minutes, when its player cannot be
 * found, or when its container is gone; only the last case also logs a close.
 */
using System;
using System.Collections.Generic;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;
using SepiaLog.Database;

namespace SepiaLog.Logging;

public class ContainerLogger : IDisposable
{
    private readonly ICoreServerAPI _api;
    private readonly LogDatabase _db;
    /// <summary>
    /// Stays zero unless container logging is enabled; Dispose unregisters it only under that same
    /// flag.
    /// </summary>
    private long _tickListenerId;

    // Track recently opened containers per player
    private readonly Dictionary<string, ContainerSnapshot> _playerSnapshots = new();

    public ContainerLogger(ICoreServerAPI api, LogDatabase db)
    {
        _api = api;
        _db = db;

        // With the flag off, no handler or tick is registered and this logger records nothing.
        if (!SepiaLogCore.Config.LogContainerInteractions) return;

        // Register for container open events
        api.Event.DidUseBlock += OnBlockUsed;

        // Also track via tick for inventory changes
        _tickListenerId = api.Event.RegisterGameTickListener(
            CheckInventoryChanges, 500);
    }

    private void OnBlockUsed(IServerPlayer byPlayer, BlockSelection blockSel)
    {
        if (byPlayer is null || blockSel is null) return;

        // Check if it's a container block entity
        if (_api.World.BlockAccessor.GetBlockEntity(blockSel.Position) is not BlockEntityContainer container)
            return;

        // The position is copied into the snapshot, so later ticks hold their own position object.
        var pos = blockSel.Position;
        var block = _api.World.BlockAccessor.GetBlock(pos);

        // Log the container open
        _db.LogAction(
            byPlayer.PlayerUID,
            byPlayer.PlayerName,
            ActionType.ContainerOpen,
            pos.X, pos.Y, pos.Z,
            block is not null ? block.Code?.ToString() : null);

        // Take snapshot of current inventory
        var snapshot = new ContainerSnapshot
        {
            Position = pos.Copy(),
            ContainerBlockCode = block is not null ? block.Code?.ToString() : null,
            LastUpdate = DateTime.UtcNow
        };

        // Capture inventory state
        for (int i = 0; i < container.Inventory.Count; i++)
        {
            var slot = container.Inventory[i];
            // Only filled slots are stored; a missing key means the slot was empty, which the tick
            // reads as no code and size zero.
            if (slot?.Itemstack is not null)
            {
                snapshot.Slots[i] = new ItemStackInfo
                {
                    ItemCode = slot.Itemstack.Collectible?.Code?.ToString(),
                    StackSize = slot.Itemstack.StackSize
                };
            }
        }

        // Replaces any earlier snapshot for this player, so opening a second container stops
        // tracking the first without logging a close.
        _playerSnapshots[byPlayer.PlayerUID] = snapshot;
    }

    private void CheckInventoryChanges(float dt)
    {
        // Check for changes in tracked containers
        var toRemove = new List<string>();

        // Keys to drop are collected in toRemove and removed after the loop, because the
        // dictionary cannot be modified while it is being enumerated.
        foreach (var kvp in _playerSnapshots)
        {
            var playerUid = kvp.Key;
            var snapshot = kvp.Value;

            // Remove stale snapshots (no change for > 5 minutes)
            if ((DateTime.UtcNow - snapshot.LastUpdate).TotalMinutes > 5)
            {
                toRemove.Add(playerUid);
                continue;
            }

            // If the player can no longer be found, the snapshot is dropped without a close entry.
            var player = _api.World.PlayerByUid(playerUid) as IServerPlayer;
            if (player is null)
            {
                toRemove.Add(playerUid);
                continue;
            }

            // Re-find the container
            if (_api.World.BlockAccessor.GetBlockEntity(snapshot.Position) is not BlockEntityContainer container)
            {
                // Container is gone (destroyed?), log close
                _db.LogAction(
                    playerUid,
                    player.PlayerName,
                    ActionType.ContainerClose,
                    snapshot.Position.X, snapshot.Position.Y, snapshot.Position.Z);
                toRemove.Add(playerUid);
                continue;
            }

            // Compare current inventory to snapshot
            bool hasChanges = false;
            for (int i = 0; i < container.Inventory.Count; i++)
            {
                var currentSlot = container.Inventory[i];
                // GetValueOrDefault gives null for slots not in the snapshot, which then compare
                // as no code and size zero.
                var snapshotSlot = snapshot.Slots.GetValueOrDefault(i);

                string? currentCode = currentSlot?.Itemstack?.Collectible?.Code?.ToString();
                int currentSize = currentSlot?.Itemstack?.StackSize ?? 0;

                string? snapshotCode = snapshotSlot?.ItemCode;
                int snapshotSize = snapshotSlot?.StackSize ?? 0;

                if (currentCode != snapshotCode || currentSize != snapshotSize)
                {
                    hasChanges = true;

                    // Log the difference
                    var pos = snapshot.Position;

                    // Same code with a different size logs only the difference: 10 stones becoming
                    // 14 logs an add of 4, and 14 becoming 10 logs a remove of 4.
                    if (currentCode == snapshotCode) // Same item type, quantity changed
                    {
                        if (currentSize > snapshotSize)
                        {
                            _db.LogAction(
                                playerUid,
                                player.PlayerName,
                                ActionType.ContainerItemAdd,
                                pos.X, pos.Y, pos.Z,
                                itemCode: currentCode,
                                quantity: currentSize - snapshotSize);
                        }
                        else
                        {
                            _db.LogAction(
                                playerUid,
                                player.PlayerName,
                                ActionType.ContainerItemRemove,
                                pos.X, pos.Y, pos.Z,
                                itemCode: snapshotCode,
                                quantity: snapshotSize - currentSize);
                        }
                    }
                    else // Different item (swap)
                    {
                        // Log the removed item
                        if (snapshotSize > 0 && !string.IsNullOrEmpty(snapshotCode))
                        {
                            // A different code is treated as a swap: the whole old stack is logged
                            // as removed and the whole new stack as added. An empty side is
                            // skipped, so filling an empty slot with 5 planks logs only an add of
                            // 5.
                            _db.LogAction(
                                playerUid,
                                player.PlayerName,
                                ActionType.ContainerItemRemove,
                                pos.X, pos.Y, pos.Z,
                                itemCode: snapshotCode,
                                quantity: snapshotSize);
                        }

                        // Log the added item
                        if (currentSize > 0 && !string.IsNullOrEmpty(currentCode))
                        {
                            _db.LogAction(
                                playerUid,
                                player.PlayerName,
                                ActionType.ContainerItemAdd,
                                pos.X, pos.Y, pos.Z,
                                itemCode: currentCode,
                                quantity: currentSize);
                        }
                    }

                    // Update snapshot
                    if (currentSize > 0)
                    {
                        // The snapshot is moved to the current state so the same change is not
                        // logged again on the next tick; an emptied slot loses its key.
                        snapshot.Slots[i] = new ItemStackInfo
                        {
                            ItemCode = currentCode,
                            StackSize = currentSize
                        };
                    }
                    else
                    {
                        snapshot.Slots.Remove(i);
                    }
                }
            }

            if (hasChanges)
            {
                // Only a change refreshes LastUpdate, so the five-minute limit counts from the
                // open or from the last change.
                snapshot.LastUpdate = DateTime.UtcNow;
            }
        }

        foreach (var key in toRemove)
        {
            _playerSnapshots.Remove(key);
        }
    }

    /// <summary>
    /// Reads the config flag again to decide whether to unregister; the snapshots are cleared
    /// either way.
    /// </summary>
    public void Dispose()
    {
        if (SepiaLogCore.Config.LogContainerInteractions)
        {
            _api.Event.DidUseBlock -= OnBlockUsed;
            _api.Event.UnregisterGameTickListener(_tickListenerId);
        }

        _playerSnapshots.Clear();
    }

    /// <summary>
    /// Per-player record of one container: its position, its block code, the time of the last seen
    /// change, and a map from slot index to item.
    /// </summary>
    private class ContainerSnapshot
    {
        public BlockPos Position = null!;
        public string? ContainerBlockCode;
        public DateTime LastUpdate;
        public Dictionary<int, ItemStackInfo> Slots = new();
    }

    private class ItemStackInfo
    {
        public string? ItemCode;
        public int StackSize;
    }
}
