/*
 * A stew bowl block that keeps all container and meal behaviour from its base but replaces every
 * shown name with the block's configured display name. Without that attribute, names fall back to
 * the base names, or for info text to the "eternalstew:bowl-name" key. Info text from the base
 * class is post-processed: only the name part before the first ", " is swapped and the rest is
 * kept. Names placed inside info lines are lowercased first.
 */
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace EternalStew;

/// <summary>
/// Bowl container for a single Eternal Stew portion: container behaviour is derived from
/// <see cref="BlockMealStewBonus"/>, while inventory/placed-block text uses the name given by the
/// block's <c>displayNameLangCode</c> attribute.
/// </summary>
public class BlockMealEternalStewBowl : BlockMealStewBonus, IContainedCustomName
{
    public override string GetHeldItemName(ItemStack itemStack)
    {
        // Without a world, an empty array is checked instead of reading the stack's contents;
        // rotten contents override the configured name.
        ItemStack[] contents = api?.World == null ? [] : GetNonEmptyContents(api.World, itemStack);
        if (MealMeshCache.ContentsRotten(contents))
        {
            return Lang.Get("Rotten Food");
        }

        string langCode = Attributes?["displayNameLangCode"]?.AsString(null);
        return !string.IsNullOrEmpty(langCode) ? Lang.Get(langCode) : base.GetHeldItemName(itemStack);
    }

    public override string GetPlacedBlockName(IWorldAccessor world, BlockPos pos)
    {
        string langCode = Attributes?["displayNameLangCode"]?.AsString(null);
        return !string.IsNullOrEmpty(langCode) ? Lang.Get(langCode) : base.GetPlacedBlockName(world, pos);
    }

    /// <summary>
    /// Rewrites only the name on the stack line of the base info so the remaining stat lines stay.
    /// </summary>
    public override string GetPlacedBlockInfo(IWorldAccessor world, BlockPos pos, IPlayer forPlayer)
    {
        string info = base.GetPlacedBlockInfo(world, pos, forPlayer);
        if (string.IsNullOrWhiteSpace(info))
        {
            return info;
        }

        string langCode = Attributes?["displayNameLangCode"]?.AsString(null);
        string displayName = !string.IsNullOrEmpty(langCode) ? Lang.Get(langCode) : Lang.Get("eternalstew:bowl-name");
        // The name is lowercased because it lands inside a sentence-like line.
        return ReplacePlacedStackLine(info, LowercaseFirst(displayName));
    }

    public string GetContainedName(ItemSlot inSlot, int quantity)
    {
        // Contained slots reuse the held-name logic, including the rotten check.
        return GetHeldItemName(inSlot?.Itemstack);
    }

    public string GetContainedInfo(ItemSlot inSlot)
    {
        string info = base.GetContainedInfo(inSlot);
        string langCode = Attributes?["displayNameLangCode"]?.AsString(null);
        string displayName = !string.IsNullOrEmpty(langCode) ? Lang.Get(langCode) : Lang.Get("eternalstew:bowl-name");
        return ReplaceContainedInfoName(info, LowercaseFirst(displayName));
    }

    /// <summary>
    /// Rebuilds only the first <c>"Nx {Bowl name}, …"</c> line (a line with a quantity prefix or naming the
    /// base ceramic bowl, which then gets <c>"1x "</c>); keeps every other line intact.
    /// </summary>
    private static string ReplacePlacedStackLine(string info, string displayName)
    {
        // A single separator is chosen for the rejoin, so if any CRLF appears, all lines are
        // rejoined with CRLF.
        string separator = info.Contains("\r\n", StringComparison.Ordinal) ? "\r\n" : "\n";
        string[] lines = info.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
        for (int i = 0; i < lines.Length; i++)
        {
            string line = lines[i];
            if (string.IsNullOrWhiteSpace(line))
            {
                continue;
            }

            // The leading whitespace is kept so that indented stack lines stay aligned after the
            // rewrite.
            string indent = line[..^line.TrimStart().Length];
            string trimmed = line.TrimStart();
            int quantityEnd = GetQuantityPrefixEnd(trimmed);
            bool isBaseBowl = trimmed.Contains("ceramic bowl", StringComparison.OrdinalIgnoreCase);
            if (quantityEnd < 0 && !isBaseBowl)
            {
                continue;
            }

            // For example, with the name "eternal stew bowl", "2x Ceramic bowl, 1.5 servings"
            // becomes "2x eternal stew bowl, 1.5 servings", and a bare "Ceramic bowl" line becomes
            // "1x eternal stew bowl".
            string quantityPrefix = quantityEnd >= 0 ? trimmed[..quantityEnd] : "1x ";
            int separatorIndex = trimmed.IndexOf(", ", StringComparison.Ordinal);
            string tail = separatorIndex >= 0 ? trimmed[separatorIndex..] : string.Empty;
            lines[i] = $"{indent}{quantityPrefix}{displayName}{tail}";
            // Only the first matching line is rewritten.
            break;
        }

        return string.Join(separator, lines);
    }

    /// <summary>
    /// Container tooltip shape: <c>"{displayName}, {fill}"</c>.
    /// </summary>
    private static string ReplaceContainedInfoName(string info, string displayName)
    {
        if (string.IsNullOrWhiteSpace(info))
        {
            // Empty info still yields the name, so the tooltip never goes blank.
            return displayName;
        }

        int separatorIndex = info.IndexOf(", ", StringComparison.Ordinal);
        if (separatorIndex >= 0)
        {
            return displayName + info[separatorIndex..];
        }

        // Info without ", " is replaced entirely by the name.
        return displayName;
    }

    private static int GetQuantityPrefixEnd(string line)
    {
        // This finds the first "x " anywhere in the line. For example, "12x stew" gives a marker
        // of 2 and a return of 4, while "Box of…" fails because 'B' is not a digit.
        int marker = line.IndexOf("x ", StringComparison.Ordinal);
        // A marker at index 0 means there are no digits before the "x", so the line has no
        // quantity prefix.
        if (marker <= 0)
        {
            return -1;
        }

        for (int i = 0; i < marker; i++)
        {
            if (!char.IsDigit(line[i]))
            {
                return -1;
            }
        }

        return marker + 2;
    }

    private static string LowercaseFirst(string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return value;
        }

        // The invariant culture keeps lowercasing independent of the player's locale.
        return char.ToLowerInvariant(value[0]) + value[1..];
    }
}
