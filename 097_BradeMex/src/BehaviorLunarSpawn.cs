/*
 * Removes an entity on its first living server tick unless the calendar's current moon phase is in
 * a set read from the entity type's attributes. Initialize fills the set, and OnGameTick checks it
 * once; an entity that passes is kept for good, even after the phase changes.
 */
using System;
using System.Collections.Generic;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;

namespace BradeMex;

public class BehaviorLunarSpawn : EntityBehavior
{
    public const string NAME = "lunarspawn";

    // Internal phase set: 0..7 only (0 = new moon, matches Vintage Story internal phase)
    private readonly HashSet<int> allowedInternalPhases = new();
    /// <summary>
    /// Set after the first passing check, or when no phases are configured, so that later ticks
    /// skip all work.
    /// </summary>
    private bool hasConfirmedAllowed;

    public BehaviorLunarSpawn(Entity entity) : base(entity)
    {
    }

    public override string PropertyName() => NAME;

    public override void Initialize(EntityProperties properties, JsonObject typeAttributes)
    {
        base.Initialize(properties, typeAttributes);

        // Read phases: 1-8 user format → convert to 0-7 internal
        int[] phases = Array.Empty<int>();
        // When both keys exist, lunarSpawnPhases is used; allowedPhases is read only as a
        // fallback.
        if (typeAttributes?["lunarSpawnPhases"].Exists == true)
        {
            phases = typeAttributes["lunarSpawnPhases"].AsArray<int>(Array.Empty<int>());
        }
        else if (typeAttributes?["allowedPhases"].Exists == true)
        {
            phases = typeAttributes["allowedPhases"].AsArray<int>(Array.Empty<int>());
        }

        foreach (int p in phases)
        {
            int internalPhase = p - 1; // 1-8 → 0-7
            // Out-of-range entries are clamped, not dropped: 0 becomes internal 0 and 9 becomes
            // internal 7.
            if (internalPhase < 0) internalPhase = 0;
            if (internalPhase > 7) internalPhase = 7;
            allowedInternalPhases.Add(internalPhase);
        }
    }

    public override void OnGameTick(float deltaTime)
    {
        if (hasConfirmedAllowed) return;
        if (entity.World.Side != EnumAppSide.Server) return;
        if (!entity.Alive) return;

        if (allowedInternalPhases.Count == 0)
        {
            // No phase restriction configured → do nothing (pass-through)
            hasConfirmedAllowed = true;
            return;
        }

        int currentPhase = (int)entity.World.Calendar.MoonPhase; // 0..7, 0 = new moon
        // A failing entity is killed and the flag stays false; on later ticks the Alive check
        // above returns early.
        if (!allowedInternalPhases.Contains(currentPhase))
        {
            // Despawn when current moon phase is not in allowed set
            entity.Die(EnumDespawnReason.Removed, null);
            return;
        }

        hasConfirmedAllowed = true;
    }
}
