// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    /// <summary>A named registry of recipes that a mod registers at its start.</summary>
    public abstract class RecipeRegistryBase
    {
    }
}
