// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    public class Item : CollectibleObject
    {
        public int ItemId;
        public override int Id => ItemId;
        public override EnumItemClass ItemClass => EnumItemClass.Item;
    }
}
