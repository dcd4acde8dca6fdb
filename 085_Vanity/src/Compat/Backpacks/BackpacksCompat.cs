/*
 * Registers a resolver that maps any item whose code domain is "backpacks" to the Back slot.
 */
using HarmonyLib;
using Vanity.Data;
using Vintagestory.API.Common;

namespace Vanity.Compat.Backpacks;

internal sealed class BackpacksCompat : IModCompat
{
    public static string ModId => "backpacks";

    public void Apply(Harmony harmony)
    {
        VanitySystem.Client.AddEquipmentSlotResolver(ResolveEquipmentSlot);
    }

    private EquipmentSlot? ResolveEquipmentSlot(ItemSlot slot)
    {
        var domain = slot.Itemstack?.Collectible.Code.Domain;
        // Items from other domains, and empty slots, return null.
        if (domain != ModId)
        {
            return null;
        }

        return EquipmentSlot.Back;
    }
}
