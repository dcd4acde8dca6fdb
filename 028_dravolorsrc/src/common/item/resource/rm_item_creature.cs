using System;
using System.Linq;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using System.Numerics;
using dravolor.src.common.entity;
using dravolor.src.system;
using dravolor.src.system.enums;

namespace dravolor.src.common.item.resource
{
    #region ItemCreature
    public class ItemCreatureRM : Item
    {
        public static string NAME { get; } = "ItemCreatureRM";
        public ItemCreatureRM() { }
        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }
        public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection? blockSel, EntitySelection? entitySel, bool firstEvent, ref EnumHandHandling handHandling)
        {
            if (blockSel == null)
            {
                return;
            }

            // This cast assumes the user is a player; any other EntityAgent makes the cast yield
            // null and the PlayerUID read throws before the player check further down is reached.
            IPlayer byPlayer = byEntity.World.PlayerByUid((byEntity as EntityPlayer).PlayerUID);
            if (!byEntity.World.Claims.TryAccess(byPlayer, blockSel.Position, EnumBlockAccessFlags.BuildOrBreak))
            {
                return;
            }
            // The item is taken before the entity type is looked up, so a missing entity type
            // still costs one item outside creative mode.
            if (!(byEntity is EntityPlayer) || byPlayer.WorldData.CurrentGameMode != EnumGameMode.Creative)
            {
                slot.TakeOut(1);
                slot.MarkDirty();
            }

            Random r = new Random();
            int rInt = r.Next(0, 2);
            // The entity code is built from this item's code parts, with the first four characters
            // of part 0 dropped before joining with hyphens; an item coded "a-b-c" needs an entity
            // registered under the same domain as "<part0 minus 4 chars>-b-c", and a first part
            // shorter than four characters throws here.
            var eType = new AssetLocation(Code.Domain, FirstCodePart(0).Substring(4) + "-" + FirstCodePart(1) + "-" + FirstCodePart(2));
            EntityProperties entityType = byEntity.World.GetEntityType(eType);
            if (entityType == null)
            {
                byEntity.World.Logger.Error("ItemCreature: No such entity - {0}", eType);
                if (api.World.Side == EnumAppSide.Client)
                {
                    (api as ICoreClientAPI).TriggerIngameError(this, "nosuchentity", string.Format("No such entity loaded - '{0}'.", eType));
                }
                return;
            }
            Entity entity = byEntity.World.ClassRegistry.CreateEntity(entityType);
            if (entity != null)
            {
                // X and Z get +0.5 to centre the creature in the block column; when the selection
                // was not already offset, the face normal moves it one block out of the clicked
                // face, so clicking the top of a block at Y=10 spawns at Y=11.
                entity.Pos.X = (double)blockSel.Position.X + (double)((float)(!blockSel.DidOffset ? blockSel.Face.Normali.X : 0) + 0.5f);
                entity.Pos.Y = (double)blockSel.Position.Y + (double)(!blockSel.DidOffset ? blockSel.Face.Normali.Y : 0);
                entity.Pos.Z = (double)blockSel.Position.Z + (double)((float)(!blockSel.DidOffset ? blockSel.Face.Normali.Z : 0) + 0.5f);
                entity.Pos.Yaw = (float)byEntity.World.Rand.NextDouble() * ((float)Math.PI * 2f);
                // Copies the position onto itself and changes nothing.
                entity.Pos.SetFrom(entity.Pos);
                // Sets the fall reference to the spawn point so fall handling measures from where
                // the creature appears.
                entity.PositionBeforeFalling.Set(entity.Pos.X, entity.Pos.Y, entity.Pos.Z);
                // Marks the creature as placed by a player instead of spawned naturally.
                entity.Attributes.SetString("origin", "playerplaced");
                // Set is summoned creature for controls of this entity type
                if (Code.Path.Contains("elementalsentry-"))
                {
                    ((EntitySentryRM)entity).IsSummonedCreature = true;
                }
                // These casts throw InvalidCastException if the entity class registered for a
                // matching code is not the expected type.
                if (Code.Path.Contains("elementaldrone-"))
                {
                    ((EntityDroneRM)entity).IsSummonedCreature = true;
                }
                // Drone Summoner Look for JSON property to determine if should setting summoner for bond
                if (Attributes?.IsTrue("setGuardedEntityAttribute") == true)
                {
                    (entity as Entity).WatchedAttributes.SetLong("guardedEntityId", (long)((byEntity).EntityId));
                    // The entity id is stored for any user; the player UID is only added when the
                    // user is a player, so non-player users leave no UID.
                    if (byEntity is EntityPlayer guardedPlayer)
                    {
                        entity.WatchedAttributes.SetString("guardedPlayerUid", guardedPlayer.PlayerUID);
                    }
                }
                // Spawning and handling are skipped when CreateEntity returns null, even though
                // the item was already taken.
                byEntity.World.SpawnEntity(entity);
                handHandling = EnumHandHandling.PreventDefaultAction;
            }
        }
    }
    #endregion
}
