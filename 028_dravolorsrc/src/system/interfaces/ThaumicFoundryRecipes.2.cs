using dravolor.src.system.thaumicfoundry;
using System.Collections.Generic;
using Vintagestory.API.Common;

namespace dravolor.src.system.interfaces
{
    /// <summary>
    /// Base for foundry recipes. Id is fixed by the constructor, and everything else is set
    /// afterwards.
    /// </summary>
    public abstract class ThaumicFoundryRecipes : IThaumicFoundryRecipes
    {
        /// <summary>
        /// Id of the recipe
        /// <br></br><br></br>
        /// Must be unique, e.g. "thaumicfoundry.recipe.forge.commonrunestoneforge"
        /// <br></br><br></br>
        /// Required to be set by the implementing class
        /// </summary>
        public string Id { get; }
        /// <summary>
        /// A recipe name string to use, read, or otherwise display (based on the lang files)
        /// <br></br><br></br>
        /// Required to be set by the implementing class
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Total time required to complete ONE cycle of the recipe
        /// <br></br><br></br>
        /// This is measured in the number of times the Update() method is            called, with 1 second = 20 ticks
        /// <br></br><br></br>
        /// Required to be set by the implementing class
        /// </summary>
        public int TotalTimeToCompleteRecipe { get; set; }
        /// <summary>
        /// A dictionary of key identifiers (string, 1 2 3) to inputs of the recipe (in this case any type of itemstack)
        /// <br></br><br></br>
        /// Optional to set
        /// </summary>
        public Dictionary<string, AssetLocation> IngredientItems { get; set; }
        /// <summary>
        /// Optional amounts for ingredients.
        /// </summary>
        public Dictionary<string, int> IngredientAmounts { get; set; }
        /// <summary>
        ///  A dictionary of key identifiers (string, alpha) to INPUTS of the recipe (in this case any type of itemstack)
        ///  <br></br><br></br>
        ///  Optional to set
        /// </summary>
        public Dictionary<string, AssetLocation> OptionalIngredientItems { get; set; }
        /// <summary>
        /// Amounts for the optional ingredients. It is created empty like the other dictionaries,
        /// so entries are expected to match the keys of OptionalIngredientItems.
        /// </summary>
        public Dictionary<string, int> OptionalIngredientAmounts { get; set; }
        /// <summary>
        /// Runestone tier for this recipe, stored as a plain int with no range check here.
        /// </summary>
        public int RunestoneTier { get; set; }
        /// <summary>
        /// AssetLocation, used for item assets, to determine the output item
        /// <br></br><br></br>
        /// Optional to set
        /// </summary>
        public string OutputItemId { get; set; }
        /// <summary>
        /// AssetLocation, used for block assets, to determine the output block
        /// <br></br><br></br>
        /// Optional to set
        /// </summary>
        public string OutputBlockId { get; set; }
        /// <summary>
        /// Output stack size.
        /// <br></br><br></br>
        /// Optional to set
        /// </summary>
        public int OutputAmount { get; set; }
        /// <summary>
        /// Charge consumed by the recipe. Defaults to 0 if it is never set.
        /// </summary>
        public int ChargeCost { get; set; }

        /// <summary>
        /// All four ingredient dictionaries start empty, never null, so callers can add entries
        /// without a null check. An id that is not unique is not rejected here.
        /// </summary>
        protected ThaumicFoundryRecipes(string id)
        {
            IngredientItems = new Dictionary<string, AssetLocation>();
            IngredientAmounts = new Dictionary<string, int>();
            OptionalIngredientItems = new Dictionary<string, AssetLocation>();
            OptionalIngredientAmounts = new Dictionary<string, int>();
            Id = id;
        }
    }
}
