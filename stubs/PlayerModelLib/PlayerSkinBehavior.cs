// Replaces the outside plug-in Player Model Lib: the skin behavior of custom player models, which removes the model elements the worn gear hides.
using System.Collections.Generic;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;

namespace PlayerModelLib
{
    public class PlayerSkinBehavior : EntityBehavior
    {
        public delegate void WearableItemProcessingDelegate(Entity entity, PlayerSkinBehavior behavior, ref ItemSlot gearSlot, ref string[] disableElements, ref string[] keepElements);

        /// <summary>Lets other mods swap the gear slot or change what it hides before it is used.</summary>
        public static event WearableItemProcessingDelegate OnWearableItemProcessing;

        /// <summary>The elements the last RemoveHiddenElements hid.</summary>
        public readonly HashSet<string> HiddenElements = new HashSet<string>();

        public PlayerSkinBehavior(Entity entity) : base(entity) { }

        public override string PropertyName() => "playermodellib:skin";

        static string[] ElementsOf(ItemSlot slot, string attribute) => slot.Itemstack?.ItemAttributes?[attribute].AsArray<string>() ?? new string[0];

        /// <summary>Each worn item hides the elements in its "disableElements" attribute, except those some item keeps ("keepElements").</summary>
        public void RemoveHiddenElements(Shape shape, IInventory inventory)
        {
            HiddenElements.Clear();
            var kept = new HashSet<string>();
            foreach (ItemSlot inventorySlot in inventory)
            {
                string[] disableElements = ElementsOf(inventorySlot, "disableElements");
                string[] keepElements = ElementsOf(inventorySlot, "keepElements");
                ItemSlot gearSlot = inventorySlot;
                OnWearableItemProcessing?.Invoke(entity, this, ref gearSlot, ref disableElements, ref keepElements);
                if (gearSlot.Empty || disableElements == null) continue;
                // A handler that swapped the slot gets the new slot's elements.
                if (gearSlot != inventorySlot)
                {
                    disableElements = ElementsOf(gearSlot, "disableElements");
                    keepElements = ElementsOf(gearSlot, "keepElements");
                }
                foreach (var code in disableElements) if (code != null) HiddenElements.Add(code);
                if (keepElements != null) foreach (var code in keepElements) if (code != null) kept.Add(code);
            }
            HiddenElements.ExceptWith(kept);
        }
    }
}
