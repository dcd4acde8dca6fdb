// Stand-in for the host game's API.
namespace Vintagestory.GameContent
{
    /// <summary>A pot holding cooked servings.</summary>
    public class BlockCookedContainerBase : BlockContainer
    {
    }
}
