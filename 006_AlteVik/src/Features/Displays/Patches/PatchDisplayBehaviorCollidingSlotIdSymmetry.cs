/*
 * Replaces the display block entity's colliding-slot lookup with a box-against-box overlap test. A
 * box is built for the item about to be placed and one for each occupied slot on the same
 * placement surface, and both are centred on their slot's X and Z. The prefix always returns
 * false, so the game's own method never runs. The result is the key of the first overlapping slot,
 * or null when nothing overlaps or the input can't be decoded. GetDisplayType supplies the display
 * category each existing item's size is looked up under.
 */
using System.Collections.Generic;
using HarmonyLib;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace AlteVik.Features.Displays.Patches;

[HarmonyPatch(typeof(BEBehaviorDisplay), "getCollidingSlotId")]
public static class PatchDisplayBehaviorCollidingSlotIdSymmetry
{
    /// <summary>
    /// Compiled accessor for the private inventory field, read on every call instead of reflecting
    /// each time.
    /// </summary>
    private static readonly AccessTools.FieldRef<BEBehaviorDisplay, InventoryInfinite> InventoryRef = AccessTools.FieldRefAccess<BEBehaviorDisplay, InventoryInfinite>("inventory");

    public static bool Prefix(BEBehaviorDisplay __instance, BlockSelection blockSel, Cuboidf placeBox, ref string __result)
    {
        // A missing selection or a slot id that doesn't decode ends the lookup with no collision.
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

        // The held box keeps placeBox's footprint but is re-centred on the target slot; a placeBox
        // spanning X 0.25 to 0.75 gives a half width of 0.25.
        float heldHalfWidth = (placeBox.X2 - placeBox.X1) * 0.5f;
        float heldHalfDepth = (placeBox.Z2 - placeBox.Z1) * 0.5f;

        foreach (KeyValuePair<string, ItemSlot> entry in inventory.SlotsByslotId)
        {
            ItemSlot existingSlot = entry.Value;
            // Empty slots can't collide.
            if (existingSlot.Empty)
            {
                continue;
            }

            SlotLocation existingLocation = BlockBehaviorDisplay.decodeSlotid(entry.Key);
            // Items on other placement surfaces never block this one.
            if (existingLocation == null || existingLocation.PlacementSurfaceIndex != targetSlot.PlacementSurfaceIndex)
            {
                continue;
            }

            // Size depends on the category of the surface the existing item sits on; items with no
            // size are ignored.
            Size3f size = BlockBehaviorDisplay.getItemSize(existingSlot, GetDisplayType(__instance, entry.Key));
            if (size == null)
            {
                continue;
            }

            float halfWidth = size.Width * 0.5f;
            float halfDepth = size.Length * 0.5f;

            // The existing item's box is always one unit tall from its slot's Y; for X 0.5 and
            // width 0.4 it spans X 0.3 to 0.7.
            Cuboidf existingBox = new Cuboidf(
                existingLocation.X - halfWidth,
                existingLocation.Y,
                existingLocation.Z - halfDepth,
                existingLocation.X + halfWidth,
                existingLocation.Y + 1f,
                existingLocation.Z + halfDepth);

            // The target box is as tall as placeBox, starting at the target slot's Y.
            Cuboidf targetBox = new Cuboidf(
                targetSlot.X - heldHalfWidth,
                targetSlot.Y,
                targetSlot.Z - heldHalfDepth,
                targetSlot.X + heldHalfWidth,
                targetSlot.Y + (placeBox.Y2 - placeBox.Y1),
                targetSlot.Z + heldHalfDepth);

            // No padding on any axis; the first overlapping slot in the dictionary's enumeration
            // order is returned.
            if (existingBox.Intersects(targetBox, 0.0, 0.0, 0.0))
            {
                __result = entry.Key;
                return false;
            }
        }

        __result = null;
        return false;
    }

    /// <summary>
    /// Maps a slot id to its surface's DisplayCategory, falling back to "shelf" when the id doesn't
    /// decode, the surface index is out of range or the category is null.
    /// </summary>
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
