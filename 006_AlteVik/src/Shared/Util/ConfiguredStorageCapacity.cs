/*
 * Turns an item's max stack size and a stack count into a total item capacity; the drawer-slot
 * count comes from the server config.
 */
using System;
using AlteVik.Core;
using Vintagestory.API.Common;

namespace AlteVik.Shared.Util;

internal static class ConfiguredStorageCapacity
{
    public static int StackUnit(ItemStack stack)
    {
        // A missing stack or collectible counts as 64, and a zero or negative size clamps to 1, so
        // capacity is never below 1.
        return Math.Max(1, stack?.Collectible?.MaxStackSize ?? 64);
    }

    public static int ForStacks(ItemStack stack, int stackCount)
    {
        return ForStacks(StackUnit(stack), stackCount);
    }

    public static int ForStacks(int stackUnit, int stackCount)
    {
        return Math.Max(1, stackUnit) * Math.Max(1, stackCount);
    }

    public static int DrawerSlot(ItemStack stack)
    {
        return ForStacks(stack, CoreModSystem.ServerConfig.DrawerSlotStoredStacks);
    }
}
