using System;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Util;

namespace IndustrialStory
{
    /// <summary>One metal of a crucible alloy: the stacks it takes (wildcards allowed) and its share of the units.</summary>
    public class CrucibleAlloyIngredient
    {
        public AssetLocation Code;
        public double MinRatio;
        public double MaxRatio = 1;
    }

    /// <summary>
    /// One crucible alloy read from recipes/crucible/: each ingredient stack must match one of the
    /// ingredients, every ingredient must be present, and each ingredient's share of all units must lie
    /// within its ratios. Output is the metal (usually an ingot) the smelted crucible holds.
    /// </summary>
    public class CrucibleAlloyRecipe
    {
        public string Code;
        public bool Enabled = true;
        public CrucibleAlloyIngredient[] Ingredients = new CrucibleAlloyIngredient[0];
        public JsonItemStack Output;

        /// <summary>
        /// Units of metal in a stack: its "metalUnits" attribute per item, else 100 per smelted stack
        /// over the smelted ratio (a nugget of ratio 20 gives 5), else 5.
        /// </summary>
        public static int UnitsOf(ItemStack stack)
        {
            int? perItem = stack.Collectible.Attributes?["metalUnits"]?.AsInt();
            if (perItem > 0) return perItem.Value * stack.StackSize;
            var props = stack.Collectible.CombustibleProps;
            if (props?.SmeltedRatio > 0) return stack.StackSize * 100 * (props.SmeltedStack?.StackSize ?? 1) / props.SmeltedRatio;
            return 5 * stack.StackSize;
        }

        public bool Matches(ItemStack[] stacks)
        {
            var present = stacks.Where(s => s?.Collectible != null).ToArray();
            if (present.Length == 0 || Ingredients.Length == 0) return false;
            var unitsByIngredient = new double[Ingredients.Length];
            foreach (var s in present)
            {
                int i = Array.FindIndex(Ingredients, ing => ing.Code != null && WildcardUtil.Match(ing.Code, s.Collectible.Code));
                if (i < 0) return false;
                unitsByIngredient[i] += UnitsOf(s);
            }
            double total = unitsByIngredient.Sum();
            if (total <= 0) return false;
            for (int i = 0; i < Ingredients.Length; i++)
            {
                double ratio = unitsByIngredient[i] / total;
                // A small tolerance keeps shares such as 0.1 from failing on rounding.
                if (ratio <= 0 || ratio < Ingredients[i].MinRatio - 1e-4 || ratio > Ingredients[i].MaxRatio + 1e-4) return false;
            }
            return true;
        }

        public int GetOutputUnits(ItemStack[] stacks)
            => stacks.Where(s => s?.Collectible != null).Sum(UnitsOf);

        /// <summary>Silver carried by the ingredients: each stack's silverGrade times its units.</summary>
        public double GetOutputSilver(ItemStack[] stacks)
            => stacks.Where(s => s?.Collectible != null).Sum(s => (s.Attributes?.GetDouble("silverGrade", 0) ?? 0) * UnitsOf(s));
    }

    /// <summary>Loads the crucible alloys from recipes/crucible/ and finds the one a crucible's contents make.</summary>
    public class CrucibleAlloyRecipeRegistry
    {
        private readonly ICoreAPI api;
        private readonly List<CrucibleAlloyRecipe> recipes = new();
        public IReadOnlyList<CrucibleAlloyRecipe> Recipes => recipes;

        public CrucibleAlloyRecipeRegistry(ICoreAPI api)
        {
            this.api = api;
        }

        public void LoadRecipes()
        {
            recipes.Clear();
            foreach (var asset in api.Assets.GetMany("recipes/crucible/", loadAsset: true))
            {
                try
                {
                    foreach (var recipe in asset.ToObject<CrucibleAlloyRecipe[]>() ?? new CrucibleAlloyRecipe[0])
                    {
                        if (!recipe.Enabled || recipe.Output == null) continue;
                        if (!recipe.Output.Resolve(api.World, "crucible alloy " + recipe.Code)) continue;
                        recipes.Add(recipe);
                    }
                }
                catch (Exception e)
                {
                    api.Logger.Error($"[CrucibleAlloy] Failed to load {asset.Location}: {e.Message}");
                }
            }
            api.Logger.Notification($"[CrucibleAlloy] Loaded {recipes.Count} crucible alloy recipes");
        }

        /// <summary>The first recipe in load order that the ingredients make, or null.</summary>
        public CrucibleAlloyRecipe GetMatchingRecipe(ItemStack[] ingredients)
            => ingredients == null ? null : recipes.FirstOrDefault(r => r.Matches(ingredients));
    }
}
