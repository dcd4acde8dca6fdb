/*
 * Lists thirteen ingredient slots with implicit values, so each slot's value is one less than its
 * number: ingredientslot1 is 0 and ingredientslot13 is 12. There is no none member, so the default
 * is the first slot.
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
    } // Close enum ESynthesisRecipeSlot
} // Close namespace dravolor.src.system.enums
