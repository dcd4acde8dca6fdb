/*
 * Tracks, per thread, which item stack an entity is currently consuming, plus which entities have
 * modifier or acquired-taste handling switched off. Enter records a cloned stack and TryGet reads
 * it back. The entry stays until Clear removes it, because Scope.Dispose does nothing. The two
 * suppression stacks are pushed by their Enter methods and popped when the returned scope is
 * disposed. The Is...Suppressed checks match an entity anywhere in the stack, so nested or
 * repeated scopes keep an entity suppressed until every one of them has exited.
 */
using System;
using System.Collections.Generic;
using Vintagestory.API.Common;

namespace FoodPreferences.harmony;

public static class ConsumptionSatietyContext
{
    /// <summary>
    /// ThreadStatic fields start out null on every thread, so each stack is created lazily with ??=
    /// on first use, and threads never see each other's entries.
    /// </summary>
    [ThreadStatic]
    private static Stack<ContextEntry>? stack;
    [ThreadStatic]
    private static Stack<long>? suppressedModifierEntities;
    [ThreadStatic]
    private static Stack<long>? suppressedAcquiredTasteEntities;

    /// <summary>
    /// One frame of consumption context, pairing the entity id with the stack that was cloned when
    /// the frame was entered.
    /// </summary>
    private readonly record struct ContextEntry(long EntityId, ItemStack Stack);

    /// <summary>
    /// Active is false only when Enter was given a null stack, and no entry was pushed in that
    /// case.
    /// </summary>
    public readonly record struct Scope(bool Active)
    {
        public void Dispose()
        {
            // The consuming base method owns the active consumed-stack context; mods that forward to it
            // must not make Harmony's final postfix clear it early.
        }
    }

    public readonly record struct ModifierScope(long EntityId, bool Active) : System.IDisposable
    {
        public void Dispose()
        {
            if (Active)
            {
                ConsumptionSatietyContext.ExitModifierSuppression(EntityId);
            }
        }
    }

    public readonly record struct AcquiredTasteScope(long EntityId, bool Active) : System.IDisposable
    {
        public void Dispose()
        {
            if (Active)
            {
                ConsumptionSatietyContext.ExitAcquiredTasteSuppression(EntityId);
            }
        }
    }

    /// <summary>
    /// Nothing checks entity for null, and each call pushes a new frame even if the same entity
    /// already has one.
    /// </summary>
    public static Scope Enter(EntityAgent entity, ItemStack itemStack)
    {
        if (itemStack == null)
        {
            return default;
        }

        stack ??= new Stack<ContextEntry>();
        // Cloning means later changes to the caller's stack, such as its size dropping after
        // eating, leave the recorded stack untouched.
        stack.Push(new ContextEntry(entity.EntityId, itemStack.Clone()));
        return new Scope(true);
    }

    /// <summary>
    /// Only the top frame is checked. If another entity's frame sits above this entity's, the
    /// result is false even though a deeper match exists.
    /// </summary>
    public static bool TryGet(EntityAgent entity, out ItemStack? itemStack)
    {
        if (stack?.Count > 0)
        {
            ContextEntry parent = stack.Peek();
            if (parent.EntityId == entity.EntityId)
            {
                itemStack = parent.Stack;
                return true;
            }
        }

        itemStack = null;
        return false;
    }

    /// <summary>
    /// Each call pushes the id again, so nested scopes for the same entity stack up and each
    /// dispose removes its own entry.
    /// </summary>
    public static ModifierScope EnterModifierSuppression(EntityAgent entity)
    {
        suppressedModifierEntities ??= new Stack<long>();
        suppressedModifierEntities.Push(entity.EntityId);
        return new ModifierScope(entity.EntityId, true);
    }

    /// <summary>
    /// Contains looks through the whole stack, not just the top.
    /// </summary>
    public static bool IsModifierSuppressed(EntityAgent entity)
    {
        return suppressedModifierEntities?.Contains(entity.EntityId) == true;
    }

    public static AcquiredTasteScope EnterAcquiredTasteSuppression(EntityAgent entity)
    {
        suppressedAcquiredTasteEntities ??= new Stack<long>();
        suppressedAcquiredTasteEntities.Push(entity.EntityId);
        return new AcquiredTasteScope(entity.EntityId, true);
    }

    public static bool IsAcquiredTasteSuppressed(EntityAgent entity)
    {
        return suppressedAcquiredTasteEntities?.Contains(entity.EntityId) == true;
    }

    /// <summary>
    /// When the entity's frame is on top, only that one frame is popped. Otherwise every frame for
    /// the entity is removed, at any depth.
    /// </summary>
    public static void Clear(EntityAgent entity)
    {
        if (stack is null || stack.Count == 0)
        {
            return;
        }

        if (stack.Peek().EntityId == entity.EntityId)
        {
            stack.Pop();
            return;
        }

        // Popping yields entries top-first, so the retained list is reversed before the rebuild.
        // For example, with A, B, C from bottom to top and B cleared, the pops give [C, A], the
        // reverse gives [A, C], and the new stack keeps C on top.
        List<ContextEntry> retained = new(stack.Count);
        while (stack.Count > 0)
        {
            ContextEntry item = stack.Pop();
            if (item.EntityId != entity.EntityId)
            {
                retained.Add(item);
            }
        }

        retained.Reverse();
        stack = new Stack<ContextEntry>(retained);
    }

    /// <summary>
    /// Works the same way as Clear: it pops a matching top, or else strips every occurrence of the
    /// id and keeps the rest in order.
    /// </summary>
    private static void ExitModifierSuppression(long entityId)
    {
        if (suppressedModifierEntities is null || suppressedModifierEntities.Count == 0)
        {
            return;
        }

        if (suppressedModifierEntities.Peek() == entityId)
        {
            suppressedModifierEntities.Pop();
            return;
        }

        List<long> retained = new(suppressedModifierEntities.Count);
        while (suppressedModifierEntities.Count > 0)
        {
            long suppressedEntityId = suppressedModifierEntities.Pop();
            if (suppressedEntityId != entityId)
            {
                retained.Add(suppressedEntityId);
            }
        }

        retained.Reverse();
        suppressedModifierEntities = new Stack<long>(retained);
    }

    private static void ExitAcquiredTasteSuppression(long entityId)
    {
        if (suppressedAcquiredTasteEntities is null || suppressedAcquiredTasteEntities.Count == 0)
        {
            return;
        }

        if (suppressedAcquiredTasteEntities.Peek() == entityId)
        {
            suppressedAcquiredTasteEntities.Pop();
            return;
        }

        List<long> retained = new(suppressedAcquiredTasteEntities.Count);
        while (suppressedAcquiredTasteEntities.Count > 0)
        {
            long suppressedEntityId = suppressedAcquiredTasteEntities.Pop();
            if (suppressedEntityId != entityId)
            {
                retained.Add(suppressedEntityId);
            }
        }

        retained.Reverse();
        suppressedAcquiredTasteEntities = new Stack<long>(retained);
    }
}
