/*
 * Sets up the tier 2 dark empty spell cipher, the costliest recipe here: 2000 dark essence and a
 * completion time of 300 yield one cipher. It is keyed by the enum member's name string.
 */
using dravolor.src.system.enums;
using dravolor.src.system.interfaces;

namespace dravolor.src.system.recipes.arclightfurnace.tier2.dark {
    public class RecipeArclightFurnaceDarkSpellCipherTier2 :ArclightFurnaceRecipes {
        public RecipeArclightFurnaceDarkSpellCipherTier2() : base(EArclightFurnaceRecipes.spellcipheremptytier2darknone.ToString()) {

            EssenceInfusionTotalTimeToCompleteRecipe = 300;

            EssenceInfusionRequiredEssenceType = EEssenceAttunement.dark.ToString();
            EssenceInfusionRequiredEssenceAmount = 2000;

            EssenceInfusionOutputItemId = "dravolor:spellcipherempty-tier2-dark-none";
            EssenceInfusionOutputAmount = 1;
        }
    }
}
