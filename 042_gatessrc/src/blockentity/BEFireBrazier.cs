using Vintagestory.API.Common;

namespace medievalexpansion.src.blockentity
{
    /// <summary>Block entity of the fire brazier.</summary>
    public class BEFireBrazier : BlockEntity
    {
    }
}
