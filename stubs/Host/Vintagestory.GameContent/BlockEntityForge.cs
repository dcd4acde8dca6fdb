// Stand-in for the host game's API.
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;

namespace Vintagestory.GameContent
{
    /// <summary>A smith's forge: one slot for the worked piece and whether its coal burns ("burning" in its tree).</summary>
    public class BlockEntityForge : BlockEntity
    {
        readonly InventoryGeneric inventory = new InventoryGeneric(1, null, null);
        public bool IsBurning;

        public InventoryBase Inventory => inventory;

        /// <summary>Lights the forge.</summary>
        public void TryIgnite()
        {
            IsBurning = true;
            MarkDirty(true);
        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
            tree.SetInt("burning", IsBurning ? 1 : 0);
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldAccessForResolve)
        {
            base.FromTreeAttributes(tree, worldAccessForResolve);
            IsBurning = tree.GetInt("burning") > 0;
        }
    }
}
