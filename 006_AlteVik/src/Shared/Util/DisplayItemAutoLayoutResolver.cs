/*
 * Chooses a shape class for a displayed item and expands it into a fixed DisplayItemAutoLayout.
 * Resolve tries these in order: a class configured for the profile in DisplayItemGroupRegistry, an
 * item path of exactly "rot", a path containing "mushroom", block stacks, and then the mesh
 * bounds' proportions combined with keyword lists on the lowercased code.
 * ResolveShapeClassForDebug keeps the same order but reads no bounds, so it returns Flat or Tall
 * only through the registry. It can also work from a bare item code when no stack is given.
 */
using System;
using System.IO;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace AlteVik.Shared.Util;

internal static class DisplayItemAutoLayoutResolver
{
    public static DisplayItemAutoLayout ResolveAsShapeClass(
        DisplayItemShapeClass shapeClass,
        DisplayMeshBounds bounds,
        float defaultMaxBaseScale = 1.6f)
    {
        return ResolveShapeClass(shapeClass, bounds, defaultMaxBaseScale);
    }

    public static DisplayItemShapeClass ResolveShapeClassForDebug(
        ItemStack stack,
        ICoreAPI? api = null,
        string? profileKey = null,
        string? itemCode = null)
    {
        // fallbackCode is the stack's full lowercased code when one exists, otherwise the caller's
        // itemCode, and empty when neither is present.
        string fallbackCode = stack?.Collectible?.Code?.ToString()?.ToLowerInvariant()
            ?? itemCode?.ToLowerInvariant()
            ?? string.Empty;
        // codePath prefers the stack's path, then the path parsed from fallbackCode, and finally
        // the whole fallbackCode when that does not parse as an asset location.
        AssetLocation? fallbackLocation = AssetLocation.CreateOrNull(fallbackCode);
        string codePath = stack?.Collectible?.Code?.Path?.ToLowerInvariant()
            ?? fallbackLocation?.Path?.ToLowerInvariant()
            ?? fallbackCode;

        // A registry class beats every built-in rule; it needs both a profile key and an api,
        // because GetShapeClass returns null without the api.
        if (!string.IsNullOrWhiteSpace(profileKey)
            && DisplayItemGroupRegistry.GetShapeClass(api, profileKey, fallbackCode) is DisplayItemShapeClass configuredClass)
        {
            return configuredClass;
        }

        if (codePath.Equals("rot", StringComparison.Ordinal))
        {
            return DisplayItemShapeClass.Rot;
        }

        if (codePath.Contains("mushroom", StringComparison.Ordinal))
        {
            return DisplayItemShapeClass.Mushroom;
        }

        // With no stack this test is false, so code-only lookups go on to the keyword lists.
        if (stack?.Class == EnumItemClass.Block)
        {
            return DisplayItemShapeClass.Large;
        }

        if (IsLongByCode(fallbackCode))
        {
            return DisplayItemShapeClass.Long;
        }

        if (IsTinyRoundByCode(fallbackCode))
        {
            return DisplayItemShapeClass.TinyRound;
        }

        // The large-round keyword list yields the SmallRound class on both resolve paths.
        if (IsLargeRoundByCode(fallbackCode))
        {
            return DisplayItemShapeClass.SmallRound;
        }

        return DisplayItemShapeClass.Standard;
    }

