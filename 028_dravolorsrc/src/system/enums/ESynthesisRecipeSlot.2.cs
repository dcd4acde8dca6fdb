/*
 * Names thirteen ingredient slots. With default numbering ingredientslot1 is 0 and
 * ingredientslot13 is 12, so each value is one below the number in its name.
 */
namespace dravolor.src.system.enums
{
    public enum ESynthesisRecipeSlot
    {
        ingredientslot1,
        ingredientslot2,
        ingredientslot3,
        ingredientslot4,
        ingredientslot5,
        ingredientslot6,
        ingredientslot7,
        ingredientslot8,
        ingredientslot9,
        ingredientslot10,
        ingredientslot11,
        ingredientslot12,
        ingredientslot13
    }
}
