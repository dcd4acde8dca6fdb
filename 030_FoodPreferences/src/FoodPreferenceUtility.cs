/*
 * Reads the ingredient stacks held by a food ItemStack and turns item codes into comparable food
 * codes. ReadIngredients tries sources in a fixed order and stops at the first that yields
 * anything: block container contents, then the pie properties tree, then the "contents" attribute,
 * then "ucontents". Nested attributes are walked with a depth cap, a count cap and a per-read
 * visited set, so shared or cyclic attribute graphs are read only once. Pie crust ingredients are
 * cloned and tagged with an override naming a bread of matching bake state, which IngredientCode
 * then reports in place of the crust's own code. ResolveCollectible maps normalized codes back to
 * collectibles through a per-world cache.
 */
using System;
using System.IO;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Loader;
using System.Text;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.GameContent;

namespace FoodPreferences;

/// <summary>
/// All members are static. The only state that outlives a call is the per-world resolution cache;
/// visit tracking is created fresh for each read.
/// </summary>
public static class FoodPreferenceUtility
{
    private const string ContentsAttributeKey = "contents";
    private const string PiePropertiesAttributeKey = "pieProperties";
    private const string PiePartPropertiesAttributeKey = "inPieProperties";
    private const string PieBakeLevelAttributeKey = "bakeLevel";
    private const string PieRawStateCode = "raw";
    private const string PiePartBakedStateCode = "partbaked";
    private const string PiePerfectStateCode = "perfect";
    private const string PieCharredStateCode = "charred";
    /// <summary>
    /// RemapPieCrustPreferenceCodes writes this key onto cloned crust stacks, and IngredientCode
    /// reads it before anything else, so a tagged stack reports the override instead of its
    /// collectible code.
    /// </summary>
    private const string IngredientCodeOverrideAttributeKey = "foodpreferences:ingredientcodeoverride";
    private const string LegacyContentsAttributeKey = "ucontents";
    /// <summary>
    /// Nested attribute reads return nothing once their depth passes this value, which bounds
    /// recursion on deeply nested or self-referencing trees.
    /// </summary>
    private const int MaxIngredientReadDepth = 8;
    /// <summary>
    /// AddIngredient refuses entries once a list holds this many, and the walkers stop early at
    /// this count, so one read returns at most 64 stacks.
    /// </summary>
    private const int MaxIngredientCount = 64;
    /// <summary>
    /// Keys are held weakly, so each world's cache lives only as long as that world object. Entries
    /// are never removed, and that includes null entries recorded for codes that failed to resolve.
    /// </summary>
    private static readonly ConditionalWeakTable<IWorldAccessor, CollectibleResolutionCache> ResolutionCaches = new ConditionalWeakTable<IWorldAccessor, CollectibleResolutionCache>();
    /// <summary>
    /// NormalizeFoodCode strips these suffixes (with a leading hyphen) from the end of a code's
    /// path. Stacked suffixes are stripped one at a time.
    /// </summary>
    private static readonly string[] VariantSuffixes =
    [
        "north",
        "south",
        "east",
        "west",
        "northeast",
        "northwest",
        "southeast",
        "southwest"
    ];

    /// <summary>
    /// Maps a normalized code to its resolved collectible, or to null when resolution failed. Every
    /// read and write locks the instance itself.
    /// </summary>
    private sealed class CollectibleResolutionCache
    {
        public readonly Dictionary<string, CollectibleObject> CollectiblesByNormalizedCode = new Dictionary<string, CollectibleObject>(StringComparer.Ordinal);
    }

    /// <summary>
    /// Tracks what one ingredient read has already visited, by object identity. The same attribute
    /// or stack reached twice is skipped, which breaks cycles, while separate objects with equal
    /// contents are still each read.
    /// </summary>
    private sealed class IngredientReadContext
    {
        private readonly HashSet<IAttribute> visitedAttributes = new HashSet<IAttribute>(ReferenceComparer<IAttribute>.Instance);
        private readonly HashSet<ItemStack> visitedStacks = new HashSet<ItemStack>(ReferenceComparer<ItemStack>.Instance);

        /// <summary>
        /// Returns false when the attribute was already visited in this read, and callers treat
        /// that as nothing to read.
        /// </summary>
        public bool TryVisitAttribute(IAttribute attribute)
        {
            return visitedAttributes.Add(attribute);
        }

