using Coinage.Extensions;
using HarmonyLib;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;

namespace Coinage.Patches;

/// <summary>
/// Brings coinage items up to date when an inventory is opened on the server: a coin type id kept as an int (as older stacks
/// hold it) is rewritten as the long that the coin, trussell and coin stand read.
/// </summary>
[HarmonyPatch(typeof(InventoryBase))]
class InventoryBase_OpenPatch
{
    [HarmonyPatch(nameof(InventoryBase.Open))]
    [HarmonyPostfix]
    public static void OpenPatch(InventoryBase __instance)
    {
        if (__instance.Api == null || !__instance.Api.IsServerSide()) return;

        foreach (var slot in __instance)
        {
            if (slot.Empty) continue;
            MigrateItemInSlot(slot, __instance);
        }
    }

    public static void MigrateItemInSlot(ItemSlot slot, InventoryBase inventory)
    {
        var attributes = slot.Itemstack?.Attributes;
        if (slot.Itemstack?.Collectible?.Code?.Domain != Constants.ModDomain || attributes?["coinType"] is not IntAttribute oldId) return;

        attributes.SetLong("coinType", oldId.value);
        slot.MarkDirty();
    }
}
