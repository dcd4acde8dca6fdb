/*
 * Defines the Compressed Rusty Dust block as a plain block whose held-item tooltip is just the
 * base game's, with no lines added.
 */
using System.Text;
using Vintagestory.API.Common;
using Vintagestory.API.Config;

namespace dravolor.src.common.block;

/// <summary>
/// Compressed Rusty Dust Block.
/// </summary>
public class BlockCompressedRustyDustRM : Vintagestory.API.Common.Block
{
    /// <summary>
    /// Name string for this block class, equal to the class name.
    /// </summary>
    public static string NAME { get; } = "BlockCompressedRustyDustRM";
    
    public BlockCompressedRustyDustRM() { }
    
    public override void GetHeldItemInfo(
        ItemSlot inSlot,
        StringBuilder dsc,
        IWorldAccessor world,
        bool withDebugInfo
    )
    {
        base.GetHeldItemInfo(
            inSlot,
            dsc,
            world,
            withDebugInfo
        );
    }
}
