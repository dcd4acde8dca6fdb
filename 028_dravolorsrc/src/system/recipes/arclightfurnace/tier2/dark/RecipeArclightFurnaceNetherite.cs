/*
 * Sets the netherite recipe values: 12 dark essence and a completion time of 30 yield one
 * netherite. The key passed to the base constructor is the enum member's ToString result.
 */
using dravolor.src.system.enums;
using dravolor.src.system.interfaces;

namespace dravolor.src.system.recipes.arclightfurnace.tier2.dark {
    public class RecipeArclightFurnaceNetherite :ArclightFurnaceRecipes {
        public RecipeArclightFurnaceNetherite() : base(EArclightFurnaceRecipes.netherite.ToString()) {

            EssenceInfusionTotalTimeToCompleteRecipe = 30;

            EssenceInfusionRequiredEssenceType = EEssenceAttunement.dark.ToString();
            EssenceInfusionRequiredEssenceAmount = 12;

            EssenceInfusionOutputItemId = "dravolor:netherite";
            EssenceInfusionOutputAmount = 1;
        }
    }
}
