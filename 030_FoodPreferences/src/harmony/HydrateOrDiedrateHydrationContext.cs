/*
 * Keeps a per-thread stack of entity and source-stack pairs. This stack marks which item an entity
 * is drinking or eating while hydration is being computed. Push and Pop bracket that work, and
 * readers check HasContext before reading Current.
 */
using Vintagestory.API.Common;

namespace FoodPreferences.harmony;

internal static class HydrateOrDiedrateHydrationContext
{
    /// <summary>
    /// ThreadStatic gives each thread its own stack, and because a field initializer would run only
    /// once, the stack is created lazily in Push.
    /// </summary>
    [global::System.ThreadStaticAttribute]
    private static global::System.Collections.Generic.Stack<HydrationContext> hydrationContexts;

    /// <summary>
    /// A null stack makes the comparison false, so HasContext is false before the first Push on a
    /// thread.
    /// </summary>
    public static bool HasContext => hydrationContexts?.Count > 0;

    /// <summary>
    /// Peek throws on an empty stack, so callers must check HasContext first.
    /// </summary>
    public static HydrationContext Current => hydrationContexts.Peek();

    public static void Push(EntityAgent entity, ItemStack sourceStack)
    {
        if (hydrationContexts == null)
        {
            hydrationContexts = new global::System.Collections.Generic.Stack<HydrationContext>();
        }

        hydrationContexts.Push(new HydrationContext(entity, sourceStack));
    }

    public static void Pop(EntityAgent entity)
    {
        if (hydrationContexts == null || hydrationContexts.Count <= 0)
        {
            return;
        }

        // A null entity pops the top entry unconditionally. A mismatched entity id leaves the
        // stack untouched.
        if (entity == null || hydrationContexts.Peek().Entity?.EntityId == entity.EntityId)
        {
            hydrationContexts.Pop();
        }
    }

    public readonly record struct HydrationContext(EntityAgent Entity, ItemStack SourceStack);
}
