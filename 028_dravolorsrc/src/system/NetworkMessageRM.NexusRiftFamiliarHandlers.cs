/*
 * Server-side handlers for packets the client sends. Each message carries a block position or
 * familiar data, and its Server method acts on it while the matching Client method is left empty.
 * Block handlers resolve a block code from the message, usually check the sender's land claim,
 * then swap the block, mark it dirty and patch the new block entity by round-tripping its tree
 * attributes. Familiar handlers share state kept in the player's WatchedAttributes: rename stores
 * a name, summon copies that name onto a new entity and records its id, active flag and type, and
 * dismiss reads the id back to despawn it and reset those keys.
 */
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;
using dravolor.src.common.blockentity;
using dravolor.src.common.blockentity.plant;
using dravolor.src.common.blockentity.station;

namespace dravolor.src.system
{
    public partial class NetworkMessageRM
    {	
        //Tell enderbound altar and change if is in lacrima storage mode flag.
        public static void ServerPacketBlockEntityNexusIsInLacrimaStorageMode(IPlayer fromPlayer, PCBlockEntityNexusIsInLacrimaStorageMode networkMessage)
        {
            // Reads the block entity at the message position; each of the three lookups here hits
            // the same position, so at most one of the three typed casts can match.
            BlockEntity tempBlockEntity = fromPlayer.Entity.World.BlockAccessor.GetBlockEntity(new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ));
            // A failed cast gives null, so for any other block entity type this branch does
            // nothing.
            BlockEntityStationObeliskRM blockEntityObeliskRust = tempBlockEntity as BlockEntityStationObeliskRM;
            if (blockEntityObeliskRust != null)
            {
                // Only the flag is set; nothing in this handler marks the block entity dirty, so
                // whether the change persists or syncs depends on the property itself.
                blockEntityObeliskRust.IsInLacrimaStorageMode = networkMessage.inputBoolInLacrimaStorageMode;
            }
            BlockEntity tempBlockEntity1 = fromPlayer.Entity.World.BlockAccessor.GetBlockEntity(new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ));
            // Same position and same flag, for the celestial prism station type.
            BlockEntityStationCelestialPrismRM blockEntityCelestialPrismRust = tempBlockEntity1 as BlockEntityStationCelestialPrismRM;
            if (blockEntityCelestialPrismRust != null)
            {
                blockEntityCelestialPrismRust.IsInLacrimaStorageMode = networkMessage.inputBoolInLacrimaStorageMode;
            }
            BlockEntity tempBlockEntity2 = fromPlayer.Entity.World.BlockAccessor.GetBlockEntity(new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ));
            // Same position and same flag, for the devouring void station type.
            BlockEntityStationDevouringVoidRM blockEntityDevouringVoidRust = tempBlockEntity2 as BlockEntityStationDevouringVoidRM;
            if (blockEntityDevouringVoidRust != null)
            {
                blockEntityDevouringVoidRust.IsInLacrimaStorageMode = networkMessage.inputBoolInLacrimaStorageMode;
            }
        }
        /// <summary>
        /// Left empty because all the work for this message happens on the server.
        /// </summary>
        public static void ClientPacketBlockEntityNexusIsInLacrimaStorageMode(PCBlockEntityNexusIsInLacrimaStorageMode networkMessage)
        {
        }
        //Handles Riftbloom planted check
        public static void ServerPacketRiftbloomBlockChange(IPlayer fromPlayer, PCRiftbloomBlockChange networkMessage)
        {
            // The mod id and block name are joined with no separator, so any domain prefix such as
            // a colon-ended domain has to arrive inside inputStringModID for the code to resolve.
            Block tempBlockMature = fromPlayer.Entity.World.GetBlock(new AssetLocation(networkMessage.inputStringModID + networkMessage.inputStringBlockItem));
            // Returns without change if the code names no block or the sender lacks BuildOrBreak
            // access at that position.
            if (tempBlockMature == null || !fromPlayer.Entity.World.Claims.TryAccess(fromPlayer, new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ), EnumBlockAccessFlags.BuildOrBreak))
            {
                return;
            }
            // Unlike the other block handlers here, this one uses ExchangeBlock rather than
            // SetBlock for the swap.
            fromPlayer.Entity.World.BlockAccessor.ExchangeBlock(tempBlockMature.Id, new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ));
            // The fourth BlockPos argument sets dimension 0 explicitly; the same pattern recurs in
            // every MarkBlockDirty call below.
            fromPlayer.Entity.World.BlockAccessor.MarkBlockDirty(new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0), null);	
            // Marks the block entity at the position dirty as well, so its data is resent along
            // with the block change.
            fromPlayer.Entity.World.BlockAccessor.MarkBlockEntityDirty(new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ));    
        }
        //Handles Riftbloom planted check
        public static void ClientPacketRiftbloomBlockChange(PCRiftbloomBlockChange networkMessage)
        {
        }
        //Handles Rift removal check
        public static void ServerPacketRiftBlockChangeToUnstableBlock(IPlayer fromPlayer, PCRiftBlockChangeToUnstableBlock networkMessage)
        {
            // Resolves the replacement block the same way as the Riftbloom handler: mod id and
            // block name concatenated directly.
            Block tempBlockMature = fromPlayer.Entity.World.GetBlock(new AssetLocation(networkMessage.inputStringModID + networkMessage.inputStringBlockItem));
            // The block currently in place is read before SetBlock overwrites it, so its light
            // values are still known for RemoveBlockLight below.
            Block tempBlockToBeReplaced = fromPlayer.Entity.World.BlockAccessor.GetBlock(new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ));
            // Aborts when the replacement cannot be resolved or the sender has no BuildOrBreak
            // access there.
            if (tempBlockMature == null || !fromPlayer.Entity.World.Claims.TryAccess(fromPlayer, new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ), EnumBlockAccessFlags.BuildOrBreak))
			{
                return;
            }
            // SetBlock replaces the block and its block entity, so the lookups below find the new
            // block's block entity, if any.
            fromPlayer.Entity.World.BlockAccessor.SetBlock(tempBlockMature.Id, new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ));
            fromPlayer.Entity.World.BlockAccessor.MarkBlockDirty(new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0), null);	            
			if (tempBlockToBeReplaced != null)
			{
				// Clears the light the old block emitted, using the light value captured before
				// the swap.
				fromPlayer.Entity.World.BlockAccessor.RemoveBlockLight(tempBlockToBeReplaced.LightHsv, new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ));
			}
            // Check for blockentityriftbloom and set its rift location properties
            BlockEntity tempBlockEntityRiftbloom = fromPlayer.Entity.World.BlockAccessor.GetBlockEntity(new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ));
            // If the new block is a riftbloom, its stored old-block domain and path are
            // overwritten with the values from the message.
            BlockEntityRiftbloomRM blockEntityRiftbloomRust = tempBlockEntityRiftbloom as BlockEntityRiftbloomRM;
            if (blockEntityRiftbloomRust != null)
            {
                ITreeAttribute tree = new TreeAttribute();
                // Serializing the whole entity to a tree, changing two keys and reading it back
                // lets the handler set those values without direct field access while keeping
                // every other stored field.
                blockEntityRiftbloomRust.ToTreeAttributes(tree);
                tree.SetString("blockentity-riftbloom-oldblockdomain_rm", networkMessage.inputStringOldBlockDomain);
                tree.SetString("blockentity-riftbloom-oldblockpath_rm", networkMessage.inputStringOldBlockPath);
                // FromTreeAttributes reloads all fields from the edited tree, including the two
                // new strings.
                blockEntityRiftbloomRust.FromTreeAttributes(tree, fromPlayer.Entity.World);
                blockEntityRiftbloomRust.MarkDirty(); 
            }
            BlockEntity tempBlockEntityElementalCrystal = fromPlayer.Entity.World.BlockAccessor.GetBlockEntity(new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ));
            // An elemental crystal gets the same two values written under the same riftbloom key
            // names.
            BlockEntityElementalCrystalRM blockEntityElementalCrystalRust = tempBlockEntityElementalCrystal as BlockEntityElementalCrystalRM;
            if (blockEntityElementalCrystalRust != null)
            {
                ITreeAttribute tree = new TreeAttribute();
                blockEntityElementalCrystalRust.ToTreeAttributes(tree);
                tree.SetString("blockentity-riftbloom-oldblockdomain_rm", networkMessage.inputStringOldBlockDomain);
                tree.SetString("blockentity-riftbloom-oldblockpath_rm", networkMessage.inputStringOldBlockPath);
                blockEntityElementalCrystalRust.FromTreeAttributes(tree, fromPlayer.Entity.World);
                blockEntityElementalCrystalRust.MarkDirty(); 
            }
        }
        //Handles Rift removal check
        public static void ClientPacketRiftBlockChangeToUnstableBlock(PCRiftBlockChangeToUnstableBlock networkMessage)
        {
        }
        //Handles Rift removal check
        public static void ServerPacketRiftBlockChangeToFlower(IPlayer fromPlayer, PCRiftBlockChangeToFlower networkMessage)
        {
            // Resolved up front, but only checked for null in the non-air branch below.
            Block tempBlockMature = fromPlayer.Entity.World.GetBlock(new AssetLocation(networkMessage.inputStringModID + networkMessage.inputStringBlockItem));
            BlockPos targetPos = new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ);
            // Claim access is checked before either branch, so even the air replacement requires
            // BuildOrBreak rights.
            if (!fromPlayer.Entity.World.Claims.TryAccess(fromPlayer, targetPos, EnumBlockAccessFlags.BuildOrBreak))
            {
                return;
            }
            // The literal block name "replacewithair" is a sentinel: it skips block lookup and
            // places block id 0, which is air.
            if (networkMessage.inputStringBlockItem.Equals("replacewithair"))
            {
                // Captured before removal so the old block's light can be cleared afterwards.
                Block blockToBeReplaced = fromPlayer.Entity.World.BlockAccessor.GetBlock(new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ));
                fromPlayer.Entity.World.BlockAccessor.SetBlock(0, new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ));
                fromPlayer.Entity.World.BlockAccessor.MarkBlockDirty(new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0), null);
                // The block entity is removed explicitly after the block is set.
                fromPlayer.Entity.World.BlockAccessor.RemoveBlockEntity(new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ));
                if (blockToBeReplaced != null)
			    {
				    fromPlayer.Entity.World.BlockAccessor.RemoveBlockLight(blockToBeReplaced.LightHsv, new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ));
			    }
            }
            else
            {
                // Any other name must resolve to a real block; an unknown code leaves the world
                // untouched.
                if (tempBlockMature == null)
                {
                    return;
                }
                Block blockToBeReplaced = fromPlayer.Entity.World.BlockAccessor.GetBlock(new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ));
                // Places the resolved block, then, as in the air branch, marks it dirty, removes
                // the block entity at the position and clears the old block's light.
                fromPlayer.Entity.World.BlockAccessor.SetBlock(tempBlockMature.Id, new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ));
                fromPlayer.Entity.World.BlockAccessor.MarkBlockDirty(new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0), null);	
                // This also removes any block entity the newly placed block would have created at
                // this position.
                fromPlayer.Entity.World.BlockAccessor.RemoveBlockEntity(new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ));
                if (blockToBeReplaced != null)
			    {
				    fromPlayer.Entity.World.BlockAccessor.RemoveBlockLight(blockToBeReplaced.LightHsv, new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ));
			    }
            }
        }
        public static void ClientPacketRiftBlockChangeToFlower(PCRiftBlockChangeToFlower networkMessage)
        {
        }
        //Named familiar
        public static void ServerPacketPlayerRenameFamiliar(IPlayer fromPlayer, PCPlayerRenameFamiliar networkMessage)
        {
            // Stores the name on the player, not on an existing familiar; it only reaches a
            // familiar when ServerPacketPlayerSummonFamiliar copies it at spawn time.
            fromPlayer.Entity.WatchedAttributes.SetString("player-watchedattribute-pet-storedname_rm", networkMessage.inputStringName);
            // MarkPathDirty pushes just this watched attribute to clients instead of the whole
            // tree.
            fromPlayer.Entity.WatchedAttributes.MarkPathDirty("player-watchedattribute-pet-storedname_rm");
        }
        public static void ClientPacketPlayerRenameFamiliar(PCPlayerRenameFamiliar networkMessage)
        {
        }
        //Summon familiar
        public static void ServerPacketPlayerSummonFamiliar(IPlayer fromPlayer, PCPlayerSummonFamiliar networkMessage)
        {	
            // Check player ID, exit if does not match
            if (!fromPlayer.PlayerUID.Equals(networkMessage.inputStringPlayerID))
            {
                // The message must name the sending player's own UID; any mismatch ends the
                // handler.
                return;
            }
			
			//Find the entity by code and spawn in the world the selected familiar
			AssetLocation fullCode = new AssetLocation("dravolor:entityfamiliar-" + networkMessage.inputStringFamiliarType);   
            // The entity code is built from the requested type, e.g. a type of "bear-1" looks up
            // "dravolor:entityfamiliar-bear-1"; an unknown type logs an error and spawns nothing.
            EntityProperties type = fromPlayer.Entity.World.GetEntityType(fullCode);
            if (type == null)
            {
                fromPlayer.Entity.World.Logger.Error("ItemCreature: No such entity - {0}", new object[]
                {
                    fullCode
                });
                return;
            }
            // Creation can return null, in which case nothing is spawned and no player attribute
            // changes.
            Entity entity = fromPlayer.Entity.World.ClassRegistry.CreateEntity(type);
            if (entity != null)
            {
                entity.Pos.X = fromPlayer.Entity.Pos.X;
                // Spawns half a block above the player's feet at the same X and Z.
                entity.Pos.Y = fromPlayer.Entity.Pos.Y + 0.5;
                entity.Pos.Z = fromPlayer.Entity.Pos.Z;
                // NextDouble is in [0, 1), so the yaw falls in [0, 2π) radians, a random facing.
                entity.Pos.Yaw = (float) (fromPlayer.Entity.World).Rand.NextDouble() * 2f * 3.1415927f ;
                // ServerPos and PositionBeforeFalling are aligned with Pos so the new entity
                // starts from one consistent position.
                entity.ServerPos.SetFrom(entity.Pos);
                entity.PositionBeforeFalling.Set(entity.Pos.X, entity.Pos.Y, entity.Pos.Z);                
                entity.Attributes.SetString("origin", "playerplaced");
                entity.Attributes.SetInt("generation", 2);
                // An unset or empty stored name gives the familiar a single space; otherwise the
                // stored name is copied.
                if (fromPlayer.Entity.WatchedAttributes.GetString("player-watchedattribute-pet-storedname_rm", "").Equals(""))
                {
                    entity.WatchedAttributes.SetString("player-watchedattribute-pet-storedname_rm", " ");
                }
                else
                {
                    entity.WatchedAttributes.SetString("player-watchedattribute-pet-storedname_rm", fromPlayer.Entity.WatchedAttributes.GetString("player-watchedattribute-pet-storedname_rm", "----"));
                }
                // The guard setting is read from the attributes of this one bear item, whatever
                // familiar type was requested.
                ItemStack gearPetStack = new ItemStack(fromPlayer.Entity.World.GetItem(new AssetLocation("dravolor:itementityfamiliar-bear-1")), 1);
                var attributes = gearPetStack.Item.Attributes;
                // When that item carries setGuardedEntityAttribute, the familiar records the
                // player's entity id and UID as the entity it guards.
                if (attributes != null && attributes.IsTrue("setGuardedEntityAttribute"))
                {
                    entity.WatchedAttributes.SetLong("guardedEntityId", fromPlayer.Entity.EntityId);
                    var player = fromPlayer.Entity;
                    if (player != null)
                    {
                        entity.WatchedAttributes.SetString("guardedPlayerUid", player.PlayerUID);
                    }
                }
                //Default pet owner
                entity.WatchedAttributes.SetString("entity-watchedattribute-petowner_rm", fromPlayer.PlayerUID);

                // The player attributes are updated only after SpawnEntity so the recorded entity
                // id belongs to a spawned entity.
                fromPlayer.Entity.World.SpawnEntity(entity);
                fromPlayer.Entity.WatchedAttributes.SetBool("player-watchedattributes-pet-isactive_rm", true);
                fromPlayer.Entity.WatchedAttributes.MarkPathDirty("player-watchedattributes-pet-isactive_rm");
                // This id is what ServerPacketPlayerDismissFamiliar later reads to find and remove
                // the familiar.
                fromPlayer.Entity.WatchedAttributes.SetLong("player-watchedattributes-pet-entityid_rm", entity.EntityId);
                fromPlayer.Entity.WatchedAttributes.MarkPathDirty("player-watchedattributes-pet-entityid_rm");
                fromPlayer.Entity.WatchedAttributes.SetString("player-watchedattributes-pet-activetype_rm", networkMessage.inputStringFamiliarType);
                fromPlayer.Entity.WatchedAttributes.MarkPathDirty("player-watchedattributes-pet-activetype_rm");
            }
        }
        public static void ClientPacketPlayerSummonFamiliar(PCPlayerSummonFamiliar networkMessage)
        {
        }
        //Dismiss familiar
        public static void ServerPacketPlayerDismissFamiliar(IPlayer fromPlayer, PCPlayerDismissFamiliar networkMessage)
        {
            Entity activePetEntity;
			// Looks up the familiar by the id stored at summon time; with no stored id the default
			// 0 is used.
			activePetEntity = fromPlayer.Entity.World.GetEntityById(fromPlayer.Entity.WatchedAttributes.GetLong("player-watchedattributes-pet-entityid_rm", 0L));
            if (activePetEntity != null)
            {
                // Despawns with reason Unload instead of a death cause.
                activePetEntity.Die(EnumDespawnReason.Unload, null);
            }
            // The player's familiar state is reset even when no entity was found, so stale ids are
            // cleared either way.
            fromPlayer.Entity.WatchedAttributes.SetBool("player-watchedattributes-pet-isactive_rm", false);
            fromPlayer.Entity.WatchedAttributes.MarkPathDirty("player-watchedattributes-pet-isactive_rm");
            fromPlayer.Entity.WatchedAttributes.SetLong("player-watchedattributes-pet-entityid_rm", 0L);
            fromPlayer.Entity.WatchedAttributes.MarkPathDirty("player-watchedattributes-pet-entityid_rm");
			// Default to bear if player is being disruptive and buggy ...
            fromPlayer.Entity.WatchedAttributes.SetString("player-watchedattributes-pet-activetype_rm", "bear-1");
            fromPlayer.Entity.WatchedAttributes.MarkPathDirty("player-watchedattributes-pet-activetype_rm");
        }
        public static void ClientPacketPlayerDismissFamiliar(PCPlayerDismissFamiliar networkMessage)
        {
        }
        //Transport to Somewhere
        public static void ServerPacketSpellSummonPortalBlockChange(IPlayer fromPlayer, PCSpellSummonPortalBlockChange networkMessage)
        {
            // Resolves the requested block from the concatenated mod id and block name.
            Block tempBlockPortal = fromPlayer.Entity.World.GetBlock(new AssetLocation(networkMessage.inputStringModID + networkMessage.inputStringBlockItem));
            //Only the spell's own portal block, within the caster's reach and where the caster may build
            if (tempBlockPortal == null || tempBlockPortal.Code.ToString() != "dravolor:spellsummonportal-unstable"
                || !fromPlayer.Entity.World.Claims.TryAccess(fromPlayer, new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ), EnumBlockAccessFlags.BuildOrBreak)
                || !IsWithinPickingRange(fromPlayer, networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ))
			{
                // Anything failing the exact-code, claim or IsWithinPickingRange check leaves the
                // world unchanged.
                return;
            }
            // Places the portal block; unlike the rift handlers, no light is cleared from the
            // previous block.
            fromPlayer.Entity.World.BlockAccessor.SetBlock(tempBlockPortal.Id, new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ));
            fromPlayer.Entity.World.BlockAccessor.MarkBlockDirty(new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0), null);
            fromPlayer.Entity.World.BlockAccessor.MarkBlockEntityDirty(new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ));    
        }
        public static void ClientPacketSpellSummonPortalBlockChange(PCSpellSummonPortalBlockChange networkMessage)
        {
        }

        //Exchange a block while preserving the contents and transition timers
        //Refreshblock
        public static void ServerPacketRefreshblockTransientState(IPlayer fromPlayer, PCRefreshblockTransientState networkMessage)
        {
            // Resolves the target block first; an unknown code ends the handler.
            Block tempBlockExchange = fromPlayer.Entity.World.GetBlock(new AssetLocation(networkMessage.inputStringModID + networkMessage.inputStringBlockItem));
            if (tempBlockExchange == null)
			{
                return;
            }
            // The block currently in place decides whether the exchange is allowed.
            Block tempBlockToBeReplaced = fromPlayer.Entity.World.BlockAccessor.GetBlock(new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ));
            //Only the lit form of the mana torch standing there, within reach and where the player may use it
            if (tempBlockToBeReplaced?.FirstCodePart() != "manatorch" || tempBlockToBeReplaced.Code.Path.Contains("-lantern-")
                || tempBlockExchange.Code.ToString() != $"dravolor:manatorch-{tempBlockToBeReplaced.LastCodePart(2)}-lit-{tempBlockToBeReplaced.LastCodePart()}"
                || !fromPlayer.Entity.World.Claims.TryAccess(fromPlayer, new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ), EnumBlockAccessFlags.Use)
                || !IsWithinPickingRange(fromPlayer, networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ))
            {
                return;
            }
            // SetBlock recreates the block entity, which is why the transition timer is written
            // back afterwards.
            fromPlayer.Entity.World.BlockAccessor.SetBlock(tempBlockExchange.Id, new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ));
            fromPlayer.Entity.World.BlockAccessor.MarkBlockDirty(new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0), null);
            fromPlayer.Entity.World.BlockAccessor.MarkBlockEntityDirty(new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ));
            if (tempBlockToBeReplaced != null)
		    {
			    // Removes light from the block being replaced, using the light value read before
			    // the swap.
			    fromPlayer.Entity.World.BlockAccessor.RemoveBlockLight(tempBlockToBeReplaced.LightHsv, new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ));
		    }
            // Consumes one item from the right hand after the exchange, whatever that item is.
            fromPlayer.Entity.RightHandItemSlot.TakeOut(1);
			fromPlayer.Entity.RightHandItemSlot.MarkDirty();
            BlockEntity tempBlockEntityTransient = fromPlayer.Entity.World.BlockAccessor.GetBlockEntity(new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ));
            BlockEntityTransient blockEntityTransient = tempBlockEntityTransient as BlockEntityTransient;
            // The timer is touched only if the new block entity is a BlockEntityTransient whose
            // saved tree already has a transitionHoursLeft key.
            if (blockEntityTransient != null)
            {
                ITreeAttribute tree = new TreeAttribute();
                blockEntityTransient.ToTreeAttributes(tree);
                var key = "transitionHoursLeft";
                var hasTransition = tree.HasAttribute(key);
                
                if (hasTransition)
                {
                    // Overwrites the remaining hours with the client-sent value, then reloads the
                    // block entity from the edited tree so its other fields stay as saved.
                    tree.SetDouble(key, networkMessage.inputDoubleTime);
                    blockEntityTransient.FromTreeAttributes(tree, fromPlayer.Entity.World);
                    blockEntityTransient.MarkDirty(); 
                }
            }
            ItemSlot tempItemSlot = fromPlayer.Entity.ActiveHandItemSlot;
            // A second item is taken only from a non-empty active slot that is a different slot
            // from the right-hand one, so the same slot is never charged twice.
            if (!tempItemSlot.Empty && tempItemSlot != fromPlayer.Entity.RightHandItemSlot)
            {
                tempItemSlot.TakeOut(1);
                tempItemSlot.MarkDirty();
            }
        }
        //Refreshblock
        public static void ClientPacketRefreshblockTransientState(PCRefreshblockTransientState networkMessage)
        {
        }
        //Exchange a block while preserving the contents and transition timers
        //Magicward
        public static void ServerPacketMagicWardBlockExchange(IPlayer fromPlayer, PCMagicWardBlockExchange networkMessage)
        {
            // Resolves the target block; if it fails, only the air step further down can still
            // run.
            Block tempBlockExchange = fromPlayer.Entity.World.GetBlock(new AssetLocation(networkMessage.inputStringModID + networkMessage.inputStringBlockItem));
            // This branch has no claim or range check, unlike the air branch below.
            if (tempBlockExchange != null)
			{
                fromPlayer.Entity.World.BlockAccessor.SetBlock(tempBlockExchange.Id, new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ));
                fromPlayer.Entity.World.BlockAccessor.MarkBlockDirty(new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0), null);
                fromPlayer.Entity.World.BlockAccessor.MarkBlockEntityDirty(new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ));
                // Gets the block entity the freshly placed block created at the position.
                BlockEntity tempBlockEntityTransient = fromPlayer.Entity.World.BlockAccessor.GetBlockEntity(new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ));
                BlockEntityTransient blockEntityTransient = tempBlockEntityTransient as BlockEntityTransient;
                if (blockEntityTransient != null)
                {
                    ITreeAttribute tree = new TreeAttribute();
                    blockEntityTransient.ToTreeAttributes(tree);
                    var key = "transitionHoursLeft";
                    var hasTransition = tree.HasAttribute(key);
                    
                    if (hasTransition)
                    {
                        // Extends the remaining transition time by 3 hours, e.g. 10 hours left
                        // becomes 13; blocks without the key keep their state.
                        tree.SetDouble(key, tree.GetDouble(key,0) + 3);
                        blockEntityTransient.FromTreeAttributes(tree, fromPlayer.Entity.World);
                        blockEntityTransient.MarkDirty(); 
                    }
                }
            }   
            // Runs independently of the exchange above: the "replacewithair" sentinel with
            // BuildOrBreak access sets air at the position and removes its block entity.
            if (networkMessage.inputStringBlockItem.Equals("replacewithair") && fromPlayer.Entity.World.Claims.TryAccess(fromPlayer, new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ), EnumBlockAccessFlags.BuildOrBreak))
            {
                // Block id 0 is air; no RemoveBlockLight call follows here, unlike the other air
                // replacements in this class.
                fromPlayer.Entity.World.BlockAccessor.SetBlock(0, new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ));
                fromPlayer.Entity.World.BlockAccessor.MarkBlockDirty(new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0), null);
                fromPlayer.Entity.World.BlockAccessor.RemoveBlockEntity(new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ));
            }
        }
        //Magicward
        public static void ClientPacketMagicWardBlockExchange(PCMagicWardBlockExchange networkMessage)
        {
        }
    }
}
