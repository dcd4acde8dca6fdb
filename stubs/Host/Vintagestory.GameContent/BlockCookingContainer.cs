// Stand-in for the host game's API.
namespace Vintagestory.GameContent
{
    /// <summary>A pot that cooks a meal from the ingredients in a firepit's cooking slots.</summary>
    public class BlockCookingContainer : BlockContainer
    {
    }
}
