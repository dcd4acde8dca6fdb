/*
 * Sets a tier-2 spell forge recipe with processing time 1800, twice tier 1's 900, outputting the
 * synthesis spell cipher for Id.
 */
using dravolor.src.system.abstracts.wipdisabled;
using Vintagestory.API.Config;

namespace dravolor.src.system.recipes.spellforge.wipdisabled;

public class RecipeGrimoireTier2 : SpellForgeRecipes
{
    public RecipeGrimoireTier2(string spellIn) : base(spellIn)
    {
        UnlockTier = 2;
        MaxProcessingTime = 1800;
        OutputItemBlockId = $"dravolor:synthesisspellcipher-{Id}";
        Name = Lang.Get($"dravolor:item-synthesisspellcipher-{Id}");
    }
}
