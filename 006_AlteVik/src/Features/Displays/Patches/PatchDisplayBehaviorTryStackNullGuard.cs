/*
 * Replaces the display block entity's TryStack so that an item can go on top of an existing item
 * of the same display category. The colliding slot is resolved to an inventory slot, and both
 * items' categories must match ordinally. The column above is then walked up to the first empty
 * location. Placement is refused when that height reaches the surface height; otherwise the
 * private placeItem is invoked by reflection with the player's active hotbar slot. Exceptions from
 * the attribute lookup and from placement are logged as warnings and reported as failure, and the
 * original method never runs.
 */
using System.Reflection;
using HarmonyLib;
using Vintagestory.API.Common;
using Vintagestory.GameContent;

namespace AlteVik.Features.Displays.Patches;

[HarmonyPatch(typeof(BEBehaviorDisplay), "TryStack")]
public static class PatchDisplayBehaviorTryStackNullGuard
{
    private static readonly AccessTools.FieldRef<BEBehaviorDisplay, InventoryInfinite> InventoryRef = AccessTools.FieldRefAccess<BEBehaviorDisplay, InventoryInfinite>("inventory");
    private static readonly MethodInfo PlaceItemMethod = AccessTools.Method(typeof(BEBehaviorDisplay), "placeItem");

    public static bool Prefix(BEBehaviorDisplay __instance, IPlayer byPlayer, BlockSelection blockSel, string collidingSlotId, DisplayableAttributes heldDAttr, ref bool __result)
    {
        // Set first so every early return reports that nothing was stacked.
        __result = false;

        if (heldDAttr?.Size == null || string.IsNullOrWhiteSpace(collidingSlotId))
        {
            return false;
        }

        SlotLocation slot = BlockBehaviorDisplay.decodeSlotid(collidingSlotId);
        if (slot == null)
        {
            return false;
        }

        BlockBehaviorDisplay behavior = __instance.Block?.GetBehavior<BlockBehaviorDisplay>();
        PlacementSurface[] placementSurfaces = behavior?.PlacementSurfaces;
        if (placementSurfaces == null || slot.PlacementSurfaceIndex < 0 || slot.PlacementSurfaceIndex >= placementSurfaces.Length)
        {
            return false;
        }

        string displayCategory = placementSurfaces[slot.PlacementSurfaceIndex].DisplayCategory ?? "shelf";
        InventoryInfinite inventory = InventoryRef(__instance);
        if (inventory == null)
        {
            return false;
        }

        // Looks the slot up by the given id, then by the decoded location's re-encoded form.
        ItemSlot existingSlot = inventory[collidingSlotId] ?? inventory[slot.EncodedLocation];
        if (existingSlot?.Itemstack == null)
        {
            return false;
        }

        DisplayableAttributes existingAttributes;
        try
        {
            existingAttributes = BlockBehaviorDisplay.GetDisplayableAttributes(existingSlot, displayCategory);
        }
        catch (System.Exception ex)
        {
            // With a null Api or World the null-conditional chain skips logging entirely.
            __instance.Api?.World?.Logger.Warning("[AlteVik] Suppressed display stack attribute exception: " + ex.GetType().Name + ": " + ex.Message);
            return false;
        }

        // Stacking needs both categories present and equal, compared case-sensitively.
        if (existingAttributes == null || existingAttributes.Category == null || heldDAttr.Category == null || !string.Equals(heldDAttr.Category, existingAttributes.Category, System.StringComparison.Ordinal))
        {
            return false;
        }

        SlotLocation first = slot;
        const int MaxStackProbe = 128;
        // Walks upward from the colliding slot to the first empty location; after 128 occupied
        // steps the last probed location is used anyway.
        for (int i = 0; i < MaxStackProbe; i++)
        {
            if (inventory[first.EncodedLocation]?.Empty ?? true)
            {
                break;
            }

            first = first.UpCopy();
        }

        // The found location's Y times the held item's height is compared with the surface height;
        // Y 2 and height 3 give 6, allowed on a surface of height 8 but not 6.
        float stackHeight = first.Y * heldDAttr.Size.Height;
        float surfaceHeight = placementSurfaces[slot.PlacementSurfaceIndex].Size.Height;
        if (stackHeight >= surfaceHeight)
        {
            return false;
        }

        ItemSlot activeHotbarSlot = byPlayer?.InventoryManager?.ActiveHotbarSlot;
        if (activeHotbarSlot == null || activeHotbarSlot.Empty || PlaceItemMethod == null)
        {
            return false;
        }

        try
        {
            // A non-bool return counts as false; exceptions thrown inside placeItem arrive wrapped
            // in TargetInvocationException, so that type name is what gets logged.
            __result = (PlaceItemMethod.Invoke(__instance, new object[] { byPlayer, activeHotbarSlot, first.EncodedLocation }) as bool?) ?? false;
        }
        catch (System.Exception ex)
        {
            __instance.Api?.World?.Logger.Warning("[AlteVik] Suppressed display stack placement exception: " + ex.GetType().Name + ": " + ex.Message);
            __result = false;
        }

        return false;
    }
}
