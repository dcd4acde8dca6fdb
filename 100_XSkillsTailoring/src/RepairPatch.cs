/*
 * Applies the DarnIt repair bonus when a grid recipe producing clothing or a backpack uses a
 * damaged copy of that same item as an input. The prefix runs before consumption, so the damaged
 * input is still visible. The repair itself is deferred through a world callback, which walks the
 * player's inventory and raises the durability of one damaged matching item.
 */
using System.Linq;
using HarmonyLib;
using Vintagestory.API.Common;
using XLib.XLeveling;

namespace XSkillsTailoring;

[HarmonyPatch(typeof(CollectibleObject), nameof(CollectibleObject.OnConsumedByCrafting))]
public static class RepairPatch
{
    private static readonly GridCraftTracker Tracker = new();

    // A prefix, so the grid is read before the craft consumes it.
    [HarmonyPrefix]
    public static void Prefix(ItemSlot[] allInputSlots, ItemSlot stackInSlot, IRecipeBase recipe, IRecipeIngredient fromIngredient, IPlayer byPlayer, int quantity)
    {
        if (byPlayer?.Entity?.Api?.Side != EnumAppSide.Server) return;
        if (recipe is not GridRecipe gridRecipe) return;
        if (gridRecipe.Output?.ResolvedItemStack is null) return;

        var outputCollectible = gridRecipe.Output.ResolvedItemStack.Collectible;
        if (!TailoringXp.IsClothingOrBackpack(outputCollectible)) return;
        // The rest runs only when this patch's own tracker returns true for the slot.
        if (!Tracker.OnSlot(allInputSlots, stackInSlot)) return;

        int maxDurability = outputCollectible.GetMaxDurability(gridRecipe.Output.ResolvedItemStack);
        bool hasDamagedInput = false;
        foreach (var slot in allInputSlots)
        {
            if (slot?.Itemstack is null) continue;
            // Only inputs of the exact same collectible as the output count as the item being
            // repaired.
            if (slot.Itemstack.Collectible != outputCollectible) continue;
            // A missing durability attribute defaults to the maximum, so an input without it
            // counts as undamaged.
            int inputDurability = slot.Itemstack.Attributes.GetInt(
                "durability",
                slot.Itemstack.Collectible.GetMaxDurability(slot.Itemstack));
            if (inputDurability < maxDurability)
            {
                hasDamagedInput = true;
                break;
            }
        }

        if (!hasDamagedInput) return;

        var tailoring = XSkillsTailoringModSystem.Tailoring;
        if (tailoring == null) return;

        var playerSkill = TailoringXp.GetSkill(byPlayer);
        if (playerSkill is null) return;

        var darnIt = playerSkill[tailoring.DarnItId];
        if (darnIt is null || darnIt.Tier <= 0) return;

        // The bonus is a truncated fraction of the output's maximum durability; with a maximum of
        // 1000 and FValue 0.1, the bonus is 100. A fraction below one point gives 0 and ends here.
        int bonus = (int)(maxDurability * darnIt.FValue(0, 0f));
        if (bonus <= 0) return;

        byPlayer.Entity.Api.Logger.Debug(
            "[XSkillsTailoring] DarnIt: scheduling +{0} durability repair bonus for {1}",
            bonus, byPlayer.PlayerName);

        // A zero-delay callback runs after this crafting call has returned, so the walk sees the
        // inventory once the craft has finished.
        byPlayer.Entity.World.RegisterCallback((_) =>
        {
            byPlayer.Entity.WalkInventory(invSlot =>
            {
                // Returning true continues the walk past non-matching or already full slots.
                if (invSlot?.Itemstack?.Collectible != outputCollectible) return true;
                int currentDur = invSlot.Itemstack.Attributes.GetInt("durability", maxDurability);
                if (currentDur >= maxDurability) return true;
                // The new value is capped at the maximum; with a bonus of 100, 850 becomes 950 and
                // 950 becomes 1000.
                int newDur = System.Math.Min(maxDurability, currentDur + bonus);
                invSlot.Itemstack.Attributes.SetInt("durability", newDur);
                invSlot.MarkDirty();
                byPlayer.Entity.Api.Logger.Debug(
                    "[XSkillsTailoring] DarnIt: applied +{0} durability ({1} -> {2}) for {3}",
                    bonus, currentDur, newDur, byPlayer.PlayerName);
                // Returning false ends the walk, so only the first damaged matching slot found
                // receives the bonus.
                return false;
            });
        }, 0);
    }

    /// <summary>
    /// Returns whether the first non-empty slot in array order is stackInSlot, and false when every
    /// slot is empty.
    /// </summary>
    private static bool IsFirstSlot(ItemSlot[] allInputSlots, ItemSlot stackInSlot)
    {
        foreach (var slot in allInputSlots)
        {
            if (slot?.Itemstack is null) continue;
            return ReferenceEquals(slot, stackInSlot);
        }
        return false;
    }
}
