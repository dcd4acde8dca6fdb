// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>A collectible (or its behavior) that can be worn.</summary>
    public interface IWearableStatsSupplier
    {
        EnumCharacterDressType GetDressType(ItemSlot slot);
    }
}
