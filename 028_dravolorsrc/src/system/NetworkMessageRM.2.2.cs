/*
 * Server-side handlers for the mod's packets. Each Server method takes the sending player and a
 * message of positions, codes and values, tests some conditions, and then changes blocks, block
 * entities, item slots or entities in that player's world; every Client counterpart has an empty
 * body. Summoning and dismissing a familiar share three watched attributes on the player (active
 * flag, entity id, active type): summon writes them after spawning, and dismiss reads the stored
 * id to find the familiar before resetting all three. Most block handlers build an asset code by
 * joining the message's mod id and block or item name, then set the block, mark it dirty and
 * remove the old block's light. Several of them also check reach: the block's unit cuboid must lie
 * within the player's picking range of their eye position.
 */
using System;
using Vintagestory;
using Vintagestory.API;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Client;
using Vintagestory.API.Server;
using Vintagestory.GameContent;
using dravolor.src.common.blockentity;
using dravolor.src.common.item;
using dravolor.src.common.block;
using dravolor.src.common.block.crystal;
using dravolor.src.common.entity;
using dravolor.src.system;
using dravolor.src.system.enums;

namespace dravolor.src.system;

/// <summary>
/// Groups stateless static handlers, so the class holds no fields and each call works only from the
/// player, the message and the world.
/// </summary>
public class NetworkMessageRM
{
    //---------------------------------------------------------------------
    // Familiar Interactions

    public static void ServerPacketPlayerSummonFamiliar(
        IPlayer fromPlayer,
        PCPlayerSummonFamiliar networkMessage
    )
    {
        // The message carries its own player id; unless it equals the sender's UID the handler
        // returns before touching the world, so it acts only on a request naming the sender.
        if (!fromPlayer.PlayerUID.Equals(networkMessage.inputStringPlayerID)) return;

        //-----------------------------------------------------------------
        // Attempt to spawn a familiar in at the player location
        AssetLocation loc = new AssetLocation("dravolor:entityfamiliar-" + networkMessage.inputStringFamiliarType);
        // The entity code is the fixed prefix plus the requested type, so type "bear-1" looks up
        // "dravolor:entityfamiliar-bear-1"; an unknown code gives null, which is logged before
        // returning, and no player attribute changes.
        EntityProperties type = fromPlayer.Entity.World.GetEntityType(loc);
        if (type == null) {
            fromPlayer.Entity.World.Logger.Error("ItemCreature: No such entity - {0}", loc);
            return;
        }
        // When CreateEntity yields null nothing is spawned, and the player's familiar attributes
        // keep their previous values.
        Entity entity = fromPlayer.Entity.World.ClassRegistry.CreateEntity(type);
        if (entity != null) {
            // The familiar starts at the player's X and Z, half a block above their feet.
            entity.Pos.X = fromPlayer.Entity.Pos.X;
            entity.Pos.Y = fromPlayer.Entity.Pos.Y + 0.5;
            entity.Pos.Z = fromPlayer.Entity.Pos.Z;
            // NextDouble lies in [0, 1), so the yaw is a random angle in [0, 2π) radians.
            entity.Pos.Yaw = (float)fromPlayer.Entity.World.Rand.NextDouble() * 2f * 3.1415927f;
            // ServerPos and the fall-start point are copied from Pos, so all three agree at spawn.
            entity.ServerPos.SetFrom(entity.Pos);
            entity.PositionBeforeFalling.Set(entity.Pos.X, entity.Pos.Y, entity.Pos.Z);
            entity.Attributes.SetString("origin", "playerplaced");
            entity.Attributes.SetInt("generation", 2);

            //-------------------------------------------------------------
            //code to set entity name
            if (fromPlayer.Entity.WatchedAttributes.GetString("player-watchedattribute-pet-storedname_rm", "").Equals(""))
            {
                // An absent or empty stored name on the player makes the familiar's name a single
                // space, so the empty branch never writes "". Any other stored name is copied to
                // the familiar under the same key.
                entity.WatchedAttributes.SetString("player-watchedattribute-pet-storedname_rm", " ");
            }
            else
            {
                entity.WatchedAttributes.SetString("player-watchedattribute-pet-storedname_rm", fromPlayer.Entity.WatchedAttributes.GetString("player-watchedattribute-pet-storedname_rm", "----"));
            }


            //-------------------------------------------------------------
            //specific section for bear familiar
            ItemStack itemStack = new ItemStack(fromPlayer.Entity.World.GetItem(new AssetLocation("dravolor:itementityfamiliar-bear-1")), 1);
            // The item looked up is always the bear-1 familiar item, whatever type was summoned;
            // only if its attributes set setGuardedEntityAttribute does the familiar record the
            // summoner as the entity it guards.
            if (itemStack.Item.Attributes != null && itemStack.Item.Attributes.IsTrue("setGuardedEntityAttribute"))
            {
                entity.WatchedAttributes.SetLong("guardedEntityId", fromPlayer.Entity.EntityId);
                EntityPlayer entityplayer = fromPlayer.Entity;
                if (entityplayer != null)
                {
                    entity.WatchedAttributes.SetString("guardedPlayerUid", entityplayer.PlayerUID);
                }
            }

            //-------------------------------------------------------------
            // Code to set owner id, entity position id for confirmation of existence in the world 
            entity.WatchedAttributes.SetString("entity-watchedattribute-petowner_rm", fromPlayer.PlayerUID);
            // The owner UID is written before SpawnEntity, so the familiar carries it when it
            // enters the world.
            fromPlayer.Entity.World.SpawnEntity(entity);

            // These attributes are written after SpawnEntity, and the dismiss handler later reads
            // the stored entity id. Each Set is paired with MarkPathDirty so the changed path is
            // synced to clients.
            fromPlayer.Entity.WatchedAttributes.SetBool("player-watchedattributes-pet-isactive_rm", true);
            fromPlayer.Entity.WatchedAttributes.MarkPathDirty("player-watchedattributes-pet-isactive_rm");
            fromPlayer.Entity.WatchedAttributes.SetLong("player-watchedattributes-pet-entityid_rm", entity.EntityId);
            fromPlayer.Entity.WatchedAttributes.MarkPathDirty("player-watchedattributes-pet-entityid_rm");
            fromPlayer.Entity.WatchedAttributes.SetString("player-watchedattributes-pet-activetype_rm", networkMessage.inputStringFamiliarType);
            fromPlayer.Entity.WatchedAttributes.MarkPathDirty("player-watchedattributes-pet-activetype_rm");

        }
    }

