/*
 * Holds one recipe in the same shape as the oculus recipe, without its essence fields and with a
 * charge cost added. It has required and optional ingredient dictionaries keyed by string, a
 * runestone tier, a time and outputs.
 */
using System.Collections.Generic;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;

namespace dravolor.src.system.interfaces
{
    public abstract class ThaumicFoundryRecipes : IThaumicFoundryRecipes
    {

        public string Id { get; }

        public string Name { get; set; }

        public int TotalTimeToCompleteRecipe { get; set; }

        public Dictionary<string, AssetLocation> IngredientItems { get; set; }

        public Dictionary<string, int> IngredientAmounts { get; set; }

        public Dictionary<string, AssetLocation> OptionalIngredientItems { get; set; }

        public Dictionary<string, int> OptionalIngredientAmounts { get; set; }

        public int RunestoneTier { get; set; }

        public string OutputItemId { get; set; }

        public string OutputBlockId { get; set; }

        public int OutputAmount { get; set; }

        public int ChargeCost { get; set; }


        protected ThaumicFoundryRecipes(string id)
        {
            // The four dictionaries start empty and the id is fixed; the numbers start at 0 and
            // the output ids at null.
            IngredientItems = new Dictionary<string, AssetLocation>();
            IngredientAmounts = new Dictionary<string, int>();
            OptionalIngredientItems = new Dictionary<string, AssetLocation>();
            OptionalIngredientAmounts = new Dictionary<string, int>();
            Id = id;
        }



    }
}
