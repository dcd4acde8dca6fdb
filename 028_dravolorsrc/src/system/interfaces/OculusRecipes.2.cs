using System.Collections.Generic;
using Vintagestory.API.Common;

namespace dravolor.src.system.interfaces
{
    /// <summary>
    /// Abstract base class for Oculus crafting recipes.
    /// Holds the recipe's timing, mandatory and optional ingredients,
    /// required runestone tier and essence, and its output.
    /// </summary>
    public abstract class OculusRecipes: IOculusRecipes
    {
        /// <summary>
        /// Unique identifier for this Oculus recipe.
        /// </summary>
        public string Id { get; }

        /// <summary>
        /// Display name of the recipe.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Total time required for one full crafting cycle.
        /// </summary>
        public int TotalTimeToCompleteRecipe { get; set; }

        /// <summary>
        /// Mandatory ingredients of the recipe.
        /// Key is an internal slot identifier, value is the item code.
        /// </summary>
        public Dictionary<string, AssetLocation> IngredientItems { get; set; }

        /// <summary>
        /// Amounts corresponding to the mandatory ingredients in <see cref="IngredientItems"/>.
        /// Uses the same keys as <see cref="IngredientItems"/>.
        /// </summary>
        public Dictionary<string, int> IngredientAmounts { get; set; }

        /// <summary>
        /// Optional ingredients of the recipe.
        /// Key is an internal slot identifier, value is the item code.
        /// </summary>
        public Dictionary<string, AssetLocation> OptionalIngredientItems { get; set; }

        /// <summary>
        /// Amounts corresponding to each optional ingredient in <see cref="OptionalIngredientItems"/>.
        /// Uses the same keys as <see cref="OptionalIngredientItems"/>.
        /// </summary>
        public Dictionary<string, int> OptionalIngredientAmounts { get; set; }

        /// <summary>
        /// Runestone tier required by this recipe.
        /// </summary>
        public int RunestoneTier { get; set; }

        /// <summary>
        /// Type of essence required for the recipe.
        /// </summary>
        public string RequiredEssenceType { get; set; }

        /// <summary>
        /// Amount of essence required for the recipe.
        /// </summary>
        public int RequiredEssenceAmount { get; set; }

        /// <summary>
        /// Item code of the item produced by the recipe.
        /// </summary>
        public string OutputItemId { get; set; }

        /// <summary>
        /// Block code of the block produced by the recipe.
        /// </summary>
        public string OutputBlockId { get; set; }

        /// <summary>
        /// Amount of output items produced per recipe completion.
        /// </summary>
        public int OutputAmount { get; set; }

        /// <summary>
        /// Initializes a new instance of the OculusRecipes class.
        /// Sets the recipe ID and creates empty ingredient dictionaries.
        /// </summary>
        /// <param name="id">Unique ID for this Oculus recipe.</param>
        protected OculusRecipes(string id)
        {
            // All four dictionaries start empty rather than null, so callers can add entries or
            // iterate without null checks. IngredientAmounts must use the same keys as
            // IngredientItems, and OptionalIngredientAmounts the same keys as
            // OptionalIngredientItems; nothing here enforces that, so a key missing from either
            // dictionary breaks the pairing. OutputItemId and OutputBlockId both stay null until
            // assigned.
            IngredientItems = new Dictionary<string, AssetLocation>();
            IngredientAmounts = new Dictionary<string, int>();
            OptionalIngredientItems = new Dictionary<string, AssetLocation>();
            OptionalIngredientAmounts = new Dictionary<string, int>();
            // The id is assigned only here and cannot change afterwards.
            Id = id;
        }
    }
}
