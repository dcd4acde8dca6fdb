using Vintagestory.API.Common;

namespace medievalexpansion.src.item
{
    /// <summary>Repair kit item.</summary>
    public class ItemRepairKit : Item
    {
    }
}
