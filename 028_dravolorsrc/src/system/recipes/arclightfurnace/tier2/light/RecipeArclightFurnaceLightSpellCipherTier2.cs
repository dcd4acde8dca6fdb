using dravolor.src.system.enums;
using dravolor.src.system.interfaces;

namespace dravolor.src.system.recipes.arclightfurnace.tier2.light
{
    /// <summary>
    /// Arclight Furnace recipe for light tier 2 essence infusion.
    /// </summary>
    public class RecipeArclightFurnaceLightSpellCipherTier2 : ArclightFurnaceRecipes
    {
        /// <summary>
        /// Initializes a new instance of <see cref="RecipeArclightFurnaceLightSpellCipherTier2"/>.
        /// </summary>
        public RecipeArclightFurnaceLightSpellCipherTier2() : base(EArclightFurnaceRecipes.spellcipheremptytier2lightnone.ToString())
        {
            // Same time and essence as the dark tier 2 cipher.
            EssenceInfusionTotalTimeToCompleteRecipe = 300;
            // Stored as the enum member's name, so renaming light in EEssenceAttunement changes
            // which essence this recipe matches.
            EssenceInfusionRequiredEssenceType = EEssenceAttunement.light.ToString();
            EssenceInfusionRequiredEssenceAmount = 2000;
            EssenceInfusionOutputItemId = "dravolor:spellcipherempty-tier2-light-none";
            EssenceInfusionOutputAmount = 1;
        }
    }
}
