/*
 * Server-side handlers for spell and item packets sent by clients, grouped into numbered message
 * regions of one partial class. Each Server method receives the sending player and a packet of
 * coordinates, asset codes, amounts or names, and applies the change to world blocks, the player's
 * held item slots, or the player's WatchedAttributes. Each Client counterpart returns at once, so
 * these messages only have an effect on the server. The block-changing handlers share one removal
 * pattern: read the old block first, set block id 0 (air), then clear dirty state, block entities
 * and the old block's light. The mana, spell-selection and known-spell handlers read and write
 * attribute keys ending in "_rm" on the player entity.
 */
using dravolor.src.common.block.crystal;
using dravolor.src.system.enums;
using System;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace dravolor.src.system
{
    public partial class NetworkMessageRM
    {
        #region Message 1 - Used for "Spell Transmutation Particles" and "Spell Transmutation Breaking Blocks"...this processes the actual block break and replacement logic. 

        public static void ServerPacketSpellTransmutationBlockChange(IPlayer fromPlayer, PCSpellTransmutationBlockChange networkMessage)
        {
            // The mod ID and block name are joined with no colon inserted, unlike messages 4 and
            // 10, so the two fields are used exactly as sent. If the code does not resolve, the
            // result is null, and only the air branch further down can act.
            Block transmutationBlock = fromPlayer.Entity.World.GetBlock(new AssetLocation(networkMessage.inputStringModID + networkMessage.inputStringBlockItem));
            BlockPos transmutationPos = new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0);

            // This reads the block that is actually at the position, so the checks below judge the
            // world's current state rather than what the packet claims.
            Block crystalBlock = fromPlayer.Entity.World.BlockAccessor.GetBlock(transmutationPos);

            //Only a stable rust crystal the player may change turns into the same crystal of another element (or air)...
            if (!(crystalBlock is BlockElementalCrystalRM) || !crystalBlock.Code.Path.Contains("-rust-") || crystalBlock.Code.Path.Contains("-unstable-") || (transmutationBlock != null && !(transmutationBlock is BlockElementalCrystalRM && transmutationBlock.Code == crystalBlock.CodeWithPart(transmutationBlock.FirstCodePart(1), 1))) || !fromPlayer.Entity.World.Claims.TryAccess(fromPlayer, transmutationPos, EnumBlockAccessFlags.BuildOrBreak))
            {
                // The request is refused if any of these holds: the block is not a
                // BlockElementalCrystalRM, its path lacks "-rust-" or contains "-unstable-", or
                // the player lacks BuildOrBreak access there. It is also refused if the target
                // resolved but is not the same crystal with only code part 1 swapped. Example: a
                // crystal at "a-rust-b" accepts target "a-x-b", because CodeWithPart("x", 1) gives
                // "a-x-b", but it rejects "c-x-b".
                return;
            }

            //KEEP THIS                
            if (transmutationBlock != null)
            {
                if (transmutationBlock.Id != null)
                {
                    // The old block is read before SetBlock overwrites it, because its LightHsv is
                    // needed afterwards to remove the light it emitted.
                    Block oldBlock = fromPlayer.Entity.World.BlockAccessor.GetBlock(new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0));
                    // Block.Id is cast to int for SetBlock. The replacement is written in place,
                    // then the position is marked dirty and any block entity left from the crystal
                    // is removed.
                    fromPlayer.Entity.World.BlockAccessor.SetBlock((int)transmutationBlock.Id, new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0));
                    fromPlayer.Entity.World.BlockAccessor.MarkBlockDirty(new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0));
                    fromPlayer.Entity.World.BlockAccessor.RemoveBlockEntity(new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0));

                    //Account for removal of "light source" blocks...possible wierdness on removal of block of air.
                    if (oldBlock != null)
                    {
                        fromPlayer.Entity.World.BlockAccessor.RemoveBlockLight(oldBlock.LightHsv, new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0));
                    }
                }
            }

            // This branch runs when the packet asks for air. The code is compared to
            // "replacewithair" by name, independent of whether it resolved, so it still runs when
            // transmutationBlock is null and passed the checks above.
            if (networkMessage.inputStringBlockItem.Equals("replacewithair"))
            {
                Block oldBlock = fromPlayer.Entity.World.BlockAccessor.GetBlock(new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0));
                // Block id 0 is air. The steps follow the same order as the replacement branch:
                // capture the old block, set the new one, mark dirty, drop the block entity, then
                // remove the old light.
                fromPlayer.Entity.World.BlockAccessor.SetBlock(0, new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0));
                fromPlayer.Entity.World.BlockAccessor.MarkBlockDirty(new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0));
                fromPlayer.Entity.World.BlockAccessor.RemoveBlockEntity(new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0));

                //Account for removal of "light source" blocks...possible wierdness on removal of block of air.
                if (oldBlock != null)
                {
                    fromPlayer.Entity.World.BlockAccessor.RemoveBlockLight(oldBlock.LightHsv, new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0));
                }
            }
        }

        //Not in use...the server doesn't need client packets sent to it for something like this.
        public static void ClientPacketSpellTransmutationBlockChange(PCSpellTransmutationBlockChange networkMessage)
        {
            return;
        }
        #endregion

        #region Message 2 - Used for "Spell Transmutation Particles" and "Spell Transmutation Block Into ItemStack"

        public static void ServerPacketSpellTransmutationDropItemStack(IPlayer fromPlayer, PCSpellTransmutationDropItemStack networkMessage)
        {
            // The current block is read before anything changes, both to check its drops and to
            // remove its light after it becomes air.
            Block oldBlock = fromPlayer.Entity.World.BlockAccessor.GetBlock(new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0));

            //Only an item the block itself drops, in no more than that amount, where the player may break it...
            ItemStack[] oldBlockDrops = oldBlock?.GetDrops(fromPlayer.Entity.World, new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0), fromPlayer);
            // GetDrops is evaluated for this player at this position. At least one drop must be an
            // Item (not a block) whose code equals the requested one, with a StackSize at least
            // the requested amount. Example: if the block yields 3 of that item, a request for 2
            // passes and a request for 4 is refused. Claim access is checked last.
            if (oldBlockDrops == null || !Array.Exists(oldBlockDrops, drop => drop?.Collectible is Item && drop.Collectible.Code == new AssetLocation(networkMessage.inputStringModID + networkMessage.inputStringBlockItem) && drop.StackSize >= networkMessage.inputIntStackAmount) || !fromPlayer.Entity.World.Claims.TryAccess(fromPlayer, new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0), EnumBlockAccessFlags.BuildOrBreak))
            {
                return;
            }

            // The spawned stack has exactly the requested amount, which the check above capped at
            // the size of one matching drop.
            ItemStack dropItemStack = new ItemStack(fromPlayer.Entity.World.GetItem(new AssetLocation(networkMessage.inputStringModID + networkMessage.inputStringBlockItem)), networkMessage.inputIntStackAmount);
            // The item spawns at the integer block coordinates, which is the block's corner, with
            // no +0.5 centering as used in message 4.
            fromPlayer.Entity.World.SpawnItemEntity(dropItemStack, new Vec3d(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ));

            //Replace the block with air...
            fromPlayer.Entity.World.BlockAccessor.SetBlock(0, new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0));

            //Account for removal of "light source" blocks...possible wierdness on removal of block of air.
            if (oldBlock != null)
            {
                fromPlayer.Entity.World.BlockAccessor.RemoveBlockLight(oldBlock.LightHsv, new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0));
            }

            return;
        }
        /// <summary>
        /// Like the other Client methods in this file, it returns immediately, because the effect
        /// is applied only by the server handler.
        /// </summary>
        public static void ClientPacketSpellTransmutationDropItemStack(PCSpellTransmutationDropItemStack networkMessage)
        {
            return;
        }
        #endregion

        #region Message 3 - Used for "Spell Transmutation Exchanging Block With A Drop In Players Hand"

        public static void ServerPacketItemUseBlockChangeAndItemstackSpawn(IPlayer fromPlayer, PCItemUseBlockChangeAndItemstackSpawn networkMessage)
        {
            //Grab the position before removal so we can "account for light source" removal...
            BlockPos brickBlockPos = new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0);
            // The block is captured before it is replaced, so its code can be checked and its
            // LightHsv removed afterwards.
            Block brickBlock = fromPlayer.Entity.World.BlockAccessor.GetBlock(brickBlockPos);

            //Only held rusty dust turns a lit basic torch or free loose stones into air, within reach and where the player may build...
            if (!(fromPlayer.Entity.ActiveHandItemSlot.Itemstack?.Collectible is common.item.resource.ItemRustyDustRM) || brickBlock.Code?.Domain != "game"
                || !(brickBlock.Code.Path.Contains("torch-basic-lit-") || brickBlock.Code.Path.Contains("loosestones-") && brickBlock.Code.Path.Contains("-free"))
                || !fromPlayer.Entity.World.Claims.TryAccess(fromPlayer, brickBlockPos, EnumBlockAccessFlags.BuildOrBreak)
                || !IsWithinPickingRange(fromPlayer, networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ))
            {
                // The request is refused unless several conditions all hold. The held stack must
                // be ItemRustyDustRM. The block's domain must be "game", and a null Code also
                // fails this. Its path must contain "torch-basic-lit-", or both "loosestones-" and
                // "-free", because && binds tighter than ||. The claim and picking-range checks
                // must also pass.
                return;
            }

            //Replace the block with air...
            fromPlayer.Entity.World.BlockAccessor.SetBlock(0, brickBlockPos);
            // After air is set, the position is marked dirty and the removed block's light is
            // cleared. Neighbour updates and MarkBlockModified follow so that clients redraw the
            // edit.
            fromPlayer.Entity.World.BlockAccessor.MarkBlockDirty(brickBlockPos);

            //Account for removal of "light source" blocks...possible wierdness on removal of block of air.
            fromPlayer.Entity.World.BlockAccessor.RemoveBlockLight(brickBlock.LightHsv, brickBlockPos);

            //The following are to ensure the proper "visual updates"...it's why you would in-otherwise see "one block too much for some reason in rendering the edits but not saving them"
            fromPlayer.Entity.World.BlockAccessor.TriggerNeighbourBlockUpdate(brickBlockPos);

            fromPlayer.Entity.World.BlockAccessor.TriggerNeighbourBlockUpdate(brickBlockPos);

            fromPlayer.Entity.World.BlockAccessor.MarkBlockModified(brickBlockPos);

            #region Damage ActiveHandItemSlot (Versus using plugin DamageItem function)

            //Reduces the item in our hand by one if we are using a stack...
            ItemSlot activeHandSlot = fromPlayer.Entity.ActiveHandItemSlot;
            // An empty slot is skipped. Otherwise one unit of the held dust is taken out as the
            // cost, and the slot is marked dirty so the change syncs.
            if (!activeHandSlot.Empty)
            {
                activeHandSlot.TakeOut(1);
                activeHandSlot.MarkDirty();
            }
            #endregion

            // Particles are spawned at the block coordinates, using the exchange-block effect name
            // and a float argument of 3.
            RMHelpers.RunBlockParticleSpawning(fromPlayer.Entity.World, networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ,
                EParticleSpellEffects.spelltransmutationexchangeblock.ToString(), 3f);

            return;
        }
        public static void ClientPacketItemUseBlockChangeAndItemstackSpawn(PCItemUseBlockChangeAndItemstackSpawn networkMessage)
        {
            return;
        }
        #endregion 

        #region Message 4 - Used for "Swapping An Occupied Ground Storage Block For A Dropped Item"

        public static void ServerPacketSwapInventoryInGroundStorageBlockEntity(IPlayer fromPlayer, PCSwapInventoryInGroundStorageBlockEntity networkMessage)
        {
            // The target is addressed only by the packet coordinates. Nothing happens unless a
            // BlockEntityGroundStorage exists there and the requested inventory slot holds
            // something.
            BlockPos groundStoragePos = new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0);
            Block groundStorageBlock = fromPlayer.Entity.World.BlockAccessor.GetBlock(groundStoragePos);

            if (fromPlayer.Entity.World.BlockAccessor.GetBlockEntity(groundStoragePos) is BlockEntityGroundStorage groundStorage)
            {
                if (!groundStorage.Inventory[networkMessage.inputIntInventorySlot].Empty)
                {
                    // Here a colon is placed between the mod ID and item name, unlike the codes
                    // built in messages 1, 2 and 15.
                    AssetLocation swapItemLocation = new AssetLocation(networkMessage.inputStringModID + ":" + networkMessage.inputStringBlockItem);
                    Item swapItem = fromPlayer.Entity.World.GetItem(swapItemLocation);

                    //Only the stored item itself, with another school, may come out
                    if (swapItem?.Variant["school"] == null || !groundStorage.Inventory[networkMessage.inputIntInventorySlot].Itemstack.Collectible.CodeWithVariant("school", swapItem.Variant["school"]).Equals(swapItem.Code))
                    {
                        // The swap item must resolve and have a "school" variant. The stored
                        // item's code, with its school variant set to the swap item's school, must
                        // also equal the swap item's code. So only the same item differing by
                        // school passes, while any other base item is refused.
                        return;
                    }
                    ItemStack swapItemStack = new ItemStack(swapItem, 1);
                    // Exactly one swap item spawns, at the block centre (x and z +0.5) and 0.25
                    // up, with zero velocity. The stored stack itself is not spawned.
                    fromPlayer.Entity.World.SpawnItemEntity(swapItemStack, new Vec3d(networkMessage.inputIntPosX + 0.5f, networkMessage.inputIntPosY + 0.25f, networkMessage.inputIntPosZ + 0.5f), new Vec3d(0, 0, 0));

                    //Replace the block with air...
                    fromPlayer.Entity.World.BlockAccessor.SetBlock(0, groundStoragePos);
                    // The ground storage block is cleared to air. Its light is removed using the
                    // LightHsv captured before SetBlock, and neighbours are updated. The block
                    // entity is removed after SetBlock, then its dirty mark is set.
                    fromPlayer.Entity.World.BlockAccessor.MarkBlockDirty(groundStoragePos);

                    //Account for removal of "light source" blocks...possible wierdness on removal of block of air.
                    fromPlayer.Entity.World.BlockAccessor.RemoveBlockLight(groundStorageBlock.LightHsv, groundStoragePos);
                    fromPlayer.Entity.World.BlockAccessor.TriggerNeighbourBlockUpdate(groundStoragePos);
                    fromPlayer.Entity.World.BlockAccessor.MarkBlockModified(groundStoragePos);
                    fromPlayer.Entity.World.BlockAccessor.RemoveBlockEntity(groundStoragePos);
                    fromPlayer.Entity.World.BlockAccessor.MarkBlockEntityDirty(groundStoragePos);

                    // The held item loses 1 durability through DamageItem, and the slot is marked
                    // dirty so the change syncs.
                    fromPlayer.Entity.ActiveHandItemSlot.Itemstack.Item.DamageItem(fromPlayer.Entity.World, fromPlayer.Entity, fromPlayer.Entity.ActiveHandItemSlot, 1, true);
                    fromPlayer.Entity.ActiveHandItemSlot.MarkDirty();
                }
            }

            return;
        }
        public static void ClientPacketSwapInventoryInGroundStorageBlockEntity(PCSwapInventoryInGroundStorageBlockEntity networkMessage)
        {
            return;
        }
        #endregion

        #region Message 5 - Used for "Soulbound Tagging Of The Item In The Left Hand"

        public static void ServerPacketItemSoulboundTagInfo(IPlayer fromPlayer, PCItemSoulboundTagInfo networkMessage)
        {
            // The soulbound flag and the player ID string are both copied from the packet onto the
            // left-hand stack's attributes. An empty slot is skipped.
            if (!fromPlayer.Entity.LeftHandItemSlot.Empty)
            {
                fromPlayer.Entity.LeftHandItemSlot.Itemstack.Attributes.SetBool("item-attribute-soulbound_rm", networkMessage.inputIsSoulbound);
                fromPlayer.Entity.LeftHandItemSlot.Itemstack.Attributes.SetString("item-attribute-soulbound-playerid_rm", networkMessage.inputSoulboundPlayerUUID);
            }

            return;
        }
        public static void ClientPacketItemSoulboundTagInfo(PCItemSoulboundTagInfo networkMessage)
        {
            return;
        }
        #endregion

        #region Message 6 - Used for "Currently Selected Spell Of The Casting Tool"

        public static void ServerPacketPlayerCurrentlySelectedSpellSlotNumber(IPlayer fromPlayer, PCPlayerCurrentlySelectedSpellSlotNumber networkMessage)
        {
            // The casting tool's selected spell name and sanctum slot are stored as watched entity
            // attributes. Messages 7 to 9 repeat this pattern with wand-tier-specific keys, so
            // each tool keeps its own selection.
            fromPlayer.Entity.WatchedAttributes.SetString("entitybehavior-castingtool-currentlyselectedspell-name_rm", networkMessage.inputStringName);
            fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-castingtool-currentlyselectedspell-sanctumslot_rm", networkMessage.inputIntSanctumSlot);

            return;
        }
        public static void ClientPacketPlayerCurrentlySelectedSpellSlotNumber(PCPlayerCurrentlySelectedSpellSlotNumber networkMessage)
        {
            return;
        }
        #endregion

        #region Message 7 - Used for "Currently Selected Spell Of The Tier 1 Wand"

        public static void ServerPacketPlayerCurrentlySelectedWandTier1SpellSlotNumber(IPlayer fromPlayer, PCPlayerCurrentlySelectedWandTier1SpellSlotNumber networkMessage)
        {
            fromPlayer.Entity.WatchedAttributes.SetString("entitybehavior-castingtoolwandtier1-currentlyselectedspell-name_rm", networkMessage.inputStringName);
            fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-castingtoolwandtier1-currentlyselectedspell-sanctumslot_rm", networkMessage.inputIntSanctumSlot);

            return;
        }
        public static void ClientPacketPlayerCurrentlySelectedWandTier1SpellSlotNumber(PCPlayerCurrentlySelectedWandTier1SpellSlotNumber networkMessage)
        {
            return;
        }
        #endregion

        #region Message 8 - Used for "Currently Selected Spell Of The Tier 2 Wand"

        public static void ServerPacketPlayerCurrentlySelectedWandTier2SpellSlotNumber(IPlayer fromPlayer, PCPlayerCurrentlySelectedWandTier2SpellSlotNumber networkMessage)
        {
            fromPlayer.Entity.WatchedAttributes.SetString("entitybehavior-castingtoolwandtier2-currentlyselectedspell-name_rm", networkMessage.inputStringName);
            fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-castingtoolwandtier2-currentlyselectedspell-sanctumslot_rm", networkMessage.inputIntSanctumSlot);

            return;
        }
        public static void ClientPacketPlayerCurrentlySelectedWandTier2SpellSlotNumber(PCPlayerCurrentlySelectedWandTier2SpellSlotNumber networkMessage)
        {
            return;
        }
        #endregion

        #region Message 9 - Used for "Currently Selected Spell Of The Tier 3 Wand"

        public static void ServerPacketPlayerCurrentlySelectedWandTier3SpellSlotNumber(IPlayer fromPlayer, PCPlayerCurrentlySelectedWandTier3SpellSlotNumber networkMessage)
        {
            fromPlayer.Entity.WatchedAttributes.SetString("entitybehavior-castingtoolwandtier3-currentlyselectedspell-name_rm", networkMessage.inputStringName);
            fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-castingtoolwandtier3-currentlyselectedspell-sanctumslot_rm", networkMessage.inputIntSanctumSlot);

            return;
        }
        public static void ClientPacketPlayerCurrentlySelectedWandTier3SpellSlotNumber(PCPlayerCurrentlySelectedWandTier3SpellSlotNumber networkMessage)
        {
            return;
        }
        #endregion

        #region Message 10 - Used for "Overwriting The Item In The Active Hand"

        public static void ServerPacketActiveHandItemSlotItemStackOverwrite(IPlayer fromPlayer, PCActiveHandItemSlotItemStackOverwrite networkMessage)
        {
            // The item code is built with a colon separator. A code that does not resolve leaves
            // the hand unchanged.
            Item overwriteItem = fromPlayer.Entity.World.GetItem(new AssetLocation(networkMessage.inputStringModID + ":" + networkMessage.inputStringBlockItem));

            if (overwriteItem != null)
            {
                // The active slot's stack is replaced outright by a new stack of one, whatever it
                // held before. BroadcastHotbarSlot then sends the new hotbar contents out.
                fromPlayer.Entity.ActiveHandItemSlot.Itemstack = new ItemStack(overwriteItem, 1);
                fromPlayer.Entity.ActiveHandItemSlot.MarkDirty();
                fromPlayer.InventoryManager.BroadcastHotbarSlot();
            }

            return;
        }
        public static void ClientPacketActiveHandItemSlotItemStackOverwrite(PCActiveHandItemSlotItemStackOverwrite networkMessage)
        {
            return;
        }
        #endregion

        #region Message 11 - Used for "Mana Consumption And Experience Towards The Next Max Mana Level"

        public static void ServerPacketPlayerManaConsumed(IPlayer fromPlayer, PCPlayerManaConsumed networkMessage)
        {
            // Amounts below zero or above current mana are refused, and nothing changes, including
            // experience. Example: with 50 mana, a cost of 20 leaves 30, while a cost of 60 is
            // refused. A missing mana attribute reads as 0.
            if (networkMessage.inputIntManaToConsume < 0 || networkMessage.inputIntManaToConsume > fromPlayer.Entity.WatchedAttributes.GetInt("entitybehavior-resource-currentmana_rm", 0)) return;
            fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-resource-currentmana_rm", fromPlayer.Entity.WatchedAttributes.GetInt("entitybehavior-resource-currentmana_rm", 0) - networkMessage.inputIntManaToConsume);
            fromPlayer.Entity.WatchedAttributes.MarkPathDirty("entitybehavior-resource-currentmana_rm");

            if (networkMessage.inputIntExpEarned > 0)
            {
                // Experience is added as a float, and only for a positive amount. A zero or
                // negative amount leaves the total alone.
                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-resource-currentexptonextmaxmanalevel_rm", fromPlayer.Entity.WatchedAttributes.GetFloat("entitybehavior-resource-currentexptonextmaxmanalevel_rm", 0f) + networkMessage.inputIntExpEarned);
                fromPlayer.Entity.WatchedAttributes.MarkPathDirty("entitybehavior-resource-currentexptonextmaxmanalevel_rm");
            }

            return;
        }
        public static void ClientPacketPlayerManaConsumed(PCPlayerManaConsumed networkMessage)
        {
            return;
        }
        #endregion

        #region Message 12 - Used for "Mana Replenishment Up To The Total Max Mana"

        public static void ServerPacketPlayerManaReplenished(IPlayer fromPlayer, PCPlayerManaReplenished networkMessage)
        {
            // The amount is added first and clamped afterwards. Example: 90 current plus 25 gives
            // 115, which is clamped to a max of 100. If the max attribute is missing it reads as
            // 0, so any positive mana is clamped to 0.
            fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-resource-currentmana_rm", fromPlayer.Entity.WatchedAttributes.GetInt("entitybehavior-resource-currentmana_rm", 0) + networkMessage.inputIntManaToReplenished);

            if (fromPlayer.Entity.WatchedAttributes.GetInt("entitybehavior-resource-currentmana_rm", 0) > fromPlayer.Entity.WatchedAttributes.GetInt("entitybehavior-resource-totalmaxmana_rm", 0))
            {
                fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-resource-currentmana_rm", fromPlayer.Entity.WatchedAttributes.GetInt("entitybehavior-resource-totalmaxmana_rm", 0));
            }

            // The path is marked dirty once, after the clamp, so the final value is what syncs.
            fromPlayer.Entity.WatchedAttributes.MarkPathDirty("entitybehavior-resource-currentmana_rm");

            return;
        }
        public static void ClientPacketPlayerManaReplenished(PCPlayerManaReplenished networkMessage)
        {
            return;
        }
        #endregion

        #region Message 13 - Used for "Temporal Stability Drain"

        public static void ServerPacketPlayerTemporalStabilityDrain(IPlayer fromPlayer, PCPlayerTemporalStabilityDrain networkMessage)
        {
            // The drain is subtracted from "temporalStability", which reads as 0.0 if missing.
            // Example: 0.8 with a drain of 0.1 becomes 0.7. No lower or upper bound is applied
            // here.
            fromPlayer.Entity.WatchedAttributes.SetDouble("temporalStability", fromPlayer.Entity.WatchedAttributes.GetDouble("temporalStability", 0.0) - networkMessage.inputDoubleTSToDrain);
            fromPlayer.Entity.WatchedAttributes.MarkPathDirty("temporalStability");

            return;
        }
        public static void ClientPacketPlayerTemporalStabilityDrain(PCPlayerTemporalStabilityDrain networkMessage)
        {
            return;
        }
        #endregion

        #region Message 14 - Used for "Unlocking Specific Spells From Research"

        public static void ServerPacketPlayerUnlockSpecificSpells(IPlayer fromPlayer, PCPlayerUnlockSpecificSpells networkMessage)
        {
            string[] knownSpellCiphers = fromPlayer.Entity.WatchedAttributes.GetStringArray("entitybehavior-player-knownspellciphersfromresearch_rm", null);
            // The stored array is copied to a list so the new cipher can be appended. List.Add
            // does not check for duplicates, so a repeated unlock adds the same string again.
            List<string> updatedSpellCiphers = knownSpellCiphers.ToList();
            updatedSpellCiphers.Add(networkMessage.inputStringSpellToUnlock);

            fromPlayer.Entity.WatchedAttributes.SetStringArray("entitybehavior-player-knownspellciphersfromresearch_rm", updatedSpellCiphers.ToArray());
            fromPlayer.Entity.WatchedAttributes.MarkPathDirty("entitybehavior-player-knownspellciphersfromresearch_rm");

            //Consumes the research item in the right hand...
            if (!fromPlayer.Entity.RightHandItemSlot.Empty)
            {
                // One item is taken from the right-hand slot as the research cost, after the spell
                // is recorded. An empty slot is skipped.
                fromPlayer.Entity.RightHandItemSlot.TakeOut(1);
                fromPlayer.Entity.RightHandItemSlot.MarkDirty();
            }

            return;
        }
        public static void ClientPacketPlayerUnlockSpecificSpells(PCPlayerUnlockSpecificSpells networkMessage)
        {
            return;
        }
        #endregion

        #region Message 15 - Used for "Spell Growth and Deformation Of Living Blocks"

        public static void ServerPacketSpellGrowthUpdateBlockEntityTreeAttribute(IPlayer fromPlayer, PCSpellGrowthUpdateBlockEntityTreeAttribute networkMessage)
        {
            // The target comes from the player's current server-side BlockSelection, not from
            // packet coordinates. Any null along the selection path makes the handler do nothing.
            if (fromPlayer.Entity.BlockSelection != null)
            {
                if (fromPlayer.Entity.BlockSelection.Block != null)
                {
                    if (fromPlayer.Entity.BlockSelection.Block is BlockCrop)
                    {
                        // For crops, the block is replaced by the block resolved from the joined
                        // mod ID and name (no colon inserted), with no block entity step.
                        Block spellDeformationGrowthBlock = fromPlayer.Entity.World.GetBlock(new AssetLocation(networkMessage.inputStringModID + networkMessage.inputStringBlockItem));
                        fromPlayer.Entity.World.BlockAccessor.SetBlock(spellDeformationGrowthBlock.Id, fromPlayer.Entity.BlockSelection.Position);
                    }

                    if (fromPlayer.Entity.BlockSelection.Block is BlockPlant)
                    {

                        if (fromPlayer.Entity.World.BlockAccessor.GetBlockEntity(fromPlayer.Entity.BlockSelection.Position) is BlockEntitySapling sapling)
                        {
                            // The block entity's state is round-tripped through a TreeAttribute:
                            // it is serialized, one value is edited, then read back with
                            // FromTreeAttributes. This lets the value be changed without direct
                            // field access.
                            TreeAttribute updatedInformationSapling = new TreeAttribute();
                            sapling.ToTreeAttributes(updatedInformationSapling);

                            if (updatedInformationSapling.HasAttribute("totalHoursTillGrowth"))
                            {
                                // totalHoursTillGrowth is reduced by strength times 24 hours.
                                // Example: a strength of 0.5 moves it 12 hours earlier.
                                updatedInformationSapling.SetDouble("totalHoursTillGrowth", updatedInformationSapling.GetDouble("totalHoursTillGrowth", 0.0) - networkMessage.inputFloatStrength * 24f);
                                sapling.FromTreeAttributes(updatedInformationSapling, fromPlayer.Entity.World);
                                sapling.MarkDirty(redrawOnClient: true);
                            }
                        }

                        // A sapling and a berry bush are checked independently, so whichever block
                        // entity type is present at the plant position is adjusted.
                        if (fromPlayer.Entity.World.BlockAccessor.GetBlockEntity(fromPlayer.Entity.BlockSelection.Position) is BlockEntityBerryBush berryBush)
                        {
                            TreeAttribute updatedInformationBerryBush = new TreeAttribute();
                            berryBush.ToTreeAttributes(updatedInformationBerryBush);

                            if (updatedInformationBerryBush.HasAttribute("lastCheckAtTotalDays"))
                            {
                                // lastCheckAtTotalDays is moved back by strength days. Example: a
                                // strength of 2 subtracts 2.0 days.
                                updatedInformationBerryBush.SetDouble("lastCheckAtTotalDays", updatedInformationBerryBush.GetDouble("lastCheckAtTotalDays", 0.0) - networkMessage.inputFloatStrength * 1f);
                                berryBush.FromTreeAttributes(updatedInformationBerryBush, fromPlayer.Entity.World);
                                berryBush.MarkDirty(redrawOnClient: true);
                            }
                        }
                    }
                }
            }

            return;
        }
        public static void ClientPacketSpellGrowthUpdateBlockEntityTreeAttribute(PCSpellGrowthUpdateBlockEntityTreeAttribute networkMessage)
        {
            return;
        }
        #endregion

        #region Message 16 - Used for "Spell Fertilization For Farmland"

        public static void ServerPacketSpellFertilizeUpdateBlockEntityTreeAttribute(IPlayer fromPlayer, PCSpellFertilizeUpdateBlockEntityTreeAttribute networkMessage)
        {
            if (fromPlayer.Entity.BlockSelection != null)
            {
                if (fromPlayer.Entity.BlockSelection.Block != null)
                {
                    // As in message 15, the farmland comes from the player's BlockSelection. Only
                    // farmland with a BlockEntityFarmland is changed.
                    if (fromPlayer.Entity.BlockSelection.Block is BlockFarmland)
                    {
                        if (fromPlayer.Entity.World.BlockAccessor.GetBlockEntity(fromPlayer.Entity.BlockSelection.Position) is BlockEntityFarmland farmland)
                        {
                            TreeAttribute updatedInformationFarmland = new TreeAttribute();
                            farmland.ToTreeAttributes(updatedInformationFarmland);

                            if (updatedInformationFarmland.HasAttribute("n"))
                            {
                                // Each nutrient present is raised by strength times 100 and capped
                                // at 150. Example: n at 80 with a strength of 0.5 becomes 130,
                                // while a strength of 1 gives 180, which is capped to 150.
                                float currentNitrogenStat = updatedInformationFarmland.GetFloat("n", 0) + (networkMessage.inputFloatStrength * 100);
                                updatedInformationFarmland.SetFloat("n", currentNitrogenStat);
                                if (updatedInformationFarmland.GetFloat("n", 0) > 150) updatedInformationFarmland.SetFloat("n", 150);
                                // FromTreeAttributes reloads the whole tree after each nutrient,
                                // so the last call carries all three edits.
                                farmland.FromTreeAttributes(updatedInformationFarmland, fromPlayer.Entity.World);
                            }

                            if (updatedInformationFarmland.HasAttribute("p"))
                            {
                                float currentPhosphorusStat = updatedInformationFarmland.GetFloat("p", 0) + (networkMessage.inputFloatStrength * 100);
                                updatedInformationFarmland.SetFloat("p", currentPhosphorusStat);
                                if (updatedInformationFarmland.GetFloat("p", 0) > 150) updatedInformationFarmland.SetFloat("p", 150);
                                farmland.FromTreeAttributes(updatedInformationFarmland, fromPlayer.Entity.World);
                            }

                            if (updatedInformationFarmland.HasAttribute("k"))
                            {
                                float currentPotassiumStat = updatedInformationFarmland.GetFloat("k", 0) + (networkMessage.inputFloatStrength * 100);
                                updatedInformationFarmland.SetFloat("k", currentPotassiumStat);
                                if (updatedInformationFarmland.GetFloat("k", 0) > 150) updatedInformationFarmland.SetFloat("k", 150);
                                farmland.FromTreeAttributes(updatedInformationFarmland, fromPlayer.Entity.World);
                            }

                            // MarkDirty runs once after all three nutrients, with a client redraw,
                            // whether or not any nutrient key existed.
                            farmland.MarkDirty(redrawOnClient: true);
                        }
                    }
                }
            }

            return;
        }
        public static void ClientPacketSpellFertilizeUpdateBlockEntityTreeAttribute(PCSpellFertilizeUpdateBlockEntityTreeAttribute networkMessage)
        {
            return;
        }
        #endregion
    }
}
