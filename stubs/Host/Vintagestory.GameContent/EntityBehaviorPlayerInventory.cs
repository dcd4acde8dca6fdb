// Stand-in for the host game's API.
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;

namespace Vintagestory.GameContent
{
    /// <summary>A player entity's worn gear: Inventory is its player's own character inventory on the entity's side.</summary>
    public class EntityBehaviorPlayerInventory : EntityBehaviorTexturedClothing
    {
        public EntityBehaviorPlayerInventory(Entity entity) : base(entity) { }

        /// <summary>Whether a change of worn gear retesselates the shape (off while gear is put on in bulk).</summary>
        public bool doReloadShapeAndSkin = true;

        public override string PropertyName() => "playerinventory";

        public override InventoryBase Inventory => (entity as EntityPlayer)?.Player?.InventoryManager?.GetOwnInventory(GlobalConstants.characterInvClassName) as InventoryBase;

        /// <summary>Clothing and gear, then the worn bags.</summary>
        public override void OnTesselation(ref Shape entityShape, string shapePathForLogging, ref bool shapeIsCloned, ref string[] willDeleteElements)
        {
            base.OnTesselation(ref entityShape, shapePathForLogging, ref shapeIsCloned, ref willDeleteElements);
            var bags = (entity as EntityPlayer)?.Player?.InventoryManager?.GetOwnInventory(GlobalConstants.backpackInvClassName);
            if (bags == null || hideClothing) return;
            foreach (var slot in bags)
            {
                if (!slot.Empty) entityShape = addGearToShape(entityShape, slot, "default", shapePathForLogging, ref shapeIsCloned, ref willDeleteElements);
            }
        }
    }
}
