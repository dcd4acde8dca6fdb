/*
 * Declares the hat recipe for the thaumic foundry as constants set in the constructor on inherited
 * members: tier 1, charge cost 6, time 300, four ingredients and one item output. The trousers and
 * robe recipes use the same four ingredients with larger counts.
 */
using dravolor.src.system.enums;
using dravolor.src.system.interfaces;
using Vintagestory.API.Common;

namespace dravolor.src.system.recipes.thaumicfoundry.enchantedstone
{
    public class RecipeThaumicFoundryApprenticeHatRM : ThaumicFoundryRecipes
    {
        public RecipeThaumicFoundryApprenticeHatRM() : base(EThaumicFoundryRecipes.armorheadbasicplaintier1.ToString())
        {
            this.RunestoneTier = 1;
            this.ChargeCost = 6;
            this.TotalTimeToCompleteRecipe = 300;
            this.IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), new AssetLocation("dravolor:mageweave-none-normal-down"));
            this.IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), new AssetLocation("dravolor:essenceashtier1-neutral"));
            // The runic scroll consumed here is the item produced by the runic scroll recipe in
            // this set.
            this.IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), new AssetLocation("dravolor:runicscroll-tier1"));
            this.IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot4.ToString(), new AssetLocation("dravolor:wildcard-elementalcrystalssmall"));
            // The counts are 6 mageweave, 8 essence ash, 2 scrolls and 3 crystals, the smallest of
            // the three clothing recipes.
            this.IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), 6);
            this.IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), 8);
            this.IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), 2);
            this.IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot4.ToString(), 3);
            this.OutputItemId = "dravolor:armorhead-basic-plain-tier1";
            this.OutputBlockId = null;
            this.OutputAmount = 1;
        }
    }

}
