/*
 * Defines the spellforge recipe with constants assigned in the constructor: tier 1, charge cost 8,
 * time 300, six ingredient slots and a block output. Two of its inputs, runic scroll and arcanus,
 * are themselves outputs of recipes in this set.
 */
using Newtonsoft.Json;
using dravolor.src.system.enums;
using dravolor.src.system.interfaces;
using Vintagestory.API.Common;

namespace dravolor.src.system.recipes.thaumicfoundry.enchantedstone
{
    public class RecipeThaumicFoundrySpellforgeRM : ThaumicFoundryRecipes
    {
        public RecipeThaumicFoundrySpellforgeRM() : base(EThaumicFoundryRecipes.magicstationspellforgenormalnorth.ToString())
        {
            this.RunestoneTier = 1;
            this.ChargeCost = 8;
            this.TotalTimeToCompleteRecipe = 300;
            this.IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), new AssetLocation("dravolor:enchantedstone"));
            this.IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), new AssetLocation("dravolor:essenceashtier1-neutral"));
            this.IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), new AssetLocation("dravolor:rusticcompound"));
            // Runic scroll needs arcanus as an input, so this recipe uses arcanus directly in slot
            // 5 and indirectly through the 3 scrolls in slot 4; at 3 arcanus per scroll, that adds
            // 9 more.
            this.IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot4.ToString(), new AssetLocation("dravolor:runicscroll-tier1"));
            this.IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot5.ToString(), new AssetLocation("dravolor:arcanus-normal"));
            this.IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot6.ToString(), new AssetLocation("dravolor:primordialfragment"));
            // The amounts are 6 stone, 8 essence ash, 2 rustic compound, 3 scrolls, 4 arcanus and
            // 4 fragments for slots 1 to 6.
            this.IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), 6);
            this.IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), 8);
            this.IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), 2);
            this.IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot4.ToString(), 3);
            this.IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot5.ToString(), 4);
            this.IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot6.ToString(), 4);
            this.OutputItemId = null;
            this.OutputBlockId = "dravolor:magicstationspellforge-normal-north";
            this.OutputAmount = 1;
        }
    }
}
