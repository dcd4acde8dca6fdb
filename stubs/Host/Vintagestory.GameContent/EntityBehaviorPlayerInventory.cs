// Stand-in for the host game's API.
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;

namespace Vintagestory.GameContent
{
    /// <summary>A player entity's worn gear: Inventory is its player's own character inventory on the entity's side.</summary>
    public class EntityBehaviorPlayerInventory : EntityBehavior
    {
        public EntityBehaviorPlayerInventory(Entity entity) : base(entity) { }

        public override string PropertyName() => "playerinventory";

        public InventoryBase Inventory => (entity as EntityPlayer)?.Player?.InventoryManager?.GetOwnInventory(GlobalConstants.characterInvClassName) as InventoryBase;
    }
}
