// Stand-in for the host game's API.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>The game content's recipe lists of each side's API.</summary>
    public static class ApiAdditions
    {
        /// <summary>
        /// These stub lists start empty for each API, unlike the game, which returns its recipe
        /// registry's recipes.
        /// </summary>
        static readonly ConditionalWeakTable<ICoreAPI, List<CookingRecipe>> cookingRecipes = new ConditionalWeakTable<ICoreAPI, List<CookingRecipe>>();

        public static List<CookingRecipe> GetCookingRecipes(this ICoreAPI api) => cookingRecipes.GetValue(api, _ => new List<CookingRecipe>());

        static readonly ConditionalWeakTable<ICoreAPI, List<SmithingRecipe>> smithingRecipes = new ConditionalWeakTable<ICoreAPI, List<SmithingRecipe>>();

        public static List<SmithingRecipe> GetSmithingRecipes(this ICoreAPI api) => smithingRecipes.GetValue(api, _ => new List<SmithingRecipe>());
    }
}
