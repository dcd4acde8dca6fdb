/*
 * Defines a foundry recipe shaped like the Oculus one but without an essence requirement; instead
 * it declares a ChargeCost alongside its ingredients, tier and output.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using Vintagestory.API.Common;
using Vintagestory.API.Util;

namespace dravolor.src.system.interfaces
{
    public interface IThaumicFoundryRecipes
    {
        string Id { get; }// unique id for the recipe
        string Name { get; }// name of the runestone recipe

        // required crafting materials
        int TotalTimeToCompleteRecipe { get; set; } // seconds
        Dictionary<string, AssetLocation> IngredientItems { get; set; }
        /// <summary>
        /// IngredientAmounts pairs with IngredientItems by key; nothing here makes both
        /// dictionaries hold the same keys.
        /// </summary>
        Dictionary<string, int> IngredientAmounts { get; set; }

        Dictionary<string, AssetLocation> OptionalIngredientItems { get; set; }
        Dictionary<string, int> OptionalIngredientAmounts { get; set; }

        int RunestoneTier { get; set; } //essence grade


        // output info
        string OutputItemId { get; set; }
        string OutputBlockId { get; set; }
        int OutputAmount { get; set; }
        int ChargeCost { get; set; }
    }
}
