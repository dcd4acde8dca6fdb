/*
 * Turns meal ingredient stacks into a visual descriptor: a layout plus at most four weighted
 * visual ingredients. Each stack gets a category and a visual token, from its own attributes first
 * and from the ingredient resolver second. Stacks are merged by token with their per-serving
 * weights summed, then ranked by weight. The top four pick the layout through a fixed chain of
 * category rules. The array overload serves bowls: it forces broth on, drops or converts rot, then
 * hands off to the stack overload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.GameContent;

namespace EternalStew
{
    public static class EsVisualSelector
    {
        /// <summary>
        /// Cap on visual ingredients kept after ranking; lighter tokens beyond this are dropped.
        /// </summary>
        private const int MaxIngredients = 4;

        public static EsVisualDescriptor BuildDescriptor(IEnumerable<ItemStack> stacks, bool hasBroth, bool isRotten=false)
        {
            // The rotten check runs before the null check, so a rotten meal with no stacks still
            // gets the Rot layout and never falls back to Soup or Empty.
            if (isRotten) return new EsVisualDescriptor(EsMealVisualLayout.Rot, hasBroth, rotten: true, System.Array.Empty<EsVisualIngredient>());
            if (stacks == null) return hasBroth ? new EsVisualDescriptor(EsMealVisualLayout.Soup, true, false, System.Array.Empty<EsVisualIngredient>()) : EsVisualDescriptor.Empty;

            var validStacks = stacks.Where(stack => stack != null && stack.StackSize > 0 && stack.Collectible != null).ToList();
            if (validStacks.Count == 0) return hasBroth ? new EsVisualDescriptor(EsMealVisualLayout.Soup, true, false, System.Array.Empty<EsVisualIngredient>()) : EsVisualDescriptor.Empty;

            var aggregated = new Dictionary<string, AggregateVisual>(StringComparer.OrdinalIgnoreCase);
            foreach (var stack in validStacks)
            {
                string broadCategory;
                string visualToken;
                AssetLocation sourceCode;
                if (!TryResolveVisual(stack, out broadCategory, out visualToken, out sourceCode)) continue;
                // Weight floor of 0.05 keeps tiny portions from vanishing from the ranking: a
                // portion of 0.01 still counts as 0.05.
                float weight = Math.Max(0.05f, EsStewServingMath.GetPerServingPortion(stack));
                // The dictionary compares keys case-insensitively, so tokens "Carrot" and "carrot"
                // merge into one entry with summed weight.
                var key = string.IsNullOrWhiteSpace(visualToken) ? sourceCode?.ToShortString() ?? broadCategory ?? "unknown" : visualToken;
                AggregateVisual existing;
                if (aggregated.TryGetValue(key, out existing))
                {
                    existing.Weight += weight;
                    // The first stack seen for a token fixes its category; later stacks only add
                    // weight and fill a missing source code.
                    if (existing.SourceCode == null && sourceCode != null)
                    {
                        existing.SourceCode = sourceCode.Clone();
                    }
                }
                else
                {
                    aggregated[key] = new AggregateVisual
                    {
                        BroadCategory = broadCategory ?? string.Empty,
                        VisualToken = visualToken ?? string.Empty,
                        SourceCode = sourceCode != null ? sourceCode.Clone() : null,
                        Weight = weight
                    };
                }
            }

            // Sorting by weight, then by token, makes the result independent of input order.
            // Example: weights 0.5, 0.4, 0.3, 0.2, 0.1 keep the first four and drop 0.1.
            var ingredients = aggregated.Values
                .OrderByDescending(val => val.Weight)
                .ThenBy(val => val.VisualToken ?? string.Empty, StringComparer.OrdinalIgnoreCase)
                .Select(val => new EsVisualIngredient(val.BroadCategory, val.VisualToken, val.SourceCode, val.Weight))
                .Take(MaxIngredients)
                .ToArray();

            // Reached when every stack failed visual resolution, giving the same result as an
            // empty input.
            if (ingredients.Length == 0) return hasBroth ? new EsVisualDescriptor(EsMealVisualLayout.Soup, true, false, System.Array.Empty<EsVisualIngredient>()) : EsVisualDescriptor.Empty;

            var layout = ChooseLayout(ingredients, hasBroth);
            return new EsVisualDescriptor(layout, hasBroth, false, ingredients);
        }

        /// <summary>
        /// A served bowl's descriptor from its meal contents; the bowl always holds broth. With
        /// convertRotten, rotten contents give the Rot layout. Otherwise rot stacks are dropped,
        /// unless fallbackContents keeps every content stack.
        /// </summary>
        public static EsVisualDescriptor BuildDescriptor(ItemStack[] contents, bool convertRotten, bool fallbackContents)
        {
            // Rot is judged over the whole contents array here, so with convertRotten the bowl
            // shows Rot and no ingredient visuals.
            if (convertRotten && MealMeshCache.ContentsRotten(contents)) return BuildDescriptor(contents, true, isRotten: true);
            // Each stack is wrapped in a one-element array so the same rot test can be applied one
            // stack at a time.
            var stacks = fallbackContents ? contents : contents?.Where(stack => !MealMeshCache.ContentsRotten(new[] { stack })).ToArray();
            return BuildDescriptor(stacks, true);
        }

        /// <summary>
        /// Rules are tried in order and the first match wins. Example: egg 0.3 and vegetable 0.2
        /// with no meat or grain gives ScrambledEggs. Meat 0.3 with grain 0.4 gives Porridge. Meat
        /// 0.5 with grain 0.2 gives MeatyStew.
        /// </summary>
        private static EsMealVisualLayout ChooseLayout(EsVisualIngredient[] ingredients, bool hasBroth)
        {
            if (ingredients == null || ingredients.Length == 0) return hasBroth ? EsMealVisualLayout.Soup : EsMealVisualLayout.None;

            float meat = SumByCategory(ingredients, "meat");
            float grain = SumByCategory(ingredients, "grain");
            float egg = SumByCategory(ingredients, "egg");
            float vegetable = SumByCategory(ingredients, "vegetable");
            float fruit = SumByCategory(ingredients, "fruit");
            float topping = SumByCategory(ingredients, "topping");

            if (egg > 0f && meat <= 0f && grain <= 0f && egg >= vegetable) return EsMealVisualLayout.ScrambledEggs;
            // Grain ties with meat or vegetable go to Porridge because the comparisons use >=.
            if (grain > 0f && grain >= meat && grain >= vegetable) return EsMealVisualLayout.Porridge;
            if (meat > 0f) return EsMealVisualLayout.MeatyStew;
            // Reached only with no meat, so any grain, fruit or topping here still yields
            // Porridge.
            if (grain > 0f || fruit > 0f || topping > 0f) return EsMealVisualLayout.Porridge;
            // Soup needs broth, some vegetable and at most three ranked ingredients; a fourth
            // token turns it into VegetableStew.
            if (hasBroth && ingredients.Length <= 3 && vegetable > 0f) return EsMealVisualLayout.Soup;
            return EsMealVisualLayout.VegetableStew;
        }

        private static float SumByCategory(IEnumerable<EsVisualIngredient> ingredients, string broadCategory)
        {
            if (ingredients == null || string.IsNullOrWhiteSpace(broadCategory)) return 0f;
            // Category matching ignores case, and a null ingredient contributes 0.
            return ingredients.Where(ingredient => broadCategory.Equals(ingredient?.BroadCategory, StringComparison.OrdinalIgnoreCase))
                .Sum(ingredient => ingredient?.Weight ?? 0f);
        }

        /// <summary>
        /// Succeeds only with a non-blank visual token. The resolver is consulted only when an
        /// attribute is blank, and it fills only the blank values, so stored attributes take
        /// precedence.
        /// </summary>
        private static bool TryResolveVisual(ItemStack stack, out string broadCategory, out string visualToken, out AssetLocation sourceCode)
        {
            broadCategory = null;
            visualToken = null;
            sourceCode = stack?.Collectible?.Code?.Clone();
            if (stack?.Collectible == null) return false;

            broadCategory = stack.Attributes?.GetString("es_ingBroadCategory");
            visualToken = stack.Attributes?.GetString("es_ingVisualToken");
            if (string.IsNullOrWhiteSpace(broadCategory) || string.IsNullOrWhiteSpace(visualToken))
            {
                var resolved = EsIngredientResolver.Current.Resolve(stack);
                // A stack the resolver rejects, or one with no visual, is skipped entirely by the
                // caller.
                if (resolved == null || !resolved.Accepted || !resolved.HasVisual) return false;
                broadCategory = string.IsNullOrWhiteSpace(broadCategory) ? resolved.BroadCategory : broadCategory;
                visualToken = string.IsNullOrWhiteSpace(visualToken) ? resolved.VisualToken : visualToken;
            }

            return !string.IsNullOrWhiteSpace(visualToken);
        }

        /// <summary>
        /// Mutable accumulator per token while stacks are merged; it becomes an immutable
        /// ingredient after ranking.
        /// </summary>
        private sealed class AggregateVisual
        {
            public string BroadCategory;
            public string VisualToken;
            public AssetLocation SourceCode;
            public float Weight;
        }
    }
}
