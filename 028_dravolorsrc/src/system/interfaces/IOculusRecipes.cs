/*
 * Defines an Oculus recipe. Required and optional ingredients are each kept as an item dictionary
 * plus an amount dictionary. It also names a runestone tier, an essence type and amount, and an
 * item or block output with an amount.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using Vintagestory.API.Common;
using Vintagestory.API.Util;

namespace dravolor.src.system.interfaces
{
    public interface IOculusRecipes
    {
        string Id { get; }// unique id for the recipe
        string Name { get; }// name of the runestone recipe

        //Oculus

        // required crafting materials
        int TotalTimeToCompleteRecipe { get; set; } // seconds
        Dictionary<string, AssetLocation> IngredientItems { get; set; }
        /// <summary>
        /// Items and amounts live in separate dictionaries, so the same key must appear in both for
        /// an ingredient to have a count.
        /// </summary>
        Dictionary<string, int> IngredientAmounts { get; set; }

        Dictionary<string, AssetLocation> OptionalIngredientItems { get; set; }
        Dictionary<string, int> OptionalIngredientAmounts { get; set; }

        int RunestoneTier { get; set; } //essence grade

        string RequiredEssenceType { get; set; }
        int RequiredEssenceAmount { get; set; }   // amount of pure essence required

        // output info
        string OutputItemId { get; set; }
        string OutputBlockId { get; set; }
        int OutputAmount { get; set; }
    }
}
