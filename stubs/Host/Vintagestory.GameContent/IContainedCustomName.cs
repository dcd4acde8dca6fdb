// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>A collectible that names itself when it sits in a container.</summary>
    public interface IContainedCustomName
    {
        string GetContainedName(ItemSlot inSlot, int quantity);
        string GetContainedInfo(ItemSlot inSlot);
    }
}
