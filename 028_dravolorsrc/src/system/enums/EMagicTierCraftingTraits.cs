/*
 * Lists the magic tier crafting traits. none is 0, so each craftingrecipesmagictierN member has
 * the value N.
 */
namespace dravolor.src.system.enums
{
    public enum EMagicTierCraftingTraits
    {
        none,
        craftingrecipesmagictier1,
        craftingrecipesmagictier2,
        craftingrecipesmagictier3,
    } // Close enum EMagicTierCraftingTraits
} // Close namespace dravolor.src.system.enums
