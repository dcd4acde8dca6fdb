using HarmonyLib;
using Vintagestory.API.Common;
using Vintagestory.GameContent;

namespace LoggingMod;

/// <summary>
/// Lets a reverse-attachable back container be dropped onto a bare wearable
/// (backpack) slot: pins <c>ItemSlotWearable.CanHold</c> to its fallback body
/// (<c>IsDressType</c> && <c>CanContain</c>).
/// </summary>
[HarmonyPatchCategory("loggingmod.attachablestoragebypass")]
[HarmonyPatch(typeof(ItemSlotWearable), nameof(ItemSlotWearable.CanHold))]
public static class ItemSlotWearable_CanHold_Patch
{
    private static bool Prefix(ItemSlotWearable __instance, ItemSlot? itemstackFromSourceSlot, ref bool __result)
    {
        var stack = itemstackFromSourceSlot?.Itemstack;
        if (!AttachableStorageBypass.Applies(stack)) return true;

        // Both conditions must hold; Applies decides which stacks take this route, all others run
        // the original method.
        __result = __instance.IsDressType(stack, __instance.canHoldWearableCodes)
            && __instance.Inventory.CanContain(__instance, itemstackFromSourceSlot);
        // Returning false skips the original CanHold and its own checks for these stacks.
        return false;
    }
}
