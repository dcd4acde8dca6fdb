/*
 * Names magic tier crafting traits; none is 0, and tiers 1 to 3 follow.
 */
namespace dravolor.src.system.enums
{
    public enum EMagicTierCraftingTraits
    {
        none,
        craftingrecipesmagictier1,
        craftingrecipesmagictier2,
        craftingrecipesmagictier3
    }
}
