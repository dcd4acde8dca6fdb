// Stand-in for the host game's API.
using System.Collections.Generic;

namespace Vintagestory.API.Common
{
    /// <summary>A recipe registry that keeps its recipes in one list.</summary>
    public class RecipeRegistryGeneric<T> : RecipeRegistryBase
    {
        public List<T> Recipes = new List<T>();
    }
}
