// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.Common
{
    /// <summary>A player's backpack inventory: the bag slots.</summary>
    public class InventoryPlayerBackpacks : InventoryGeneric
    {
        public InventoryPlayerBackpacks(string className, string playerUID, ICoreAPI api) : base(4, className, playerUID, api, (i, inv) => new ItemSlotBackpack(inv)) { }
    }
}

namespace Vintagestory.Common
{
    /// <summary>The same bag inventory under the host's other spelling (kept in this file: the two file names would clash on case-insensitive systems); the player inventory manager makes this one, so both names match it.</summary>
    public class InventoryPlayerBackPacks : InventoryPlayerBackpacks
    {
        public InventoryPlayerBackPacks(string className, string playerUID, ICoreAPI api) : base(className, playerUID, api) { }
    }
}
