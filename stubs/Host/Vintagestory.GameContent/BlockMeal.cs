// Stand-in for the host game's API.
namespace Vintagestory.GameContent
{
    /// <summary>A bowl (or other dish) holding a meal.</summary>
    public class BlockMeal : BlockContainer
    {
    }
}
