using Vintagestory.API.Common;

namespace medievalexpansion.src.block
{
    /// <summary>Street light post block.</summary>
    public class Streetlight : Block
    {
    }
}
