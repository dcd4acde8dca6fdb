using Vintagestory.API.Common;

namespace medievalexpansion.src.blockentity
{
    /// <summary>Block entity of the street light lantern.</summary>
    public class BEStreetlightLantern : BlockEntity
    {
    }
}
