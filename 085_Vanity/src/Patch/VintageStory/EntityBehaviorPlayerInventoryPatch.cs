/*
 * Intercepts the player inventory behaviour's tessellation. When the back slot may be shown, the
 * game's own code runs unchanged; otherwise that code is skipped and the textured-clothing patch's
 * routine runs with the same arguments.
 */
using HarmonyLib;
using Vintagestory.API.Common;
using Vintagestory.GameContent;
using Vanity.Data;
using Vanity.System;

namespace Vanity.Patch.VintageStory {

    [HarmonyPatch(typeof(EntityBehaviorPlayerInventory))]
    internal static class EntityBehaviorPlayerInventoryPatch {

        [HarmonyPrefix]
        [HarmonyPatch(nameof(EntityBehaviorPlayerInventory.OnTesselation))]
        private static bool OnTesselation (EntityBehaviorPlayerInventory __instance, ref Shape entityShape, string shapePathForLogging, ref bool shapeIsCloned, ref string[] willDeleteElements) {
            if (VanitySystem.Client.ShouldRenderSlot(__instance.entity, EquipmentSlot.Back)) {
                return true;
            }
            // The ref parameters are passed straight through, so any change that method makes to
            // the shape, the clone flag or the deletion list reaches the caller.
            EntityBehaviorTexturedClothingPatch.OnTesselation(__instance, ref entityShape, shapePathForLogging, ref shapeIsCloned, ref willDeleteElements);
            return false;
        }
    }
}
