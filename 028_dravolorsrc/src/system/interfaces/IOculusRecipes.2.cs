/*
 * Describes a recipe with required and optional ingredients, a runestone tier, and a required
 * essence type and amount. Its output has an item id, a block id and an amount. The id and name
 * are read-only, and every other member can be set.
 */
using System.Collections.Generic;
using Vintagestory.API.Common;

namespace dravolor.src.system.interfaces
{
    public interface IOculusRecipes
    {
        public string Id { get; }
        public string Name { get; }

        public int TotalTimeToCompleteRecipe { get; set; }
        /// <summary>
        /// Each ingredient set is held as two string-keyed dictionaries, one of asset locations and
        /// one of counts.
        /// </summary>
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
    }
}