        public bool TryVisitStack(ItemStack stack)
        {
            return visitedStacks.Add(stack);
        }
    }

    /// <summary>
    /// Compares by reference and hashes with RuntimeHelpers.GetHashCode, so any value equality
    /// defined by attributes or stacks is ignored.
    /// </summary>
    private sealed class ReferenceComparer<T> : IEqualityComparer<T> where T : class
    {
        public static readonly ReferenceComparer<T> Instance = new ReferenceComparer<T>();

        public bool Equals(T? x, T? y)
        {
            return ReferenceEquals(x, y);
        }

        public int GetHashCode(T obj)
        {
            return RuntimeHelpers.GetHashCode(obj);
        }
    }

    /// <summary>
    /// Returns null when the entity is null or is not an EntityPlayer.
    /// </summary>
    public static IPlayer? PlayerFromEntity(EntityAgent? entity)
    {
        return (entity as EntityPlayer)?.Player;
    }

    /// <summary>
    /// A non-blank override attribute wins over the collectible code. Both results go through
    /// NormalizeFoodCode. The method returns null for a null stack or one with no resolved code.
    /// </summary>
    public static string? IngredientCode(ItemStack? stack)
    {
        string? overrideCode = stack?.Attributes?.GetString(IngredientCodeOverrideAttributeKey);
        if (!string.IsNullOrWhiteSpace(overrideCode))
        {
            return NormalizeFoodCode(overrideCode);
        }

        string? code = stack?.Collectible?.Code?.ToShortString();
        return code != null ? NormalizeFoodCode(code) : null;
    }

    /// <summary>
    /// Example: " Game:Bread-Spelt-North" is trimmed and lowercased to "game:bread-spelt-north".
    /// The domain is "game" and the path is "bread-spelt-north". "-north" is stripped, leaving
    /// "game:bread-spelt". Null or blank input is returned as is.
    /// </summary>
    public static string? NormalizeFoodCode(string? code)
    {
        if (string.IsNullOrWhiteSpace(code))
        {
            return code;
        }

        string normalized = code.Trim().ToLowerInvariant();
        int colonIndex = normalized.IndexOf(':');
        string domainPrefix = colonIndex >= 0 ? normalized.Substring(0, colonIndex) : string.Empty;
        string path = colonIndex >= 0 ? normalized.Substring(colonIndex + 1) : normalized;

        // Restarts the suffix scan after each strip until nothing matches, so "x-north-west"
        // becomes "x".
        bool stripped = true;
        while (stripped)
        {
            stripped = false;
            foreach (string suffix in VariantSuffixes)
            {
                string variantSuffix = "-" + suffix;
                if (!path.EndsWith(variantSuffix, StringComparison.Ordinal))
                {
                    continue;
                }

                path = path.Substring(0, path.Length - variantSuffix.Length);
                stripped = true;
                break;
            }
        }

        // If stripping would empty the path, as with "game:-north", the code is kept with its
        // suffix rather than reduced to a bare domain.
        if (string.IsNullOrWhiteSpace(path))
        {
            return normalized;
        }

        return colonIndex >= 0 ? domainPrefix + ":" + path : path;
    }

    /// <summary>
    /// Only checks that the keys are present and resolves nothing. A "contents" or "ucontents" key
    /// counts whatever its value, while under "pieProperties" the "contents" entry must be
    /// non-null.
    /// </summary>
    public static bool HasIngredients(ItemStack stack)
    {
        ITreeAttribute? attributes = stack?.Attributes;
        if (attributes == null)
        {
            return false;
        }

        if (attributes.HasAttribute(ContentsAttributeKey) || attributes.HasAttribute(LegacyContentsAttributeKey))
        {
            return true;
        }

        return attributes.GetTreeAttribute(PiePropertiesAttributeKey)?[ContentsAttributeKey] != null;
    }

