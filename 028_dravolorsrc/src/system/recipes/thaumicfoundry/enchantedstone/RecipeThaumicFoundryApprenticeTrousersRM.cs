/*
 * Sets the trousers recipe as fixed constructor values on inherited members: tier 1, charge cost
 * 8, time 300, four ingredient slots and one item output. Its ingredients are the same as those of
 * the hat and robe recipes, and its counts fall between theirs.
 */
using dravolor.src.system.enums;
using dravolor.src.system.interfaces;
using Vintagestory.API.Common;

namespace dravolor.src.system.recipes.thaumicfoundry.enchantedstone
{
    public class RecipeThaumicFoundryApprenticeTrousersRM : ThaumicFoundryRecipes
    {
        /// <summary>
        /// The base constructor receives the enum member name as the recipe key.
        /// </summary>
        public RecipeThaumicFoundryApprenticeTrousersRM() : base(EThaumicFoundryRecipes.armorlegsbasicplaintier1.ToString())
        {
            this.RunestoneTier = 1;
            this.ChargeCost = 8;
            this.TotalTimeToCompleteRecipe = 300;
            this.IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), new AssetLocation("dravolor:mageweave-none-normal-down"));
            this.IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), new AssetLocation("dravolor:essenceashtier1-neutral"));
            this.IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), new AssetLocation("dravolor:runicscroll-tier1"));
            this.IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot4.ToString(), new AssetLocation("dravolor:wildcard-elementalcrystalssmall"));
            // The counts are 8 mageweave, 12 essence ash, 2 runic scrolls and 4 small crystals;
            // the hat uses 6, 8, 2 and 3, and the robe uses 10, 16, 2 and 5.
            this.IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), 8);
            this.IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), 12);
            this.IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), 2);
            this.IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot4.ToString(), 4);
            this.OutputItemId = "dravolor:armorlegs-basic-plain-tier1";
            this.OutputBlockId = null;
            this.OutputAmount = 1;
        }
    }
}
