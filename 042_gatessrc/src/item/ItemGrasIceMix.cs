using Vintagestory.API.Common;

namespace medievalexpansion.src.item
{
    /// <summary>Grass-ice mix item, placed as a BlockGrasIceMixPile.</summary>
    public class ItemGrasIceMix : Item
    {
    }
}
