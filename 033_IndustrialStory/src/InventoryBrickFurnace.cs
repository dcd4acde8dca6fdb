/*
 * Manages a nine-slot furnace inventory: fuel in 0, a container or heatable item in 1, output in
 * 2, the container's contents in 3-6, and output-only spillover in 7-8. CanContain filters what
 * each slot accepts, and GetBestSuitedSlot hides slots 2-6 from automatic placement while slot 1
 * holds no smelting container or IHasCookingSlots collectible. When slot 1 changes and no such
 * container remains, DidModifyItemSlot throws the contents of 3-6 into the world at the block
 * centre. That only works after the owner has set pos. Loading replaces the slot array, rebuilds
 * the content-slot aliases, and only then runs the modification hooks.
 */
using System;
using System.Collections.Generic;
using IndustrialStory.Patches;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace IndustrialStory;

/// <summary>
/// Nine-slot inventory for the brick furnace: fuel, a cooking/smelting container, an output
/// slot, four slots (3-6) that act as the container's contents, and two output-only
/// spillover slots. Without a container in slot 1, slots 2-6 are not offered for input.
/// </summary>
public class InventoryBrickFurnace : InventoryBase, ISlotProvider
{
    /// <summary>
    /// Backing array for all nine slots, indexed as in the layout comment above the indexer.
    /// </summary>
    ItemSlot[] slots;
    /// <summary>
    /// Holds the same slot objects as slots[3..6], so a stack written through either array is the
    /// same stack; it must be rebuilt whenever slots is replaced.
    /// </summary>
    ItemSlot[] cookingSlots;

    /// <summary>
    /// Both properties return the four content-slot aliases rather than the full nine-slot array;
    /// use the indexer to reach fuel, container, output or spillover slots.
    /// </summary>
    public ItemSlot[] CookingSlots => cookingSlots;
    public ItemSlot[] Slots => cookingSlots;
    /// <summary>
    /// World position used as the drop point; while it is null, DropCookingSlots does nothing and
    /// the contents stay in their slots.
    /// </summary>
    public BlockPos pos;

    /// <summary>
    /// False when slot 1 is empty, because the null-conditional yields null and neither type
    /// pattern matches.
    /// </summary>
    public bool HaveCookingContainer
    {
        get
        {
            CollectibleObject obj = slots[1].Itemstack?.Collectible;
            return obj is BlockSmeltingContainer or IHasCookingSlots;
        }
    }

    public override int Count => slots.Length;

    // 9 slots: 0 fuel, 1 cooking-container, 2 output, 3-6 inputs/contents,
    // 7-8 spillover overflow (output-only).
    public override ItemSlot this[int slotId]
    {
        // Out-of-range reads return null, while the setter throws for the same indices.
        get => slotId >= 0 && slotId < Count ? slots[slotId] : null;
        set
        {
            if (slotId < 0 || slotId >= Count) throw new ArgumentOutOfRangeException(nameof(slotId));
            slots[slotId] = value ?? throw new ArgumentNullException(nameof(value));
        }
    }

    public InventoryBrickFurnace(string inventoryID, ICoreAPI api) : base(inventoryID, api)
    {
        InitSlots();
    }

    public InventoryBrickFurnace(string className, string instanceID, ICoreAPI api) : base(className, instanceID, api)
    {
        InitSlots();
    }

    private void InitSlots()
    {
        // GenEmptySlots calls NewSlot once for each index 0-8, which gives each position its slot
        // type.
        slots = GenEmptySlots(9);
        cookingSlots = [slots[3], slots[4], slots[5], slots[6]];
        baseWeight = 4f;
    }

    protected override ItemSlot NewSlot(int i)
    {
        if (i == 0) return new ItemSlotSurvival(this); // fuel
        if (i == 1) return new ItemSlotInput(this, 2); // cooking container only
        if (i == 2) return new ItemSlotOutput(this);   // output-only
        if (i == 7 || i == 8) return new ItemSlotOutput(this); // spillover (output-only)
        return new ItemSlot(this);
    }

    public override bool CanContain(ItemSlot sinkSlot, ItemSlot sourceSlot)
    {
        int index = GetSlotId(sinkSlot);
        CollectibleObject incoming = sourceSlot.Itemstack?.Collectible;
        // An empty source stack is never accepted by any slot.
        if (incoming is null) return false;

        switch (index)
        {
            case 0: // fuel
                CombustibleProperties fuelProps = incoming.CombustibleProps;
                // Rejects items with no combustible properties and items whose burn temperature is
                // zero or negative.
                return fuelProps is { BurnTemperature: > 0 };
            case 1: // smelting container, smeltable item or heatable item
                // Tested first, so a cooking container is refused even if a later test in this
                // case would accept it.
                if (incoming is BlockCookingContainer) return false;
                if (incoming is BlockSmeltingContainer) return true;
                if (incoming.CombustibleProps?.SmeltedStack != null) return true;
                // Accepts any collectible whose attributes set allowHeating to true, even without
                // smelting properties.
                if (incoming.Attributes?["allowHeating"].AsBool() == true) return true;
                return false;
            case 2:
            case 7:
            case 8:
                return true; // output-only spillover / collection slots
            default: // 3-6
                return true;
        }
    }

