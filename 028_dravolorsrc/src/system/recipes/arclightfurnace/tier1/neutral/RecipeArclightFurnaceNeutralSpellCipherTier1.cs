/*
 * Sets up the tier 1 neutral empty spell cipher recipe: 250 neutral essence and a completion time
 * of 300 yield one cipher. The light and dark tier 1 ciphers use the same numbers and differ only
 * in essence type.
 */
using dravolor.src.system.enums;
using dravolor.src.system.interfaces;

namespace dravolor.src.system.recipes.arclightfurnace.tier1.neutral {
    public class RecipeArclightFurnaceNeutralSpellCipherTier1 :ArclightFurnaceRecipes {
        public RecipeArclightFurnaceNeutralSpellCipherTier1() : base(EArclightFurnaceRecipes.spellcipheremptytier1neutralnone.ToString()) {

            EssenceInfusionTotalTimeToCompleteRecipe = 300;

            EssenceInfusionRequiredEssenceType = EEssenceAttunement.neutral.ToString();
            EssenceInfusionRequiredEssenceAmount = 250;

            EssenceInfusionOutputItemId = "dravolor:spellcipherempty-tier1-neutral-none";
            EssenceInfusionOutputAmount = 1;
        }
    }
}
