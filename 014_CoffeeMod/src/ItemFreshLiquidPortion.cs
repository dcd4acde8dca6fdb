/*
 * Stops liquid portions from appearing already aged by rebasing their transition clock. Before
 * each transition-state update, the stack's stored transitionstate tree is repaired. A tree
 * missing freshHours, transitionHours or transitionedHours is discarded. A clock that is missing,
 * or still sits near hour zero after the first game day, is reset to now with all transitioned
 * hours zeroed. MarkFresh does the same reset on demand, after forcing the collectible to build
 * its transition state through a DummySlot.
 */
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;

namespace CoffeeMod;

public class ItemFreshLiquidPortion : Item
{
    public override TransitionState[] UpdateAndGetTransitionStates(IWorldAccessor world, ItemSlot inslot)
    {
        RepairPreAgedState(world, inslot?.Itemstack);
        return base.UpdateAndGetTransitionStates(world, inslot);
    }

    public static void MarkFresh(IWorldAccessor world, ItemStack stack)
    {
        if (world == null || stack?.Collectible == null) return;

        // Forces the transitionstate tree to exist so the reset below has something to act on.
        stack.Collectible.UpdateAndGetTransitionStates(world, new DummySlot(stack));
        ITreeAttribute tree = stack.Attributes?["transitionstate"] as ITreeAttribute;
        if (tree == null) return;

        ResetClock(world, tree);
        ResetTransitionedHours(tree);
    }

    private static void RepairPreAgedState(IWorldAccessor world, ItemStack stack)
    {
        if (world == null || stack?.Attributes == null) return;
        ITreeAttribute tree = stack.Attributes["transitionstate"] as ITreeAttribute;
        if (tree == null) return;

        bool hasVanillaFields =
            tree.HasAttribute("freshHours")
            && tree.HasAttribute("transitionHours")
            && tree.HasAttribute("transitionedHours");
        if (!hasVanillaFields)
        {
            // An incomplete tree is dropped entirely rather than patched, before the base update
            // runs.
            stack.Attributes.RemoveAttribute("transitionstate");
            return;
        }

        // Both timestamps at or below 0.01 hours once the world is past 24 hours mean the clock
        // was never set, so created 0 with the world at 100 hours is reset to 100. A missing
        // lastUpdatedTotalHours triggers the same reset.
        bool placeholderClock =
            (tree.HasAttribute("createdTotalHours")
             && tree.HasAttribute("lastUpdatedTotalHours")
             && tree.GetDouble("createdTotalHours") <= 0.01
             && tree.GetDouble("lastUpdatedTotalHours") <= 0.01
             && world.Calendar.TotalHours > 24)
            || !tree.HasAttribute("lastUpdatedTotalHours");

        if (placeholderClock)
        {
            ResetClock(world, tree);
            ResetTransitionedHours(tree);
        }
    }

    private static void ResetClock(IWorldAccessor world, ITreeAttribute tree)
    {
        double now = world.Calendar.TotalHours;
        tree.SetDouble("createdTotalHours", now);
        tree.SetDouble("lastUpdatedTotalHours", now);
    }

    private static void ResetTransitionedHours(ITreeAttribute tree)
    {
        FloatArrayAttribute transitionedHours = tree["transitionedHours"] as FloatArrayAttribute;
        if (transitionedHours == null) return;

        // Zeroes the array in place, so the change reaches the stack's attribute tree without
        // assigning it back.
        for (int i = 0; i < transitionedHours.value.Length; i++)
        {
            transitionedHours.value[i] = 0f;
        }
    }
}
