// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>A chest-like container: quantitySlots generic slots; a right click opens it for the player.</summary>
    public class BlockEntityGenericTypedContainer : BlockEntityOpenableContainer
    {
        protected InventoryGeneric inventory;
        public string inventoryClassName = "chest";
        public string dialogTitleLangCode = "chestcontents";
        public int quantitySlots = 16;
        public int quantityColumns = 4;
        /// <summary>The entities that hold the lid open.</summary>
        public System.Collections.Generic.HashSet<long> LidOpenEntityId = new System.Collections.Generic.HashSet<long>();

        public override InventoryBase Inventory => inventory;
        public override string InventoryClassName => inventoryClassName;

        public override void Initialize(ICoreAPI api)
        {
            // In this stub the slot count comes only from the quantitySlots field, whereas the
            // game reads it from the block's attributes for its type.
            inventory ??= new InventoryGeneric(quantitySlots, null, null);
            base.Initialize(api);
        }

        public override void FromTreeAttributes(Vintagestory.API.Datastructures.ITreeAttribute tree, IWorldAccessor worldForResolving)
        {
            inventory ??= new InventoryGeneric(quantitySlots, null, null);
            base.FromTreeAttributes(tree, worldForResolving);
        }

        public override bool OnPlayerRightClick(IPlayer byPlayer, BlockSelection blockSel)
        {
            byPlayer.InventoryManager?.OpenInventory(Inventory);
            return true;
        }
    }
}
