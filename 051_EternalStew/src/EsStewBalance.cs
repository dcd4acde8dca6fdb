/*
 * Decides whether an item stack may go into the stew, and tags accepted stacks with resolver
 * metadata stored as string attributes. TryResolveStewIngredient first asks
 * EsIngredientResolver.Current to accept the stack. It then reads nutrition for a single item
 * through BlockMeal, rejects entries that harm health or give neither satiety nor health, and
 * reports the outcome as a short reason code. ApplyResolvedMetadata writes or clears the two
 * attribute keys from a resolved result. CopyResolvedMetadata carries those keys to another stack
 * without overwriting values the target already holds.
 */
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.GameContent;

namespace EternalStew;

/// <summary>
/// Central mass/liquid tuning.
/// </summary>
public static class EsStewBalance
{
    public const float MassPerServing = 2f;
    public const float BrothCostPerServingLitres = 0.15625f; // 0.125 * 1.25
    public const float BrothFloorLitres = 0.5f;
    public const string IngredientBroadCategoryKey = "es_ingBroadCategory";
    public const string IngredientVisualTokenKey = "es_ingVisualToken";

    /// <summary>
    /// Runs the same checks as TryResolveStewIngredient, discarding the resolved ingredient and
    /// keeping only the nutrition and the reason code.
    /// </summary>
    public static bool TryResolveMealNutrition(ItemStack stack, IWorldAccessor world, EntityAgent eater, out FoodNutritionProperties? props, out string reasonCode)
        => TryResolveStewIngredient(stack, world, eater, out props, out _, out reasonCode);

    public static bool TryResolveStewIngredient(
        ItemStack? stack,
        IWorldAccessor? world,
        EntityAgent? eater,
        out FoodNutritionProperties? props,
        out EsResolvedIngredient resolved,
        out string reasonCode)
    {
        // Outputs are preset so that every early return leaves props null and a rejected result; a
        // null, empty or collectible-less stack reports "null-stack".
        props = null;
        resolved = EsResolvedIngredient.Rejected("null-stack");
        reasonCode = resolved.ReasonCode;
        if (stack == null || stack.StackSize <= 0 || stack.Collectible == null)
            return false;

        // The resolver result may be null, in which case the reason falls back to "not-accepted".
        resolved = EsIngredientResolver.Current.Resolve(stack);
        if (resolved == null || !resolved.Accepted)
        {
            reasonCode = resolved?.ReasonCode ?? "not-accepted";
            return false;
        }

        // Nutrition is read from a one-item clone, so the caller's stack size neither scales the
        // values nor gets changed.
        var one = stack.Clone();
        one.StackSize = 1;
        if (world == null)
        {
            reasonCode = "no-world";
            return false;
        }

        props = BlockMeal.GetIngredientStackNutritionProperties(world, one, eater);
        if (props == null)
        {
            reasonCode = "no-nutrition";
            return false;
        }
        // Any negative health rejects the item even when satiety is positive; positive satiety
        // with zero health, or the reverse, still passes the next check.
        if (props.Health < 0f)
        {
            reasonCode = "harmful";
            return false;
        }
        if (props.Satiety <= 0f && props.Health <= 0f)
        {
            reasonCode = "no-nutrition";
            return false;
        }
        reasonCode = "ok";
        return true;
    }

    public static void ApplyResolvedMetadata(ItemStack? stack, EsResolvedIngredient? resolved)
    {
        if (stack == null) return;
        var attrs = EnsureAttributes(stack);
        // A rejected or null result clears both keys instead of leaving stale values from an
        // earlier resolve.
        SetOptionalString(attrs, IngredientBroadCategoryKey, resolved?.Accepted == true ? resolved.BroadCategory : null);
        SetOptionalString(attrs, IngredientVisualTokenKey, resolved?.Accepted == true ? resolved.VisualToken : null);
    }

    public static void CopyResolvedMetadata(ItemStack? source, ItemStack? target)
    {
        if (source?.Attributes == null || target == null) return;
        var broad = source.Attributes.GetString(IngredientBroadCategoryKey, null);
        var token = source.Attributes.GetString(IngredientVisualTokenKey, null);
        // When the source carries neither value, nothing is written and no attribute tree is
        // created on the target.
        if (string.IsNullOrWhiteSpace(broad) && string.IsNullOrWhiteSpace(token)) return;
        var attrs = EnsureAttributes(target);
        // Each key is filled only when the target's value is blank, so metadata already on the
        // target wins over the source.
        if (string.IsNullOrWhiteSpace(attrs.GetString(IngredientBroadCategoryKey, null)))
            SetOptionalString(attrs, IngredientBroadCategoryKey, broad);
        if (string.IsNullOrWhiteSpace(attrs.GetString(IngredientVisualTokenKey, null)))
            SetOptionalString(attrs, IngredientVisualTokenKey, token);
    }

    private static ITreeAttribute EnsureAttributes(ItemStack stack)
    {
        if (stack.Attributes != null) return stack.Attributes;
        var attrs = new TreeAttribute();
        stack.Attributes = attrs;
        return attrs;
    }

    private static void SetOptionalString(ITreeAttribute attrs, string key, string? value)
    {
        if (attrs == null || string.IsNullOrWhiteSpace(key)) return;
        // A blank value removes the key instead of storing an empty string.
        if (string.IsNullOrWhiteSpace(value)) attrs.RemoveAttribute(key);
        else attrs.SetString(key, value);
    }
}
