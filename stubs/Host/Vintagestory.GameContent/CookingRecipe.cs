// Stand-in for the host game's API.
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>A meal recipe: each input stack must be one of the ingredients, each ingredient given MinQuantity to MaxQuantity times.</summary>
    public class CookingRecipe
    {
        public string Code;
        public bool Enabled = true;
        public CookingRecipeIngredient[] Ingredients = new CookingRecipeIngredient[0];
        public TransitionableProperties PerishableProps;

        public CookingRecipeIngredient GetIngrendientFor(ItemStack stack, params CookingRecipeIngredient[] ingredsToSkip)
            => stack == null ? null : Ingredients.FirstOrDefault(i => !ingredsToSkip.Contains(i) && i.GetMatchingStack(stack) != null);

        /// <summary>The name of the meal it makes: its code's translation.</summary>
        public string GetOutputName(IWorldAccessor world, ItemStack[] inputStacks) => Vintagestory.API.Config.Lang.Get("mealname-" + Code);
        public bool Matches(ItemStack[] inputStacks) => GetQuantityServings(inputStacks) > 0;

        /// <summary>How many servings the inputs make: the smallest serving count of an input (a liquid counts in portions); 0 when they don't fit the recipe.</summary>
        public int GetQuantityServings(ItemStack[] stacks)
        {
            var inputs = stacks?.Where(s => s != null).ToList() ?? new List<ItemStack>();
            if (!Enabled || inputs.Count == 0) return 0;
            var counts = Ingredients.ToDictionary(i => i, i => 0);
            int servings = int.MaxValue;
            foreach (var stack in inputs)
            {
                var ingred = Ingredients.FirstOrDefault(i => counts[i] < i.MaxQuantity && i.GetMatchingStack(stack) != null);
                if (ingred == null) return 0;
                counts[ingred]++;
                servings = System.Math.Min(servings, ingred.ServingsOf(stack));
            }
            if (Ingredients.Any(i => counts[i] < i.MinQuantity)) return 0;
            return servings;
        }
    }

    public class CookingRecipeIngredient
    {
        public string Code;
        public int MinQuantity;
        public int MaxQuantity;
        /// <summary>Litres of a liquid ingredient that make one serving; 0 for solid ones.</summary>
        public float PortionSizeLitres;
        public CookingRecipeStack[] ValidStacks = new CookingRecipeStack[0];

        public CookingRecipeStack GetMatchingStack(ItemStack inputStack) => inputStack == null ? null : ValidStacks.FirstOrDefault(vs => vs.Matches(inputStack));

        public int ServingsOf(ItemStack stack)
        {
            var props = BlockLiquidContainerBase.GetContainableProps(stack);
            if (props == null || PortionSizeLitres <= 0) return stack.StackSize;
            return (int)(stack.StackSize / (props.ItemsPerLitre * PortionSizeLitres));
        }
    }

    public class CookingRecipeStack
    {
        public EnumItemClass Type;
        public AssetLocation Code;
        public int StackSize = 1;

        public bool Matches(ItemStack inputStack) => inputStack.Class == Type && Code != null && Code.WildCardMatch(inputStack.Collectible?.Code);
    }
}
