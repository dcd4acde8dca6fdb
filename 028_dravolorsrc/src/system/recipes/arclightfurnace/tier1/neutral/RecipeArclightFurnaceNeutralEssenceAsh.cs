/*
 * Configures the tier 1 neutral essence ash recipe: 9 neutral essence and a completion time of 30
 * yield two ash. It is the only recipe here whose output amount is above one.
 */
using dravolor.src.system.enums;
using dravolor.src.system.interfaces;

namespace dravolor.src.system.recipes.arclightfurnace.tier1.neutral {
    public class RecipeArclightFurnaceNeutralEssenceAsh :ArclightFurnaceRecipes {
        public RecipeArclightFurnaceNeutralEssenceAsh() : base(EArclightFurnaceRecipes.essenceashtier1neutral.ToString()) {

            EssenceInfusionTotalTimeToCompleteRecipe = 30;

            EssenceInfusionRequiredEssenceType = EEssenceAttunement.neutral.ToString();
            EssenceInfusionRequiredEssenceAmount = 9;

            EssenceInfusionOutputItemId = "dravolor:essenceashtier1-neutral";
            EssenceInfusionOutputAmount = 2;
        }
    }
}
