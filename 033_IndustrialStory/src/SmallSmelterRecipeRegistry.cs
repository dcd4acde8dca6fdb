using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;
namespace IndustrialStory
{
    /// <summary>
    /// One smelter recipe entry read from JSON. Override fields left at zero or empty mean "not
    /// set" and defer to the item's own data.
    /// </summary>
    public class SmallSmelterRecipe
    {
        public string Code { get; set; }                    // Unique identifier
        public AssetLocation InputCode { get; set; }        // Wildcard-supported
        public string OutputMetal { get; set; }             // Metal alloy code
        public int UnitsPerInputOverride { get; set; }      // Override from combustible props
        public float MeltingPointOverride { get; set; }     // Override melting point
        public bool RequiresBellows { get; set; }
        public bool Enabled { get; set; } = true;
        // Optional: non-metal item outputs (e.g., ironbloom)
        public string OutputItemCode { get; set; }          // Item code for non-metal outputs
        /// <summary>
        /// This is not read from JSON. Resolve fills it after loading and leaves it null when
        /// OutputItemCode is empty or unknown.
        /// </summary>
        [JsonIgnore]
        public ItemStack ResolvedOutputStack { get; private set; } // Resolved at runtime
        /// <summary>
        /// Checks if this recipe can smelt the given itemstack.
        /// </summary>
        public bool Matches(ItemStack stack)
        {
            if (stack == null || InputCode == null) return false;
            // Only the collectible code is compared, so stack attributes play no part in matching.
            return WildcardUtil.Match(InputCode, stack.Collectible.Code);
        }
        /// <summary>
        /// Gets the metal units from a stack, using recipe override or combustible props.
        /// </summary>
        public int GetMetalUnits(ItemStack stack, ICoreAPI api)
        {
            if (stack == null) return 0;
            // Use recipe override if specified
            if (UnitsPerInputOverride > 0) return UnitsPerInputOverride;
            // Try to get from item attributes
            int? units = stack.Collectible.Attributes?["metalUnits"]?.AsInt();
            if (units > 0) return units.Value;
            // Fall back to smelting ratio conversion
            var props = stack.Collectible.CombustibleProps;
            if (props?.SmeltedRatio > 0)
            {
                // This is integer division. A ratio of 20 gives 5 units and a ratio of 3 gives 33.
                return 100 / props.SmeltedRatio; // 1 ingot = 100 units
            }
            // A matched recipe with no unit data still yields 5 here, while the registry's
            // unmatched path yields 0.
            return 5; // Default
        }
        /// <summary>
        /// Gets the melting point from recipe or combustible props.
        /// </summary>
        public float GetMeltingPoint(ItemStack stack)
        {
            // The registry's GetMeltingPoint uses the same 1084 default, so change both together.
            if (stack == null) return 1084f;
            if (MeltingPointOverride > 0) return MeltingPointOverride;
            var props = stack.Collectible.CombustibleProps;
            if (props?.MeltingPoint > 0) return props.MeltingPoint;
            return 1084f;
        }
        /// <summary>
        /// Gets the output metal alloy code, with fallback to smelted stack parsing.
        /// </summary>
        public string GetOutputMetal(ItemStack stack, ICoreAPI api)
        {
            // Use recipe override if specified
            if (!string.IsNullOrEmpty(OutputMetal)) return OutputMetal;
            // Try to parse from smelted stack
            var props = stack?.Collectible?.CombustibleProps;
            if (props?.SmeltedStack?.ResolvedItemstack != null)
            {
                var smeltedItem = props.SmeltedStack.ResolvedItemstack.Collectible;
                // Handle ingot naming patterns
                var code = smeltedItem.Code.Path;
                if (code.StartsWith("ingot-"))
                {
                    // For example, "ingot-tin" becomes "tin".
                    return code.Substring(6); // Remove "ingot-" prefix
                }
                if (code == "ironbloom")
                {
                    return "iron"; // Ironbloom → iron
                }
                // EndVariant takes the last dash-separated part of the code path.
                return smeltedItem.Code.EndVariant(); // Last resort: use variant
            }
            // Fallback: parse from ore type name
            var oreName = stack?.Collectible?.Code?.Path ?? "";
            // Checks run in order and the first substring hit wins. A null stack or an unknown ore
            // falls through to "copper".
            if (oreName.Contains("nativecopper") || oreName.Contains("malachite")) return "copper";
            if (oreName.Contains("cassiterite")) return "tin";
            if (oreName.Contains("sphalerite")) return "zinc";
            if (oreName.Contains("bismuthinite")) return "bismuth";
            if (oreName.Contains("nativegold")) return "gold";
            if (oreName.Contains("nativesilver")) return "silver";
            if (oreName.Contains("galena")) return "lead";
            if (oreName.Contains("hematite") || oreName.Contains("limonite") || oreName.Contains("magnetite")) return "iron";
            return "copper"; // Ultimate fallback
        }
        /// <summary>
        /// Resolves OutputItemCode to ItemStack at runtime.
        /// Called by registry after loading recipes.
        /// </summary>
        public void Resolve(ICoreAPI api)
        {
            // The item lookup runs before the block lookup, so an item wins when both exist under
            // the same code.
            if (string.IsNullOrEmpty(OutputItemCode)) return;
            var assetLoc = new AssetLocation(OutputItemCode);
            var item = api.World.GetItem(assetLoc);
            if (item != null)
            {
                ResolvedOutputStack = new ItemStack(item, 1);
                return;
            }
            var block = api.World.GetBlock(assetLoc);
            if (block != null)
            {
                ResolvedOutputStack = new ItemStack(block, 1);
                return;
            }
            // The recipe is still kept by the registry, just without an output stack.
            api.Logger.Warning($"[SmallSmelter] Could not resolve OutputItemCode '{OutputItemCode}' for recipe '{Code}'");
        }
    }
    /// <summary>
    /// Loads and resolves SmallSmelterRecipe JSON assets.
    /// </summary>
    public class SmallSmelterRecipeRegistry
    {
        private readonly ICoreAPI api;
        private readonly string recipePath;
        private readonly List<SmallSmelterRecipe> recipes = new();
        public IReadOnlyList<SmallSmelterRecipe> Recipes => recipes;
        public SmallSmelterRecipeRegistry(ICoreAPI api, string recipePath = "recipes/smelter/")
        {
            this.api = api;
            this.recipePath = recipePath;
        }
        public void LoadRecipes()
        {
            recipes.Clear();
            var assets = api.Assets.GetMany(recipePath, loadAsset: true);
            api.Logger.Notification($"[SmallSmelter] Loading recipes from '{recipePath}' ({assets.Count} files)...");
            foreach (var asset in assets)
            {
                try
                {
                    var recipeList = asset.ToObject<SmallSmelterRecipe[]>();
                    // A file that deserializes to null throws here. Only the exception message is
                    // logged, not the stack trace.
                    foreach (var recipe in recipeList)
                    {
                        if (!recipe.Enabled) continue;
                        // Resolve OutputItemCode
                        recipe.Resolve(api);
                        recipes.Add(recipe);
                        api.Logger.VerboseDebug($"[SmallSmelter] Loaded recipe: {recipe.Code} ({recipe.InputCode})");
                    }
                }
                catch (Exception e)
                {
                    api.Logger.Error($"[SmallSmelter] Failed to load recipe from {asset.Location}: {e.Message}");
                }
            }
            api.Logger.Notification($"[SmallSmelter] Loaded {recipes.Count} smelter recipes");
        }
        /// <summary>
        /// Gets the first recipe matching the given itemstack.
        /// </summary>
        public SmallSmelterRecipe GetMatchingRecipe(ItemStack input)
        {
            if (input == null) return null;
            // The first match in load order wins, so put more specific wildcards in earlier files.
            foreach (var recipe in recipes)
            {
                if (recipe.Matches(input)) return recipe;
            }
            return null;
        }
        /// <summary>
        /// Gets the metal units from an input stack using matched recipe or fallback logic.
        /// </summary>
        public int GetMetalUnits(ItemStack stack)
        {
            if (stack == null) return 0;
            var recipe = GetMatchingRecipe(stack);
            // Without a recipe this returns 0 when no unit data exists, which callers can read as
            // "no metal".
            if (recipe != null) return recipe.GetMetalUnits(stack, api);
            // Fallback: try to get from item attributes or combustible props
            int? units = stack.Collectible.Attributes?["metalUnits"]?.AsInt();
            if (units > 0) return units.Value;
            var props = stack.Collectible.CombustibleProps;
            if (props?.SmeltedRatio > 0)
            {
                return 100 / props.SmeltedRatio;
            }
            return 0; // No metal found
        }
        /// <summary>
        /// Gets metal type from an itemstack.
        /// </summary>
        public string GetMetalType(ItemStack stack)
        {
            if (stack == null) return null;
            var recipe = GetMatchingRecipe(stack);
            if (recipe != null) return recipe.GetOutputMetal(stack, api);
            // Try fallback logic
            var fallbackRecipe = new SmallSmelterRecipe();
            return fallbackRecipe.GetOutputMetal(stack, api);
        }
        /// <summary>
        /// Gets melting point from itemstack.
        /// </summary>
        public float GetMeltingPoint(ItemStack stack)
        {
            if (stack == null) return 1084f;
            var recipe = GetMatchingRecipe(stack);
            if (recipe != null) return recipe.GetMeltingPoint(stack);
            // Try fallback
            var props = stack.Collectible.CombustibleProps;
            if (props?.MeltingPoint > 0) return props.MeltingPoint;
            return 1084f;
        }
        /// <summary>
        /// Checks if an itemstack can be smelted.
        /// </summary>
        public bool CanSmelt(ItemStack stack)
        {
            if (stack == null) return false;
            // Only a recipe match counts. An item with metal data but no recipe is not smeltable,
            // even though GetMetalUnits can return units for it.
            return GetMatchingRecipe(stack) != null;
        }
    }
}
