/*
 * Sets a tier-1 spell forge recipe with processing time 900, whose output and localized name come
 * from the base class's Id.
 */
using dravolor.src.system.abstracts.wipdisabled;
using Vintagestory.API.Config;

namespace dravolor.src.system.recipes.spellforge.wipdisabled;

public class RecipeGrimoireTier1 : SpellForgeRecipes
{
    public RecipeGrimoireTier1(string spellIn) : base(spellIn)
    {
        UnlockTier = 1;
        MaxProcessingTime = 900;
        OutputItemBlockId = $"dravolor:synthesisspellcipher-{Id}";
        Name = Lang.Get($"dravolor:item-synthesisspellcipher-{Id}");
    }
}
