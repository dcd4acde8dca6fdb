/*
 * Decides which item stacks go in the produce rack basket and which go in the produce bin. Patched
 * kinds from PatchableRestrictionRegistry, under the ProduceRack and ProduceBin keys, are checked
 * first. After them come attribute flags, substrings of the item code, and finally the nutrition
 * food category. A stack with a bin kind counts as large produce, and large produce never fits the
 * rack.
 */
using System;
using Vintagestory.API.Common;

namespace AlteVik.Shared.Util
{
    /// <summary>
    /// Rules for what can be stored in the produce rack and produce bin.
    /// </summary>
    public static class ProduceStorageRules
    {
        public const string LargeProduceAttribute = "largeProduceBin";

        /// <summary>
        /// Even a stack with a rack kind is rejected if IsLargeProduce is true, for example because
        /// it also has a bin kind.
        /// </summary>
        public static bool FitsProduceRackBasket(IWorldAccessor world, ItemStack stack)
        {
            if (TryGetPatchedRackCategory(stack, out _))
            {
                return !IsLargeProduce(world, stack);
            }

            return IsBasketProduce(world, stack) && !IsLargeProduce(world, stack);
        }

        /// <summary>
        /// A stack with a bin kind is accepted directly; otherwise only large produce fits.
        /// </summary>
        public static bool FitsProduceBin(IWorldAccessor world, ItemStack stack)
        {
            if (TryGetPatchedBinCategory(stack, out _))
            {
                return true;
            }

            return IsLargeProduce(world, stack);
        }

        public static bool IsBasketProduce(IWorldAccessor world, ItemStack stack)
        {
            if (stack?.Collectible == null) return false;
            if (TryGetPatchedRackCategory(stack, out _)) return true;

            // The flag may come from the stack's item attributes or from the collectible's own
            // attributes.
            if (stack.ItemAttributes?["veggieBasketAccept"].AsBool(false) == true ||
                stack.Collectible.Attributes?["veggieBasketAccept"].AsBool(false) == true)
            {
                return true;
            }

            // Plain substring tests, so "mushroom" matches anywhere in the path.
            var path = stack.Collectible.Code?.Path?.ToLowerInvariant() ?? string.Empty;
            if (path.Contains("fruit-", StringComparison.Ordinal) ||
                path.Contains("vegetable-", StringComparison.Ordinal) ||
                path.Contains("mushroom", StringComparison.Ordinal))
            {
                return true;
            }

            var category = stack.Collectible.GetNutritionProperties(world, stack, null)?.FoodCategory;
            return category.HasValue && (category is EnumFoodCategory.Fruit or EnumFoodCategory.Vegetable);
        }

        /// <summary>
        /// Bin kinds come first, then the pumpkin-stage exclusion, then known codes, then the
        /// largeProduceBin flag.
        /// </summary>
        public static bool IsLargeProduce(IWorldAccessor world, ItemStack stack)
        {
            if (stack?.Collectible == null) return false;
            if (TryGetPatchedBinCategory(stack, out _)) return true;

            var code = stack.Collectible.Code?.ToString()?.ToLowerInvariant() ?? string.Empty;
            // Pumpkin fruit at any stage other than "-4" is rejected here, before the attribute
            // check, so "game:pumpkin-fruit-2" is never large.
            if (code.StartsWith("game:pumpkin-fruit-", StringComparison.Ordinal) &&
                !code.EndsWith("-4", StringComparison.Ordinal))
            {
                return false;
            }

            if (code.Contains("vegetable-pumpkin", StringComparison.Ordinal) ||
                code.Contains("vegetable-cabbage", StringComparison.Ordinal) ||
                code.Contains("pumpkin-fruit-4", StringComparison.Ordinal))
            {
                return true;
            }

            if (stack.ItemAttributes?[LargeProduceAttribute].AsBool(false) == true ||
                stack.Collectible.Attributes?[LargeProduceAttribute].AsBool(false) == true)
            {
                return true;
            }

            return code == "game:vegetable-cabbage" || code == "game:pumpkin-fruit-4";
        }

        /// <summary>
        /// Returns false when no allowed rack entry matches or when the winning entry has no kind.
        /// </summary>
        public static bool TryGetPatchedRackCategory(ItemStack stack, out string category)
        {
            category = string.Empty;
            return PatchableRestrictionRegistry.TryGetKind(stack, PatchableRestrictionRegistry.ProduceRack, out category);
        }

        public static bool TryGetPatchedBinCategory(ItemStack stack, out string category)
        {
            category = string.Empty;
            return PatchableRestrictionRegistry.TryGetKind(stack, PatchableRestrictionRegistry.ProduceBin, out category);
        }
    }
}
