/*
 * Keeps each ingredient's per-serving amount as a float in the "es_portion" attribute, while
 * StackSize holds that amount rounded, with a minimum of 1. NormalizeToPerServing divides cooked
 * stacks by the serving count, BlendServingContents averages two per-serving lists weighted by
 * their serving counts, and ScaleServingStacks multiplies portions. The blend and scale paths end
 * in CompactServingStacks, which merges stacks sharing a GetServingStackKey key and keeps the
 * largest portions up to maxStacks. Most paths clone stacks and remove "transitionstate", which
 * would otherwise become part of the key. EstimateStacksNutrition weights per-item nutrition by
 * portion, and FinalizeBowlStacks uses it after swapping in smelted forms and removing the mod's
 * attributes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.GameContent;

namespace EternalStew;

/// <summary>
/// Per-serving portion fractions (es_portion on each ingredient stack), stew stacking, and soup-style blending.
/// </summary>
public static class EsStewServingMath
{
    /// <summary>
    /// Fractional per-serving amount. GetServingStackKey leaves it out of the key, so stacks that
    /// differ only in amount merge.
    /// </summary>
    private const string PortionKey = "es_portion";
    private const string InternalKey = "es_internal";
    private const string SatietyKey = "es_satiety";
    private const string HealthKey = "es_health";

    /// <summary>
    /// Null entries stay null in the output. Each non-null entry is a clone without
    /// "transitionstate", so the source array's stacks keep their spoilage state.
    /// </summary>
    public static ItemStack[] CloneStacks(ItemStack[] stacks)
    {
        if (stacks == null || stacks.Length == 0) return Array.Empty<ItemStack>();
        var outStacks = new ItemStack[stacks.Length];
        for (int i = 0; i < stacks.Length; i++)
        {
            outStacks[i] = stacks[i]?.Clone();
            StripSpoilageMetadata(outStacks[i]);
        }
        return outStacks;
    }

    public static void StripSpoilageMetadata(ItemStack stack)
    {
        if (stack?.Attributes == null) return;
        stack.Attributes.RemoveAttribute("transitionstate");
    }

    public static void StripSpoilageMetadata(ItemStack[] stacks)
    {
        if (stacks == null) return;
        for (int i = 0; i < stacks.Length; i++)
            StripSpoilageMetadata(stacks[i]);
    }

    /// <summary>
    /// Reads the layout that WriteServingStacks produces: "len", plus one "item{i}" subtree per
    /// slot holding "stack". A missing slot or a slot that is not a TreeAttribute leaves null, so
    /// the result length always equals len. ResolveBlockOrItem binds each stack to the world's
    /// collectible before it is used.
    /// </summary>
    public static ItemStack[] DeserializeServingStacks(ITreeAttribute tree, IWorldAccessor world)
    {
        if (tree == null) return Array.Empty<ItemStack>();
        int n = tree.GetInt("len", 0);
        if (n <= 0) return Array.Empty<ItemStack>();
        var stacks = new ItemStack[n];
        for (int i = 0; i < n; i++)
        {
            var sub = tree["item" + i] as TreeAttribute;
            var stack = sub?.GetItemstack("stack", null);
            stack?.ResolveBlockOrItem(world);
            StripSpoilageMetadata(stack);
            stacks[i] = stack;
        }

        return stacks;
    }

    /// <summary>
    /// A null array writes len 0. Slot subtrees beyond n from an earlier write stay in the tree,
    /// but DeserializeServingStacks stops at len.
    /// </summary>
    public static void WriteServingStacks(TreeAttribute intoTree, ItemStack[] stacks)
    {
        if (intoTree == null) return;
        int n = stacks?.Length ?? 0;
        intoTree.SetInt("len", n);
        for (int i = 0; i < n; i++)
        {
            var sub = new TreeAttribute();
            sub.SetItemstack("stack", stacks![i]);
            intoTree["item" + i] = sub;
        }
    }

    /// <summary>
    /// Merges two per-serving ingredient stack lists: total portions of each ingredient key are weighted by
    /// <paramref name="existingServings"/> vs <paramref name="newServings"/>, then divided by the combined serving count.
    /// Resolved ingredient metadata is copied onto the merged templates.
    /// </summary>
    public static ItemStack[] BlendServingContents(
        ItemStack[] existing,
        int existingServings,
        ItemStack[] perServing,
        int newServings,
        int maxStacks = 6)
    {
        // Returns empty only when neither side has anything. One non-empty side is enough to
        // continue.
        if ((existing == null || existing.Length == 0 || existingServings <= 0)
            && (perServing == null || perServing.Length == 0))
            return Array.Empty<ItemStack>();

        // Negative serving counts clamp to 0, and total becomes the divisor for every averaged
        // portion.
        int es = Math.Max(0, existingServings);
        int ns = Math.Max(0, newServings);
        int total = es + ns;
        if (total <= 0) return Array.Empty<ItemStack>();

        var portionTotals = new Dictionary<string, float>(StringComparer.Ordinal);
        var templates = new Dictionary<string, ItemStack>(StringComparer.Ordinal);

        // Sums portion × servings per key. The first stack seen for a key is cloned as its
        // template, and later stacks copy resolved metadata onto that template. Note that
        // "transitionstate" is removed from the caller's input stacks in place.
        void Add(ItemStack[] stacks, int servingsMultiplier)
        {
            if (stacks == null || servingsMultiplier <= 0) return;
            for (int i = 0; i < stacks.Length; i++)
            {
                var s = stacks[i];
                if (s == null || s.StackSize <= 0) continue;
                StripSpoilageMetadata(s);
                var key = GetServingStackKey(s);
                float w = GetPerServingPortion(s) * servingsMultiplier;
                if (portionTotals.TryGetValue(key, out var cur))
                {
                    portionTotals[key] = cur + w;
                    if (templates.TryGetValue(key, out var tpl))
                        EsStewBalance.CopyResolvedMetadata(s, tpl);
                }
                else
                {
                    portionTotals[key] = w;
                    var t = s.Clone();
                    StripSpoilageMetadata(t);
                    templates[key] = t;
                }
            }
        }

        Add(existing, es);
        Add(perServing, ns);

        var rows = new List<ItemStack>();
        foreach (var kv in portionTotals)
        {
            var portion = kv.Value;
            if (portion <= 0) continue;
            if (!templates.TryGetValue(kv.Key, out var tpl)) continue;
            // Example: existing covers 4 servings with a carrot portion of 0.5, giving 2, and new
            // covers 2 servings with a portion of 2, giving 4. The total of 6 over 6 servings
            // averages to 1.0.
            var avg = portion / total;
            if (avg <= 0f) continue;

            var stack = tpl.Clone();
            StripSpoilageMetadata(stack);
            SetPerServingPortion(stack, avg);
            // Math.Round rounds half to even, so 2.5 gives 2 and 0.4 is raised to 1. The exact
            // amount remains in es_portion.
            stack.StackSize = Math.Max(1, (int)Math.Round(avg));
            rows.Add(stack);
        }

        return CompactServingStacks(rows, maxStacks).ToArray();
    }

    /// <summary>
    /// Uses StackSize as the amount and ignores any existing es_portion. Example: 5 carrots over 4
    /// servings gives a portion of 1.25 and a StackSize of 1.
    /// </summary>
    public static ItemStack[] NormalizeToPerServing(ItemStack[] cookedStacks, int servingsCount)
    {
        if (cookedStacks == null || cookedStacks.Length == 0 || servingsCount <= 0)
            return Array.Empty<ItemStack>();

        var rows = new List<ItemStack>();
        for (int i = 0; i < cookedStacks.Length; i++)
        {
            var s = cookedStacks[i];
            if (s == null || s.StackSize <= 0) continue;

            var clone = s.Clone();
            StripSpoilageMetadata(clone);
            float portion = (float)s.StackSize / servingsCount;
            if (portion <= 0f) continue;

            clone.StackSize = Math.Max(1, (int)Math.Round(portion));
            SetPerServingPortion(clone, portion);
            rows.Add(clone);
        }

        return rows.ToArray();
    }

    /// <summary>
    /// The first stack for a key is cloned with its StackSize set from its portion. Later stacks
    /// with the same key add their portion to it and copy resolved metadata onto it. If the first
    /// stack has no es_portion, its StackSize serves as the portion through the fallback in
    /// GetPerServingPortion.
    /// </summary>
    public static List<ItemStack> CompactServingStacks(IEnumerable<ItemStack> perServing, int maxStacks = 6)
    {
        var merged = new Dictionary<string, ItemStack>(StringComparer.Ordinal);

        if (perServing != null)
        {
            foreach (var stack in perServing)
            {
                if (stack == null || stack.StackSize <= 0) continue;
                // Removes "transitionstate" from the caller's stacks in place, before the key is
                // computed.
                StripSpoilageMetadata(stack);

                var key = GetServingStackKey(stack);
                if (!merged.TryGetValue(key, out var existing))
                {
                    existing = stack.Clone();
                    StripSpoilageMetadata(existing);
                    float basePortion0 = GetPerServingPortion(existing);
                    existing.StackSize = Math.Max(1, (int)Math.Round(basePortion0));
                    merged[key] = existing;
                    continue;
                }

                float oldPortion = GetPerServingPortion(existing);
                float addPortion = GetPerServingPortion(stack);
                float combinedPortion = oldPortion + addPortion;

                SetPerServingPortion(existing, combinedPortion);

                existing.StackSize = Math.Max(1, (int)Math.Round(combinedPortion));
                EsStewBalance.CopyResolvedMetadata(stack, existing);
            }
        }

        var rows = merged.Values
            .Where(s => s != null && s.StackSize > 0)
            .Select(s => { var clone = s.Clone(); StripSpoilageMetadata(clone); return clone; })
            .ToList();

        // When there are too many rows, only the maxStacks rows with the largest portions are
        // kept. A maxStacks of zero or less disables the trim.
        if (maxStacks > 0 && rows.Count > maxStacks)
            rows = rows.OrderByDescending(s => GetPerServingPortion(s)).Take(maxStacks).Select(s => s.Clone()).ToList();

        return rows;
    }

    /// <summary>
    /// Lottery only: bundles ingredients in order until their estimated satiety reaches
    /// <paramref name="minSatiety"/>; once the minimum is met, ingredients that would push the
    /// bundle past <paramref name="maxSatiety"/> are skipped.
    /// </summary>
    public static IEnumerable<ItemStack> CompactServingStacksForLottery(
        IWorldAccessor world,
        IEnumerable<ItemStack> perServing,
        float maxSatiety = 1200f,
        float minSatiety = 300f,
        int maxStacks = 6)
    {
        if (perServing == null) return Array.Empty<ItemStack>();
        // With no world, nutrition cannot be estimated, so this falls back to plain compaction.
        if (world == null) return CompactServingStacks(perServing, maxStacks);

        var working = new List<ItemStack>();
        var workingValues = new List<float>();

        foreach (var stack in perServing)
        {
            if (stack == null || stack.StackSize <= 0) continue;

            var item = stack.Clone();
            StripSpoilageMetadata(item);

            // Satiety is per-item nutrition times this stack's portion, so a portion of 0.5 halves
            // it.
            EstimateStacksNutrition(world, new[] { item }, null, out var satiety, out _);

            // Defensive fallback: if nutrition is somehow null/zero but we do have an ingredient,
            // keep a tiny value so the lottery does not drop the ingredient entirely.
            if (satiety <= 0f)
                satiety = Math.Max(1f, GetPerServingPortion(stack));

            working.Add(item);
            workingValues.Add(satiety);
        }

        if (working.Count == 0) return Array.Empty<ItemStack>();

        var lottery = new List<ItemStack>();

        float carried = 0f;

        // First pass: choose ingredients that fit under a useful cap.
        for (int i = 0; i < working.Count && lottery.Count < maxStacks; i++)
        {
            float sat = workingValues[i];

            // The first ingredient is always taken. While carried is still under minSatiety,
            // ingredients are taken even if they pass the cap. Example with a max of 1200 and a
            // min of 300: values 200, 500 and 800 take the first two (carried 700) and skip 800,
            // because 1500 exceeds the cap. Values 100 and 1500 take both, because 100 is still
            // under the minimum.
            bool wouldOvershoot = lottery.Count > 0 && (carried + sat) > maxSatiety;
            bool stillTooSmall = carried < minSatiety;

            if (wouldOvershoot && !stillTooSmall)
                continue;

            lottery.Add(working[i]);
            carried += sat;
        }

        // The first pass adds nothing only when maxStacks is zero or less. In that case the first
        // ingredient is kept anyway.
        if (lottery.Count == 0)
        {
            lottery.Add(working[0]);
            carried = workingValues[0];
        }

        if (carried < minSatiety)
        {
            int lotteryIndex = lottery.Count;
            for (int i = lotteryIndex; i < working.Count && lottery.Count < maxStacks; i++)
            {
                lottery.Add(working[i]);
                carried += workingValues[i];
                if (carried >= minSatiety)
                    break;
            }
        }

        return CompactServingStacks(lottery, maxStacks);
    }

    /// <summary>
    /// Scales each per-serving portion by <paramref name="servingMultiplier"/> and compacts the result.
    /// </summary>
    public static ItemStack[] ScaleServingStacks(
        IEnumerable<ItemStack> perServing,
        float servingMultiplier,
        int maxStacks = 6)
    {
        // Example: a portion of 0.5 scaled by 3 becomes 1.5, with a StackSize of 2. Portions at or
        // below 0.0001, either before or after scaling, are dropped.
        if (perServing == null || servingMultiplier <= 0f) return Array.Empty<ItemStack>();

        var rows = new List<ItemStack>();
        foreach (var src in perServing)
        {
            if (src == null) continue;
            float baseP = GetPerServingPortion(src);
            if (baseP <= 0.0001f) continue;
            float newP = baseP * servingMultiplier;
            if (newP <= 0.0001f) continue;

            var clone = src.Clone();
            StripSpoilageMetadata(clone);
            SetPerServingPortion(clone, newP);
            // Clamping to 1 before rounding turns a portion of 0.3 into a StackSize of 1 rather
            // than 0.
            int sz = (int)Math.Round(Math.Max(1f, newP));
            clone.StackSize = Math.Max(1, sz);
            rows.Add(clone);
        }

        return CompactServingStacks(rows, maxStacks).ToArray();
    }

    /// <summary>
    /// The key is the collectible code, or else the block code, plus the attributes as JSON,
    /// separated by "|". For TreeAttribute, a clone is serialized without es_portion and the two
    /// visual attributes, so those never split keys. A null stack gives an empty key.
    /// </summary>
    public static string GetServingStackKey(ItemStack stack)
    {
        if (stack == null) return string.Empty;

        string baseCode = stack.Collectible?.Code?.ToString()
                          ?? stack.Block?.Code?.ToString()
                          ?? string.Empty;

        string attrs = string.Empty;
        if (stack.Attributes is TreeAttribute tree)
        {
            var clone = tree.Clone() as TreeAttribute ?? new TreeAttribute();
            clone.RemoveAttribute(PortionKey);
            clone.RemoveAttribute("es_ingBroadCategory");
            clone.RemoveAttribute("es_ingVisualToken");
            attrs = clone.ToJsonToken()?.ToString() ?? string.Empty;
        }
        else if (stack.Attributes != null)
        {
            // Attributes that are not a TreeAttribute are serialized whole, including any portion.
            attrs = stack.Attributes.ToJsonToken()?.ToString() ?? string.Empty;
        }

        return $"{baseCode}|{attrs}";
    }

    /// <summary>
    /// When es_portion is missing, the stack counts as StackSize whole items.
    /// </summary>
    public static float GetPerServingPortion(ItemStack stack)
    {
        if (stack == null) return 0f;
        var attrs = stack.Attributes as TreeAttribute;
        return attrs != null ? attrs.GetFloat(PortionKey, stack.StackSize) : stack.StackSize;
    }

    /// <summary>
    /// A portion of zero or less removes the attribute, so readers fall back to StackSize.
    /// </summary>
    public static void SetPerServingPortion(ItemStack stack, float portion)
    {
        if (stack == null) return;
        if (stack.Attributes is not TreeAttribute attrs)
        {
            attrs = new TreeAttribute();
            stack.Attributes = attrs;
        }

        if (portion <= 0f) attrs.RemoveAttribute(PortionKey);
        else attrs.SetFloat(PortionKey, portion);
    }

    /// <summary>
    /// Resolves each raw stack to its smelted form where one exists, strips spoilage and mod metadata,
    /// and estimates the total nutrition of the resulting bowl contents.
    /// </summary>
    public static ItemStack[] FinalizeBowlStacks(IWorldAccessor world, ItemStack[] rawStacks, out float satiety, out float health)
    {
        // Both outputs start at 0, so an empty or null input reports no nutrition.
        satiety = 0f;
        health = 0f;
        if (rawStacks == null || rawStacks.Length == 0) return Array.Empty<ItemStack>();

        var resolved = new ItemStack[rawStacks.Length];
        for (int i = 0; i < rawStacks.Length; i++)
        {
            var raw = rawStacks[i];
            if (raw == null) continue;

            // If a smelted form exists, it replaces the raw stack and brings its own attributes,
            // keeping the raw StackSize with a minimum of 1. Null raw entries stay null and are
            // skipped when nutrition is estimated.
            var smelted = raw.Collectible?.CombustibleProps?.SmeltedStack?.ResolvedItemstack;
            ItemStack item;
            if (smelted != null)
            {
                item = smelted.Clone();
                item.StackSize = Math.Max(1, raw.StackSize);
            }
            else
            {
                item = raw.Clone();
            }

            StripSpoilageMetadata(item);
            StripEternalMetadata(item);
            if (item.StackSize <= 0) item.StackSize = 1;

            resolved[i] = item;
        }

        // StripEternalMetadata has removed es_portion, so each stack's portion here is its
        // StackSize. A raw stack of 2 with es_portion 0.5 therefore counts as 2.
        EstimateStacksNutrition(world, resolved, null, out satiety, out health);

        return resolved;
    }

    /// <summary>
    /// Nutrition properties are looked up for a clone of size 1 and scaled by the portion. Example:
    /// a satiety of 100 at a portion of 1.5 adds 150. A null or empty world or array leaves both at
    /// 0.
    /// </summary>
    public static void EstimateStacksNutrition(
        IWorldAccessor world,
        ItemStack[] stacks,
        EntityAgent eater,
        out float satiety,
        out float health)
    {
        satiety = 0f;
        health = 0f;
        if (world == null || stacks == null) return;

        for (int i = 0; i < stacks.Length; i++)
        {
            var s = stacks[i];
            if (s == null || s.StackSize <= 0) continue;

            var sizeOne = s.Clone();
            sizeOne.StackSize = 1;

            var props = BlockMeal.GetIngredientStackNutritionProperties(world, sizeOne, eater);
            if (props == null) continue;

            float p = GetPerServingPortion(s);
            if (p <= 0f) continue;

            satiety += props.Satiety * p;
            health += props.Health * p;
        }
    }

    /// <summary>
    /// Removes every es_ attribute set by this code, including the portion, so afterwards amounts
    /// fall back to StackSize.
    /// </summary>
    public static void StripEternalMetadata(ItemStack stack)
    {
        if (stack?.Attributes == null) return;

        stack.Attributes.RemoveAttribute(PortionKey);
        stack.Attributes.RemoveAttribute(InternalKey);
        stack.Attributes.RemoveAttribute(SatietyKey);
        stack.Attributes.RemoveAttribute(HealthKey);
        stack.Attributes.RemoveAttribute("es_ingBroadCategory");
        stack.Attributes.RemoveAttribute("es_ingVisualToken");
    }
}
