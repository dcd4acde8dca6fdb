/*
 * Gives an entity a four-slot inventory of pet slots whose contents live in the entity's watched
 * attributes under "petInv". Any slot change rewrites that tree and, on the server, broadcasts it
 * as packet 1235, which clients read back into their own copy. Initialize restores from the same
 * tree when the behavior starts. On the server, death drops the contents, and each hit has a 5%
 * chance to drop them, set a pickup cooldown and remove the entity.
 */
using dravolor.src.common.entity.projectile;
using dravolor.src.common.slot.spell.animateobject;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace dravolor.src.common.entitybehavior
{
    public class EntityBehaviorPetInventoryRM : EntityBehavior
    {
        EntityAgent entityAgent;
        public static string NAME { get; } = "EntityBehaviorPetInventoryRM";
        public InventoryGeneric petInv;
        /// <summary>
        /// Absolute world time in milliseconds, taken from ElapsedMilliseconds and set ten seconds
        /// ahead when a hit drops the contents.
        /// </summary>
        public long PickupCoolDownUntilMs;

        public EntityBehaviorPetInventoryRM(Entity entity) : base(entity)
        {
            entityAgent = entity as EntityAgent;
            // The inventory ID includes the entity ID so each pet gets its own inventory; every
            // slot is an ItemSlotPet bound to this behavior.
            petInv = new InventoryGeneric(4, "petslot-" + entity.EntityId, entity.Api, (id, inv) => new ItemSlotPet(this, inv));
            petInv.SlotModified += PetInv_SlotModified;
        }

        public override void Initialize(EntityProperties properties, JsonObject typeAttributes)
        {
            ITreeAttribute t = entity.WatchedAttributes["petInv"] as ITreeAttribute;
            if (t != null)
            {
                petInv.FromTreeAttributes(t);
            }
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
            {//drop the stored items
                petInv.DropAll(entity.Pos.XYZ);
            }
            base.OnEntityDeath(damageSourceForDeath);
        }

        public override void OnEntityReceiveDamage(DamageSource damageSource, ref float damage)
        {
            if (entity.World.Side == EnumAppSide.Server)
            {//A small chance to yeet the items stored when hit by shit! 5% chance!
                double rng = entity.World.Rand.NextDouble();
                if (rng < 0.05)
                {
                    petInv.DropAll(entity.Pos.XYZ);
                    // For example, a hit at 120000 ms elapsed gives a cooldown until 130000 ms.
                    PickupCoolDownUntilMs = entity.World.ElapsedMilliseconds + 10000; // 10 seconds
                    entity.Die(EnumDespawnReason.Removed);
                }
            }
            base.OnEntityReceiveDamage(damageSource, ref damage);
        }
        public override void OnReceivedServerPacket(int packetid, byte[] data, ref EnumHandling handled)
        {
            // 1235 must match the ID used by the broadcast in PetInv_SlotModified; other packet
            // IDs are ignored here.
            if (packetid == 1235)
            {
                TreeAttribute tree = new TreeAttribute();
                SerializerUtil.FromBytes(data, (r) => tree.FromBytes(r));
                petInv.FromTreeAttributes(tree);
            }
        }

        private void PetInv_SlotModified(int slotid)
        {
            TreeAttribute tree = new TreeAttribute();
            entity.WatchedAttributes["petInv"] = tree;
            entity.WatchedAttributes.MarkPathDirty("petInv");
            petInv.ToTreeAttributes(tree);

            // Only the server broadcasts, so clients update solely through this packet and the
            // watched attribute.
            if (entityAgent.Api is ICoreServerAPI sapi)
            {
                sapi.Network.BroadcastEntityPacket(entity.EntityId, 1235, SerializerUtil.ToBytes((w) => tree.ToBytes(w)));
            }
        }
    }
}