    /// <summary>
    /// Each call uses a new visit context, so separate reads never share visit state. The stack
    /// itself is never modified; any remapped crusts are clones.
    /// </summary>
    public static List<ItemStack> ReadIngredients(ItemStack stack, IWorldAccessor world)
    {
        List<ItemStack> ingredients = new List<ItemStack>();
        // Dough stacks matched by IsKnownNonFoodDoughContainerState have no ingredients, so the
        // result is an empty list.
        if (stack == null || IsKnownNonFoodDoughContainerState(stack))
        {
            return ingredients;
        }

        IngredientReadContext context = new IngredientReadContext();
        // Marks the root stack as visited, so a container whose contents include that same stack
        // instance does not add itself.
        context.TryVisitStack(stack);

        // Container contents win whenever they give at least one stack. A pie that is also a
        // container still has its crusts remapped here.
        if (TryReadContainerIngredients(stack, world, ingredients, context))
        {
            if (IsPieStack(stack))
            {
                RemapPieCrustPreferenceCodes(stack, world, ingredients);
            }

            return ingredients;
        }

        // Reached when the stack is not a BlockContainer, or when its contents were empty or were
        // all filtered out, which leaves the list empty.
        ITreeAttribute? attributes = stack.Attributes;
        // Registering the root tree stops later nested walks that reach it again from reading it
        // twice.
        if (attributes == null || !context.TryVisitAttribute(attributes))
        {
            return ingredients;
        }

        if (TryReadPieIngredients(stack, attributes, world, ingredients, context))
        {
            return ingredients;
        }

        if (TryReadAttributeIngredients(attributes[ContentsAttributeKey], world, ingredients, context, 1))
        {
            return ingredients;
        }

        // The legacy "ucontents" key is read only when "contents" gave nothing.
        TryReadAttributeIngredients(attributes[LegacyContentsAttributeKey], world, ingredients, context, 1);
        return ingredients;
    }

    /// <summary>
    /// Matches by an exact, case-sensitive domain and a path that contains "pie", "soft" and
    /// "dough" in any order. Matching stacks are excluded both as the stack being read and as any
    /// ingredient found inside one.
    /// </summary>
    public static bool IsKnownNonFoodDoughContainerState(ItemStack? stack)
    {
        AssetLocation? code = stack?.Collectible?.Code;
        if (code == null)
        {
            return false;
        }

        string path = code.Path;
        return string.Equals(code.Domain, "expandedfoods", StringComparison.Ordinal)
               && !string.IsNullOrWhiteSpace(path)
               && path.Contains("pie", StringComparison.Ordinal)
               && path.Contains("soft", StringComparison.Ordinal)
               && path.Contains("dough", StringComparison.Ordinal);
    }

    /// <summary>
    /// Handles only BlockContainer collectibles and takes their contents one level deep. Null
    /// entries and stacks already visited are skipped, and contents of contents are not read.
    /// </summary>
    private static bool TryReadContainerIngredients(ItemStack stack, IWorldAccessor world, List<ItemStack> list, IngredientReadContext context)
    {
        if (stack.Collectible is not BlockContainer container)
        {
            return false;
        }

        ItemStack[]? contentStacks = container.GetContents(world, stack);
        if (contentStacks == null || contentStacks.Length == 0)
        {
            return false;
        }

        foreach (ItemStack contentStack in contentStacks)
        {
            if (contentStack == null || !context.TryVisitStack(contentStack))
            {
                continue;
            }

            AddIngredient(list, contentStack);
            if (list.Count >= MaxIngredientCount)
            {
                break;
            }
        }

        // Can be false even when contents exist, if every entry was null, already visited or a
        // dough stack. ReadIngredients then falls back to the attributes.
        return list.Count > 0;
    }

    /// <summary>
    /// Pie contents are read into a separate list so that only pie entries get the crust remap
    /// before they are merged. Returns false when "pieProperties" is missing, was already visited,
    /// or gave no stacks.
    /// </summary>
    private static bool TryReadPieIngredients(ItemStack pieStack, ITreeAttribute attributes, IWorldAccessor world, List<ItemStack> list, IngredientReadContext context)
    {
        ITreeAttribute? pieAttributes = attributes.GetTreeAttribute(PiePropertiesAttributeKey);
        if (pieAttributes == null || !context.TryVisitAttribute(pieAttributes))
        {
            return false;
        }

        List<ItemStack> pieIngredients = new List<ItemStack>();
        if (!TryReadAttributeIngredients(pieAttributes[ContentsAttributeKey], world, pieIngredients, context, 1))
        {
            return false;
        }

        RemapPieCrustPreferenceCodes(pieStack, world, pieIngredients);
        list.AddRange(pieIngredients);
        return pieIngredients.Count > 0;
    }

