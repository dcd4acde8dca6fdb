using Vintagestory.API.Common;

namespace medievalexpansion.src.block
{
    /// <summary>Pile of grass-ice mix that cools the room it stands in (see BEBehaviorRoomRefridge).</summary>
    public class BlockGrasIceMixPile : Block
    {
    }
}