    /// <summary>
    /// Client-side counterpart with an empty body; receiving this message on a client has no
    /// effect.
    /// </summary>
    public static void ClientPacketPlayerSummonFamiliar(
        PCPlayerSummonFamiliar networkMessage
    )
    {

    }

    /// <summary>
    /// Finds the familiar through the entity id stored at summon time, or id 0 when none was
    /// stored. It does not check the active flag, so a dismiss with no familiar still resets the
    /// attributes.
    /// </summary>
    public static void ServerPacketPlayerDismissFamiliar(
        IPlayer fromPlayer,
        PCPlayerDismissFamiliar networkMessage
    )
    {
        Entity _entity = fromPlayer.Entity.World.GetEntityById(fromPlayer.Entity.WatchedAttributes.GetLong("player-watchedattributes-pet-entityid_rm", 0L));
        if (_entity != null) {
            // Die with reason Unload removes the familiar; when no entity has that id, only the
            // reset below takes place.
            _entity.Die(EnumDespawnReason.Unload);
        }

        fromPlayer.Entity.WatchedAttributes.SetBool("player-watchedattributes-pet-isactive_rm", false);
        fromPlayer.Entity.WatchedAttributes.MarkPathDirty("player-watchedattributes-pet-isactive_rm");
        fromPlayer.Entity.WatchedAttributes.SetLong("player-watchedattributes-pet-entityid_rm", 0L);
        fromPlayer.Entity.WatchedAttributes.MarkPathDirty("player-watchedattributes-pet-entityid_rm");
        // The active type always returns to "bear-1", whatever type was active before.
        fromPlayer.Entity.WatchedAttributes.SetString("player-watchedattributes-pet-activetype_rm", "bear-1");
        fromPlayer.Entity.WatchedAttributes.MarkPathDirty("player-watchedattributes-pet-activetype_rm");
    }

