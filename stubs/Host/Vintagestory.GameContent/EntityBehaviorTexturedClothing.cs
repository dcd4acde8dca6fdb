// Stand-in for the host game's API.
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;

namespace Vintagestory.GameContent
{
    /// <summary>A container whose clothing is painted onto the skin texture. The stand-in paints nothing: it records the clothing it used (ClothingOnSkin).</summary>
    public abstract class EntityBehaviorTexturedClothing : EntityBehaviorContainer
    {
        /// <summary>The clothing used by the last skin reload, in order.</summary>
        public readonly List<ItemStack> ClothingOnSkin = new List<ItemStack>();

        protected EntityBehaviorTexturedClothing(Entity entity) : base(entity) { }

        public override void OnTesselation(ref Shape entityShape, string shapePathForLogging, ref bool shapeIsCloned, ref string[] willDeleteElements)
        {
            reloadSkin();
            base.OnTesselation(ref entityShape, shapePathForLogging, ref shapeIsCloned, ref willDeleteElements);
        }

        /// <summary>Paints each clothing slot's stack onto the skin.</summary>
        public void reloadSkin()
        {
            ClothingOnSkin.Clear();
            InventoryBase inv = Inventory;
            int[] slotIds = inv == null ? new int[0] : Enumerable.Range(0, inv.Count).ToArray();
            for (int i = 0; i < slotIds.Length; i++)
            {
                int slotIndex = slotIds[i];
                ItemStack stack = inv[slotIndex].Itemstack;
                if (stack != null && stack.Collectible != null) ClothingOnSkin.Add(stack);
            }
        }
    }
}
