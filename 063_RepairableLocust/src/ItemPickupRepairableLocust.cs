/*
 * Stores a live entity's serialized state inside an item stack, and rebuilds that entity from the
 * stack when the item is used on a block. CreateCapturedLocustStack picks the item whose code is
 * the entity path prefixed with "creature-", then writes the entity's bytes under the
 * RepairableLocustEntityBytes attribute. OnHeldInteractStart reverses this on the server. It
 * derives the entity code from the item code, restores those bytes if present and places the
 * entity beside the clicked face. It then records the placing player as guarded target and owner,
 * and consumes one item.
 */
#nullable disable

using System.IO;
using System.Text;

using HarmonyLib;

using Vintagestory.API;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.GameContent;
using Vintagestory.ServerMods;

namespace RepairableLocust
{
    public class ItemPickupRepairableLocust : Item {
        /// <summary>
        /// Returns null when the entity has no code or no matching item resolves; otherwise returns
        /// a one-item stack carrying the entity's bytes.
        /// </summary>
        internal static ItemStack CreateCapturedLocustStack(EntityRepairableLocust entity, string ownerUid, bool hatVariant = false)
        {
            if (entity?.Code == null)
            {
                return null;
            }
            ICoreAPI api = entity.World.Api;
            string path = entity.Code.Path ?? "";

            string domain = "repairablelocust";
            string itemPath = $"creature-{path}";
            // With hatVariant the first lookup is repairablelocust:creature-<path>-hat; the
            // fallback below drops the suffix and uses the entity's own domain, or game when that
            // is null.
            if (hatVariant)
            {
                itemPath += "-hat";
            }

            Item item = api.World.GetItem(new AssetLocation(domain, itemPath));
            if (item == null)
            {
                domain = entity.Code.Domain ?? "game";
                itemPath = $"creature-{path}";
                item = api.World.GetItem(new AssetLocation(domain, itemPath));
            }
            if (item == null)
            {
                api.Logger.Error("[RepairableLocust] Could not resolve capture item for entity '{0}'", entity.Code);
                return null;
            }

            ItemStack stack = new ItemStack(item, 1);

            // Reuses the stack's attribute tree when it is a TreeAttribute, otherwise installs a
            // fresh one so SetBytes has a concrete tree to write into.
            TreeAttribute altAttr = stack.Attributes as TreeAttribute ?? new TreeAttribute();
            stack.Attributes = altAttr;

            using (MemoryStream ms = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(ms))
            {
                // Written with the same false flag that the FromBytes call in OnHeldInteractStart
                // uses when reading these bytes back.
                entity.ToBytes(writer, false);
                altAttr.SetBytes("RepairableLocustEntityBytes", ms.ToArray());
            }

            return stack;
        }

