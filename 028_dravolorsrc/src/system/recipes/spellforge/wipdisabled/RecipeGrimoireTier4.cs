/*
 * Tier-4 spell forge recipe with processing time 3600, four times 900, naming its output through
 * Lang.Get with Id.
 */
using dravolor.src.system.abstracts.wipdisabled;
using Vintagestory.API.Config;

namespace dravolor.src.system.recipes.spellforge.wipdisabled;

public class RecipeGrimoireTier4 : SpellForgeRecipes
{
    public RecipeGrimoireTier4(string spellIn) : base(spellIn)
    {
        UnlockTier = 4;
        MaxProcessingTime = 3600;
        OutputItemBlockId = $"dravolor:synthesisspellcipher-{Id}";
        Name = Lang.Get($"dravolor:item-synthesisspellcipher-{Id}");
    }
}