    public static DisplayItemAutoLayout Resolve(
        ItemStack stack,
        DisplayMeshBounds bounds,
        float defaultMaxBaseScale = 1.6f,
        ICoreAPI? api = null,
        string? profileKey = null)
    {
        // Here stack must not be null; a missing collectible or code gives an empty string, which
        // matches no keyword and no registry entry.
        string code = stack.Collectible?.Code?.ToString()?.ToLowerInvariant() ?? string.Empty;
        string codePath = stack.Collectible?.Code?.Path?.ToLowerInvariant() ?? string.Empty;

        if (!string.IsNullOrWhiteSpace(profileKey)
            && DisplayItemGroupRegistry.GetShapeClass(api, profileKey, code) is DisplayItemShapeClass configuredClass)
        {
            return ResolveShapeClass(configuredClass, bounds, defaultMaxBaseScale);
        }

        if (codePath.Equals("rot", StringComparison.Ordinal))
        {
            return ResolveShapeClass(DisplayItemShapeClass.Rot, bounds, defaultMaxBaseScale);
        }

        if (codePath.Contains("mushroom", StringComparison.Ordinal))
        {
            return ResolveShapeClass(DisplayItemShapeClass.Mushroom, bounds, defaultMaxBaseScale);
        }

        if (stack.Class == EnumItemClass.Block)
        {
            return ResolveShapeClass(DisplayItemShapeClass.Large, bounds, defaultMaxBaseScale);
        }

        // Sizes clamp to 0.001 so the ratios below never divide by zero. aspect compares the
        // longer horizontal side with the shorter one, and heightRatio compares height with the
        // longer side.
        float width = Math.Max(bounds.Width, 0.001f);
        float height = Math.Max(bounds.Height, 0.001f);
        float depth = Math.Max(bounds.Depth, 0.001f);
        float footprint = Math.Max(width, depth);
        float minorFootprint = Math.Min(width, depth);
        float aspect = footprint / Math.Max(minorFootprint, 0.001f);
        float heightRatio = height / Math.Max(footprint, 0.001f);

        // Example: width 0.3 and depth 0.1 give an aspect of 3.0, so the item is Long even without
        // a keyword. This test runs before the height tests, so a long, flat item stays Long.
        if (IsLongByCode(code) || aspect >= 1.65f)
        {
            return ResolveShapeClass(DisplayItemShapeClass.Long, bounds, defaultMaxBaseScale);
        }

        // Example: a 0.2 by 0.2 mesh 0.05 high has a heightRatio of 0.25 and is Flat. The height
        // tests run before the tiny-round keywords, so a flat mesh with a berry code is still
        // Flat.
        if (heightRatio <= 0.34f)
        {
            return ResolveShapeClass(DisplayItemShapeClass.Flat, bounds, defaultMaxBaseScale);
        }

        // Example: 0.1 by 0.1 and 0.15 high gives a heightRatio of 1.5, which is Tall.
        if (heightRatio >= 1.35f)
        {
            return ResolveShapeClass(DisplayItemShapeClass.Tall, bounds, defaultMaxBaseScale);
        }

        if (IsTinyRoundByCode(code))
        {
            return ResolveShapeClass(DisplayItemShapeClass.TinyRound, bounds, defaultMaxBaseScale);
        }

        // The near-cube test divides the larger of footprint and height by the shorter side. 0.1
        // by 0.1 and 0.11 high gives 1.1, which is SmallRound; 0.12 by 0.1 and 0.1 high gives 1.2
        // and falls through to Standard.
        if (IsLargeRoundByCode(code) || Math.Max(footprint, height) / Math.Max(minorFootprint, 0.001f) < 1.18f)
        {
            return ResolveShapeClass(DisplayItemShapeClass.SmallRound, bounds, defaultMaxBaseScale);
        }

        return ResolveShapeClass(DisplayItemShapeClass.Standard, bounds, defaultMaxBaseScale);
    }

