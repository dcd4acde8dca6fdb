/*
 * Decides whether a stack counts as a liquid other than water, which the resolver then rejects. A
 * stack passes when its own code, its "liquidCode" attribute or its contained liquid is water.
 * Water means exactly game:freshwater or a path holding one of several water substrings. A stack
 * that names a non-water liquid, or holds one, is disallowed. Otherwise it is disallowed only if
 * it has containable props or a liquid-like path.
 */
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.GameContent;

namespace EternalStew;

internal static class EsLiquidRules
{
    private static readonly AssetLocation[] AcceptedWaterCodes =
    [
        new AssetLocation("game", "freshwater")
    ];

    public static bool IsDisallowedLiquidIngredient(ItemStack? stack)
    {
        if (stack == null || IsAcceptedWater(stack)) return false;
        // When a liquid code or a content stack is found, it alone decides the result, and the
        // later fallbacks are skipped.
        if (TryGetLiquidCode(stack, out var liquidCode)) return !IsAcceptedWater(liquidCode);
        if (TryGetContainedLiquid(stack, out var contained)) return !IsAcceptedWater(contained);

        // Catches liquids that name no code and hold nothing, using containable props or a known
        // liquid path.
        return BlockLiquidContainerBase.GetContainableProps(stack) != null
               || IsKnownNonWaterLiquidCode(stack.Collectible?.Code);
    }

    public static bool IsAcceptedWater(ItemStack? stack)
    {
        if (stack == null) return false;
        if (IsAcceptedWater(stack.Collectible?.Code)) return true;
        if (TryGetLiquidCode(stack, out var liquidCode) && IsAcceptedWater(liquidCode)) return true;
        return TryGetContainedLiquid(stack, out var contained) && IsAcceptedWater(contained);
    }

    public static bool IsAcceptedWater(AssetLocation? containableCode)
    {
        if (containableCode == null) return false;

        foreach (var accepted in AcceptedWaterCodes)
        {
            if (containableCode.Equals(accepted)) return true;
        }

        var path = containableCode.Path ?? string.Empty;
        // The substring tests also accept salt water, mineral water and water portions from any
        // domain.
        return path.IndexOf("freshwater", StringComparison.OrdinalIgnoreCase) >= 0
               || path.IndexOf("saltwater", StringComparison.OrdinalIgnoreCase) >= 0
               || path.IndexOf("mineralwater", StringComparison.OrdinalIgnoreCase) >= 0
               || path.IndexOf("waterportion", StringComparison.OrdinalIgnoreCase) >= 0;
    }

    private static bool TryGetContainedLiquid(ItemStack stack, out ItemStack? content)
    {
        content = null;
        if (stack?.Collectible == null) return false;

        if (stack.Collectible is BlockLiquidContainerBase container)
        {
            content = container.GetContent(stack);
        }
        else if (stack.Collectible is ILiquidSource source)
        {
            content = source.GetContent(stack);
        }
        else if (stack.Collectible is ILiquidInterface iface)
        {
            content = iface.GetContent(stack);
        }

        // Content with a stack size of zero is treated as no content.
        return content != null && content.StackSize > 0;
    }

    private static bool TryGetLiquidCode(ItemStack stack, out AssetLocation? liquidCode)
    {
        liquidCode = null;
        if (stack?.Collectible == null) return false;

        // The per-stack attribute takes precedence over the collectible's default.
        var code = stack.Attributes?.GetString("liquidCode")
                   ?? stack.Collectible.Attributes?["liquidCode"]?.AsString();

        if (string.IsNullOrWhiteSpace(code)) return false;

        // A code without a domain takes the item's own domain, or the default domain when the item
        // has no code.
        liquidCode = AssetLocation.Create(code, stack.Collectible.Code?.Domain ?? GlobalConstants.DefaultDomain);
        return liquidCode != null;
    }

    private static bool IsKnownNonWaterLiquidCode(AssetLocation? code)
    {
        if (code == null || IsAcceptedWater(code)) return false;

        var path = code.Path ?? string.Empty;
        return Contains(path, "honeyportion")
               || Contains(path, "jamhoneyportion")
               || Contains(path, "milkportion")
               || Contains(path, "syrup")
               || Contains(path, "wineportion")
               || Contains(path, "juiceportion")
               || Contains(path, "liquid");
    }

    /// <summary>
    /// A null value makes the comparison false, so the result is false rather than an exception.
    /// </summary>
    private static bool Contains(string value, string needle) =>
        value?.IndexOf(needle, StringComparison.OrdinalIgnoreCase) >= 0;
}
