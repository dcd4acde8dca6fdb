/*
 * Sets up one fixed thaumic foundry recipe entirely in its constructor by writing preset values
 * into members it inherits. The values are runestone tier 1, charge cost 15, completion time 300,
 * four ingredients with their counts, and a single item as output. No logic runs here: whatever
 * reads the base class members gets these values exactly as written.
 */
using Newtonsoft.Json;
using dravolor.src.system.enums;
using dravolor.src.system.interfaces;
using Vintagestory.API.Common;

namespace dravolor.src.system.recipes.thaumicfoundry.enchantedstone
{
    public class RecipeThaumicFoundryAccessoryNeckRM : ThaumicFoundryRecipes
    {
        /// <summary>
        /// The recipe key passed to the base constructor is the enum member name itself, because
        /// ToString on an enum value returns that name.
        /// </summary>
        public RecipeThaumicFoundryAccessoryNeckRM() : base(EThaumicFoundryRecipes.armornecktier1eldrathiumgeneric.ToString())
        {
            this.RunestoneTier = 1;
            this.ChargeCost = 15;
            this.TotalTimeToCompleteRecipe = 300;
            this.IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), new AssetLocation("game:ingot-silver"));
            this.IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), new AssetLocation("dravolor:essenceashtier1-neutral"));
            this.IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), new AssetLocation("game:gear-temporal"));
            this.IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot4.ToString(), new AssetLocation("dravolor:wildcard-elementalcrystalssmall"));
            this.IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), 1);
            this.IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), 6);
            this.IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), 1);
            this.IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot4.ToString(), 4);
            this.OutputItemId = "dravolor:armorneck-tier1-eldrathium-generic";
            this.OutputBlockId = null;
            this.OutputAmount = 1;
        }
    }
}
