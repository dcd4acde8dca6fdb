/*
 * Tier-3 spell forge recipe, with processing time 2700, three times 900, and a cipher output and
 * translated name keyed by Id.
 */
using dravolor.src.system.abstracts.wipdisabled;
using Vintagestory.API.Config;

namespace dravolor.src.system.recipes.spellforge.wipdisabled;

public class RecipeGrimoireTier3 : SpellForgeRecipes
{
    public RecipeGrimoireTier3(string spellIn) : base(spellIn)
    {
        UnlockTier = 3;
        MaxProcessingTime = 2700;
        OutputItemBlockId = $"dravolor:synthesisspellcipher-{Id}";
        Name = Lang.Get($"dravolor:item-synthesisspellcipher-{Id}");
    }
}
