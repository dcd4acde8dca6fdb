/*
 * Keeps a 16-slot generic inventory in a block entity. Initialize gives the inventory an id based
 * on the block position, the inventory is saved and loaded under an "inventory" subtree, and the
 * server drops its contents when the block breaks.
 */
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;

namespace InventoryTransfer
{
    /// <summary>
    /// Block entity of the overflow chest that /importinv places: a plain chest-sized container whose
    /// inventory StoreInOverflowChest fills.
    /// </summary>
    public class BlockEntityImportChest : BlockEntity, IBlockEntityContainer
    {
        public const int SlotCount = 16;

        private readonly InventoryGeneric inventory = new InventoryGeneric(SlotCount, "importchest", null, null);

        public IInventory Inventory => inventory;

        public override void Initialize(ICoreAPI api)
        {
            // The id embeds the position, e.g. "importchest-10/64/-3", so each chest's inventory
            // gets its own id.
            inventory.LateInitialize("importchest-" + Pos.X + "/" + Pos.Y + "/" + Pos.Z, api);
            inventory.Pos = Pos;
            // Any slot change marks the entity dirty, so the new contents are saved and synced.
            inventory.SlotModified += slotId => MarkDirty();
            base.Initialize(api);
        }

        public override void OnBlockBroken(IPlayer byPlayer = null)
        {
            // Only the server drops the contents, at the block's center.
            if (Api?.Side == EnumAppSide.Server) inventory.DropAll(Pos.ToCenter());
            base.OnBlockBroken(byPlayer);
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldAccessForResolve)
        {
            base.FromTreeAttributes(tree, worldAccessForResolve);
            var invTree = tree.GetTreeAttribute("inventory");
            // When the subtree is absent, the inventory keeps its current contents.
            if (invTree != null) inventory.FromTreeAttributes(invTree);
        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
            var invTree = new TreeAttribute();
            inventory.ToTreeAttributes(invTree);
            tree["inventory"] = invTree;
        }
    }
}
