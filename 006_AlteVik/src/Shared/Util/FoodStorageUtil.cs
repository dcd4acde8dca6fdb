/*
 * Builds tooltip text about how fresh perishable stacks are, and works out the perish-speed
 * multipliers storage should apply. For a single slot, TryAppendTooltip and TryAppendFreshnessInfo
 * first check HasPerishTransition. The private AppendFreshnessInfo then writes one localized line:
 * a spoil percentage once spoiling has begun, otherwise the fresh time left as hours, days or
 * years. AppendAggregateFreshnessInfo makes the same choice for a range of slots, using averages
 * weighted by stack size. The tooltip's rate line and GetTransitionSpeedMultiplier both get their
 * target rate for a position from VanillaContainerPerishRateUtil through GetTargetPerishRate.
 */
using System.Text;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;

namespace AlteVik.Shared.Util;

public static class FoodStorageUtil
{
    public static bool TryAppendTooltip(ICoreAPI api, BlockPos pos, ItemSlot slot, StringBuilder sb)
    {
        // Returns false and leaves sb untouched when there is no API, the slot is empty, or the
        // stack has no perish transition.
        if (api == null || slot.Itemstack == null || !HasPerishTransition(api, slot.Itemstack))
        {
            return false;
        }

        AppendFreshnessInfo(api, slot, sb);
        // The rate line is appended even when AppendFreshnessInfo wrote nothing, for example when
        // the stack's rate multiplier is zero or below.
        AppendPerishRateInfo(sb, GetTargetPerishRate(api, pos));
        return true;
    }

    public static bool TryAppendFreshnessInfo(ICoreAPI api, ItemSlot slot, StringBuilder sb)
    {
        if (api == null || slot.Itemstack == null || !HasPerishTransition(api, slot.Itemstack))
        {
            return false;
        }

        AppendFreshnessInfo(api, slot, sb);
        return true;
    }

    public static void AppendAggregateFreshnessInfo(
        ICoreAPI api,
        InventoryBase inventory,
        int start,
        int count,
        StringBuilder sb)
    {
        if (count <= 0)
        {
            return;
        }

        var hasPerishItems = false;
        var hasTransitionLevel = false;
        var totalFreshHoursLeft = 0f;
        var totalTransitionLevel = 0f;
        var totalCount = 0;
        // Clamping start moves the whole window, not just its front: start -2 with count 5 scans
        // slots 0 to 4, not 0 to 2.
        var firstIndex = Math.Max(0, start);
        var endIndex = Math.Min(inventory.Count, firstIndex + count);

        for (var i = firstIndex; i < endIndex; i++)
        {
            var slot = inventory[i];
            if (slot.Empty || slot.Itemstack?.Collectible == null)
            {
                continue;
            }

            var state = slot.Itemstack.Collectible.UpdateAndGetTransitionState(
                api.World,
                slot,
                EnumTransitionType.Perish);

            if (state == null)
            {
                continue;
            }

            hasPerishItems = true;

            // Every perishable slot weighs at least 1 in the averages, even with a stack size of
            // zero or below.
            var stackSize = Math.Max(1, slot.StackSize);
            totalCount += stackSize;

            // A spoiling stack adds only to the spoil total. Once any stack spoils, the output
            // becomes a spoil percentage averaged over all counted items, fresh ones included. For
            // example, 10 items at level 0.5 plus 10 fresh items give 5/20, which is 25%.
            if (state.TransitionLevel > 0f)
            {
                hasTransitionLevel = true;
                totalTransitionLevel += state.TransitionLevel * stackSize;
                continue;
            }

            var transitionRate = slot.Itemstack.Collectible.GetTransitionRateMul(
                api.World,
                slot,
                EnumTransitionType.Perish);

            // The negated test also rejects NaN. A stack with a zero or negative rate still counts
            // in totalCount but adds no hours, so it lowers the average.
            if (!(transitionRate <= 0f))
            {
                // Dividing by the rate multiplier gives fresh hours at the current speed. For
                // example, 48 hours at 0.5x becomes 96 hours, weighted by stack size.
                totalFreshHoursLeft += (state.FreshHoursLeft / transitionRate) * stackSize;
            }
        }

        if (!hasPerishItems || totalCount <= 0)
        {
            return;
        }

        if (hasTransitionLevel)
        {
            var spoilPercent = (int)Math.Round((totalTransitionLevel / totalCount) * 100f);
            sb.AppendLine(Lang.Get("itemstack-perishable-spoiling", spoilPercent));
            return;
        }

        var freshHoursLeft = totalFreshHoursLeft / totalCount;
        var hoursPerDay = api.World.Calendar.HoursPerDay;
        var daysPerYear = api.World.Calendar.DaysPerYear;

        // Worked example with 24 hours per day and 12 days per year: 300 hours is 12.5 days, which
        // is at least 12, so years is about 1.04 and the one-year message is shown.
        if (freshHoursLeft / hoursPerDay >= daysPerYear)
        {
            var years = freshHoursLeft / hoursPerDay / daysPerYear;

            // Values up to 1.05 years still read as one year rather than a decimal count.
            if (years <= 1.05f)
            {
                sb.AppendLine(Lang.Get("itemstack-perishable-fresh-one-year"));
                return;
            }

            sb.AppendLine(Lang.Get("itemstack-perishable-fresh-years", Math.Round(years, 1)));
            return;
        }

        // Strictly more than one day is needed for the days format, so exactly 24 hours is shown
        // as hours.
        if (freshHoursLeft > hoursPerDay)
        {
            sb.AppendLine(Lang.Get("itemstack-perishable-fresh-days", Math.Round(freshHoursLeft / hoursPerDay, 1)));
            return;
        }

        sb.AppendLine(Lang.Get("itemstack-perishable-fresh-hours", Math.Round(freshHoursLeft, 1)));
    }

