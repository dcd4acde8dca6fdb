using dravolor.src.system.enums;
using dravolor.src.system.interfaces;

namespace dravolor.src.system.recipes.arclightfurnace.tier2.dark
{
    /// <summary>
    /// Arclight Furnace recipe for dark essence core tier 2.
    /// </summary>
    public class RecipeArclightFurnaceDarkAttunementCore : ArclightFurnaceRecipes
    {
        /// <summary>
        /// Initializes a new instance of <see cref="RecipeArclightFurnaceDarkAttunementCore"/>.
        /// </summary>
        public RecipeArclightFurnaceDarkAttunementCore() : base(EArclightFurnaceRecipes.essencecoredark.ToString())
        {
            // The key passed to the base is the enum member's name, so renaming essencecoredark
            // changes the recipe key. The core takes twice the tier 2 cipher's time for half its
            // essence: 600 against 300, 1000 against 2000.
            EssenceInfusionTotalTimeToCompleteRecipe = 600;
            // Every recipe in this file stores dark as the enum member's name, so renaming it in
            // EEssenceAttunement changes which essence they match.
            EssenceInfusionRequiredEssenceType = EEssenceAttunement.dark.ToString();
            EssenceInfusionRequiredEssenceAmount = 1000;
            EssenceInfusionOutputItemId = "dravolor:essencecore-dark";
            EssenceInfusionOutputAmount = 1;
        }
    }

    /// <summary>
    /// Arclight Furnace recipe for dark essence ash tier 1.
    /// </summary>
    public class RecipeArclightFurnaceDarkEssenceAsh : ArclightFurnaceRecipes
    {
        /// <summary>
        /// Initializes a new instance of <see cref="RecipeArclightFurnaceDarkEssenceAsh"/>.
        /// </summary>
        public RecipeArclightFurnaceDarkEssenceAsh() : base(EArclightFurnaceRecipes.essenceashtier1dark.ToString())
        {
            EssenceInfusionTotalTimeToCompleteRecipe = 45;
            EssenceInfusionRequiredEssenceType = EEssenceAttunement.dark.ToString();
            // 16 essence yields 2 ash, so each ash costs 8; changing either number changes that
            // ratio.
            EssenceInfusionRequiredEssenceAmount = 16;
            EssenceInfusionOutputItemId = "dravolor:essenceashtier1-dark";
            EssenceInfusionOutputAmount = 2;
        }
    }
}
