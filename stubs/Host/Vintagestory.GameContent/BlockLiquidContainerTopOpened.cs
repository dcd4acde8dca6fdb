// Stand-in for the host game's API.
namespace Vintagestory.GameContent
{
    /// <summary>A liquid container open at the top (bowls, pots, jugs).</summary>
    public class BlockLiquidContainerTopOpened : BlockLiquidContainerBase
    {
    }
}
