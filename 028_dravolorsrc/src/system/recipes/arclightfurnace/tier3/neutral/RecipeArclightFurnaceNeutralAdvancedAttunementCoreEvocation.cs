/*
 * Defines a tier-3 arclight furnace recipe that turns 9000 neutral essence into one advanced
 * evocation attunement core over an infusion time of 600. The constructor only sets fields on the
 * ArclightFurnaceRecipes base, which is given an enum name as its key.
 */
using Vintagestory.API.Common;
using Vintagestory.API.Server;
using dravolor.src.system.interfaces;
using dravolor.src.system.enums;

namespace dravolor.src.system.recipes.arclightfurnace.tier3.neutral
{
    public class RecipeArclightFurnaceNeutralAdvancedAttunementCoreEvocation : ArclightFurnaceRecipes
    { 
        public RecipeArclightFurnaceNeutralAdvancedAttunementCoreEvocation() : base(EArclightFurnaceRecipes.attunementcorebasicevocation.ToString())
        {             
            EssenceInfusionTotalTimeToCompleteRecipe = 600;
            EssenceInfusionRequiredEssenceType = EEssenceAttunement.neutral.ToString();
            EssenceInfusionRequiredEssenceAmount = 9000;
            EssenceInfusionOutputItemId = "dravolor:attunementcore-advanced-evocation";
            EssenceInfusionOutputAmount = 1;
        }
    }
}
