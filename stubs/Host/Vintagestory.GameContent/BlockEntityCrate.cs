// Stand-in for the host game's API.
using Vintagestory.API.Common;
namespace Vintagestory.GameContent
{
    /// <summary>A crate: one kind of item in 16 slots; its label is drawn with chalk.</summary>
    public class BlockEntityCrate : BlockEntityContainer
    {
        public static AssetLocation ChalkDraw = new AssetLocation("sounds/player/chalkdraw");
        private readonly InventoryGeneric inventory = new InventoryGeneric(16, null, null);
        public override InventoryBase Inventory => inventory;
    }
}
