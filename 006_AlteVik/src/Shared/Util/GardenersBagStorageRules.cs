/*
 * Sorts item stacks into the gardener's bag kinds grain, flour and fertilizer, and gives each kind
 * a capacity and a perishable flag. TryGetAcceptedKind tries a registry override first, then the
 * fertilizer, flour and grain tests in that order, so a stack that matches several tests takes the
 * first. The private tests read boolean flags from both the stack's item attributes and the
 * collectible's attributes through EnumerateAttributeSources. They then fall back to substrings of
 * the code, food tags and the nutrition category.
 */
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.GameContent;

namespace AlteVik.Shared.Util;

public static class GardenersBagStorageRules
{
    public static bool TryGetAcceptedKind(IWorldAccessor world, ItemStack? stack, out GardenersBagContentKind kind)
    {
        kind = GardenersBagContentKind.None;
        if (stack?.Collectible == null)
        {
            return false;
        }

        // The registry override beats every attribute and name test. A registry value that maps to
        // no kind makes TryGetPatchedKind return false, so the heuristics below still run.
        if (TryGetPatchedKind(stack, out kind))
        {
            return true;
        }

        // Order matters here. For example, a stack with fertilizerProps whose path also contains
        // "flour" is classed as fertilizer.
        if (IsFertilizer(stack))
        {
            kind = GardenersBagContentKind.Fertilizer;
            return true;
        }

        if (IsFlour(stack))
        {
            kind = GardenersBagContentKind.Flour;
            return true;
        }

        if (IsGrain(world, stack))
        {
            kind = GardenersBagContentKind.Grain;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns 0 for None and for any kind not listed.
    /// </summary>
    public static int GetCapacity(GardenersBagContentKind kind)
    {
        return kind switch
        {
            GardenersBagContentKind.Grain => 1200,
            GardenersBagContentKind.Flour => 1200,
            GardenersBagContentKind.Fertilizer => 600,
            _ => 0
        };
    }

    public static bool IsPerishableKind(GardenersBagContentKind kind)
    {
        // Fertilizer is the one accepted kind treated as not perishable.
        return kind is GardenersBagContentKind.Grain or GardenersBagContentKind.Flour;
    }

    private static bool TryGetPatchedKind(ItemStack stack, out GardenersBagContentKind kind)
    {
        kind = GardenersBagContentKind.None;
        if (!PatchableRestrictionRegistry.TryGetKind(stack, "gardenersbags", out var patchedKind))
        {
            return false;
        }

        // String switch cases match exactly and are case-sensitive, so "Grain" maps to None and
        // falls through to the heuristics.
        kind = patchedKind switch
        {
            "grain" => GardenersBagContentKind.Grain,
            "flour" => GardenersBagContentKind.Flour,
            "fertilizer" => GardenersBagContentKind.Fertilizer,
            _ => GardenersBagContentKind.None
        };
        return kind != GardenersBagContentKind.None;
    }

    private static bool IsGrain(IWorldAccessor world, ItemStack stack)
    {
        // code includes the domain, as in domain:path, while path leaves it out. Later checks
        // choose one or the other.
        var code = stack.Collectible.Code?.ToString()?.ToLowerInvariant() ?? string.Empty;
        var path = stack.Collectible.Code?.Path?.ToLowerInvariant() ?? string.Empty;

        if (HasBoolAttribute(stack, "gardenersBagGrain"))
        {
            return true;
        }

        // The "grain-" path prefix is checked before the seed exclusion, so it wins even for codes
        // that contain "seed".
        if (path.StartsWith("grain-", StringComparison.Ordinal))
        {
            return true;
        }

        // Any other code containing "seed" is rejected outright, skipping the grain substring,
        // food tags and nutrition fallbacks.
        if (code.Contains("seed", StringComparison.Ordinal))
        {
            return false;
        }

        if (code.Contains("grain", StringComparison.Ordinal))
        {
            return true;
        }

        foreach (var attrs in EnumerateAttributeSources(stack))
        {
            var tags = attrs["foodTags"].AsArray<string>(null, "game");
            if (tags == null)
            {
                continue;
            }

            foreach (var tag in tags)
            {
                if (string.Equals(tag, "grain", StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
        }

        // The last fallback accepts stacks whose nutrition food category is Grain.
        return stack.Collectible.GetNutritionProperties(world, stack, null)?.FoodCategory == EnumFoodCategory.Grain;
    }

    private static bool IsFlour(ItemStack stack)
    {
        if (HasBoolAttribute(stack, "gardenersBagFlour"))
        {
            return true;
        }

        var path = stack.Collectible.Code?.Path?.ToLowerInvariant() ?? string.Empty;
        // A substring match, so any path containing "flour" anywhere qualifies.
        return path.Contains("flour", StringComparison.Ordinal);
    }

    private static bool IsFertilizer(ItemStack stack)
    {
        foreach (var attrs in EnumerateAttributeSources(stack))
        {
            // Any fertilizerProps entry that deserializes to a non-null object counts, in either
            // attribute source.
            if (attrs["fertilizerProps"].AsObject<FertilizerProps>() != null)
            {
                return true;
            }
        }

        if (HasBoolAttribute(stack, "gardenersBagFertilizer"))
        {
            return true;
        }

        var code = stack.Collectible.Code?.ToString()?.ToLowerInvariant() ?? string.Empty;
        // Matched against the full lowercased code, domain included.
        return code.Contains("fertilizer", StringComparison.Ordinal)
               || code.Contains("compost", StringComparison.Ordinal);
    }

    /// <summary>
    /// A true flag in any one source is enough, even if the other source sets it false.
    /// </summary>
    private static bool HasBoolAttribute(ItemStack stack, string attributeName)
    {
        foreach (var attrs in EnumerateAttributeSources(stack))
        {
            if (attrs[attributeName].AsBool())
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Lists the stack's own attributes before the collectible's. Returns an empty array when
    /// neither exists, so callers can loop without null checks.
    /// </summary>
    private static JsonObject[] EnumerateAttributeSources(ItemStack stack)
    {
        if (stack.ItemAttributes != null && stack.Collectible.Attributes != null)
        {
            return [stack.ItemAttributes, stack.Collectible.Attributes];
        }

        if (stack.ItemAttributes != null)
        {
            return [stack.ItemAttributes];
        }

        if (stack.Collectible.Attributes != null)
        {
            return [stack.Collectible.Attributes];
        }

        return Array.Empty<JsonObject>();
    }
}
