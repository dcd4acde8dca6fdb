/*
 * Defines the tier 1 light empty spell cipher recipe: 250 light essence and a completion time of
 * 300 yield one cipher. Its numbers match the neutral and dark tier 1 ciphers and it is keyed by
 * the enum member's name.
 */
using dravolor.src.system.enums;
using dravolor.src.system.interfaces;

namespace dravolor.src.system.recipes.arclightfurnace.tier1.light {
    public class RecipeArclightFurnaceLightSpellCipherTier1 :ArclightFurnaceRecipes {
        public RecipeArclightFurnaceLightSpellCipherTier1() : base(EArclightFurnaceRecipes.spellcipheremptytier1lightnone.ToString()) {

            EssenceInfusionTotalTimeToCompleteRecipe = 300;

            EssenceInfusionRequiredEssenceType = EEssenceAttunement.light.ToString();
            EssenceInfusionRequiredEssenceAmount = 250;

            EssenceInfusionOutputItemId = "dravolor:spellcipherempty-tier1-light-none";
            EssenceInfusionOutputAmount = 1;
        }
    }
}
