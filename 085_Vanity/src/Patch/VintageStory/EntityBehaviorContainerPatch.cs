/*
 * Makes the game's check for whether an equipped item is drawn onto an entity's shape defer
 * entirely to the vanity client's per-slot visibility rule. It also exposes that rule for the
 * other patches to call.
 */
using Vanity.System;
using HarmonyLib;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Common;

namespace Vanity.Patch.VintageStory {

    [HarmonyPatch(typeof(Vintagestory.GameContent.EntityBehaviorContainer))]
    internal static class EntityBehaviorContainerPatch {

        [HarmonyPrefix]
        [HarmonyPatch(nameof(Vintagestory.GameContent.EntityBehaviorContainer.ShouldAddGearToShape))]
        private static bool ShouldAddGearToShape (Vintagestory.GameContent.EntityBehaviorContainer __instance, ItemSlot slot, ref bool __result) {
            __result = ShouldRenderSlot(__instance.entity, slot);
            // Returning false skips the original method, so the value placed in __result is the
            // only answer the caller gets.
            return false;
        }

        public static bool ShouldRenderSlot (Entity entity, ItemSlot slot) {
            return VanitySystem.Client.ShouldRenderSlot(entity, slot);
        }
    }
}
