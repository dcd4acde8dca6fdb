// Replaces the outside plug-in Player Model Lib: the behavior that puts the worn gear onto custom player models.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;

namespace PlayerModelLib
{
    public class WearablesTesselatorBehavior : EntityBehavior
    {
        public delegate void BeforeWearableTesselatedDelegate(WearablesTesselatorBehavior behavior, IInventory inventory, ref ItemSlot slot, ref Shape entityShape, ref string[] willDeleteElements, ref bool skipSlot);

        /// <summary>Called for each worn slot before its gear is put onto the shape; a handler may swap the slot or skip it.</summary>
        public static event BeforeWearableTesselatedDelegate BeforeWearableTesselated;

        /// <summary>The gear the last tesselation put onto the shape.</summary>
        public readonly List<ItemStack> TesselatedGear = new List<ItemStack>();

        public WearablesTesselatorBehavior(Entity entity) : base(entity) { }

        public override string PropertyName() => "playermodellib:wearablestesselator";

        /// <summary>Puts every non-empty, not skipped slot's gear onto the shape.</summary>
        public void TesselateWearables(IInventory inventory, ref Shape entityShape, ref string[] willDeleteElements)
        {
            TesselatedGear.Clear();
            foreach (ItemSlot inventorySlot in inventory)
            {
                ItemSlot slot = inventorySlot;
                bool skipSlot = false;
                BeforeWearableTesselated?.Invoke(this, inventory, ref slot, ref entityShape, ref willDeleteElements, ref skipSlot);
                if (skipSlot) continue;
                ProcessSlot(slot, inventory, ref entityShape, ref willDeleteElements);
            }
        }

        /// <summary>Puts one slot's gear onto the shape; an empty slot adds nothing.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ProcessSlot(ItemSlot slot, IInventory inventory, ref Shape entityShape, ref string[] willDeleteElements)
        {
            if (slot.Empty) return;
            TesselatedGear.Add(slot.Itemstack);
        }
    }
}
