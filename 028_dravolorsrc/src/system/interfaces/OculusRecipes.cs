/*
 * Holds one recipe: an id fixed at construction and a settable name, time, runestone tier, essence
 * type and amount, output item id, block id and amount. Ingredients are kept in two pairs of
 * dictionaries, one required and one optional. Each pair maps a string key both to an asset
 * location and to an amount.
 */
using System.Collections.Generic;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;

namespace dravolor.src.system.interfaces
{
    public abstract class OculusRecipes : IOculusRecipes
    {

        public string Id { get; }

        public string Name { get; set; }

        public int TotalTimeToCompleteRecipe { get; set; }

        public Dictionary<string, AssetLocation> IngredientItems { get; set; }

        public Dictionary<string, int> IngredientAmounts { get; set; }

        public Dictionary<string, AssetLocation> OptionalIngredientItems { get; set; }

        public Dictionary<string, int> OptionalIngredientAmounts { get; set; }

        public int RunestoneTier { get; set; }

        public string RequiredEssenceType { get; set; }

        public int RequiredEssenceAmount { get; set; }

        public string OutputItemId { get; set; }

        public string OutputBlockId { get; set; }

        public int OutputAmount { get; set; }


        protected OculusRecipes(string id)
        {
            // All four dictionaries start empty, so entries can be added without a null check
            // unless a setter replaces one.
            IngredientItems = new Dictionary<string, AssetLocation>();
            IngredientAmounts = new Dictionary<string, int>();
            OptionalIngredientItems = new Dictionary<string, AssetLocation>();
            OptionalIngredientAmounts = new Dictionary<string, int>();
            Id = id;
        }



    }
}
