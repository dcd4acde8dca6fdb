using Vintagestory.API.Common;

namespace medievalexpansion.src.block
{
    /// <summary>Lantern that hangs on a street light.</summary>
    public class BlockStreetlightLantern : Block
    {
    }
}
