/*
 * Defines the arclight furnace recipe for the tier 1 dark empty spell cipher, keyed by the enum
 * name. It consumes 250 dark essence over a total time of 300 and yields one
 * dravolor:spellcipherempty-tier1-dark-none item.
 */
using dravolor.src.system.enums;
using dravolor.src.system.interfaces;


namespace dravolor.src.system.recipes.arclightfurnace.tier1.dark;

public class RecipeArclightFurnaceDarkSpellCipherTier1: ArclightFurnaceRecipes
{

    public RecipeArclightFurnaceDarkSpellCipherTier1() : base(EArclightFurnaceRecipes.spellcipheremptytier1darknone.ToString())
    {

        

        this.EssenceInfusionTotalTimeToCompleteRecipe = 300;
        this.EssenceInfusionRequiredEssenceType = EEssenceAttunement.dark.ToString();
        this.EssenceInfusionRequiredEssenceAmount = 250;
        this.EssenceInfusionOutputItemId = "dravolor:spellcipherempty-tier1-dark-none";
        this.EssenceInfusionOutputAmount = 1;
        
    }

}
