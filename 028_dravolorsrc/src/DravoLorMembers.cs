// The names that the add-on's files read from DravoLor and that no file of it declares.
using dravolor.src.system.interfaces;
using dravolor.src.system.recipes.arclightfurnace.tier1.dark;
using dravolor.src.system.recipes.arclightfurnace.tier1.light;
using dravolor.src.system.recipes.arclightfurnace.tier1.neutral;
using dravolor.src.system.recipes.arclightfurnace.tier2.dark;
using dravolor.src.system.recipes.arclightfurnace.tier2.light;
using dravolor.src.system.recipes.arclightfurnace.tier3.neutral;

namespace dravolor.src;

public partial class DravoLor
{
    // The asset domain: sounds, items, entities and lang keys are read as "dravolor:...".
    public const string MODID = "dravolor";
    public const string MOD_ID = MODID;
    public const string modid = MODID;
    public const string ModId = MODID;
    // Under the domain, as in "dravolor:sounds/effects/castcomplete-...".
    public const string MOD_SOUNDS_FOLDER = "sounds";
    // The watched attribute that holds whether a player has unlocked magic.
    public const string ENTITYBEHAVIOR_PLAYER_ISMAGICUNLOCKED = "entitybehavior-player-ismagicunlocked_rm";

    /// <summary>
    /// Fills the arclight furnace's recipe table (Start and AssetsFinalize call it), each recipe under
    /// its Id, as the furnace looks them up; a repeat call rebuilds it.
    /// </summary>
    public void ArclightFurnaceRecipeList()
    {
        ArclightFurnaceRecipes.Clear();
        foreach (ArclightFurnaceRecipes recipe in new ArclightFurnaceRecipes[]
        {
            new RecipeArclightFurnaceArtifactCore(), new RecipeArclightFurnaceEnchantedStone(), new RecipeArclightFurnaceMagicTallowwax(),
            new RecipeArclightFurnaceManatorch(), new RecipeArclightFurnaceNeutralEssenceAsh(), new RecipeArclightFurnaceNeutralSpellCipherTier1(),
            new RecipeArclightFurnaceLightSpellCipherTier1(), new RecipeArclightFurnaceDarkSpellCipherTier1(),
            new RecipeArclightFurnaceLightSpellCipherTier2(), new RecipeArclightFurnaceDarkAttunementCore(), new RecipeArclightFurnaceDarkEssenceAsh(),
            new RecipeArclightFurnaceDarkEssenceLacrima(), new RecipeArclightFurnaceDarkManatorch(), new RecipeArclightFurnaceDarkSpellCipherTier2(),
            new RecipeArclightFurnaceNetherite(), new RecipeArclightFurnaceNeutralAdvancedAttunementCoreEvocation(),
        })
        {
            ArclightFurnaceRecipes.TryAdd(recipe.Id, recipe);
        }
    }
}
