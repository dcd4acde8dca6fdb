/*
 * Holds per-slot baking data alongside a plain fixed-size item inventory. HearthBakeSlot derives a
 * browning threshold and a full bake duration from a stack's baking and combustible properties,
 * and saves its five floats under keys prefixed with the slot index. InventoryHearth wraps an
 * array of generated empty slots and hands saving and loading to the base inventory helpers.
 */
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace ObteLix.Inventory;

public class HearthBakeSlot
{
    public float SlotHeat = 0f;
    public float BakeProgress = 0f;
    public float BrowningThreshold;
    public float FullBakeDuration;
    public float RiseFactor = 1f;

    public HearthBakeSlot() { }

    public HearthBakeSlot(ItemStack stack)
    {
        // A null stack leaves BrowningThreshold and FullBakeDuration at 0.
        if (stack == null) return;

        var props = BakingProperties.ReadFrom(stack);
        var combustible = stack.Collectible?.CombustibleProps;
        // For example, a melting duration of 30 gives a default of 300. Without combustible
        // properties, or with a duration of zero or less, the default is 200.
        var defaultDuration = combustible != null && combustible.MeltingDuration > 0f
            ? combustible.MeltingDuration * 10f
            : 200f;

        if (props != null)
        {
            BrowningThreshold = props.Temp ?? 160f;
            // The level range has a floor of 0.01, so a zero or inverted range still gives a
            // positive duration. LevelFrom 0 to LevelTo 1 with a default of 300 gives 300.
            float range = System.Math.Max(props.LevelTo - props.LevelFrom, 0.01f);
            FullBakeDuration = range * defaultDuration;
        }
        else
        {
            BrowningThreshold = 160f;
            FullBakeDuration = defaultDuration;
        }
    }

    public void WriteToTree(ITreeAttribute tree, int index)
    {
        // Index 2 writes keys such as bakeSlot2_heat, so each slot needs a distinct index within
        // one tree.
        string prefix = "bakeSlot" + index;
        tree.SetFloat(prefix + "_heat", SlotHeat);
        tree.SetFloat(prefix + "_progress", BakeProgress);
        tree.SetFloat(prefix + "_rise", RiseFactor);
        tree.SetFloat(prefix + "_browning", BrowningThreshold);
        tree.SetFloat(prefix + "_duration", FullBakeDuration);
    }

    public static HearthBakeSlot ReadFromTree(ITreeAttribute tree, int index)
    {
        string prefix = "bakeSlot" + index;
        // Missing keys default the duration to 180, unlike the 200 used when a slot is built from
        // a stack without properties.
        return new HearthBakeSlot
        {
            SlotHeat = tree.GetFloat(prefix + "_heat", 0f),
            BakeProgress = tree.GetFloat(prefix + "_progress", 0f),
            RiseFactor = tree.GetFloat(prefix + "_rise", 1f),
            BrowningThreshold = tree.GetFloat(prefix + "_browning", 160f),
            FullBakeDuration = tree.GetFloat(prefix + "_duration", 180f)
        };
    }
}

public class InventoryHearth : InventoryBase, ISlotProvider
{
    private ItemSlot[] slots;

    public override int Count => slots.Length;

    public ItemSlot[] Slots => slots;

    public override ItemSlot this[int slotId]
    {
        get { return slots[slotId]; }
        set { slots[slotId] = value; }
    }

    public InventoryHearth(int slotCount, string inventoryId, ICoreAPI api) : base(inventoryId, api)
    {
        slots = GenEmptySlots(slotCount);
    }

    /// <summary>
    /// Built without an id or API; LateInit hands them to LateInitialize afterwards.
    /// </summary>
    public InventoryHearth(int slotCount) : base(null, null)
    {
        slots = GenEmptySlots(slotCount);
    }

    public void LateInit(string id, ICoreAPI api)
    {
        base.LateInitialize(id, api);
    }

    public override void FromTreeAttributes(ITreeAttribute tree)
    {
        // The array returned by the helper replaces the field, so Count follows the loaded slots.
        slots = SlotsFromTreeAttributes(tree, slots);
    }

    public override void ToTreeAttributes(ITreeAttribute tree)
    {
        SlotsToTreeAttributes(slots, tree);
    }

    public override float GetSuitability(ItemSlot sourceSlot, ItemSlot targetSlot, bool isMerge)
    {
        return base.GetSuitability(sourceSlot, targetSlot, isMerge);
    }
}
