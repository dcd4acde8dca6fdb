using Vintagestory.API.Common;

namespace medievalexpansion.src.blockentity
{
    /// <summary>Block entity of the grass-ice mix pile.</summary>
    public class BEGrasIceMixPile : BlockEntity
    {
    }
}
