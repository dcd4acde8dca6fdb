/*
 * Routes ground storage holding shapable metal discs to the mod's coin stack renderer. The
 * tesselation prefix checks only the first non-empty slot; for a disc it enables UseRenderer,
 * registers the entity, sets the result to true and returns false so the vanilla mesh is skipped.
 * The client-side Dispose postfix unregisters it again.
 */
using Coinage.Extensions;
using Coinage.Items;
using HarmonyLib;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.GameContent;

namespace Coinage.Patches {
	[HarmonyPatch(typeof(BlockEntityGroundStorage))]
	internal class BlockEntityGroundStorage_OnTesselationPatch {
		[HarmonyPatch(nameof(BlockEntityGroundStorage.OnTesselation))]
		[HarmonyPrefix]
		public static bool OnTesselationPatch(ITerrainMeshPool mesher, ITesselatorAPI tesselator, BlockEntityGroundStorage __instance, InventoryGeneric ___inventory, ref bool __result) {
			if (___inventory != null
				&& !___inventory.Empty
				&& ___inventory.FirstNonEmptySlot.Itemstack.Collectible is ItemShapableMetalDisc) {
				// Render this block with the coin stack renderer instead
				__instance.UseRenderer = true;
				// If the mod system is not set, nothing is registered, yet vanilla meshing is
				// still skipped.
				CoinageModSystem.StaticSelf?.GroundStorageCoinStackRenderer.RegisterStorage(__instance);

				__result = true;
				return false;
			}

			return true;
		}

		[HarmonyPatch(nameof(BlockEntityGroundStorage.Dispose))]
		[HarmonyPostfix]
		public static void OnDisposePatch(BlockEntityGroundStorage __instance, ICoreAPI ___Api) {
			if(___Api.IsClientSide())
				CoinageModSystem.StaticSelf?.GroundStorageCoinStackRenderer.UnregisterStorage(__instance);
		}
	}
}
