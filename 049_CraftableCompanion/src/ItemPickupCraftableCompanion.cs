/*
 * Turns a companion into an item and back. CreateCapturedCompanionStack maps an entity code to the
 * item code with a "creature-" prefix in the same domain, and stores the entity's full serialized
 * bytes in the stack's attributes. OnHeldInteractStart reverses this on the server: it strips the
 * prefix to find the entity type, restores the stored bytes, and places the entity against the
 * clicked block face. It then binds the entity to the placing player as guard and owner, spawns it
 * and uses up one item.
 */
using System;
using System.IO;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace CraftableCompanion
{
    public class ItemPickupCraftableCompanion : Item
    {
        internal static ItemStack CreateCapturedCompanionStack(EntityCraftableCompanion entity, string ownerUid)
        {
            // Returns null for a null entity or code; callers must handle a null stack.
            if (entity?.Code == null) return null;

            ICoreAPI api = entity.World.Api;
            string domain = entity.Code.Domain ?? "craftablecompanion";
            string path = entity.Code.Path ?? "";

            Item item = null;
            // Entity "mechdog" maps to item "creature-mechdog". A path that already starts with
            // "creature-" is not looked up, so it ends in the error below.
            if (!path.StartsWith("creature-", StringComparison.OrdinalIgnoreCase))
            {
                item = api.World.GetItem(new AssetLocation(domain, "creature-" + path));
            }

            if (item == null)
            {
                api.Logger.Error("[CraftableCompanion] Could not resolve capture item for entity '{0}'", entity.Code);
                return null;
            }

            ItemStack stack = new ItemStack(item, 1);
            // Reuses the stack's attribute tree when it is a TreeAttribute, otherwise replaces it,
            // so SetBytes always has a tree to write into.
            TreeAttribute stackTree = stack.Attributes as TreeAttribute ?? new TreeAttribute();
            stack.Attributes = stackTree;

            using (MemoryStream ms = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(ms))
                {
                    // The bytes cover the entity's whole saved state, which placement later
                    // restores with FromBytes.
                    entity.ToBytes(writer, false);
                    stackTree.SetBytes("CraftableCompanionEntityBytes", ms.ToArray());                    
                }
            }

            return stack;
        }

        public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handHandling)
        {
            if (blockSel == null)
            {
                return;
            }

            // Only players can place the companion.
            if (!(byEntity is EntityPlayer playerAttacker))
            {
                return;
            }

            // ON THE SERVER, plant the companion where she belongs.
            if (byEntity.World.Side != EnumAppSide.Server)
            {
                // On the client, the default action is stopped and nothing is spawned; the server
                // does the placement.
                handHandling = EnumHandHandling.PreventDefaultAction;
                return;
            }

            IPlayer player = byEntity.World.PlayerByUid(playerAttacker.PlayerUID);
            if (player == null) return;

            ItemStack itemStack = slot?.Itemstack;
            if (itemStack == null) return;
            TreeAttribute tree = itemStack.Attributes as TreeAttribute ?? new TreeAttribute();
            itemStack.Attributes = tree;

            AssetLocation location = null;
            string path = this.Code?.Path ?? "";
            // Item "creature-mechdog" yields entity code "mechdog"; a code without the prefix is
            // used as is.
            if (path.StartsWith("creature-", StringComparison.OrdinalIgnoreCase))
            {
                path = path.Substring("creature-".Length);
            }
            location = new AssetLocation(this.Code.Domain, path);

            EntityProperties type = byEntity.World.GetEntityType(location);
            if (type == null)
            {
                byEntity.World.Logger.Error("[CraftableCompanion] ItemPickupCraftableCompanion No such entity: {0}", new object[] { location });
                return;
            }

            Entity entity = byEntity.World.ClassRegistry.CreateEntity(type);
            if (entity == null) return;

            // Did the unit bundle-up or contain any info in its item?
            if (itemStack?.Attributes != null && tree != null)
            {
                byte[] data = tree.GetBytes("CraftableCompanionEntityBytes", null);
                if (data != null && data.Length > 0)
                {
                    // Restores the saved state; MarkAllDirty makes the restored watched attributes
                    // sync to clients.
                    entity.FromBytes(new BinaryReader(new MemoryStream(data)), false);
                    entity.WatchedAttributes.MarkAllDirty();
                }
            }

            // Unless the selection is already offset, the face normal moves the spawn into the
            // neighbouring block; X and Z are centered. Clicking the top face of block (10,64,20)
            // gives (10.5, 65, 20.5).
            double x = blockSel.Position.X + (blockSel.DidOffset ? 0 : blockSel.Face.Normali.X) + .5f;
            double y = blockSel.Position.Y + (blockSel.DidOffset ? 0 : blockSel.Face.Normali.Y);
            double z = blockSel.Position.Z + (blockSel.DidOffset ? 0 : blockSel.Face.Normali.Z) + .5f;

            // Adding PI turns the companion to face the player.
            float yaw = byEntity.Pos.Yaw + GameMath.PI;
            int dimension = blockSel.Position.dimension;

            // Set after FromBytes, so any position carried in the saved bytes is overridden.
            entity.Pos.SetPos(x, y, z);
            entity.Pos.Yaw = yaw;
            entity.Pos.Dimension = dimension;
            entity.ServerPos.SetFrom(entity.Pos);
            entity.PositionBeforeFalling.Set(entity.Pos.X, entity.Pos.Y, entity.Pos.Z);

            // Also written after FromBytes, so the placing player becomes the guard whatever the
            // bytes held. This makes guardedEntityId something other than -1, which keeps the
            // abandoned task from starting.
            entity.WatchedAttributes.SetLong("guardedEntityId", byEntity.EntityId);
            entity.WatchedAttributes.SetString("guardedPlayerUid", playerAttacker.PlayerUID);
            entity.WatchedAttributes.MarkPathDirty("guardedEntityId");
            entity.WatchedAttributes.MarkPathDirty("guardedPlayerUid");
            // Spawned before ownership is claimed, so the claim is made on an entity already in
            // the world.
            byEntity.World.SpawnEntity(entity);

            ModSystemEntityOwnership os;
            os = entity.World.Api.ModLoader.GetModSystem<ModSystemEntityOwnership>();
            os.ClaimOwnership(entity, playerAttacker);

            // Probably a nice sound effect
            entity.World.PlaySoundAt(new AssetLocation("craftablecompanion:sounds/companion_mech_idle"), entity, null);
            
            EntityBehaviorCraftableCompanionCommandable? behaviour = entity.GetBehavior<EntityBehaviorCraftableCompanionCommandable>();

            // The item is consumed only after a successful spawn; every earlier return keeps it.
            slot.TakeOut(1);
            slot.MarkDirty();
            handHandling = EnumHandHandling.PreventDefaultAction;          
        }
    }
}
