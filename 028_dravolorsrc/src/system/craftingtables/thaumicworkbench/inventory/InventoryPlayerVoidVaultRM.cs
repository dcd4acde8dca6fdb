/*
 * A 17-slot per-player inventory whose slots share one background colour and are synced through
 * the void vault network helper. Stored items never age. CanPlayerAccess refuses every player, and
 * DropAll leaves the items where they are. Saving and loading go straight through the slot array.
 * LateInitialize passes the API it receives to the network helper.
 */
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Common.Entities;
using dravolor.src.system.craftingtable.thaumicworkbench;


namespace dravolor.src.system.craftingtables.thaumicworkbench.inventory;

public class InventoryPlayerVoidVaultRM : InventoryBasePlayer
{

    /// <summary>
    /// Each constructor reads this once, so changing it later does not recolour slots that already
    /// exist.
    /// </summary>
    public static string BackgroundColor { get; set; } = "#BEBEBE";

    private ItemSlot[] slots;
    public override int Count
    {
        get { return slots.Length; }
    }

    public override ItemSlot this[int slotId]
    {
        get
        {
            // An out-of-range read returns null instead of throwing. The setter below throws for a
            // bad index or a null slot.
            if (slotId < 0 || slotId >= Count) return null;
            return slots[slotId];
        }
        set
        {
            if (slotId < 0 || slotId >= Count) throw new ArgumentOutOfRangeException(nameof(slotId));
            if (value == null) throw new ArgumentNullException(nameof(value));
            slots[slotId] = value;
        }
    }

    public InventoryPlayerVoidVaultRM(string className, string playerUID, ICoreAPI api) : base(className, playerUID, api)
    {
        slots = GenEmptySlots(17);
    
        //Change colour for visual presentation
        foreach (var itemSlot in slots)
        {
            itemSlot.HexBackgroundColor = BackgroundColor;
        }


        baseWeight = 1.100f;

        InvNetworkUtil = new InventoryPlayerVoidVaultNetworkUtilRM(this, api);

        this.playerUID = playerUID;
    }

    public InventoryPlayerVoidVaultRM(string inventoryID, ICoreAPI api) : base(inventoryID, api)
    {
        slots = GenEmptySlots(17);
        
        //Change colour for visual presentation
        foreach (var itemSlot in slots)
        {
            itemSlot.HexBackgroundColor = BackgroundColor;
        }
        baseWeight = 1.100f;
        InvNetworkUtil = new InventoryPlayerVoidVaultNetworkUtilRM(this, api);
        // When no player UID is given, the inventory's own instance ID is used as the owner UID.
        playerUID = this.instanceID;
    }

    public override void LateInitialize(string inventoryID, ICoreAPI api)
    {
        base.LateInitialize(inventoryID, api);
       
        (this.InvNetworkUtil as InventoryPlayerVoidVaultNetworkUtilRM)!.Api = api;
    }

    public override void FromTreeAttributes(ITreeAttribute tree)
    {
        slots = this.SlotsFromTreeAttributes(tree, slots);
    }

    public override void ToTreeAttributes(ITreeAttribute tree)
    {
        SlotsToTreeAttributes(slots, tree);

         ResolveBlocksOrItems();
    }

    public override float GetSuitability(ItemSlot sourceSlot, ItemSlot targetSlot, bool isMerge)
    {
        // Stacks moving out of a dummy slot get a 0.5 bonus, so a base suitability of 1 becomes
        // 1.5, which ranks this inventory higher for them.
        return base.GetSuitability(sourceSlot, targetSlot, isMerge) + ((sourceSlot is DummySlot) ? 0.5f : 0);
    }

    public override float GetTransitionSpeedMul(EnumTransitionType transType, ItemStack stack)
    {
        var mul = base.GetTransitionSpeedMul(transType, stack);
        // Multiplying by zero halts every transition type, so stored stacks never spoil, cure or
        // change in any other way while they are here.
        return mul * 0.0f;
    }

    public override bool CanPlayerAccess(IPlayer player, EntityPos position)
    {
        return false;
    }

    public override bool HasOpened(IPlayer player)
    {
        return base.HasOpened(player);
    }

    public override void DropAll(Vec3d pos, int maxStackSize = 0)
    {
        //intentional
    }


}