    /// <summary>
    /// The bake state is worked out once for the whole pie. Each crust whose bread code is
    /// non-blank is replaced in the list by a clone carrying the override, so the stack stored in
    /// the pie's attributes is left untouched.
    /// </summary>
    private static void RemapPieCrustPreferenceCodes(ItemStack pieStack, IWorldAccessor world, List<ItemStack> pieIngredients)
    {
        string pieBakeState = GetPieBakeState(pieStack);

        for (int i = 0; i < pieIngredients.Count; i++)
        {
            ItemStack ingredient = pieIngredients[i];
            if (!IsPieCrustIngredient(ingredient))
            {
                continue;
            }

            string breadCode = ResolvePieCrustBreadCode(world, ingredient, pieBakeState);

            if (string.IsNullOrWhiteSpace(breadCode))
            {
                continue;
            }

            ItemStack clone = ingredient.Clone();
            // A cloned stack may have no attribute tree, so one is created before the override is
            // written.
            clone.Attributes ??= new TreeAttribute();
            clone.Attributes.SetString(IngredientCodeOverrideAttributeKey, breadCode);
            pieIngredients[i] = clone;
        }
    }

    /// <summary>
    /// A stack counts as a pie if its runtime type's full name contains "GameContent.BlockPie", or
    /// if its code path starts with "pie-".
    /// </summary>
    private static bool IsPieStack(ItemStack stack)
    {
        CollectibleObject? collectible = stack?.Collectible;
        if (collectible == null)
        {
            return false;
        }

        string? collectibleType = collectible.GetType().FullName;
        if (!string.IsNullOrWhiteSpace(collectibleType) &&
            collectibleType.Contains("GameContent.BlockPie", StringComparison.Ordinal))
        {
            return true;
        }

        string? collectiblePath = collectible.Code?.Path;
        return !string.IsNullOrWhiteSpace(collectiblePath) &&
               collectiblePath.StartsWith("pie-", StringComparison.Ordinal);
    }

    /// <summary>
    /// Reads "inPieProperties" from the collectible's JSON attributes. A crust needs that entry to
    /// be present and its part type to be Crust; otherwise the stack is not treated as a crust.
    /// </summary>
    private static bool IsPieCrustIngredient(ItemStack ingredient)
    {
        JsonObject? inPieProperties = ingredient?.ItemAttributes?[PiePartPropertiesAttributeKey];
        InPieProperties? props = inPieProperties?.AsObject<InPieProperties>();
        return props != null && props.PartType == EnumPiePartType.Crust;
    }

    /// <summary>
    /// Returns the first candidate that resolves to a real collectible. If none resolves, it
    /// returns the first candidate generated, and it returns an empty string when there are no
    /// candidates. Example: "game:dough-spelt" in a perfect pie tries "game:bread-spelt-perfect"
    /// first.
    /// </summary>
    private static string ResolvePieCrustBreadCode(IWorldAccessor world, ItemStack crustIngredient, string pieBakeState)
    {
        string crustCode = NormalizeFoodCode(crustIngredient.Collectible?.Code?.ToShortString() ?? string.Empty);
        if (string.IsNullOrWhiteSpace(crustCode))
        {
            return crustCode;
        }

        string firstCandidate = string.Empty;
        foreach (string candidateCode in GetPieCrustBreadCodeCandidates(crustCode, pieBakeState))
        {
            if (string.IsNullOrWhiteSpace(firstCandidate))
            {
                firstCandidate = candidateCode;
            }

            // The candidates are produced lazily, so generation stops at the first code that
            // resolves.
            if (ResolveCollectible(world, candidateCode) != null)
            {
                return candidateCode;
            }
        }

        return firstCandidate;
    }