    private static DisplayItemAutoLayout ResolveShapeClass(
        DisplayItemShapeClass shapeClass,
        DisplayMeshBounds bounds,
        float defaultMaxBaseScale)
    {
        // Each class maps to constant numbers, and only Long reads the bounds. maxBaseScale is the
        // caller's default, that default capped (1.15 for Large, 1.2 for Tall and TinyRound), or a
        // fixed 0.9 for Rot.
        switch (shapeClass)
        {
            case DisplayItemShapeClass.Rot:
                return new DisplayItemAutoLayout(DisplayItemShapeClass.Rot, targetWidth: 0.095f, targetHeight: 0.06f, targetDepth: 0.095f, fillWidth: 0.72f, fillDepth: 0.72f, spreadMultiplier: 0.65f, baseRise: 0.004f, stackRise: 0.0025f, maxBaseScale: 0.9f);
            case DisplayItemShapeClass.Mushroom:
                return new DisplayItemAutoLayout(DisplayItemShapeClass.Mushroom, targetWidth: 0.13f, targetHeight: 0.082f, targetDepth: 0.13f, fillWidth: 0.88f, fillDepth: 0.88f, spreadMultiplier: 0.9f, baseRise: 0.0025f, stackRise: 0.002f, maxBaseScale: defaultMaxBaseScale);
            case DisplayItemShapeClass.Large:
                // With the default of 1.6 the cap gives 1.15; a default of 1.0 stays 1.0.
                return new DisplayItemAutoLayout(DisplayItemShapeClass.Large, targetWidth: 0.145f, targetHeight: 0.09f, targetDepth: 0.145f, fillWidth: 0.74f, fillDepth: 0.74f, spreadMultiplier: 0.72f, baseRise: 0.004f, stackRise: 0.0025f, maxBaseScale: Math.Min(defaultMaxBaseScale, 1.15f));
            case DisplayItemShapeClass.Long:
                // longDepth is true when the mesh is at least as wide as it is deep. Width then
                // takes the 0.255 target and 0.92 fill, and depth takes the short values;
                // otherwise they swap. A square mesh therefore puts the long axis on width.
                bool longDepth = bounds.Width >= bounds.Depth;
                return new DisplayItemAutoLayout(DisplayItemShapeClass.Long, targetWidth: longDepth ? 0.255f : 0.09f, targetHeight: 0.085f, targetDepth: longDepth ? 0.09f : 0.255f, fillWidth: longDepth ? 0.92f : 0.68f, fillDepth: longDepth ? 0.68f : 0.92f, spreadMultiplier: 0.78f, baseRise: 0.002f, stackRise: 0.0018f, maxBaseScale: defaultMaxBaseScale);
            case DisplayItemShapeClass.Flat:
                return new DisplayItemAutoLayout(DisplayItemShapeClass.Flat, targetWidth: 0.18f, targetHeight: 0.06f, targetDepth: 0.18f, fillWidth: 0.82f, fillDepth: 0.82f, spreadMultiplier: 0.82f, baseRise: 0.002f, stackRise: 0.002f, maxBaseScale: defaultMaxBaseScale);
            case DisplayItemShapeClass.Tall:
                return new DisplayItemAutoLayout(DisplayItemShapeClass.Tall, targetWidth: 0.12f, targetHeight: 0.16f, targetDepth: 0.12f, fillWidth: 0.78f, fillDepth: 0.78f, spreadMultiplier: 0.74f, baseRise: 0.003f, stackRise: 0.002f, maxBaseScale: Math.Min(defaultMaxBaseScale, 1.2f));
            case DisplayItemShapeClass.TinyRound:
                return new DisplayItemAutoLayout(DisplayItemShapeClass.TinyRound, targetWidth: 0.09f, targetHeight: 0.07f, targetDepth: 0.09f, fillWidth: 0.7f, fillDepth: 0.7f, spreadMultiplier: 0.58f, baseRise: 0.0025f, stackRise: 0.002f, maxBaseScale: Math.Min(defaultMaxBaseScale, 1.2f));
            case DisplayItemShapeClass.SmallRound:
                return new DisplayItemAutoLayout(DisplayItemShapeClass.SmallRound, targetWidth: 0.145f, targetHeight: 0.105f, targetDepth: 0.145f, fillWidth: 0.78f, fillDepth: 0.78f, spreadMultiplier: 0.76f, baseRise: 0.003f, stackRise: 0.0022f, maxBaseScale: defaultMaxBaseScale);
            // BdSmallRound uses the same numbers as SmallRound but keeps its own class in the
            // result.
            case DisplayItemShapeClass.BdSmallRound:
                return new DisplayItemAutoLayout(DisplayItemShapeClass.BdSmallRound, targetWidth: 0.145f, targetHeight: 0.105f, targetDepth: 0.145f, fillWidth: 0.78f, fillDepth: 0.78f, spreadMultiplier: 0.76f, baseRise: 0.003f, stackRise: 0.0022f, maxBaseScale: defaultMaxBaseScale);
            // Standard and every other class value end here and are reported as Standard.
            default:
                return new DisplayItemAutoLayout(DisplayItemShapeClass.Standard, targetWidth: 0.16f, targetHeight: 0.1f, targetDepth: 0.16f, fillWidth: 0.88f, fillDepth: 0.88f, spreadMultiplier: 1f, baseRise: 0.004f, stackRise: 0.0025f, maxBaseScale: defaultMaxBaseScale);
        }
    }

    /// <summary>
    /// The keyword helpers run an Ordinal Contains on a code that is already lowercased. A keyword
    /// anywhere in the domain or the path therefore matches, whatever the item's original casing.
    /// </summary>
    private static bool IsLongByCode(string code)
    {
        return code.Contains("carrot", StringComparison.Ordinal)
            || code.Contains("parsnip", StringComparison.Ordinal)
            || code.Contains("cassava", StringComparison.Ordinal)
            || code.Contains("chili", StringComparison.Ordinal)
            || code.Contains("sugarcane", StringComparison.Ordinal)
            || code.Contains("corn", StringComparison.Ordinal)
            || code.Contains("cattailroot", StringComparison.Ordinal)
            || code.Contains("leek", StringComparison.Ordinal);
    }

    private static bool IsTinyRoundByCode(string code)
    {
        return code.Contains("berry", StringComparison.Ordinal)
            || code.Contains("currant", StringComparison.Ordinal)
            || code.Contains("cherry", StringComparison.Ordinal)
            || code.Contains("olive", StringComparison.Ordinal)
            || code.Contains("saguaro", StringComparison.Ordinal);
    }

    private static bool IsLargeRoundByCode(string code)
    {
        return code.Contains("potato", StringComparison.Ordinal)
            || code.Contains("onion", StringComparison.Ordinal)
            || code.Contains("turnip", StringComparison.Ordinal)
            || code.Contains("tomato", StringComparison.Ordinal)
            || code.Contains("apple", StringComparison.Ordinal)
            || code.Contains("orange", StringComparison.Ordinal)
            || code.Contains("peach", StringComparison.Ordinal)
            || code.Contains("mango", StringComparison.Ordinal)
            || code.Contains("pineapple", StringComparison.Ordinal)
            || code.Contains("breadfruit", StringComparison.Ordinal);
    }
}
