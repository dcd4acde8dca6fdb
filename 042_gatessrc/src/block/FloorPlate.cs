using Vintagestory.API.Common;

namespace gates.src.block
{
    /// <summary>Floor plate block; its state is kept by FloorPlateEntity.</summary>
    public class FloorPlate : Block
    {
    }
}