    /// <summary>
    /// Yields every bread path paired with every state, path by path, without duplicates. The
    /// domain is put back only when the crust code had one.
    /// </summary>
    private static IEnumerable<string> GetPieCrustBreadCodeCandidates(string crustCode, string pieBakeState)
    {
        int separatorIndex = crustCode.IndexOf(':');
        string domain = separatorIndex >= 0 ? crustCode.Substring(0, separatorIndex) : string.Empty;
        string path = separatorIndex >= 0 ? crustCode.Substring(separatorIndex + 1) : crustCode;

        if (string.IsNullOrWhiteSpace(path))
        {
            yield break;
        }

        IEnumerable<string> stateCandidates = GetBreadStateCandidatesForPieState(pieBakeState);
        HashSet<string> seen = new HashSet<string>(StringComparer.Ordinal);

        foreach (string breadPath in GetBreadPathCandidates(path))
        {
            foreach (string state in stateCandidates)
            {
                string statePath = WithBreadState(breadPath, state);
                if (string.IsNullOrWhiteSpace(statePath))
                {
                    continue;
                }

                string candidateCode = separatorIndex >= 0 ? domain + ":" + statePath : statePath;
                if (seen.Add(candidateCode))
                {
                    yield return candidateCode;
                }
            }
        }
    }

    /// <summary>
    /// For a path containing "dough", four replacements are tried. A replacement that finds nothing
    /// gives back the path unchanged, and that is kept too. Example: "dough-spelt" gives
    /// "bread-spelt" and "dough-spelt", then "bread-dough-spelt" and "dough-spelt-bread".
    /// </summary>
    private static IEnumerable<string> GetBreadPathCandidates(string crustPath)
    {
        HashSet<string> seen = new HashSet<string>(StringComparer.Ordinal);
        List<string> candidates = new List<string>();

        void AddCandidate(string? path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return;
            }

            if (seen.Add(path))
            {
                candidates.Add(path);
            }
        }

        if (crustPath.Contains("dough", StringComparison.Ordinal))
        {
            AddCandidate(crustPath.Replace("dough-", "bread-", StringComparison.Ordinal));
            AddCandidate(crustPath.Replace("-dough-", "-bread-", StringComparison.Ordinal));
            AddCandidate(crustPath.Replace("-dough", "-bread", StringComparison.Ordinal));
            AddCandidate(crustPath.Replace("dough", "bread", StringComparison.Ordinal));
        }
        else
        {
            AddCandidate(crustPath);
        }

        // A path with no "bread" in it also gets a bread prefix form and a bread suffix form.
        if (!crustPath.Contains("bread", StringComparison.Ordinal))
        {
            AddCandidate("bread-" + crustPath);
            AddCandidate(crustPath + "-bread");
        }

