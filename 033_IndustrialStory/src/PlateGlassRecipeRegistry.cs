/*
 * Collects plate glass recipes from every JSON asset under recipes/plateglass/. It keeps only
 * recipes that are enabled and that resolve against the world, then answers lookups by glass code.
 * LoadRecipes must run before GetRecipeForGlass can find anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Common;
namespace IndustrialStory
{
    /// <summary>
    /// Loads and holds all PlateGlassRecipe instances.
    /// </summary>
    public class PlateGlassRecipeRegistry
    {
        private readonly ICoreAPI api;
        private readonly List<PlateGlassRecipe> recipes = new();
        public IReadOnlyList<PlateGlassRecipe> Recipes => recipes;
        public PlateGlassRecipeRegistry(ICoreAPI api)
        {
            this.api = api;
        }
        public void LoadRecipes()
        {
            // Clearing first means a repeated load replaces the list instead of adding duplicates.
            recipes.Clear();
            // Load all JSON files under recipes/plateglass/
            var assets = api.Assets.GetMany("recipes/plateglass/", loadAsset: true);
            foreach (var asset in assets)
            {
                try
                {
                    // Each asset holds an array of recipes; a file that parses to null is skipped.
                    var recipeList = asset.ToObject<PlateGlassRecipe[]>();
                    if (recipeList == null) continue;
                    foreach (var recipe in recipeList)
                    {
                        if (!recipe.Enabled) continue;
                        // Recipes that fail to resolve are dropped quietly, without a log entry.
                        if (!recipe.Resolve(api.World)) continue;
                        recipes.Add(recipe);
                    }
                }
                catch (Exception e)
                {
                    // A file that fails to parse is logged and skipped; the remaining files still
                    // load.
                    api.Logger.Error($"[PlateGlass] Failed to load {asset.Location}: {e}");
                }
            }
            api.Logger.Notification($"[PlateGlass] Loaded {recipes.Count} plate glass recipes");
        }
        /// <summary>
        /// Returns the first recipe whose GlassCode wildcard matches the given glass code.
        /// </summary>
        public PlateGlassRecipe GetRecipeForGlass(AssetLocation glassCode)
        {
            // Asset load order decides which recipe wins when several wildcards match; returns
            // null when none does.
            return recipes.FirstOrDefault(r => r.MatchesGlass(glassCode));
        }
    }
}
