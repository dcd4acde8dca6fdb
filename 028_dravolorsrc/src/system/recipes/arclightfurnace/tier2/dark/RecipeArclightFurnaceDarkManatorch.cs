/*
 * Configures the lit-up dark mana torch recipe: 30 dark essence and a completion time of 60 yield
 * one torch. The base constructor receives the enum member's name as the recipe key.
 */
using dravolor.src.system.enums;
using dravolor.src.system.interfaces;

namespace dravolor.src.system.recipes.arclightfurnace.tier2.dark {
    public class RecipeArclightFurnaceDarkManatorch :ArclightFurnaceRecipes {
        public RecipeArclightFurnaceDarkManatorch() : base(EArclightFurnaceRecipes.manatorchdarklitup.ToString()) {

            EssenceInfusionTotalTimeToCompleteRecipe = 60;

            EssenceInfusionRequiredEssenceType = EEssenceAttunement.dark.ToString();
            EssenceInfusionRequiredEssenceAmount = 30;

            EssenceInfusionOutputItemId = "dravolor:manatorch-dark-lit-up";
            EssenceInfusionOutputAmount = 1;
        }
    }
}
