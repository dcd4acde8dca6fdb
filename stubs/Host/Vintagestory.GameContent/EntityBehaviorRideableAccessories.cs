// Stand-in for the host game's API.
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;

namespace Vintagestory.GameContent
{
    /// <summary>The accessory slots of a rideable entity (lamps, barrels, chests ...), as many as the "slots" attribute says.</summary>
    public class EntityBehaviorRideableAccessories : EntityBehavior
    {
        public InventoryGeneric Inventory;

        public EntityBehaviorRideableAccessories(Entity entity) : base(entity) { }

        public override string PropertyName() => "rideableaccessories";

        public override void Initialize(EntityProperties properties, JsonObject attributes)
        {
            base.Initialize(properties, attributes);
            Inventory = new InventoryGeneric(attributes?["slots"].AsInt(4) ?? 4, "rideableaccessories-" + entity.EntityId, entity.Api);
        }

        /// <summary>Keeps the inventory in the entity's watched attributes (so it is saved and synced).</summary>
        public void storeInv()
        {
            var tree = new TreeAttribute();
            Inventory.ToTreeAttributes(tree);
            entity.WatchedAttributes["rideableInventory"] = tree;
            entity.WatchedAttributes.MarkPathDirty("rideableInventory");
        }
    }
}