    /// <summary>
    /// The rate is rounded to two decimals, and an English format string is used as the Lang key.
    /// </summary>
    public static void AppendPerishRateInfo(StringBuilder sb, float targetPerishRate)
    {
        sb.AppendLine(Lang.Get("Stored food perish speed: {0}x", Math.Round(targetPerishRate, 2)));
    }

    public static float GetTransitionSpeedMultiplier(
        ICoreAPI api,
        BlockPos? pos,
        EnumTransitionType transType,
        ItemStack stack,
        float baseMul)
    {
        // Returns 1, leaving the speed unchanged, for every transition other than perishing and
        // for stacks that cannot perish.
        if (api == null || transType != EnumTransitionType.Perish || !HasPerishTransition(api, stack))
        {
            return 1f;
        }

        var targetPerishRate = GetTargetPerishRate(api, pos);
        // A base multiplier of zero, below zero or NaN cannot be divided by, so the target rate is
        // returned directly.
        if (!(baseMul > 0f))
        {
            return targetPerishRate;
        }

        // The result times baseMul equals the target. For example, a target of 0.5 with baseMul
        // 0.25 returns 2.
        return targetPerishRate / baseMul;
    }

    public static float GetTargetPerishRate(ICoreAPI api, BlockPos? pos)
    {
        return VanillaContainerPerishRateUtil.GetPerishRate(api, pos);
    }

    /// <summary>
    /// True when any transitionable property of the stack is of type Perish. Null entries are
    /// skipped.
    /// </summary>
    public static bool HasPerishTransition(ICoreAPI api, ItemStack? stack)
    {
        if (api?.World == null || stack?.Collectible == null)
        {
            return false;
        }

        var transitionable = stack.Collectible.GetTransitionableProperties(api.World, stack, null);
        if (transitionable == null)
        {
            return false;
        }

        foreach (var transitionableProperty in transitionable)
        {
            if (transitionableProperty?.Type == EnumTransitionType.Perish)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Matches by reference, not by stack contents, so only the exact ItemStack instance is found.
    /// Slots rejected by slotFilter are skipped, and the first match wins. slotIndex stays -1 on
    /// failure.
    /// </summary>
    public static bool TryFindSlotIndex(InventoryBase inventory, ItemStack stack, Predicate<int> slotFilter, out int slotIndex)
    {
        slotIndex = -1;

        if (inventory == null || stack == null)
        {
            return false;
        }

        for (var i = 0; i < inventory.Count; i++)
        {
            if (!slotFilter(i) || !ReferenceEquals(inventory[i].Itemstack, stack))
            {
                continue;
            }

            slotIndex = i;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Uses the same format choice as the aggregate method. Unlike it, a stack with a rate of zero
    /// or below writes nothing here.
    /// </summary>
    private static void AppendFreshnessInfo(ICoreAPI api, ItemSlot slot, StringBuilder sb)
    {
        if (slot.Itemstack?.Collectible == null)
        {
            return;
        }

        var state = slot.Itemstack.Collectible.UpdateAndGetTransitionState(
            api.World,
            slot,
            EnumTransitionType.Perish);

        if (state == null)
        {
            return;
        }

        if (state.TransitionLevel > 0f)
        {
            var spoilPercent = (int)Math.Round(state.TransitionLevel * 100f);
            sb.AppendLine(Lang.Get("itemstack-perishable-spoiling", spoilPercent));
            return;
        }

        var transitionRate = slot.Itemstack.Collectible.GetTransitionRateMul(
            api.World,
            slot,
            EnumTransitionType.Perish);

        if (transitionRate <= 0f)
        {
            return;
        }

        var freshHoursLeft = state.FreshHoursLeft / transitionRate;
        var hoursPerDay = api.World.Calendar.HoursPerDay;
        var daysPerYear = api.World.Calendar.DaysPerYear;

        if (freshHoursLeft / hoursPerDay >= daysPerYear)
        {
            var years = freshHoursLeft / hoursPerDay / daysPerYear;

            if (years <= 1.05f)
            {
                sb.AppendLine(Lang.Get("itemstack-perishable-fresh-one-year"));
                return;
            }

            sb.AppendLine(Lang.Get("itemstack-perishable-fresh-years", Math.Round(years, 1)));
            return;
        }

        if (freshHoursLeft > hoursPerDay)
        {
            sb.AppendLine(Lang.Get("itemstack-perishable-fresh-days", Math.Round(freshHoursLeft / hoursPerDay, 1)));
            return;
        }

        sb.AppendLine(Lang.Get("itemstack-perishable-fresh-hours", Math.Round(freshHoursLeft, 1)));
    }
}
