// Stand-in for the host game's API.
using Vintagestory.API.Datastructures;

namespace Vintagestory.API.Common
{
    /// <summary>A block entity that holds an inventory.</summary>
    public abstract class BlockEntityContainer : BlockEntity, IBlockEntityContainer
    {
        public abstract InventoryBase Inventory { get; }
        /// <summary>The inventory in its room: perish rate and transition ticks.</summary>
        protected InWorldContainer container;

        protected BlockEntityContainer() { container = new InWorldContainer(() => Inventory, "inventory"); }
        IInventory IBlockEntityContainer.Inventory => Inventory;
        public virtual string InventoryClassName => "container";
        /// <summary>The stacks in the inventory, cloned unless told not to.</summary>
        public ItemStack[] GetContentStacks(bool cloned = true)
        {
            var stacks = new System.Collections.Generic.List<ItemStack>();
            foreach (var slot in Inventory) stacks.Add(cloned ? slot.Itemstack?.Clone() : slot.Itemstack);
            return stacks.ToArray();
        }
        /// <summary>The slot an item pushed in through that face (e.g. by a hopper) goes to, or null.</summary>
        protected virtual ItemSlot GetAutoPushIntoSlot(Vintagestory.API.MathTools.BlockFacing atBlockFace, ItemSlot fromSlot) => Inventory?.GetAutoPushIntoSlot(atBlockFace, fromSlot);

        /// <summary>Every stack of the inventory is dropped into the world at that position and its slot emptied.</summary>
        public virtual void DropContents(Vintagestory.API.MathTools.Vec3d atPos)
        {
            if (Inventory == null || Api == null) return;
            foreach (var slot in Inventory)
            {
                if (slot.Itemstack == null) continue;
                Api.World.SpawnItemEntity(slot.Itemstack, atPos);
                slot.Itemstack = null;
                slot.MarkDirty();
            }
        }

        /// <summary>The inventory gets its id from the class name and the position, and knows the api and the position; the container finds its room from there.</summary>
        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);
            container.Init(api, () => Pos, () => MarkDirty(true));
            if (Inventory == null || Pos == null) return;
            Inventory.LateInitialize(InventoryClassName + "-" + Pos.X + "/" + Pos.Y + "/" + Pos.Z, api);
            Inventory.Pos = Pos;
        }

        /// <summary>A placed container stack's contents go into the inventory, slot by slot.</summary>
        public override void OnBlockPlaced(ItemStack byItemStack = null)
        {
            if (byItemStack?.Block is Vintagestory.GameContent.BlockContainer container && Inventory != null)
            {
                var contents = container.GetContents(Api.World, byItemStack);
                for (int i = 0; i < contents.Length && i < Inventory.Count; i++) Inventory[i].Itemstack = contents[i]?.Clone();
            }
            base.OnBlockPlaced(byItemStack);
        }

        /// <summary>The inventory is read back from the "inventory" tree, where ToTreeAttributes keeps it.</summary>
        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
        {
            base.FromTreeAttributes(tree, worldForResolving);
            var invTree = tree.GetTreeAttribute("inventory");
            if (invTree != null) Inventory?.FromTreeAttributes(invTree);
        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
            if (Inventory == null) return;
            var invTree = new TreeAttribute();
            Inventory.ToTreeAttributes(invTree);
            tree["inventory"] = invTree;
        }
    }
}