    public override WeightedSlot GetBestSuitedSlot(ItemSlot sourceSlot, ItemStackMoveOperation op, List<ItemSlot> skipSlots = null)
    {
        // For example, with a bare ingot in slot 1, a shift-clicked stack can only land in slots
        // 0, 1, 7 or 8, after CanContain and the base ranking.
        if (!HaveCookingContainer)
        {
            // cooking slots 2-6 inaccessible without container
            skipSlots ??= [];
            // When the caller passes its own list, these slots are appended to that list, so the
            // caller sees them afterwards.
            skipSlots.Add(slots[2]);
            skipSlots.Add(slots[3]);
            skipSlots.Add(slots[4]);
            skipSlots.Add(slots[5]);
            skipSlots.Add(slots[6]);
        }

        return base.GetBestSuitedSlot(sourceSlot, op, skipSlots);
    }

    public override void DidModifyItemSlot(ItemSlot slot, ItemStack extractedStack = null)
    {
        base.DidModifyItemSlot(slot, extractedStack);

        // Only a change to slot 1 triggers the drop, for example when the crucible is taken out
        // while it still holds ore in slots 3-6.
        if (slot == slots[1] && !HaveCookingContainer)
        {
            DropCookingSlots();
        }
    }

    public void DropCookingSlots()
    {
        // Without a position or an API, nothing is spawned and the stacks are kept.
        if (pos == null || Api == null) return;
        // Offsets by half a block so the items appear at the centre of the furnace block rather
        // than at its corner.
        Vec3d dropPos = pos.ToVec3d().Add(0.5, 0.5, 0.5);
        for (int i = 0; i < cookingSlots.Length; i++)
        {
            if (cookingSlots[i]?.Itemstack is not null)
            {
                Api.World.SpawnItemEntity(cookingSlots[i].Itemstack, dropPos);
                // Clearing after spawning keeps the stack from existing both in the world and in
                // the slot.
                cookingSlots[i].Itemstack = null;
            }
        }
    }

    /// <summary>Describes what the item in the container slot will produce, or null.</summary>
    public string GetOutputText()
    {
        ItemStack stack = slots[1].Itemstack;
        if (stack == null) return null;
        // A cupel in the container slot produces no preview text.
        if (stack.Collectible is BlockCupel) return null;

        if (stack.Collectible is BlockSmeltedContainer smelted
            && MoltenLeadLitharge.IsMoltenLead(Api.World, smelted, stack))
        {
            // The contents' stack size is divided by ten with integer division, so 250 gives 25
            // litharge; anything under 10 gives 0, and then the method returns null.
            int amount = smelted.GetContents(Api.World, stack).Value / 10;
            return amount > 0 ? Lang.Get("Will produce {0} litharge", amount) : null;
        }

        if (stack.Collectible is BlockSmeltingContainer container)
        {
            return container.GetOutputText(Api.World, this, slots[1]);
        }

        if (stack.Collectible is BlockCookingContainer cooking)
        {
            return cooking.GetOutputText(Api.World, this, slots[1]);
        }

        CombustibleProperties props = stack.Collectible.GetCombustibleProperties(Api.World, stack, null);
        ItemStack result = props?.SmeltedStack?.ResolvedItemstack;
        if (result == null) return null;

        // Fire-type smelting is refused here in favour of a kiln, even when a smelted stack is
        // defined.
        if (props.SmeltingType == EnumSmeltType.Fire)
            return Lang.Get("Can't smelt, requires a kiln");
        if (props.RequiresContainer)
            return Lang.Get("Can't smelt, requires smelting container (i.e. Crucible)");
        // Integer division drops remainders, so 7 items at a smelted ratio of 2 report 3.
        return Lang.Get("firepit-gui-willcreate", stack.StackSize / props.SmeltedRatio, result.GetName());
    }

    public override void ToTreeAttributes(ITreeAttribute tree)
    {
        // Saves all nine slots; the aliases need no separate saving because they share the same
        // slot objects.
        SlotsToTreeAttributes(slots, tree);
    }

    public override void FromTreeAttributes(ITreeAttribute tree)
    {
        System.Collections.Generic.List<ItemSlot> modified = [];
        slots = SlotsFromTreeAttributes(tree, slots, modified);
        // SlotsFromTreeAttributes may return a new array, so the content-slot aliases are rebuilt
        // from it before the slot-modification hooks can drop them.
        cookingSlots = [slots[3], slots[4], slots[5], slots[6]];
        // The hooks run after the aliases are rebuilt, so a loaded slot 1 with no container drops
        // the just-loaded contents of 3-6 if pos and Api are already set.
        for (int i = 0; i < modified.Count; i++)
        {
            DidModifyItemSlot(modified[i]);
        }
    }
}
