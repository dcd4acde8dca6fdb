// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    public class EntityPlayer : EntityAgent
    {
        public string PlayerUID;
        public IPlayer Player => World?.PlayerByUid(PlayerUID);
        public override ItemSlot ActiveHandItemSlot => Player?.InventoryManager?.ActiveHotbarSlot;
        /// <summary>A player's right hand is its active hotbar slot, unless a slot was set.</summary>
        public override ItemSlot RightHandItemSlot { get => base.RightHandItemSlot ?? ActiveHandItemSlot; set => base.RightHandItemSlot = value; }
        public override bool TryGiveItemStack(ItemStack itemstack) => Player?.InventoryManager?.TryGiveItemstack(itemstack) ?? false;
        public override string GetName() => Player?.PlayerName;
    }
}
