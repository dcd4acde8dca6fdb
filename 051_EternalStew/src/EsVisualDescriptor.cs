/*
 * Describes how a meal's contents look: a layout, broth and rot flags, and weighted ingredients
 * with category, token and source code. The descriptor is stored as an "esVisualDescriptor"
 * subtree in stack attributes and read back from it. GetCacheKey turns it into a string that
 * ignores weights. SaveToAttributes removes the subtree when nothing is renderable, and
 * FromAttributes returns null when the subtree is missing or the layout lies outside 0–6.
 */
using System;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;

namespace EternalStew;

/// <summary>
/// Immutable. Null strings become empty, and the source code is stored as a clone, so later changes
/// to the caller's AssetLocation do not reach it.
/// </summary>
public sealed class EsVisualIngredient
{
    public string BroadCategory { get; }
    public string VisualToken { get; }
    public AssetLocation SourceCode { get; }
    public float Weight { get; }

    public EsVisualIngredient(string broadCategory, string visualToken, AssetLocation sourceCode, float weight)
    {
        BroadCategory = broadCategory ?? string.Empty;
        VisualToken = visualToken ?? string.Empty;
        SourceCode = sourceCode?.Clone();
        Weight = weight;
    }
}

public sealed class EsVisualDescriptor
{
    public const string AttributeKey = "esVisualDescriptor";

    public EsMealVisualLayout Layout { get; }
    public bool HasBroth { get; }
    public bool Rotten { get; }
    public EsVisualIngredient[] Ingredients { get; }

    /// <summary>
    /// Rot or broth alone counts as renderable, even with no ingredients.
    /// </summary>
    public bool HasRenderableContents =>
        Rotten || HasBroth || (Ingredients?.Length ?? 0) > 0;

    public EsVisualDescriptor(
        EsMealVisualLayout layout,
        bool hasBroth,
        bool rotten,
        EsVisualIngredient[] ingredients)
    {
        Layout = layout;
        HasBroth = hasBroth;
        Rotten = rotten;
        Ingredients = ingredients ?? Array.Empty<EsVisualIngredient>();
    }

    /// <summary>
    /// Example: layout, then "1" or "0" for broth and for rot, then "category:token:code" for each
    /// ingredient, all joined with "|". Weight is left out, so ingredients that differ only by
    /// weight share a key. Null ingredients become "::".
    /// </summary>
    public string GetCacheKey()
    {
        var parts = new string[Ingredients.Length + 3];
        parts[0] = Layout.ToString();
        parts[1] = HasBroth ? "1" : "0";
        parts[2] = Rotten ? "1" : "0";

        for (int i = 0; i < Ingredients.Length; i++)
        {
            var ing = Ingredients[i];
            parts[i + 3] =
                (ing?.BroadCategory ?? string.Empty) + ":" +
                (ing?.VisualToken ?? string.Empty) + ":" +
                (ing?.SourceCode?.ToShortString() ?? string.Empty);
        }

        return string.Join("|", parts);
    }

    public static readonly EsVisualDescriptor Empty = new(
        EsMealVisualLayout.None,
        false,
        false,
        Array.Empty<EsVisualIngredient>());

    public static EsVisualDescriptor FromAttributes(ITreeAttribute attrs)
    {
        var tree = attrs?.GetTreeAttribute(AttributeKey);
        if (tree == null) return null;

        // A missing or out-of-range layout rejects the whole descriptor instead of falling back to
        // a default.
        int layout = tree.GetInt("layout", -1);
        if (layout < 0 || layout > 6)
            return null;

        int len = tree.GetInt("len", 0);
        // The array length comes from len. Missing entries leave null slots, which GetCacheKey and
        // SaveToAttributes both tolerate.
        var ingredients = new EsVisualIngredient[len];

        for (int i = 0; i < len; i++)
        {
            var entry = tree["ingredient" + i] as ITreeAttribute;
            if (entry == null) continue;

            string sourceCode = entry.GetString("sourceCode", null);
            AssetLocation loc = string.IsNullOrWhiteSpace(sourceCode)
                ? null
                : new AssetLocation(sourceCode);

            ingredients[i] = new EsVisualIngredient(
                entry.GetString("broadCategory", null),
                entry.GetString("visualToken", null),
                loc,
                entry.GetFloat("weight", 0f));
        }

        return new EsVisualDescriptor(
            (EsMealVisualLayout)layout,
            tree.GetBool("hasBroth", false),
            tree.GetBool("rotten", false),
            ingredients);
    }

    public static void SaveToAttributes(ItemStack stack, EsVisualDescriptor descriptor)
    {
        if (stack == null) return;

        if (stack.Attributes is not TreeAttribute root)
        {
            root = new TreeAttribute();
            stack.Attributes = root;
        }

        // A descriptor with nothing renderable removes any stored subtree instead of writing an
        // empty one.
        if (descriptor == null || !descriptor.HasRenderableContents)
        {
            root.RemoveAttribute(AttributeKey);
            return;
        }

        var tree = new TreeAttribute();
        tree.SetInt("layout", (int)descriptor.Layout);
        tree.SetBool("hasBroth", descriptor.HasBroth);
        tree.SetBool("rotten", descriptor.Rotten);
        tree.SetInt("len", descriptor.Ingredients?.Length ?? 0);

        for (int i = 0; i < descriptor.Ingredients.Length; i++)
        {
            var ing = descriptor.Ingredients[i];
            var entry = new TreeAttribute();

            // Blank strings and a null source code are not written. FromAttributes reads them back
            // as null, and the constructor turns those into empty strings, so a round trip keeps
            // the same values.
            if (!string.IsNullOrWhiteSpace(ing?.BroadCategory))
                entry.SetString("broadCategory", ing.BroadCategory);

            if (!string.IsNullOrWhiteSpace(ing?.VisualToken))
                entry.SetString("visualToken", ing.VisualToken);

            if (ing?.SourceCode != null)
                entry.SetString("sourceCode", ing.SourceCode.ToShortString());

            entry.SetFloat("weight", ing?.Weight ?? 0f);
            tree["ingredient" + i] = entry;
        }

        root[AttributeKey] = tree;
    }
}
