using dravolor.src.system.enums;
using dravolor.src.system.interfaces;
using Vintagestory.API.Common;

namespace dravolor.src.system.recipes.thaumicfoundry.netherite
{
    /// <summary>
    /// Recipe for the temporal magic chalk. It takes the same bone and compound as the flint magic
    /// chalk, but adds a large crystal and a temporal gear.
    /// </summary>
    public class RecipeThaumicFoundryTemporalMagicChalkRM : ThaumicFoundryRecipes
    {
        /// <summary>
        /// The enum member's name is passed to the base class as the recipe key.
        /// </summary>
        public RecipeThaumicFoundryTemporalMagicChalkRM() : base(EThaumicFoundryRecipes.magicchalktemporal.ToString())
        {
            RunestoneTier = 1; //govern required runestone capability.
            ChargeCost = 25; //Runestone charge cost.

            // 300 minutes is about 0.21 of a 1440-minute cycle.
            TotalTimeToCompleteRecipe = 300; //Time to complete recipe (in minutes) 1 day/day cycle = 1440 minutes.

            //Adding in Ingredient items, ingredient slot is fixed with 9 slots
            //but uses castable string instead, so that any string can be casted
            //up to the 9 fixed available slots.
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(),
                new AssetLocation("game:bone"));
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(),
                new AssetLocation("dravolor:rusticcompound"));
            // This slot names one exact crystal variant rather than a wildcard path.
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(),
                new AssetLocation("dravolor:elementalcrystals-rust-large-up"));
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot4.ToString(),
                new AssetLocation("game:gear-temporal"));
            //Adding in Ingredient Items's quantity, also fixed with 9 slots.
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(),
                1);
            // Slot 2 needs 2 rustic compound. It is paired with its item by slot key.
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(),
                2);
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(),
                1);
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot4.ToString(),
                1);
            // The output is an item; the block id is null.
            OutputItemId = "dravolor:magicchalk-temporal";
            OutputBlockId = null;
            OutputAmount = 1;
        }
    }
}
