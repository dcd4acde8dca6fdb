/*
 * Defines the lit-up neutral mana torch recipe: 15 neutral essence and a completion time of 45
 * yield one torch. The dark torch recipe needs twice the essence, 30, and a time of 60.
 */
using dravolor.src.system.enums;
using dravolor.src.system.interfaces;

namespace dravolor.src.system.recipes.arclightfurnace.tier1.neutral {
    public class RecipeArclightFurnaceManatorch :ArclightFurnaceRecipes {
        public RecipeArclightFurnaceManatorch() : base(EArclightFurnaceRecipes.manatorchneutrallitup.ToString()) {

            EssenceInfusionTotalTimeToCompleteRecipe = 45;

            EssenceInfusionRequiredEssenceType = EEssenceAttunement.neutral.ToString();
            EssenceInfusionRequiredEssenceAmount = 15;

            EssenceInfusionOutputItemId = "dravolor:manatorch-neutral-lit-up";
            EssenceInfusionOutputAmount = 1;
        }
    }
}
