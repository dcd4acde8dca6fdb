using HarmonyLib;
using Vintagestory.API.Common;
using Vintagestory.GameContent;

namespace LoggingMod;

/// <summary>
/// Lets a reverse-attachable back container be lifted off a bare wearable
/// (backpack) slot: pins <c>ItemSlotWearable.CanTakeFrom</c> to its fallback
/// chain (<c>ItemSlot.CanTakeFrom</c>'s merge/space checks, then
/// <c>IsDressType</c>).
/// </summary>
[HarmonyPatchCategory("loggingmod.attachablestoragebypass")]
[HarmonyPatch(typeof(ItemSlotWearable), nameof(ItemSlotWearable.CanTakeFrom))]
public static class ItemSlotWearable_CanTakeFrom_Patch
{
    private static bool Prefix(ItemSlotWearable __instance, ItemSlot sourceSlot, EnumMergePriority priority, ref bool __result)
    {
        var stack = sourceSlot?.Itemstack;
        // Stacks outside the bypass run the original CanTakeFrom untouched.
        if (!AttachableStorageBypass.Applies(stack)) return true;

        // Answer the full fallback chain: IsDressType first, then
        // mergeability and remaining space.
        if (!__instance.IsDressType(stack, __instance.canHoldWearableCodes))
        {
            __result = false;
            return false;
        }

        // An empty target slot skips the merge check; an occupied one must accept at least one
        // item from the source stack, and the slot must have space left.
        __result = stack.Collectible != null
            && (__instance.Itemstack == null || __instance.Itemstack.Collectible.GetMergableQuantity(__instance.Itemstack, stack, priority) > 0)
            && __instance.GetRemainingSlotSpace(stack) > 0;
        return false;
    }
}
