using System;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;

namespace ProgressionFramework.Quests;

/// <summary>
/// Bundle of host-supplied helpers and the per-player progression
/// tree that <see cref="QuestProgress"/> needs to evaluate a quest.
/// The trader passes its own inventory walkers; other hosts supply
/// their own.
/// </summary>
public sealed class QuestProgressContext
{
    public required ICoreServerAPI  Api     { get; init; }
    /// <summary>
    /// The player's progression tree that quest state is read from and written to.
    /// </summary>
    public required ITreeAttribute  ObjTree { get; init; }

    /// <summary>
    /// Counts or debits the player's items for a string key; the int is the amount requested.
    /// </summary>
    public required Func<IServerPlayer, string, int>  CountInInventory { get; init; }
    public required Action<IServerPlayer, string, int> TakeFromInventory { get; init; }

    /// <summary>
    /// Host-supplied walker that counts the player's inventory
    /// against an item requirement.
    /// </summary>
    public required Func<IServerPlayer, QuestItemRequirement, int> CountReq { get; init; }

    /// <summary>
    /// Host-supplied walker that debits items matching a requirement
    /// from the player's inventory.
    /// </summary>
    public required Action<IServerPlayer, QuestItemRequirement, int> TakeReq { get; init; }

    /// <summary>
    /// The NPC instance the player is interacting with.  Used by
    /// reward handlers that dispatch into the NPC's trigger pipeline
    /// (shop additions, training XP).  May be null.
    /// </summary>
    public Entity? Npc { get; init; }
}
