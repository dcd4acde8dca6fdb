// Stand-in for the host game's API.
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;

namespace Vintagestory.GameContent
{
    /// <summary>An entity behavior holding an inventory whose gear is drawn onto the entity's shape. The stand-in draws nothing: it records the gear it added (GearOnShape) and adds the gear's "disableElements" to the elements to delete.</summary>
    public abstract class EntityBehaviorContainer : EntityBehavior
    {
        /// <summary>The class name of the behaviour's inventory.</summary>
        public virtual string InventoryClassName => "entityinventory";
        public bool hideClothing;
        /// <summary>The gear added to the shape by the last tesselation, in order.</summary>
        public readonly List<ItemStack> GearOnShape = new List<ItemStack>();

        protected EntityBehaviorContainer(Entity entity) : base(entity) { }

        public abstract InventoryBase Inventory { get; }

        /// <summary>Whether the slot's gear is drawn.</summary>
        public virtual bool ShouldAddGearToShape(ItemSlot slot) => slot != null && !slot.Empty;

        public override void OnTesselation(ref Shape entityShape, string shapePathForLogging, ref bool shapeIsCloned, ref string[] willDeleteElements)
        {
            GearOnShape.Clear();
            entityShape = addGearToShape(ref entityShape, shapePathForLogging, ref shapeIsCloned, ref willDeleteElements);
        }

        /// <summary>Adds the gear of every slot that should be drawn (none while clothing is hidden).</summary>
        protected Shape addGearToShape(ref Shape entityShape, string shapePathForLogging, ref bool shapeIsCloned, ref string[] willDeleteElements)
        {
            var inv = Inventory;
            if (inv == null || hideClothing) return entityShape;
            foreach (var slot in inv)
            {
                if (!ShouldAddGearToShape(slot)) continue;
                entityShape = addGearToShape(entityShape, slot, "default", shapePathForLogging, ref shapeIsCloned, ref willDeleteElements);
            }
            return entityShape;
        }

        /// <summary>Adds one slot's gear to the shape.</summary>
        protected virtual Shape addGearToShape(Shape entityShape, ItemSlot gearslot, string slotCode, string shapePathForLogging, ref bool shapeIsCloned, ref string[] willDeleteElements, Dictionary<string, StepParentElementTo> stepParentElements = null)
        {
            if (gearslot == null || gearslot.Empty) return entityShape;
            var disable = gearslot.Itemstack.ItemAttributes?["disableElements"].AsArray<string>();
            if (disable != null) willDeleteElements = (willDeleteElements ?? new string[0]).Concat(disable).ToArray();
            GearOnShape.Add(gearslot.Itemstack);
            return entityShape;
        }
    }
}
