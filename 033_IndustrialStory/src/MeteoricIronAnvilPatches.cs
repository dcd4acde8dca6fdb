/*
 * Changes anvil handling while the work item is drawn meteoric iron. The smithing dialog and voxel
 * hits are suppressed. Shift-using a chisel while any hotbar slot holds a hammer splits the bar
 * into two meteoric iron layer items, and plain hammer clicks are swallowed. The split checks
 * temperature on both sides. Only the server creates items, damages the tools and clears the anvil
 * through the private clearWorkSpace method found by reflection.
 */
using System;
using HarmonyLib;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace IndustrialStory
{
    [HarmonyPatch(typeof(BlockEntityAnvil))]
    public static class MeteoricIronAnvilPatches
    {
        [HarmonyPrefix]
        [HarmonyPatch(nameof(BlockEntityAnvil.OpenDialog))]
        public static bool Before_OpenDialog(ItemStack ingredient)
        {
            // A null ingredient passes through, so the original dialog only opens for non-meteoric
            // items.
            return ingredient?.Collectible is not ItemMeteoricIronDrawn;
        }

        [HarmonyPrefix]
        [HarmonyPatch(nameof(BlockEntityAnvil.OnUseOver),
            new Type[] { typeof(IPlayer), typeof(Vec3i), typeof(BlockSelection) })]
        public static bool Before_OnUseOver(BlockEntityAnvil __instance)
        {
            // Skipping OnUseOver keeps the bar from being shaped voxel by voxel.
            return __instance.WorkItemStack?.Collectible is not ItemMeteoricIronDrawn;
        }

        [HarmonyPrefix]
        [HarmonyPatch(nameof(BlockEntityAnvil.OnPlayerInteract))]
        public static bool Before_OnPlayerInteract(BlockEntityAnvil __instance, IPlayer byPlayer, ref bool __result)
        {
            // Other work items keep the vanilla interaction untouched.
            if (__instance.WorkItemStack?.Collectible is not ItemMeteoricIronDrawn)
                return true;

            var activeSlot = byPlayer.InventoryManager.ActiveHotbarSlot;
            var activeTool = activeSlot.Itemstack?.Collectible.GetTool(activeSlot);

            // Shift and a chisel in the active slot are required, plus a hammer anywhere in the
            // hotbar; without a hammer the click falls through to the checks below.
            if (byPlayer.Entity.Controls.ShiftKey && activeTool == EnumTool.Chisel)
            {
                var hammerSlot = FindHotbarTool(byPlayer, EnumTool.Hammer);
                if (hammerSlot != null)
                {
                    TrySplit(__instance, byPlayer, activeSlot, hammerSlot);
                    __result = true;
                    return false;
                }
            }

            // The hammer click is reported as handled so the original cannot act on the meteoric
            // bar.
            if (activeTool == EnumTool.Hammer)
            {
                // swallow
                __result = true;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the first hotbar slot whose tool type matches, or null when there is no hotbar
        /// or no match.
        /// </summary>
        private static ItemSlot FindHotbarTool(IPlayer byPlayer, EnumTool tool)
        {
            var hotbar = byPlayer.InventoryManager.GetHotbarInventory();
            if (hotbar is null) return null;
            foreach (var slot in hotbar)
            {
                if (slot.Itemstack?.Collectible.GetTool(slot) == tool) return slot;
            }
            return null;
        }

        /// <summary>
        /// Resolved once when the class loads and invoked later on the server during a split.
        /// </summary>
        private static readonly System.Reflection.MethodInfo ClearWorkSpace =
            AccessTools.Method(typeof(BlockEntityAnvil), "clearWorkSpace");

        private static void TrySplit(BlockEntityAnvil anvil, IPlayer byPlayer, ItemSlot chiselSlot,
            ItemSlot hammerSlot)
        {
            var api = anvil.Api;
            var work = anvil.WorkItemStack;

            // The bar must be at least half its melting point, e.g. a melting point of 1200
            // requires 600 or more.
            float temp = work.Collectible.GetTemperature(api.World, work);
            float melting = work.Collectible.GetMeltingPoint(api.World, null, new DummySlot(work));
            if (temp < melting / 2f)
            {
                // The error is only shown on the client; on the server a cold bar simply leaves
                // the method.
                if (api.Side == EnumAppSide.Client)
                    ((ICoreClientAPI)api).TriggerIngameError(anvil, "toocold", Lang.Get("Too cold to split; reheat the bar first"));
                return;
            }

            api.World.PlaySoundAt(new AssetLocation("game:sounds/effect/anvilhit"), anvil.Pos, 0, byPlayer, true,
                16, 1f);

            if (api.Side == EnumAppSide.Server)
            {
                // Two layers are created and given the bar's current temperature so they stay as
                // hot as the bar was.
                var layer = new ItemStack(api.World.GetItem(new AssetLocation("industrialstory:meteoriciron-layer")), 2);
                layer.Collectible.SetTemperature(api.World, layer, temp, true);

                // If the inventory cannot take them, the layers drop one block above the anvil's
                // centre.
                if (!byPlayer.InventoryManager.TryGiveItemstack(layer))
                {
                    api.World.SpawnItemEntity(layer, anvil.Pos.ToVec3d().Add(0.5, 1.0, 0.5));
                }

                // Each tool loses one point of durability per split.
                chiselSlot.Itemstack?.Collectible.DamageItem(api.World, byPlayer.Entity, chiselSlot, 1, true);
                hammerSlot.Itemstack?.Collectible.DamageItem(api.World, byPlayer.Entity, hammerSlot, 1, true);
                chiselSlot.MarkDirty();
                hammerSlot.MarkDirty();

                // Clearing the workspace after the layers are handed out removes the bar;
                // MarkDirty then syncs the anvil state.
                ClearWorkSpace.Invoke(anvil, null);
                anvil.MarkDirty();
            }
        }
    }
}
