// Stand-in for the host game's API.
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;

namespace Vintagestory.GameContent
{
    /// <summary>A pit kiln built on ground storage: once lit it burns and then fires its contents into their
    /// smelted stacks. The stand-in fires when OnFired is called.</summary>
    public class BlockEntityPitKiln : BlockEntityGroundStorage
    {
        public bool Lit;

        /// <summary>Whether the kiln is closed in: a solid block on each side at the contents' height.</summary>
        protected bool IsValidPitKiln()
        {
            foreach (var face in Vintagestory.API.MathTools.BlockFacing.HORIZONTALS)
            {
                var block = Api.World.BlockAccessor.GetBlock(Pos.AddCopy(face));
                if (block == null || block.Id == 0) return false;
            }
            return true;
        }

        /// <summary>Fires the contents: each stack becomes its smelted stack.</summary>
        protected virtual void OnFired()
        {
            if (IsValidPitKiln())
            {
                for (int i = 0; i < 4 && i < Inventory.Count; i++)
                {
                    var slot = Inventory[i];
                    if (slot.Empty) continue;
                    var props = slot.Itemstack.Collectible.GetCombustibleProperties(Api.World, slot.Itemstack, null);
                    var smelted = props?.SmeltedStack?.ResolvedItemstack;
                    if (smelted == null) continue;
                    int size = slot.Itemstack.StackSize;
                    slot.Itemstack = smelted.Clone();
                    slot.Itemstack.StackSize = size / System.Math.Max(1, props.SmeltedRatio);
                }
                MarkDirty(true);
            }
            KillFire(true);
        }

        /// <summary>Puts the fire out.</summary>
        public void KillFire(bool consumefuel)
        {
            Lit = false;
            MarkDirty(true);
        }
    }
}
