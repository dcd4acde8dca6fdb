using HarmonyLib;
using Vintagestory.API.Common;
using Vintagestory.API.Util;
using Vintagestory.API.Common.Entities;
using XLib.XLeveling;

namespace XSkillsTailoring;

/// <summary>
/// Frogger (Tailoring) — when a player with Frogger crafts using a piece of clothing or a
/// backpack as input, the ingredients of that garment's grid recipe are refunded.
/// </summary>
[HarmonyPatch(typeof(CollectibleObject), "OnCreatedByCrafting")]
public static class FroggerPatch
{
    [HarmonyPostfix]
    public static void Postfix(ItemSlot[] allInputSlots, ItemSlot outputSlot, IRecipeBase byRecipe)
    {
        if (outputSlot?.Itemstack == null) return;

        var tailoring = XSkillsTailoringModSystem.Tailoring;
        if (tailoring == null) return;

        // Find player — input slot's inventory owner
        IPlayer? player = null;
        // The player is taken from the first input slot that belongs to a player inventory. A grid
        // outside any player inventory yields no refund.
        foreach (var slot in allInputSlots)
            if ((slot?.Inventory as InventoryBasePlayer)?.Player != null)
            {
                player = (slot.Inventory as InventoryBasePlayer)!.Player;
                break;
            }

        if (player == null) return;
        if (player.Entity?.Api?.Side != EnumAppSide.Server) return;
        var skill = TailoringXp.GetSkill(player);
        if (skill == null) return;

        var frogger = skill[tailoring.FroggerId];
        if (frogger == null || frogger.Tier <= 0) return;

        // Only worn clothing and backpacks count
        ItemStack? outputGarment = null;
        // Only the first garment or backpack among the inputs is refunded, even if several are
        // present.
        foreach (var slot in allInputSlots)
            if (slot?.Itemstack != null && TailoringXp.IsClothingOrBackpack(slot.Itemstack.Collectible))
            {
                outputGarment = slot.Itemstack;
                break;
            }

        if (outputGarment == null) return;

        var world     = player.Entity.World;
        var sourceRec = FindSourceRecipe(world, outputGarment);
        if (sourceRec?.ResolvedIngredients == null) return;

        foreach (var ingredient in sourceRec.ResolvedIngredients)
        {
            // Tools are skipped so the refund returns only consumed materials, not a second copy
            // of a tool.
            if (ingredient == null || ingredient.IsTool) continue;

            ItemStack? refund;
            if (ingredient.Type == EnumItemClass.Block)
            {
                var block = world.GetBlock(ingredient.Code);
                if (block == null) continue;
                refund = new ItemStack(block, ingredient.Quantity);
            }
            else
            {
                var item = world.GetItem(ingredient.Code);
                if (item == null) continue;
                refund = new ItemStack(item, ingredient.Quantity);
            }

            // Each ingredient is given in full, at the quantity the source recipe uses.
            if (!player.InventoryManager.TryGiveItemstack(refund))
                world.SpawnItemEntity(refund, player.Entity.Pos.XYZ);
        }
    }

    private static GridRecipe? FindSourceRecipe(IWorldAccessor world, ItemStack output)
    {
        var outCode = output.Collectible.Code?.ToString() ?? "";
        GridRecipe? wildcardHit = null;
        foreach (var rec in world.GridRecipes)
        {
            if (rec?.Output == null) continue;
            var recCode = rec.Output.Code?.ToString() ?? "";
            // An exact match wins at once. Otherwise a wildcard match: a recipe output "game:cloth-*"
            // matches "game:cloth-red". An output code of just "*" is not taken, and the first
            // wildcard hit in the list is used only when no exact match exists.
            if (recCode == outCode)
                return rec;
            if (wildcardHit == null && rec.Output.Code?.Path != "*" && recCode.Contains('*') && WildcardUtil.Match(recCode, outCode))
                wildcardHit = rec;
        }

        return wildcardHit;
    }
}
