// Replaces the outside combat plug-in Combat Overhaul: a vanity slot, drawn instead of the armour slot of the same index; an empty one marked Hide hides that armour.
using CombatOverhaul.Utils;
using Vintagestory.API.Common;

namespace CombatOverhaul.Vanity
{
    public class VanitySlot : ItemSlot, ISlotContentCanHide
    {
        public bool Hide { get; set; }

        public VanitySlot(InventoryBase inventory) : base(inventory) { }
    }
}
