/*
 * Registers the mod's block, block entity, behavior and item classes under the names its assets
 * refer to. It also keeps a fixed in-memory list of coffeepot recipes, one for coffee and one for
 * tea, which other code can enumerate or look up by code.
 */
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Common;

namespace CoffeeMod
{
    public class CoffeeModSystem : ModSystem
    {
        private readonly List<CoffeeRecipe> recipes = new List<CoffeeRecipe>();

        public override void Start(ICoreAPI api)
        {
            api.RegisterBlockClass("Coffeepot", typeof(Coffeepot));
            api.RegisterBlockClass("CoffeeTankard", typeof(CoffeeTankard));
            api.RegisterBlockEntityClass("CoffeepotEntity", typeof(CoffeepotEntity));
            api.RegisterBlockEntityBehaviorClass("FrostDeath", typeof(BlockEntityBehaviorFrostDeath));
            api.RegisterBlockEntityBehaviorClass("TeaFruitingBush", typeof(BEBehaviorTeaFruitingBush));
            api.RegisterItemClass("FreshLiquidPortion", typeof(ItemFreshLiquidPortion));

            // Both recipes share the same duration and an 80 to 100 temperature window; they
            // differ only in code, input path and output path.
            recipes.Add(new CoffeeRecipe
            {
                Code = "coffee",
                InputPath = "coffee-grounds",
                OutputPath = "coffeeportion",
                Duration = 2,
                MinTemperature = 80,
                MaxTemperature = 100
            });
            recipes.Add(new CoffeeRecipe
            {
                Code = "tea",
                InputPath = "tea-leaves-dried",
                OutputPath = "teaportion",
                Duration = 2,
                MinTemperature = 80,
                MaxTemperature = 100
            });
        }

        /// <summary>
        /// Returns the live list itself rather than a copy, so callers see the recipes in the order
        /// they were added.
        /// </summary>
        public IEnumerable<CoffeeRecipe> GetCoffeepotRecipes()
        {
            return recipes;
        }

        public CoffeeRecipe GetCoffeepotRecipeById(string id)
        {
            // Returns null when no recipe has the given code; with duplicate codes, the first one
            // added wins.
            return recipes.FirstOrDefault(r => r.Code == id);
        }
    }
}
