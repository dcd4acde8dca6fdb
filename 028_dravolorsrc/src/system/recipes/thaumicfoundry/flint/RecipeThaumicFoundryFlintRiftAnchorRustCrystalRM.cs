using dravolor.src.system.enums;
using dravolor.src.system.interfaces;
using Vintagestory.API.Common;

namespace dravolor.src.system.recipes.thaumicfoundry.flint
{
    /// <summary>
    /// Recipe for the rust crystal rift anchor block. It matches the riftbloom anchor in cost and
    /// inputs.
    /// </summary>
    public class RecipeThaumicFoundryFlintRiftAnchorRustCrystalRM : ThaumicFoundryRecipes
    {
        /// <summary>
        /// The enum name string gives this recipe a key distinct from the riftbloom anchor's.
        /// </summary>
        public RecipeThaumicFoundryFlintRiftAnchorRustCrystalRM() : base(EThaumicFoundryRecipes.riftanchorrustcrystalrustfree.ToString())
        {
            RunestoneTier = 1; //govern required runestone capability.
            ChargeCost = 1; //Runestone charge cost.

            // 300 minutes is about five in-game hours.
            TotalTimeToCompleteRecipe = 300; //Time to complete recipe (in minutes) 1 day/day cycle = 1440 minutes.

            //Adding in Ingredient items, ingredient slot is fixed with 9 slots
            //but uses castable string instead, so that any string can be casted
            //up to the 9 fixed available slots.
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(),
                new AssetLocation("dravolor:rustydust"));
            // Each item is paired with its amount through the slot key.
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(),
                new AssetLocation("dravolor:shiftingfibers"));
            //Adding in Ingredient Items's quantity, also fixed with 9 slots.
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(),
                2);
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(),
                2);
            // The output is a block, so the item id stays null.
            OutputItemId = null;
            OutputBlockId = "dravolor:riftanchor-rustcrystal-rust-free";
            OutputAmount = 1;
        }
    }
}
