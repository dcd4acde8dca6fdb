/*
 * Sets up the magic tallow wax recipe: 20 neutral essence and a completion time of 45 yield one
 * wax. The enum member name passed to the base constructor serves as the recipe key.
 */
using dravolor.src.system.enums;
using dravolor.src.system.interfaces;

namespace dravolor.src.system.recipes.arclightfurnace.tier1.neutral {
    public class RecipeArclightFurnaceMagicTallowwax :ArclightFurnaceRecipes {
        public RecipeArclightFurnaceMagicTallowwax() : base(EArclightFurnaceRecipes.magictallowwax.ToString()) {

            EssenceInfusionTotalTimeToCompleteRecipe = 45;

            EssenceInfusionRequiredEssenceType = EEssenceAttunement.neutral.ToString();
            EssenceInfusionRequiredEssenceAmount = 20;

            EssenceInfusionOutputItemId = "dravolor:magictallowwax";
            EssenceInfusionOutputAmount = 1;
        }
    }
}
