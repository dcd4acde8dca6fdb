/*
 * Configures the tier 1 dark empty spell cipher recipe: 250 dark essence and a completion time of
 * 300 yield one cipher. Tier 2 of the same cipher needs eight times the essence, 2000, for the
 * same time.
 */
using dravolor.src.system.enums;
using dravolor.src.system.interfaces;

namespace dravolor.src.system.recipes.arclightfurnace.tier1.dark {
    public class RecipeArclightFurnaceDarkSpellCipherTier1 :ArclightFurnaceRecipes {
        public RecipeArclightFurnaceDarkSpellCipherTier1() : base(EArclightFurnaceRecipes.spellcipheremptytier1darknone.ToString()) {

            EssenceInfusionTotalTimeToCompleteRecipe = 300;

            EssenceInfusionRequiredEssenceType = EEssenceAttunement.dark.ToString();
            EssenceInfusionRequiredEssenceAmount = 250;

            EssenceInfusionOutputItemId = "dravolor:spellcipherempty-tier1-dark-none";
            EssenceInfusionOutputAmount = 1;
        }
    }
}
