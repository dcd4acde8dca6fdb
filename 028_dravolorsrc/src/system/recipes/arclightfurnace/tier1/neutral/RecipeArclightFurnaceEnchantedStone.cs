/*
 * Configures the enchanted stone recipe, the cheapest and quickest one here: 3 neutral essence and
 * a completion time of 15 yield one stone. The key is the name of the matching enum member.
 */
using dravolor.src.system.enums;
using dravolor.src.system.interfaces;

namespace dravolor.src.system.recipes.arclightfurnace.tier1.neutral {
    public class RecipeArclightFurnaceEnchantedStone :ArclightFurnaceRecipes {
        public RecipeArclightFurnaceEnchantedStone() : base(EArclightFurnaceRecipes.enchantedstone.ToString()) {

            EssenceInfusionTotalTimeToCompleteRecipe = 15;

            EssenceInfusionRequiredEssenceType = EEssenceAttunement.neutral.ToString();
            EssenceInfusionRequiredEssenceAmount = 3;

            EssenceInfusionOutputItemId = "dravolor:enchantedstone";
            EssenceInfusionOutputAmount = 1;
        }
    }
}
