/*
 * Gives a companion entity a four-slot inventory that is kept in its watched attributes and
 * mirrored to clients. Every slot change rewrites the 'petInv' tree and, on the server, broadcasts
 * it as packet 1235, which OnReceivedServerPacket loads back into petInv. On the server, the
 * contents drop at the entity's position when it dies, and any hit has a 5% chance to drop them
 * and kill the entity.
 */
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;
using Vintagestory.API.Util;

namespace dravolor.src.common.entitybehavior
{
    public class EntityBehaviorPetInventoryRM : EntityBehavior
    {
        public static string NAME { get; } = "EntityBehaviorPetInventoryRM";
        private EntityAgent entityAgent;
        public InventoryGeneric petInv;
        public long PickupCoolDownUntilMs;

        public EntityBehaviorPetInventoryRM(Entity entity) : base(entity)
        {
            entityAgent = entity as EntityAgent;
            // Each slot is an ItemSlotPet bound to this behaviour; the inventory name includes the
            // entity id, so each companion gets its own inventory.
            petInv = new InventoryGeneric(4, "petslot-" + entity.EntityId.ToString(), entity.Api, (id, inv) => new ItemSlotPet(this, inv));
            petInv.SlotModified += PetInv_SlotModified;
        }

        public override void Initialize(EntityProperties properties, JsonObject typeAttributes)
        {
            ITreeAttribute Treepinv = entity.WatchedAttributes["petInv"] as ITreeAttribute;
            // Reloads contents saved in the watched attributes; without a 'petInv' tree the
            // inventory starts empty.
            if (Treepinv != null) this.petInv.FromTreeAttributes(Treepinv);
        }

        public override string PropertyName()
        {
            return NAME;
        }

        public override void OnEntityDespawn(EntityDespawnData despawn)
        {
            base.OnEntityDespawn(despawn);
        }

        public override void OnEntityDeath(DamageSource damageSourceForDeath)
        {
            if (entity.World.Side == EnumAppSide.Server)
            {
                petInv.DropAll(entity.Pos.XYZ);
            }
            base.OnEntityDeath(damageSourceForDeath);
        }

        public override void OnEntityReceiveDamage(DamageSource damageSource, ref float damage)
        {
            // NextDouble below 0.05 succeeds on about one damage event in twenty; the drop, the
            // cooldown and the death happen only on the server.
            if (entity.World.Side == EnumAppSide.Server && entity.World.Rand.NextDouble() < 0.05) // 5% chance
            {
                this.petInv.DropAll(entity.Pos.XYZ);
                // Example: at ElapsedMilliseconds 50000 the cooldown ends at 60000.
                PickupCoolDownUntilMs = entity.World.ElapsedMilliseconds + 10000; // Cooldown for 10 seconds
                this.entity.Die(); // Kill the entity
            }
            base.OnEntityReceiveDamage(damageSource, ref damage);
        }

        public override void OnReceivedServerPacket(int packetid, byte[] data, ref EnumHandling handled)
        {
            // 1235 must match the id broadcast in PetInv_SlotModified; other packet ids are
            // ignored here.
            if (packetid == 1235)
            {
                TreeAttribute tree = new TreeAttribute();
                SerializerUtil.FromBytes(data, (r) => tree.FromBytes(r));
                petInv.FromTreeAttributes(tree);
            }
        }



        private void PetInv_SlotModified(int slotid)
        {
            TreeAttribute get_inventory_tree_data = new TreeAttribute();
            // The same tree object is stored and then filled by ToTreeAttributes, so once the
            // method returns the watched attribute holds the full inventory.
            entity.WatchedAttributes["petInv"] = get_inventory_tree_data;
            entity.WatchedAttributes.MarkPathDirty("petInv");
            petInv.ToTreeAttributes(get_inventory_tree_data);

            if (entityAgent.Api is ICoreServerAPI sapi)
            {
                sapi.Network.BroadcastEntityPacket(this.entity.EntityId, 1235, SerializerUtil.ToBytes((w) => get_inventory_tree_data.ToBytes(w)));
            }
        }
    }
}