    public static void ClientPacketPlayerDismissFamiliar(
        PCPlayerDismissFamiliar networkMessage
    )
    {

    }

    //---------------------------------------------------------------------
    // Spell Interactions    

    public static void ServerPacketSpellSummonPortalBlockChange(
        IPlayer fromPlayer, 
        PCSpellSummonPortalBlockChange networkMessage
    )
    {
        // The mod id and block name are joined with nothing between them, so the mod id must end
        // in its colon: "dravolor:" plus "spellsummonportal-unstable" is the only pair that passes
        // the code check below.
        Block var_PortalBlock = fromPlayer.Entity.World.GetBlock(new AssetLocation(networkMessage.inputStringModID + networkMessage.inputStringBlockItem));
        //Only the spell's own portal block, within the caster's reach and where the caster may build
        if (var_PortalBlock != null && var_PortalBlock.Id != null && var_PortalBlock.Code.ToString() == "dravolor:spellsummonportal-unstable"
            && fromPlayer.Entity.World.Claims.TryAccess(fromPlayer, new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0), EnumBlockAccessFlags.BuildOrBreak)
            && new Cuboidd(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, networkMessage.inputIntPosX + 1, networkMessage.inputIntPosY + 1, networkMessage.inputIntPosZ + 1).ShortestDistanceFrom(fromPlayer.Entity.ServerPos.XYZ.Add(fromPlayer.Entity.LocalEyePos)) <= fromPlayer.WorldData.PickingRange)
        {
            // Reached only when the build claim allows it and the block is in reach. For example,
            // with the eye at (10.5, 65.6, 10.5) and the block at (12, 64, 10), the nearest point
            // of the cuboid is (12, 65, 10.5), about 1.62 blocks away, and that distance is
            // compared with PickingRange.
            fromPlayer.Entity.World.BlockAccessor.SetBlock(var_PortalBlock.Id, new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0)); //Change Block				
            // The block and its block entity are both marked dirty after SetBlock so the change
            // reaches clients.
            fromPlayer.Entity.World.BlockAccessor.MarkBlockDirty(new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0), null);
            fromPlayer.Entity.World.BlockAccessor.MarkBlockEntityDirty(new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0));
        }
    }

    public static void ClientPacketSpellSummonPortalBlockChange(
        PCSpellSummonPortalBlockChange networkMessage
    )
    {

    }
    
    public static void ServerPacketRefreshblockTransientState(
        IPlayer fromPlayer, 
        PCRefreshblockTransientState networkMessage
    )
    {
        // The mod id and block name are joined directly, as in the portal handler; an unknown code
        // gives null and the handler does nothing.
        Block var_NewBlock = fromPlayer.Entity.World.GetBlock(new AssetLocation(networkMessage.inputStringModID + networkMessage.inputStringBlockItem)); //new Block to be place
        if (var_NewBlock != null && var_NewBlock.Id != null)
        {
            // The old block must be a mana torch, not a lantern variant, and the requested block
            // must be its lit form. The lit form keeps the third-from-last and last code parts of
            // the old block, so an old path "manatorch-x-y-z" allows only
            // "dravolor:manatorch-x-lit-z". The player also needs Use access and reach.
            Block var_OldBlock = fromPlayer.Entity.World.BlockAccessor.GetBlock(new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0));

            //Only the lit form of the mana torch standing there, within reach and where the player may use it
            if (var_OldBlock?.FirstCodePart() != "manatorch" || var_OldBlock.Code.Path.Contains("-lantern-")
                || var_NewBlock.Code.ToString() != $"dravolor:manatorch-{var_OldBlock.LastCodePart(2)}-lit-{var_OldBlock.LastCodePart()}"
                || !fromPlayer.Entity.World.Claims.TryAccess(fromPlayer, new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0), EnumBlockAccessFlags.Use)
                || new Cuboidd(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, networkMessage.inputIntPosX + 1, networkMessage.inputIntPosY + 1, networkMessage.inputIntPosZ + 1).ShortestDistanceFrom(fromPlayer.Entity.ServerPos.XYZ.Add(fromPlayer.Entity.LocalEyePos)) > fromPlayer.WorldData.PickingRange)
            {
                // A null old block fails the first test through the null-conditional, so it also
                // returns here.
                return;
            }
                        
            fromPlayer.Entity.World.BlockAccessor.SetBlock(var_NewBlock.Id, new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0)); //Change Block				
            fromPlayer.Entity.World.BlockAccessor.MarkBlockDirty(new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0), null);
            fromPlayer.Entity.World.BlockAccessor.MarkBlockEntityDirty(new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0));

            // The old block's light is removed after the new block is placed, so its glow does not
            // linger at the position.
            if(var_OldBlock != null)
            {
                //Destroy old block light
                fromPlayer.Entity.World.BlockAccessor.RemoveBlockLight(var_OldBlock.LightHsv, new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0));
            }

            //-----------------------------------------------------

            // Remove interaction itemstack
            fromPlayer.Entity.RightHandItemSlot.TakeOut(1);
            // The right-hand slot has just lost one item; MarkDirty sends the new stack size to
            // the client.
            fromPlayer.Entity.RightHandItemSlot.MarkDirty();

            // The new block's entity is serialised to a tree, edited and read back, because the
            // remaining time is reached through its tree attributes.
            BlockEntity blockEntity = fromPlayer.Entity.World.BlockAccessor.GetBlockEntity(new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0));
            if (blockEntity is BlockEntityTransient entityTransient)
            {
                TreeAttribute treeAttributeTransient = new TreeAttribute();
                entityTransient.ToTreeAttributes(treeAttributeTransient);
                string namesingularTransient = "transitionHoursLeft";

                // Only a tree that already has transitionHoursLeft is edited; otherwise the block
                // entity keeps its own timer.
                if (treeAttributeTransient.HasAttribute(namesingularTransient))
                {
                    // The remaining hours are replaced by the message's value, not added to it.
                    treeAttributeTransient.SetDouble(namesingularTransient, networkMessage.inputDoubleTime); //new BlockEntity State
                    entityTransient.FromTreeAttributes(treeAttributeTransient, fromPlayer.Entity.World);
                    // MarkDirty(true) sends the reloaded state to clients.
                    entityTransient.MarkDirty(true, null);
                }
            }

            ItemSlot activehandslotitemstack  = fromPlayer.Entity.ActiveHandItemSlot;
            // When the active slot is the right-hand slot it was already reduced above, so this
            // step skips it and takes nothing more from the same slot. A different, non-empty
            // active slot also loses one item.
            if(!activehandslotitemstack.Empty && activehandslotitemstack != fromPlayer.Entity.RightHandItemSlot)
            {
                activehandslotitemstack.TakeOut(1);
                activehandslotitemstack.MarkDirty();   
            }
        }
    }

    public static void ClientPacketRefreshblockTransientState(
        PCRefreshblockTransientState networkMessage
    )
    {

    }

    /// <summary>
    /// Either swaps in a named block and extends its transient timer, or clears the position to air
    /// when the name is "replacewithair".
    /// </summary>
    public static void ServerPacketMagicWardBlockExchange(
        IPlayer fromPlayer, 
        PCMagicWardBlockExchange networkMessage
    )
    {
        //Set New Block state
        Block var_NewBlock = fromPlayer.Entity.World.GetBlock(new AssetLocation(networkMessage.inputStringModID + networkMessage.inputStringBlockItem)); //new Block to be place
        // If the joined code names no block, GetBlock gives null and only the air branch below can
        // act.
        if (var_NewBlock != null && var_NewBlock.Id != null)
        {   
            fromPlayer.Entity.World.BlockAccessor.SetBlock(var_NewBlock.Id, new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0)); //Change Block				
            fromPlayer.Entity.World.BlockAccessor.MarkBlockDirty(new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0), null);
            fromPlayer.Entity.World.BlockAccessor.MarkBlockEntityDirty(new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0));
        
            // Extend block time
            BlockEntity blockEntity = fromPlayer.Entity.World.BlockAccessor.GetBlockEntity(new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0));
            if (blockEntity is BlockEntityTransient entityTransient)
            {
                TreeAttribute treeAttributeTransient = new TreeAttribute();
                entityTransient.ToTreeAttributes(treeAttributeTransient);
                string namesingularTransient = "transitionHoursLeft";

                if (treeAttributeTransient.HasAttribute(namesingularTransient))
                {
                    // The timer is extended rather than replaced, so 5.0 hours left becomes 8.0.
                    double value = treeAttributeTransient.GetDouble(namesingularTransient);
                    treeAttributeTransient.SetDouble(namesingularTransient, value + 3);
                    entityTransient.FromTreeAttributes(treeAttributeTransient, fromPlayer.Entity.World);
                    entityTransient.MarkDirty(true, null);
                }
            }
        }
        
        //Set interaction with air block
        if (networkMessage.inputStringBlockItem.Equals("replacewithair") && fromPlayer.Entity.World.Claims.TryAccess(fromPlayer, new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0), EnumBlockAccessFlags.BuildOrBreak))
        {
            // Block id 0 is air. Its block entity is removed, because SetBlock with air leaves
            // nothing that would use it.
            fromPlayer.Entity.World.BlockAccessor.SetBlock(0, new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0)); //Change Block				
            fromPlayer.Entity.World.BlockAccessor.MarkBlockDirty(new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0), null);
            fromPlayer.Entity.World.BlockAccessor.RemoveBlockEntity(new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0));
        }
    }

    public static void ClientPacketMagicWardBlockExchange(
        PCMagicWardBlockExchange networkMessage
    )
    {

    }

    /// <summary>
    /// Turns a stable rust crystal into a matching crystal of another element, or into air.
    /// </summary>
    public static void ServerPacketSpellTransmutationBlockChange(
        IPlayer fromPlayer, 
        PCSpellTransmutationBlockChange networkMessage
    )
    {
        Block var_NewBlock = fromPlayer.Entity.World.GetBlock(new AssetLocation(networkMessage.inputStringModID + networkMessage.inputStringBlockItem)); //new Block to be place
        BlockPos var_Pos = new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0);
        Block var_CrystalBlock = fromPlayer.Entity.World.BlockAccessor.GetBlock(var_Pos);
        // The current block must be an elemental crystal whose path holds "-rust-" but not
        // "-unstable-", and the player needs BuildOrBreak access. A resolved new block must be an
        // elemental crystal whose code equals the old one with code part 1 replaced by the new
        // part 1: old "a-rust-b" accepts "a-x-b" but not "c-x-b". A null new block skips that test
        // so the air path can run.
        if (!(var_CrystalBlock is BlockElementalCrystalRM) || !var_CrystalBlock.Code.Path.Contains("-rust-") || var_CrystalBlock.Code.Path.Contains("-unstable-") || (var_NewBlock != null && !(var_NewBlock is BlockElementalCrystalRM && var_NewBlock.Code == var_CrystalBlock.CodeWithPart(var_NewBlock.FirstCodePart(1), 1))) || !fromPlayer.Entity.World.Claims.TryAccess(fromPlayer, var_Pos, EnumBlockAccessFlags.BuildOrBreak))
        {
            return; //only a stable rust crystal the player may change turns into the same crystal of another element (or air)
        }

        if (var_NewBlock != null && var_NewBlock.Id != null)
        {
            // This reads the crystal that passed the test above, before it is overwritten, so its
            // light can be removed afterwards.
            Block var_OldBlock = fromPlayer.Entity.World.BlockAccessor.GetBlock(new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0));
                        
            fromPlayer.Entity.World.BlockAccessor.SetBlock(var_NewBlock.Id, new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0)); //Change Block				
            fromPlayer.Entity.World.BlockAccessor.MarkBlockDirty(new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0), null);
            // The old block entity is removed instead of marked dirty, so nothing of the crystal's
            // state carries over to the new block.
            fromPlayer.Entity.World.BlockAccessor.RemoveBlockEntity(new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0));
            
            if(var_OldBlock != null)
            {
                //Destroy old block light
                fromPlayer.Entity.World.BlockAccessor.RemoveBlockLight(var_OldBlock.LightHsv, new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0));
            }
        }

        // "replacewithair" joined with the mod id normally names no block, so it is the air branch
        // that acts on it.
        if (networkMessage.inputStringBlockItem.Equals("replacewithair"))
        {
            Block var_OldBlock = fromPlayer.Entity.World.BlockAccessor.GetBlock(new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0));
                        
            fromPlayer.Entity.World.BlockAccessor.SetBlock(0, new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0)); //Change Block				
            fromPlayer.Entity.World.BlockAccessor.MarkBlockDirty(new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0), null);
            fromPlayer.Entity.World.BlockAccessor.RemoveBlockEntity(new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0));
            
            if(var_OldBlock != null)
            {
                //Destroy old block light
                fromPlayer.Entity.World.BlockAccessor.RemoveBlockLight(var_OldBlock.LightHsv, new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0));
            }
        }
    }

    public static void ClientPacketSpellTransmutationBlockChange(
        PCSpellTransmutationBlockChange networkMessage
    )
    {

    }

    /// <summary>
    /// Drops an item from a block and clears the block to air, for an item and amount the block
    /// itself would drop.
    /// </summary>
    public static void ServerPacketSpellTransmutationDropItemStack(
        IPlayer fromPlayer, 
        PCSpellTransmutationDropItemStack networkMessage
    )
    {
        Block var_OldBlock = fromPlayer.Entity.World.BlockAccessor.GetBlock(new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0));
        // The drops are asked of the block at that position for this player; a null block gives
        // null drops, and the handler returns.
        ItemStack[] var_OldBlockDrops = var_OldBlock?.GetDrops(fromPlayer.Entity.World, new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0), fromPlayer);
        // At least one drop must be an Item with exactly the requested code and a stack at least
        // as large as the requested amount. If the block drops 4, a request for 3 passes and a
        // request for 5 fails.
        if (var_OldBlockDrops == null || !Array.Exists(var_OldBlockDrops, drop => drop?.Collectible is Item && drop.Collectible.Code == new AssetLocation(networkMessage.inputStringModID + networkMessage.inputStringBlockItem) && drop.StackSize >= networkMessage.inputIntStackAmount) || !fromPlayer.Entity.World.Claims.TryAccess(fromPlayer, new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0), EnumBlockAccessFlags.BuildOrBreak))
        {
            return; //only an item the block itself drops, in no more than that amount, where the player may break it
        }
            
        // The spawned stack has the requested amount, not the amount in the matching drop.
        ItemStack itemstackdruation = new ItemStack(fromPlayer.Entity.World.GetItem(new AssetLocation(networkMessage.inputStringModID + networkMessage.inputStringBlockItem)), networkMessage.inputIntStackAmount);
        // The item appears at the block's integer corner coordinates, without a half-block offset,
        // and with a null velocity.
        fromPlayer.Entity.World.SpawnItemEntity(itemstackdruation, new Vec3d(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ), null);         

        fromPlayer.Entity.World.BlockAccessor.SetBlock(0, new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0)); //Change Block				
        
        if(var_OldBlock != null)
        {
            //Destroy old block light
            fromPlayer.Entity.World.BlockAccessor.RemoveBlockLight(var_OldBlock.LightHsv, new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0));
        }

    }

    public static void ClientPacketSpellTransmutationDropItemStack(
        PCSpellTransmutationDropItemStack networkMessage
    )
    {

    }

    //---------------------------------------------------------------------
    // Item Effects

    public static void ServerPacketItemUseBlockChangeAndItemstackSpawn(
        IPlayer fromPlayer, 
        PCItemUseBlockChangeAndItemstackSpawn networkMessage
    )
    {
        // Turns a lit basic torch or a free loose-stones block into air when the player holds
        // rusty dust, and spawns a short rune effect there.
        BlockPos var_blockPosition = new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0);

        // The check below requires rusty dust in the active hand and a block from the base game
        // domain. `&&` binds tighter than `||`, so the path must contain "torch-basic-lit-", or
        // both "loosestones-" and "-free". BuildOrBreak access and reach are also required. A
        // block with a null code fails the domain test and returns.
        Block var_oldblock = fromPlayer.Entity.World.BlockAccessor.GetBlock(var_blockPosition);

        //Only held rusty dust turns a lit basic torch or free loose stones into air, within reach and where the player may build
        if (!(fromPlayer.Entity.ActiveHandItemSlot.Itemstack?.Collectible is dravolor.src.common.item.resource.ItemRustyDustRM) || var_oldblock.Code?.Domain != GlobalConstants.DefaultDomain
            || !(var_oldblock.Code.Path.Contains("torch-basic-lit-") || var_oldblock.Code.Path.Contains("loosestones-") && var_oldblock.Code.Path.Contains("-free"))
            || !fromPlayer.Entity.World.Claims.TryAccess(fromPlayer, var_blockPosition, EnumBlockAccessFlags.BuildOrBreak)
            || new Cuboidd(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, networkMessage.inputIntPosX + 1, networkMessage.inputIntPosY + 1, networkMessage.inputIntPosZ + 1).ShortestDistanceFrom(fromPlayer.Entity.ServerPos.XYZ.Add(fromPlayer.Entity.LocalEyePos)) > fromPlayer.WorldData.PickingRange)
        {
            return;
        }

        fromPlayer.Entity.World.BlockAccessor.SetBlock(0, var_blockPosition); //remove block
        fromPlayer.Entity.World.BlockAccessor.MarkBlockDirty(var_blockPosition, null);
        // Light is removed from the old block's light value, read before SetBlock replaced it.
        fromPlayer.Entity.World.BlockAccessor.RemoveBlockLight(var_oldblock.LightHsv, var_blockPosition);
        // Neighbour updates let the surrounding blocks react to the new air block, and
        // MarkBlockModified records the change at this position.
        fromPlayer.Entity.World.BlockAccessor.TriggerNeighbourBlockUpdate(var_blockPosition);
        fromPlayer.Entity.World.BlockAccessor.TriggerNeighbourBlockUpdate(var_blockPosition);
        fromPlayer.Entity.World.BlockAccessor.MarkBlockModified(var_blockPosition);

        // Remove interaction itemstack
        ItemSlot activehandslotitemstack  = fromPlayer.Entity.ActiveHandItemSlot;
        // One dust is taken from the active hand slot.
        if(!activehandslotitemstack.Empty)
        {
            activehandslotitemstack.TakeOut(1);
            activehandslotitemstack.MarkDirty();   
        }


        //Summon effects
        EntityProperties entityproperties = fromPlayer.Entity.World.GetEntityType(new AssetLocation("dravolor:entitydummyspelleffects"));
        // The effect entity's type code is fixed; its class must be EntityDummySpellEffectsRM, or
        // the cast below fails.
        Entity entity = fromPlayer.Entity.World.ClassRegistry.CreateEntity(entityproperties);

        // The effect is centred on the block in X and Z and rests on the block's base Y.
        Vec3d position = new Vec3d((double)networkMessage.inputIntPosX + 0.5, (double)networkMessage.inputIntPosY, (double)networkMessage.inputIntPosZ + 0.5);
        entity.Pos.SetPos(position);
        entity.Pos.SetFrom(entity.Pos);
        // World and TimeToLive are set before SpawnEntity; a lifetime of 1f keeps the effect
        // short.
        entity.World = fromPlayer.Entity.World;
        ((EntityDummySpellEffectsRM)entity).TimeToLive = 1f;
        // The effect kind is stored as the enum member's name string in a watched attribute.
        entity.WatchedAttributes.SetString("entity-watchedattributes-spelleffects_rm", EParticleSpellEffects.worldmagicblockeffectmagicrune.ToString());
        fromPlayer.Entity.World.SpawnEntity(entity);

    }

    public static void ClientPacketItemUseBlockChangeAndItemstackSpawn(
        PCItemUseBlockChangeAndItemstackSpawn networkMessage
    )
    {
        
    }

    /// <summary>
    /// Replaces an item stored in a ground storage block with the same item of another "school"
    /// variant, drops that one item and removes the whole ground storage block.
    /// </summary>
    public static void ServerPacketSwapInventoryInGroundStorageBlockEntity(
        IPlayer fromPlayer, 
        PCSwapInventoryInGroundStorageBlockEntity networkMessage
    )
    {
        BlockPos var_blockPosition = new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0);

        Block var_oldblock = fromPlayer.Entity.World.BlockAccessor.GetBlock(var_blockPosition);

        BlockEntity blockEntity = fromPlayer.Entity.World.BlockAccessor.GetBlockEntity(var_blockPosition);
        if (blockEntity is BlockEntityGroundStorage entityGroundStorage)
        {
            // Only a non-empty inventory slot, chosen by the message's slot index, is processed;
            // any other case does nothing.
            if(!entityGroundStorage.Inventory[networkMessage.inputIntInventorySlot].Empty)
            {
                // Unlike the other handlers, a colon is inserted here, so the mod id must come
                // without one.
                string namesingular = "" + networkMessage.inputStringModID + ":" + networkMessage.inputStringBlockItem;
                AssetLocation assetloc_Itemtospawn = new AssetLocation(namesingular);
                Item item_itemtospawn = fromPlayer.Entity.World.GetItem(assetloc_Itemtospawn);
                // The target item needs a "school" variant. Replacing the stored item's school
                // with the target's school must give exactly the target code, so a stored "p-fire"
                // allows a target "p-water" only when the code differs just in that variant.
                if(item_itemtospawn?.Variant["school"] == null || !entityGroundStorage.Inventory[networkMessage.inputIntInventorySlot].Itemstack.Collectible.CodeWithVariant("school", item_itemtospawn.Variant["school"]).Equals(item_itemtospawn.Code))
                {
                    return; //only the stored item itself, with another school
                }
                ItemStack itemstack_itemtospawn = new ItemStack(item_itemtospawn, 1);
                // One item spawns at the block's centre, a quarter block up, with zero velocity.
                fromPlayer.Entity.World.SpawnItemEntity(itemstack_itemtospawn, new Vec3d(networkMessage.inputIntPosX + 0.5f, networkMessage.inputIntPosY + 0.25f, networkMessage.inputIntPosZ + 0.5f), new Vec3d(0,0,0));


                // The whole ground storage block is cleared, along with its block entity and all
                // other items it held.
                fromPlayer.Entity.World.BlockAccessor.SetBlock(0, var_blockPosition); //remove block
                fromPlayer.Entity.World.BlockAccessor.MarkBlockDirty(var_blockPosition, null);
                fromPlayer.Entity.World.BlockAccessor.RemoveBlockLight(var_oldblock.LightHsv, var_blockPosition);
                fromPlayer.Entity.World.BlockAccessor.TriggerNeighbourBlockUpdate(var_blockPosition);
                fromPlayer.Entity.World.BlockAccessor.MarkBlockModified(var_blockPosition);
                fromPlayer.Entity.World.BlockAccessor.RemoveBlockEntity(var_blockPosition);
                fromPlayer.Entity.World.BlockAccessor.MarkBlockEntityDirty(var_blockPosition);

                // The active hand item takes one durability point, and MarkDirty syncs the slot.
                fromPlayer.Entity.ActiveHandItemSlot.Itemstack.Item.DamageItem(fromPlayer.Entity.World, fromPlayer.Entity, fromPlayer.Entity.ActiveHandItemSlot, 1);
                fromPlayer.Entity.ActiveHandItemSlot.MarkDirty(); 
            }
        }

    }

    public static void ClientPacketSwapInventoryInGroundStorageBlockEntity(
        PCSwapInventoryInGroundStorageBlockEntity networkMessage
    )
    {

    }

    /// <summary>
    /// Copies the message's soulbound flag and player id onto the item in the left hand.
    /// </summary>
    public static void ServerPacketItemSoulboundTagInfo(
        IPlayer fromPlayer, 
        PCItemSoulboundTagInfo networkMessage
    )
    {
        // An empty left hand leaves nothing to tag, and the message is ignored.
        if(!fromPlayer.Entity.LeftHandItemSlot.Empty)
        {
            fromPlayer.Entity.LeftHandItemSlot.Itemstack.Attributes.SetBool("item-attribute-soulbound_rm", networkMessage.inputIsSoulbound);
            fromPlayer.Entity.LeftHandItemSlot.Itemstack.Attributes.SetString("item-attribute-soulbound-playerid_rm", networkMessage.inputSoulboundPlayerUUID); //empty for none
        }
    }

    public static void ClientPacketItemSoulboundTagInfo(
        PCItemSoulboundTagInfo networkMessage
    )
    {

    }
    //---------------------------------------------------------------------
}
