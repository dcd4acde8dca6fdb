/*
 * Defines a slot whose CanHold returns false for every stack it is offered, after reading the
 * offered item's code path.
 */
using Vintagestory.API;
using Vintagestory.API.Common;
using Vintagestory.API.Server;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Client;
using Vintagestory.API.Common.Entities;
using Vintagestory.GameContent;

namespace dravolor.src.common.slot.sanctum;


public class ItemSlotSanctumUpgrade : ItemSlot
{

    /// <summary>
    /// Owning inventory given at construction; CanHold never consults it.
    /// </summary>
    private InventoryBase slotinventory;

    public ItemSlotSanctumUpgrade(InventoryBase inventoryIn) : base(inventoryIn)
    {
        slotinventory = inventoryIn;
    }

    public override bool CanHold(ItemSlot slot)
    {
        string scode = slot.Itemstack.Collectible.Code.Path;
        return false;
    }
}
