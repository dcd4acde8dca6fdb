/*
 * Hooks the hotbar inventory's slot stat-modifier update so that the postfixes in
 * WalkingStickInventoryHotbarPatch run after it. Both overloads are found by type name and exact
 * parameter types through reflection, and each is patched with its own postfix. A missing type or
 * overload is skipped without error.
 */
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace WalkingStick
{
    internal static class WalkingStickHarmony
    {
        /// <summary>
        /// Static, so client and server start calls in one process share it and the patches are
        /// applied once.
        /// </summary>
        private static bool applied;

        public static void EnsurePatchesApplied()
        {
            if (applied) return;

            var harmony = new Harmony("com.lansatia.walkingstick");

            // Patch the 1.21 stat mod pipeline: InventoryPlayerHotbar.updateSlotStatMods
            Type invType = AccessTools.TypeByName("Vintagestory.Common.InventoryPlayerHotbar");
            if (invType != null)
            {
                // Overloads are told apart by their exact parameter type lists.
                MethodInfo threeArgMethod = AccessTools.Method(invType, "updateSlotStatMods", new[] { typeof(List<string>), typeof(Vintagestory.API.Common.ItemSlot), typeof(string) });
                if (threeArgMethod != null)
                {
                    harmony.Patch(
                        original: threeArgMethod,
                        postfix: new HarmonyMethod(typeof(WalkingStickInventoryHotbarPatch).GetMethod(nameof(WalkingStickInventoryHotbarPatch.UpdateSlotStatMods_3Arg_Postfix)))
                    );
                }

                MethodInfo oneArgMethod = AccessTools.Method(invType, "updateSlotStatMods", new[] { typeof(Vintagestory.API.Common.ItemSlot) });
                if (oneArgMethod != null)
                {
                    harmony.Patch(
                        original: oneArgMethod,
                        postfix: new HarmonyMethod(typeof(WalkingStickInventoryHotbarPatch).GetMethod(nameof(WalkingStickInventoryHotbarPatch.UpdateSlotStatMods_1Arg_Postfix)))
                    );
                }
            }

            // Set even if nothing was found, so the lookup is never retried.
            applied = true;
        }
    }
}
