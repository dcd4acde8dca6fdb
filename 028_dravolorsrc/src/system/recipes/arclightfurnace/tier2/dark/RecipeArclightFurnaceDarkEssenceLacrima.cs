/*
 * Defines a furnace recipe that infuses 1000 dark essence into one dark essence lacrima with a
 * completion time of 30. The recipe key is the enum member's name, so renaming that member changes
 * the key.
 */
using dravolor.src.system.enums;
using dravolor.src.system.interfaces;

namespace dravolor.src.system.recipes.arclightfurnace.tier2.dark {
    public class RecipeArclightFurnaceDarkEssenceLacrima :ArclightFurnaceRecipes {
        public RecipeArclightFurnaceDarkEssenceLacrima() : base(EArclightFurnaceRecipes.toolessencelacrimadark.ToString()) {

            EssenceInfusionTotalTimeToCompleteRecipe = 30;

            EssenceInfusionRequiredEssenceType = EEssenceAttunement.dark.ToString();
            EssenceInfusionRequiredEssenceAmount = 1000;

            EssenceInfusionOutputItemId = "dravolor:toolessencelacrima-dark";
            EssenceInfusionOutputAmount = 1;
        }
    }
}