        public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel,
                                                 EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handHandling)
        {
            // Only block targets are handled; any other use returns with handHandling left
            // unchanged.
            if (blockSel == null)
            {
                return;
            }
            EntityPlayer plr = byEntity as EntityPlayer;
            if (plr == null)
            {
                return;
            }

            // We need to hook into the server side
            if (byEntity.World.Side != EnumAppSide.Server)
            {
                // The client only suppresses the default action; spawning happens in the server
                // call.
                handHandling = EnumHandHandling.PreventDefault;
                return;
            }

            IPlayer byPlayer = byEntity.World.PlayerByUid(plr.PlayerUID);
            if (byPlayer == null)
            {
                return;
            }

            // Config is null until the server has loaded it, so the tinkerer requirement defaults
            // to on.
            bool mustBeTinkererToPlaceLocusts = RepairableLocust.Config?.MustBeTinkererToPlaceLocusts ?? true;
            if (mustBeTinkererToPlaceLocusts)
            {
                if (!this.api.ModLoader.GetModSystem<CharacterSystem>(true).HasTrait(plr.Player, "tinkerer"))
                {
                    (plr.Player as IServerPlayer)?.SendIngameError("notechnicaltrait", Lang.Get("repairablelocust:notechnicaltrait"));
                    handHandling = EnumHandHandling.PreventDefault;
                    return;
                }
            }

            ItemStack stack = slot?.Itemstack;
            if (stack == null)
            {
                return;
            }

            TreeAttribute tree = stack.Attributes as TreeAttribute ?? new TreeAttribute();
            stack.Attributes = tree;

            // Recovers the entity path from this item's code, e.g. creature-x-hat becomes x, so
            // the hat and plain items spawn the same entity type.
            string variantPath = Code?.Path ?? "";
            if (variantPath.StartsWith("creature-", System.StringComparison.OrdinalIgnoreCase))
            {
                variantPath = variantPath.Substring("creature-".Length);
            }
            if (variantPath.EndsWith("-hat", System.StringComparison.OrdinalIgnoreCase))
            {
                variantPath = variantPath.Substring(0, variantPath.Length - "-hat".Length);
            }

            AssetLocation entityCode = new AssetLocation(Code.Domain, variantPath);
            EntityProperties entityType = byEntity.World.GetEntityType(entityCode);
            // Falls back to the game domain when the item's own domain has no such entity type.
            if (entityType == null)
            {
                entityCode = new AssetLocation("game", variantPath);
                entityType = byEntity.World.GetEntityType(entityCode);
            }
            if (entityType == null)
            {
                byEntity.World.Logger.Error("[RepairableLocust] ItemPickupRepairableLocust No such entity: {0}", entityCode);
                return;
            }

            Entity entity = byEntity.World.ClassRegistry.CreateEntity(entityType);
            if (entity == null)
            {
                return;
            }

            if (stack.Attributes != null && tree != null)
            {
                byte[] entityBytes = tree.GetBytes("RepairableLocustEntityBytes", null);
                // A stack without saved bytes still spawns a freshly created entity with default
                // state.
                if (entityBytes != null && entityBytes.Length > 0)
                {
                    entity.FromBytes(new BinaryReader(new MemoryStream(entityBytes)), false);
                    // Marks every restored watched attribute dirty so the full state is sent to
                    // clients.
                    entity.WatchedAttributes.MarkAllDirty();
                }
            }

            // Unless the selection was already offset, the entity goes into the neighbouring block
            // across the clicked face, centred in X and Z: clicking the top of (10, 64, 20) gives
            // (10.5, 65, 20.5).
            double newX = blockSel.Position.X + (blockSel.DidOffset ? 0 : blockSel.Face.Normali.X) + 0.5f;
            double newY = blockSel.Position.Y + (blockSel.DidOffset ? 0 : blockSel.Face.Normali.Y);
            double newZ = blockSel.Position.Z + (blockSel.DidOffset ? 0 : blockSel.Face.Normali.Z) + 0.5f;

            // Adding PI turns the entity to face back toward the player.
            float yaw = byEntity.Pos.Yaw + GameMath.PI;
            int dimension = blockSel.Position.dimension;

            entity.Pos.SetPos(newX, newY, newZ);
            entity.Pos.Yaw = yaw;
            entity.Pos.Dimension = dimension;
            // ServerPos and PositionBeforeFalling are copied from Pos so all three agree at spawn.
            entity.ServerPos.SetFrom(entity.Pos);
            entity.PositionBeforeFalling.Set(entity.Pos.X, entity.Pos.Y, entity.Pos.Z);

            // The placing player's entity id and UID are stored as the guarded target and marked
            // dirty so the values reach clients.
            entity.WatchedAttributes.SetLong("guardedEntityId", byEntity.EntityId);
            entity.WatchedAttributes.SetString("guardedPlayerUid", plr.PlayerUID);
            entity.WatchedAttributes.MarkPathDirty("guardedEntityId");
            entity.WatchedAttributes.MarkPathDirty("guardedPlayerUid");

            byEntity.World.SpawnEntity(entity);

            // Ownership is claimed after SpawnEntity, and the item is removed only after that, so
            // every early return above leaves the stack untouched.
            ModSystemEntityOwnership ownershipSys = entity.World.Api.ModLoader.GetModSystem<ModSystemEntityOwnership>(true);
            ownershipSys.ClaimOwnership(entity, plr);
            entity.World.PlaySoundAt(new AssetLocation("game:sounds/creature/locust/idle"), entity, null, true, 32);

            slot.TakeOut(1);
            slot.MarkDirty();
            handHandling = EnumHandHandling.PreventDefault;
        }
    }
}
