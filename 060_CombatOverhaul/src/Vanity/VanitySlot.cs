using CombatOverhaul.Utils;
using Vintagestory.API.Common;

namespace CombatOverhaul.Vanity
{
    /// <summary>A vanity slot, drawn instead of the armour slot of the same index; an empty one marked Hide hides that armour.</summary>
    public class VanitySlot : ItemSlot, ISlotContentCanHide
    {
        public bool Hide { get; set; }

        public VanitySlot(InventoryBase inventory) : base(inventory) { }
    }
}
