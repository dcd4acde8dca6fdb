/*
 * Replaces the display behavior's placing-items preview check with a chain of guards. The prefix
 * always returns false, so the original check never runs. __result is true in every case that
 * stops early. It becomes false only when a non-wrench item is held and a slot id of the display
 * form is selected on a known surface, unless a barrel-type item would overlap an occupied slot.
 * LooksLikeDisplaySlotId screens selection ids before they are decoded.
 */
using System;
using HarmonyLib;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.GameContent;

namespace AlteVik.Features.Displays.Patches;

[HarmonyPatch(typeof(BlockBehaviorDisplay), "placingItemsPreview")]
public static class PatchDisplayBehaviorPlacingItemsPreviewGuard
{
    public static bool Prefix(BlockBehaviorDisplay __instance, BEBehaviorDisplay be, ref bool __result)
    {
        // Without a block entity there is nothing to test against.
        if (be == null)
        {
            __result = true;
            return false;
        }

        // Held slot and selection come from the client player; on a server side capi is null and
        // the guards below end with true.
        ICoreClientAPI capi = be.Api as ICoreClientAPI;
        ItemSlot activeHotbarSlot = capi?.World?.Player?.InventoryManager?.ActiveHotbarSlot;
        BlockSelection blockSelection = capi?.World?.Player?.CurrentBlockSelection;
        string selectionBoxId = blockSelection?.SelectionBoxId;

        if (activeHotbarSlot == null || activeHotbarSlot.Empty || string.IsNullOrWhiteSpace(selectionBoxId))
        {
            __result = true;
            return false;
        }

        if (blockSelection == null)
        {
            __result = true;
            return false;
        }

        CollectibleObject collectible = activeHotbarSlot.Itemstack?.Collectible;
        // Holding a wrench, or an item with no collectible, takes the early true path.
        if (collectible == null || collectible.GetTool(activeHotbarSlot) == EnumTool.Wrench)
        {
            __result = true;
            return false;
        }

        if (!LooksLikeDisplaySlotId(selectionBoxId))
        {
            __result = true;
            return false;
        }

        SlotLocation slotLocation = BlockBehaviorDisplay.decodeSlotid(selectionBoxId);
        if (slotLocation == null)
        {
            __result = true;
            return false;
        }

        // The decoded surface index must point into this block's surfaces before its category is
        // read.
        PlacementSurface[] placementSurfaces = __instance.PlacementSurfaces;
        if (placementSurfaces == null || slotLocation.PlacementSurfaceIndex < 0 || slotLocation.PlacementSurfaceIndex >= placementSurfaces.Length)
        {
            __result = true;
            return false;
        }

        string displayCategory = placementSurfaces[slotLocation.PlacementSurfaceIndex].DisplayCategory ?? "shelf";
        DisplayableAttributes heldAttributes = BlockBehaviorDisplay.GetDisplayableAttributes(activeHotbarSlot, displayCategory);
        // Only barrel-behavior items with a size are collision-tested; getCollidingSlotId is the
        // method the colliding-slot prefix targets.
        if (heldAttributes?.Behavior == EnumDisplayableBehavior.Barrel && heldAttributes.Size != null && be.getCollidingSlotId(blockSelection, new Cuboidf(heldAttributes.Size)) != null)
        {
            __result = true;
            return false;
        }

        __result = false;
        return false;
    }

    /// <summary>
    /// Strips an optional "p-" prefix and requires an integer before the next '-': "p-2-0.5-0"
    /// passes, while "-3" fails because the separator is at position 0.
    /// </summary>
    private static bool LooksLikeDisplaySlotId(string slotId)
    {
        string rawSlotId = slotId.StartsWith("p-", StringComparison.Ordinal) ? slotId.Substring(2) : slotId;
        int separatorIndex = rawSlotId.IndexOf('-');
        if (separatorIndex <= 0)
        {
            return false;
        }

        return int.TryParse(rawSlotId.AsSpan(0, separatorIndex), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out _);
    }
}
