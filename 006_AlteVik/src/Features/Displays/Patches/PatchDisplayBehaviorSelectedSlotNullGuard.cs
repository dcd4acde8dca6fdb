/*
 * Replaces the display block entity's lookup of the occupied slot under the player's selection.
 * Every occupied slot on the selected surface gets a box centred on its X and Z, one unit tall.
 * The selected point, lifted 0.1 above its Y, is tested against those boxes. The prefix always
 * returns false, so the original never runs. The result is the first containing slot's key, or
 * null.
 */
using System.Collections.Generic;
using HarmonyLib;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace AlteVik.Features.Displays.Patches;

[HarmonyPatch(typeof(BEBehaviorDisplay), "getSelectedNonEmptySlotId")]
public static class PatchDisplayBehaviorSelectedSlotNullGuard
{
    private static readonly AccessTools.FieldRef<BEBehaviorDisplay, InventoryInfinite> InventoryRef = AccessTools.FieldRefAccess<BEBehaviorDisplay, InventoryInfinite>("inventory");

    public static bool Prefix(BEBehaviorDisplay __instance, BlockSelection blockSel, ref string __result)
    {
        // A selection whose slot id doesn't decode selects nothing.
        SlotLocation targetSlot = BlockBehaviorDisplay.decodeSlotid(blockSel?.SelectionBoxId);
        if (targetSlot == null)
        {
            __result = null;
            return false;
        }

        InventoryInfinite inventory = InventoryRef(__instance);
        if (inventory == null)
        {
            __result = null;
            return false;
        }

        foreach (KeyValuePair<string, ItemSlot> entry in inventory.SlotsByslotId)
        {
            ItemSlot existingSlot = entry.Value;
            if (existingSlot.Empty)
            {
                continue;
            }

            // Only slots on the selected surface are candidates.
            SlotLocation existingLocation = BlockBehaviorDisplay.decodeSlotid(entry.Key);
            if (existingLocation == null || existingLocation.PlacementSurfaceIndex != targetSlot.PlacementSurfaceIndex)
            {
                continue;
            }

            // Size is looked up under the existing item's surface category, via the same
            // fallback-to-"shelf" helper as the colliding-slot patch.
            Size3f size = BlockBehaviorDisplay.getItemSize(existingSlot, GetDisplayType(__instance, entry.Key));
            if (size == null)
            {
                continue;
            }

            Cuboidf cuboidf = new Cuboidf(
                existingLocation.X - size.Width * 0.5f,
                existingLocation.Y,
                existingLocation.Z - size.Length * 0.5f,
                existingLocation.X + size.Width * 0.5f,
                existingLocation.Y + 1f,
                existingLocation.Z + size.Length * 0.5f);

            // A point test, unlike the overlap test used for collisions; the 0.1 lift moves the
            // point off the box's floor, so a slot at Y 0 (box Y 0 to 1) is probed at Y 0.1.
            if (cuboidf.Contains(targetSlot.X, targetSlot.Y + 0.1f, targetSlot.Z))
            {
                __result = entry.Key;
                return false;
            }
        }

        __result = null;
        return false;
    }

    private static string GetDisplayType(BEBehaviorDisplay be, string slotid)
    {
        SlotLocation slotLocation = BlockBehaviorDisplay.decodeSlotid(slotid);
        PlacementSurface[] placementSurfaces = be.Block.GetBehavior<BlockBehaviorDisplay>().PlacementSurfaces;
        if (slotLocation == null || placementSurfaces == null || slotLocation.PlacementSurfaceIndex < 0 || slotLocation.PlacementSurfaceIndex >= placementSurfaces.Length)
        {
            return "shelf";
        }

        return placementSurfaces[slotLocation.PlacementSurfaceIndex].DisplayCategory ?? "shelf";
    }
}
