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

    /// <summary>
    /// Arclight Furnace recipe for dark essence lacrima.
    /// </summary>
    public class RecipeArclightFurnaceDarkEssenceLacrima : ArclightFurnaceRecipes
    {
        /// <summary>
        /// Initializes a new instance of <see cref="RecipeArclightFurnaceDarkEssenceLacrima"/>.
        /// </summary>
        public RecipeArclightFurnaceDarkEssenceLacrima() : base(EArclightFurnaceRecipes.toolessencelacrimadark.ToString())
        {
            EssenceInfusionTotalTimeToCompleteRecipe = 30;
            EssenceInfusionRequiredEssenceType = EEssenceAttunement.dark.ToString();
            // Same 1000 essence as the dark core, but done in 30 rather than 600.
            EssenceInfusionRequiredEssenceAmount = 1000;
            EssenceInfusionOutputItemId = "dravolor:toolessencelacrima-dark";
            EssenceInfusionOutputAmount = 1;
        }
    }

    /// <summary>
    /// Arclight Furnace recipe for dark manatorch ignition.
    /// </summary>
    public class RecipeArclightFurnaceDarkManatorch : ArclightFurnaceRecipes
    {
        /// <summary>
        /// Initializes a new instance of <see cref="RecipeArclightFurnaceDarkManatorch"/>.
        /// </summary>
        public RecipeArclightFurnaceDarkManatorch() : base(EArclightFurnaceRecipes.manatorchdarklitup.ToString())
        {
            EssenceInfusionTotalTimeToCompleteRecipe = 60;
            EssenceInfusionRequiredEssenceType = EEssenceAttunement.dark.ToString();
            EssenceInfusionRequiredEssenceAmount = 30;
            EssenceInfusionOutputItemId = "dravolor:manatorch-dark-lit-up";
            // The output code names the lit variant, so the torch comes out already lit.
            EssenceInfusionOutputAmount = 1;
        }
    }

    /// <summary>
    /// Arclight Furnace recipe for dark spell cipher tier 2.
    /// </summary>
    public class RecipeArclightFurnaceDarkSpellCipherTier2 : ArclightFurnaceRecipes
    {
        /// <summary>
        /// Initializes a new instance of <see cref="RecipeArclightFurnaceDarkSpellCipherTier2"/>.
        /// </summary>
        public RecipeArclightFurnaceDarkSpellCipherTier2() : base(EArclightFurnaceRecipes.spellcipheremptytier2darknone.ToString())
        {
            // Same 300 time and 2000 essence as the light tier 2 cipher; only the attunement and
            // output differ.
            EssenceInfusionTotalTimeToCompleteRecipe = 300;
            EssenceInfusionRequiredEssenceType = EEssenceAttunement.dark.ToString();
            EssenceInfusionRequiredEssenceAmount = 2000;
            EssenceInfusionOutputItemId = "dravolor:spellcipherempty-tier2-dark-none";
            EssenceInfusionOutputAmount = 1;
        }
    }

    /// <summary>
    /// Arclight Furnace recipe for netherite forging.
    /// </summary>
    public class RecipeArclightFurnaceNetherite : ArclightFurnaceRecipes
    {
        /// <summary>
        /// Initializes a new instance of <see cref="RecipeArclightFurnaceNetherite"/>.
        /// </summary>
        public RecipeArclightFurnaceNetherite() : base(EArclightFurnaceRecipes.netherite.ToString())
        {
            EssenceInfusionTotalTimeToCompleteRecipe = 30;
            EssenceInfusionRequiredEssenceType = EEssenceAttunement.dark.ToString();
            // 12 essence yields one item, more per item than the 8 each ash costs.
            EssenceInfusionRequiredEssenceAmount = 12;
            EssenceInfusionOutputItemId = "dravolor:netherite";
            EssenceInfusionOutputAmount = 1;
        }
    }
}
