// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    /// <summary>A character inventory slot for one dress type.</summary>
    public class ItemSlotCharacter : ItemSlot
    {
        public EnumCharacterDressType Type;

        public ItemSlotCharacter(EnumCharacterDressType type, InventoryBase inventory) : base(inventory)
        {
            Type = type;
        }
    }
}