        foreach (string candidate in candidates)
        {
            yield return candidate;
        }
    }

    /// <summary>
    /// Replaces one trailing known state with the given state, or appends the state if none is
    /// there. Example: "bread-spelt-partbaked" with "perfect" gives "bread-spelt-perfect". A blank
    /// state returns the path unchanged.
    /// </summary>
    private static string WithBreadState(string breadPath, string state)
    {
        if (string.IsNullOrWhiteSpace(breadPath) || string.IsNullOrWhiteSpace(state))
        {
            return breadPath;
        }

        string baseName = breadPath;
        foreach (string knownState in EnumerateBreadStates())
        {
            string suffix = "-" + knownState;
            if (!baseName.EndsWith(suffix, StringComparison.Ordinal))
            {
                continue;
            }

            baseName = baseName.Substring(0, baseName.Length - suffix.Length);
            break;
        }

        return baseName + "-" + state;
    }

    /// <summary>
    /// Preference order for the bread state. A charred pie looks for charred or burnt bread, then
    /// perfect, then partbaked, and never "baked". Raw and partbaked pies start at partbaked. No
    /// order ever yields "raw".
    /// </summary>
    private static IEnumerable<string> GetBreadStateCandidatesForPieState(string pieBakeState)
    {
        if (string.Equals(pieBakeState, PieCharredStateCode, StringComparison.Ordinal))
        {
            yield return PieCharredStateCode;
            yield return "burnt";
            yield return PiePerfectStateCode;
            yield return PiePartBakedStateCode;
            yield break;
        }

        if (string.Equals(pieBakeState, PiePerfectStateCode, StringComparison.Ordinal))
        {
            yield return PiePerfectStateCode;
            yield return "baked";
            yield return PiePartBakedStateCode;
            yield return PieCharredStateCode;
            yield return "burnt";
            yield break;
        }

        yield return PiePartBakedStateCode;
        yield return PiePerfectStateCode;
        yield return "baked";
        yield return PieCharredStateCode;
        yield return "burnt";
    }

    /// <summary>
    /// The states that WithBreadState recognizes and strips from the end of a path. Only the first
    /// match, in this order, is removed.
    /// </summary>
    private static IEnumerable<string> EnumerateBreadStates()
    {
        yield return PieRawStateCode;
        yield return PiePartBakedStateCode;
        yield return PiePerfectStateCode;
        yield return "baked";
        yield return PieCharredStateCode;
        yield return "burnt";
    }

    /// <summary>
    /// The "bakeLevel" attribute decides when it is 1 or more: 3 and above mean charred, 2 means
    /// perfect, 1 means partbaked. A missing, zero or negative level falls back to substrings of
    /// the code path, checked as charred, then perfect, then partbaked, and otherwise the state is
    /// raw.
    /// </summary>
    private static string GetPieBakeState(ItemStack pieStack)
    {
        int bakeLevel = pieStack.Attributes?.GetInt(PieBakeLevelAttributeKey, -1) ?? -1;
        if (bakeLevel >= 3)
        {
            return PieCharredStateCode;
        }

        if (bakeLevel == 2)
        {
            return PiePerfectStateCode;
        }

        if (bakeLevel == 1)
        {
            return PiePartBakedStateCode;
        }

        string? stateCode = pieStack.Collectible?.Code?.Path;
        if (!string.IsNullOrWhiteSpace(stateCode))
        {
            if (stateCode.Contains(PieCharredStateCode, StringComparison.Ordinal))
            {
                return PieCharredStateCode;
            }

            if (stateCode.Contains(PiePerfectStateCode, StringComparison.Ordinal))
            {
                return PiePerfectStateCode;
            }

            if (stateCode.Contains(PiePartBakedStateCode, StringComparison.Ordinal))
            {
                return PiePartBakedStateCode;
            }
        }

        return PieRawStateCode;
    }

    /// <summary>
    /// Handles three shapes: a tree array, an attribute that is itself a stack, and a tree of named
    /// entries. Under container keys, the tree entries are read recursively one level deeper, and
    /// every other entry is tried as a single stack. Returns true only if this call added
    /// something.
    /// </summary>
    private static bool TryReadAttributeIngredients(IAttribute? attribute, IWorldAccessor world, List<ItemStack> list, IngredientReadContext context, int depth)
    {
        if (attribute == null || depth > MaxIngredientReadDepth || list.Count >= MaxIngredientCount)
        {
            return false;
        }

        int originalCount = list.Count;

        if (attribute is TreeArrayAttribute arrayAttribute)
        {
            if (!context.TryVisitAttribute(attribute))
            {
                return false;
            }

            TreeAttribute[]? stackTrees = arrayAttribute.value;
            foreach (TreeAttribute? stackTree in stackTrees ?? Array.Empty<TreeAttribute>())
            {
                if (stackTree == null)
                {
                    continue;
                }

                // An array element that is not a stack itself is searched one level deeper, under
                // its container keys only.
                if (!TryAddAttributeIngredient(stackTree, world, list, context, depth))
                {
                    TryReadNestedIngredientContainers(stackTree, world, list, context, depth + 1);
                }

                if (list.Count >= MaxIngredientCount)
                {
                    break;
                }
            }

            return list.Count > originalCount;
        }

        // TryAddAttributeIngredient marks a tree as visited only if the tree has an "itemstack"
        // entry or a "code", so a plain tree still passes the visit check below.
        if (TryAddAttributeIngredient(attribute, world, list, context, depth))
        {
            return true;
        }

        if (attribute is not ITreeAttribute tree)
        {
            return false;
        }

        if (!context.TryVisitAttribute(attribute))
        {
            return false;
        }

        foreach (KeyValuePair<string, IAttribute> pair in tree)
        {
            if (pair.Value == null)
            {
                continue;
            }

            if (IsIngredientContainerKey(pair.Key))
            {
                TryReadAttributeIngredients(pair.Value, world, list, context, depth + 1);
            }
            else
            {
                TryAddAttributeIngredient(pair.Value, world, list, context, depth);
            }

            if (list.Count >= MaxIngredientCount)
            {
                break;
            }
        }

        return list.Count > originalCount;
    }

    /// <summary>
    /// The public entry point starts at depth 0 with its own context, so it never shares visit
    /// state with an ingredient read.
    /// </summary>
    public static ItemStack? ToItemstack(this IAttribute attribute, IWorldAccessor world)
    {
        return ToItemstack(attribute, world, new IngredientReadContext(), 0);
    }

    /// <summary>
    /// Parses one level deeper than the caller's depth and appends the result through
    /// AddIngredient. Returns false only when nothing could be parsed.
    /// </summary>
    private static bool TryAddAttributeIngredient(IAttribute attribute, IWorldAccessor world, List<ItemStack> list, IngredientReadContext context, int depth)
    {
        ItemStack? stack = ToItemstack(attribute, world, context, depth + 1);
        if (stack == null)
        {
            return false;
        }

        AddIngredient(list, stack);
        return true;
    }

    /// <summary>
    /// Silently drops additions once the cap is reached, and drops dough stacks.
    /// </summary>
    private static void AddIngredient(List<ItemStack> list, ItemStack ingredient)
    {
        if (list.Count >= MaxIngredientCount || IsKnownNonFoodDoughContainerState(ingredient))
        {
            return;
        }

        list.Add(ingredient);
    }

    /// <summary>
    /// Keys whose values are treated as nested ingredient sources rather than as single stacks.
    /// </summary>
    private static bool IsIngredientContainerKey(string key)
    {
        return string.Equals(key, ContentsAttributeKey, StringComparison.Ordinal)
               || string.Equals(key, LegacyContentsAttributeKey, StringComparison.Ordinal)
               || string.Equals(key, PiePropertiesAttributeKey, StringComparison.Ordinal)
               || string.Equals(key, "itemstack", StringComparison.Ordinal);
    }

    /// <summary>
    /// Searches only the container keys of a tree and ignores every other entry.
    /// </summary>
    private static void TryReadNestedIngredientContainers(ITreeAttribute tree, IWorldAccessor world, List<ItemStack> list, IngredientReadContext context, int depth)
    {
        if (depth > MaxIngredientReadDepth || list.Count >= MaxIngredientCount)
        {
            return;
        }

        foreach (KeyValuePair<string, IAttribute> pair in tree)
        {
            if (!IsIngredientContainerKey(pair.Key))
            {
                continue;
            }

            TryReadAttributeIngredients(pair.Value, world, list, context, depth);
            if (list.Count >= MaxIngredientCount)
            {
                return;
            }
        }
    }

    /// <summary>
    /// An ItemstackAttribute gives back its stored stack as is, after resolving it against the
    /// world if needed. A tree with an "itemstack" entry is unwrapped. A tree with a "code" builds
    /// a new stack from the normalized code.
    /// </summary>
    private static ItemStack? ToItemstack(IAttribute attribute, IWorldAccessor world, IngredientReadContext context, int depth)
    {
        if (attribute == null)
        {
            return null;
        }

        if (depth > MaxIngredientReadDepth)
        {
            return null;
        }

        if (attribute is ItemstackAttribute itemstackAttribute)
        {
            if (!context.TryVisitAttribute(attribute))
            {
                return null;
            }

            ItemStack value = itemstackAttribute.value;
            // The stack instance is also recorded as visited, so the same stack reached through
            // two attributes is returned only once per read.
            if (value == null || !context.TryVisitStack(value))
            {
                return null;
            }

            if (value.Collectible == null && !value.ResolveBlockOrItem(world))
            {
                return null;
            }

            return value.Collectible == null || IsKnownNonFoodDoughContainerState(value) ? null : value;
        }

        if (attribute is not ITreeAttribute tree)
        {
            return null;
        }

        IAttribute? nested = tree["itemstack"];
        if (nested != null)
        {
            if (!context.TryVisitAttribute(attribute))
            {
                return null;
            }

            return ToItemstack(nested, world, context, depth + 1);
        }

        string? stackCode = tree.GetString("code");
        if (string.IsNullOrWhiteSpace(stackCode))
        {
            return null;
        }

        if (!context.TryVisitAttribute(attribute))
        {
            return null;
        }

        CollectibleObject? collectible = ResolveCollectible(world, stackCode);
        if (collectible == null)
        {
            return null;
        }

        // A quantity below 1 becomes 1. When "quantity" is missing, "stacksize" is used:
        // "stacksize" 4 gives 4, and "quantity" 0 gives 1.
        int size = Math.Max(1, tree.GetInt("quantity", tree.GetInt("stacksize", 1)));
        ItemStack stack = new ItemStack(collectible, size);

        // Attributes are copied only when they are small and hold no ingredient keys, so a built
        // stack never carries nested contents.
        if (tree["attributes"] is ITreeAttribute attributeTree && CanCloneStackAttributes(attributeTree, depth + 1))
        {
            stack.Attributes = attributeTree.Clone();
        }

        stack.ResolveBlockOrItem(world);
        return stack.Collectible == null ? null : stack;
    }

    /// <summary>
    /// Checks the cache first, including cached nulls. Then it tries an item lookup, then a block
    /// lookup, then a scan of every collectible whose normalized code matches. If both "x-east" and
    /// "x-north" normalize to "x", the ordinally smaller "x-east" is chosen. The lock is released
    /// between the cache check and the store, so concurrent misses on one code may each resolve it.
    /// </summary>
    public static CollectibleObject? ResolveCollectible(IWorldAccessor world, string code)
    {
        string normalizedCode = NormalizeFoodCode(code);
        if (string.IsNullOrWhiteSpace(normalizedCode))
        {
            return null;
        }

        CollectibleResolutionCache cache = ResolutionCaches.GetOrCreateValue(world);
        lock (cache)
        {
            if (cache.CollectiblesByNormalizedCode.TryGetValue(normalizedCode, out CollectibleObject cachedCollectible))
            {
                return cachedCollectible;
            }
        }

        // Codes that cannot form a valid location are cached as null, so they are not parsed
        // again.
        AssetLocation location = AssetLocation.CreateOrNull(normalizedCode);
        if (location == null || !location.Valid)
        {
            CacheResolvedCollectible(cache, normalizedCode, null);
            return null;
        }

        CollectibleObject? collectible = world.GetItem(location) ?? (CollectibleObject?)world.GetBlock(location);
        if (collectible != null)
        {
            CacheResolvedCollectible(cache, normalizedCode, collectible);
            return collectible;
        }

        CollectibleObject? fallback = null;
        string fallbackCode = string.Empty;
        // This full scan runs only on a cache miss, and its outcome is cached, null included.
        foreach (CollectibleObject candidate in world.Collectibles)
        {
            string? candidateCode = candidate?.Code?.ToShortString();
            if (string.IsNullOrWhiteSpace(candidateCode))
            {
                continue;
            }

            string normalizedCandidateCode = NormalizeFoodCode(candidateCode!);
            if (!string.Equals(normalizedCandidateCode, normalizedCode, StringComparison.Ordinal))
            {
                continue;
            }

            if (fallback == null || string.CompareOrdinal(candidateCode, fallbackCode) < 0)
            {
                fallback = candidate;
                fallbackCode = candidateCode!;
            }
        }

        CacheResolvedCollectible(cache, normalizedCode, fallback);
        return fallback;
    }

    /// <summary>
    /// Requires the nesting depth to be within the cap, at most 64 entries, and none of the
    /// ingredient container keys.
    /// </summary>
    private static bool CanCloneStackAttributes(ITreeAttribute attributeTree, int depth)
    {
        return depth <= MaxIngredientReadDepth
               && attributeTree.Count <= MaxIngredientCount
               && !attributeTree.HasAttribute(ContentsAttributeKey)
               && !attributeTree.HasAttribute(LegacyContentsAttributeKey)
               && !attributeTree.HasAttribute(PiePropertiesAttributeKey);
    }

    /// <summary>
    /// Also stores null values, which ResolveCollectible then returns as a cache hit.
    /// </summary>
    private static void CacheResolvedCollectible(CollectibleResolutionCache cache, string normalizedCode, CollectibleObject? collectible)
    {
        lock (cache)
        {
            cache.CollectiblesByNormalizedCode[normalizedCode] = collectible;
        }
    }

    /// <summary>
    /// Wraps the line in a font tag with the given color and adds a newline. Both the line and the
    /// color are inserted as is.
    /// </summary>
    public static void AppendColoredLine(StringBuilder dsc, string line, string colorHex)
    {
        dsc.AppendLine($"<font color=\"{colorHex}\">{line}</font>");
    }
}
