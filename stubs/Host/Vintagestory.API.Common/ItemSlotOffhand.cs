// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    /// <summary>The player's off-hand slot: it holds only items whose storage flags allow the off hand.</summary>
    public class ItemSlotOffhand : ItemSlot
    {
        public ItemSlotOffhand(InventoryBase inventory) : base(inventory) { }

        public override EnumItemStorageFlags StorageType { get; set; } = EnumItemStorageFlags.Offhand;
        public override bool CanHold(ItemSlot sourceSlot) => sourceSlot?.Itemstack?.Collectible.GetStorageFlags(sourceSlot.Itemstack).HasFlag(EnumItemStorageFlags.Offhand) == true;
    }
}
