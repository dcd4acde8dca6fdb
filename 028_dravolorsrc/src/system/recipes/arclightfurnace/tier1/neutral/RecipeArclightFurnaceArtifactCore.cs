/*
 * Defines the normal artifact core recipe: 500 neutral essence and a completion time of 300 yield
 * one core. The base constructor gets the enum member's name as the key, so renaming the member
 * changes it.
 */
using dravolor.src.system.enums;
using dravolor.src.system.interfaces;

namespace dravolor.src.system.recipes.arclightfurnace.tier1.neutral {
    public class RecipeArclightFurnaceArtifactCore :ArclightFurnaceRecipes {
        public RecipeArclightFurnaceArtifactCore() : base(EArclightFurnaceRecipes.artifactcorenormal.ToString()) {

            EssenceInfusionTotalTimeToCompleteRecipe = 300;

            EssenceInfusionRequiredEssenceType = EEssenceAttunement.neutral.ToString();
            EssenceInfusionRequiredEssenceAmount = 500;

            EssenceInfusionOutputItemId = "dravolor:artifactcore-normal";
            EssenceInfusionOutputAmount = 1;
        }
    }
}
