/*
 * Server-side postfix to container block entity initialization: when the inventory exists and
 * holds anything, each non-empty slot is passed with its inventory to
 * InventoryBase_OpenPatch.MigrateItemInSlot.
 */
using Coinage.Extensions;
using HarmonyLib;
using Vintagestory.API.Common;
using Vintagestory.GameContent;

namespace Coinage.Patches;

[HarmonyPatch(typeof(BlockEntityContainer))]
class BlockEntityContainer_InitializePatch {

	[HarmonyPatch(nameof(BlockEntityContainer.Initialize))]
	[HarmonyPostfix]
	public static void InitializePatch(ICoreAPI api, BlockEntityContainer __instance) {
		if (!api.IsServerSide()
				|| __instance.Inventory == null
				|| __instance.Inventory.Empty) return;

		foreach (var slot in __instance.Inventory) {
			if (slot.Empty) continue;

			InventoryBase_OpenPatch.MigrateItemInSlot(slot, __instance.Inventory);
		}
	}
}
