// Stand-in for the host game's API.
namespace Vintagestory.GameContent
{
    /// <summary>A bucket: an open liquid container.</summary>
    public class BlockBucket : BlockLiquidContainerTopOpened
    {
    }
}
