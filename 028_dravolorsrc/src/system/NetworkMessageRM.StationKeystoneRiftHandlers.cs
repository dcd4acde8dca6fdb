/*
 * Server-side handlers act on requests that clients send from spell stations, keystones and rifts,
 * each paired with a client handler whose body is empty, so all of the work happens on the server.
 * Every server handler finds its target from the message: the sender's watched attributes, the
 * block entity at a given position, the stack in the sender's right hand, or the rift table of a
 * mod system. It then writes the message values into that target and marks it dirty so the change
 * reaches clients. The handlers keep no state between calls and need no order of calls, apart from
 * the fact that the spellforge and keystone handlers refuse some requests outright. Most handlers
 * return without changes when the target is missing or of the wrong type.
 */
using System.Collections.Generic;
using System.Text;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Client;
using Vintagestory.GameContent;

using dravolor.src.system.enums.spells;
using dravolor.src.common.block.station;
using dravolor.src.common.blockentity.station;
using dravolor.src.common.item.tool;

namespace dravolor.src.system // file path reference: src / system / NetworkMessageRM.cs
{

    public partial class NetworkMessageRM
    {

        /// <summary>
        /// Records a spell taken from a grimoire into one of six memorized sanctum slots on the
        /// sender's entity. It then points the casting tool's selected spell at slot one and pushes
        /// the player data out.
        /// </summary>
        public static void ServerPacketPlayerSanctumSoulboundItemGrimoireSpellMemorize(IPlayer fromPlayer, PCPlayerSanctumSoulboundItemGrimoireSpellMemorize networkMessage)
        {
            // The message slot index is zero-based while the attribute keys are one-based, so
            // index 0 writes the slot1 keys and index 5 writes the slot6 keys. An index outside 0
            // to 5 matches no branch, yet the lines after the last branch still run.
            if (networkMessage.inputIntSpellSlot == 0)
            {
                fromPlayer.Entity.WatchedAttributes.SetString("entitybehavior-memorizedspellfromsanctum-slot1-name_rm", networkMessage.inputStringGrimoirePathName);
                fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-castingtool-currentlyselectedspell-sanctumslot_rm", 1);
                fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-memorizedspellfromsanctum-slot1-manacost_rm", networkMessage.inputIntManaCost);
                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot1-casttime_rm", networkMessage.inputFloatCastTime);
                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot1-duration_rm", networkMessage.inputFloatDuration);
                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot1-damage_rm", networkMessage.inputFloatDamage);
                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot1-stats_rm", networkMessage.inputFloatStats);
                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot1-effect_rm", networkMessage.inputFloatEffect);
                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot1-range_rm", networkMessage.inputFloatRange);
            }

            // Each branch writes the same nine values, namely name, mana cost, cast time,
            // duration, damage, stats, effect and range, plus the selected-slot number. Only the
            // slot number in the keys and the selected-slot value differ between branches.
            if (networkMessage.inputIntSpellSlot == 1)
            {
                fromPlayer.Entity.WatchedAttributes.SetString("entitybehavior-memorizedspellfromsanctum-slot2-name_rm", networkMessage.inputStringGrimoirePathName);
                fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-castingtool-currentlyselectedspell-sanctumslot_rm", 2);
                fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-memorizedspellfromsanctum-slot2-manacost_rm", networkMessage.inputIntManaCost);
                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot2-casttime_rm", networkMessage.inputFloatCastTime);
                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot2-duration_rm", networkMessage.inputFloatDuration);
                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot2-damage_rm", networkMessage.inputFloatDamage);
                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot2-stats_rm", networkMessage.inputFloatStats);
                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot2-effect_rm", networkMessage.inputFloatEffect);
                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot2-range_rm", networkMessage.inputFloatRange);
            }

            if (networkMessage.inputIntSpellSlot == 2)
            {
                fromPlayer.Entity.WatchedAttributes.SetString("entitybehavior-memorizedspellfromsanctum-slot3-name_rm", networkMessage.inputStringGrimoirePathName);
                fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-castingtool-currentlyselectedspell-sanctumslot_rm", 3);
                fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-memorizedspellfromsanctum-slot3-manacost_rm", networkMessage.inputIntManaCost);
                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot3-casttime_rm", networkMessage.inputFloatCastTime);
                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot3-duration_rm", networkMessage.inputFloatDuration);
                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot3-damage_rm", networkMessage.inputFloatDamage);
                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot3-stats_rm", networkMessage.inputFloatStats);
                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot3-effect_rm", networkMessage.inputFloatEffect);
                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot3-range_rm", networkMessage.inputFloatRange);
            }

            if (networkMessage.inputIntSpellSlot == 3)
            {
                fromPlayer.Entity.WatchedAttributes.SetString("entitybehavior-memorizedspellfromsanctum-slot4-name_rm", networkMessage.inputStringGrimoirePathName);
                fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-castingtool-currentlyselectedspell-sanctumslot_rm", 4);
                fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-memorizedspellfromsanctum-slot4-manacost_rm", networkMessage.inputIntManaCost);
                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot4-casttime_rm", networkMessage.inputFloatCastTime);
                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot4-duration_rm", networkMessage.inputFloatDuration);
                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot4-damage_rm", networkMessage.inputFloatDamage);
                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot4-stats_rm", networkMessage.inputFloatStats);
                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot4-effect_rm", networkMessage.inputFloatEffect);
                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot4-range_rm", networkMessage.inputFloatRange);
            }

            if (networkMessage.inputIntSpellSlot == 4)
            {
                fromPlayer.Entity.WatchedAttributes.SetString("entitybehavior-memorizedspellfromsanctum-slot5-name_rm", networkMessage.inputStringGrimoirePathName);
                fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-castingtool-currentlyselectedspell-sanctumslot_rm", 5);
                fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-memorizedspellfromsanctum-slot5-manacost_rm", networkMessage.inputIntManaCost);
                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot5-casttime_rm", networkMessage.inputFloatCastTime);
                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot5-duration_rm", networkMessage.inputFloatDuration);
                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot5-damage_rm", networkMessage.inputFloatDamage);
                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot5-stats_rm", networkMessage.inputFloatStats);
                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot5-effect_rm", networkMessage.inputFloatEffect);
                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot5-range_rm", networkMessage.inputFloatRange);
            }

            if (networkMessage.inputIntSpellSlot == 5)
            {
                fromPlayer.Entity.WatchedAttributes.SetString("entitybehavior-memorizedspellfromsanctum-slot6-name_rm", networkMessage.inputStringGrimoirePathName);
                fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-castingtool-currentlyselectedspell-sanctumslot_rm", 6);
                fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-memorizedspellfromsanctum-slot6-manacost_rm", networkMessage.inputIntManaCost);
                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot6-casttime_rm", networkMessage.inputFloatCastTime);
                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot6-duration_rm", networkMessage.inputFloatDuration);
                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot6-damage_rm", networkMessage.inputFloatDamage);
                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot6-stats_rm", networkMessage.inputFloatStats);
                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot6-effect_rm", networkMessage.inputFloatEffect);
                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot6-range_rm", networkMessage.inputFloatRange);
            }

            // The selected spell name is always copied from slot 1, whichever slot was just
            // written. When slot 1 has never been set, the name falls back to the nospell enum
            // name.
            fromPlayer.Entity.WatchedAttributes.SetString("entitybehavior-castingtool-currentlyselectedspell-name_rm", fromPlayer.Entity.WatchedAttributes.GetString("entitybehavior-memorizedspellfromsanctum-slot1-name_rm", ESpellNames.nospell.ToString()));
            // The selected sanctum slot ends at 0 here, which replaces the 1 to 6 value written
            // inside whichever branch ran, before anything is broadcast.
            fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-castingtool-currentlyselectedspell-sanctumslot_rm", 0);
            // Marking every watched attribute dirty and then broadcasting the player data sends
            // the new slot values to clients. The cast to IServerPlayer ties this handler to the
            // server side.
            fromPlayer.Entity.WatchedAttributes.MarkAllDirty();

            (fromPlayer as IServerPlayer).BroadcastPlayerData();
        }
        /// <summary>
        /// Has an empty body, so the memorize message has no effect when a client receives it.
        /// </summary>
        public static void ClientPacketPlayerSanctumSoulboundItemGrimoireSpellMemorize(PCPlayerSanctumSoulboundItemGrimoireSpellMemorize networkMessage) { }

        /// <summary>
        /// Turns one item from the oculus pedestal's first inventory slot into a synthesis cipher,
        /// which drops on top of the block.
        /// </summary>
        public static void ServerPacketBlockEntityOculusPedestalCreateCipher(IPlayer fromPlayer, PCBlockEntityOculusPedestalCreateCipher networkMessage)
        {
            // The block type is checked first, and the block entity is fetched afterwards from the
            // same coordinates, so a pedestal block with no matching entity does nothing.
            Block block = fromPlayer.Entity.World.BlockAccessor.GetBlock(new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ));
            if (block is BlockStationOculusPedestalRM)
            {
                BlockEntityStationOculusPedestalRM blockEntityStationOculusPedestalRM = fromPlayer.Entity.World.BlockAccessor.GetBlockEntity(new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ)) as BlockEntityStationOculusPedestalRM;
                if (blockEntityStationOculusPedestalRM != null)
                {
                    // The item code is the fixed prefix followed by whatever suffix the message
                    // carries. An unknown suffix makes GetItem return null and ends the handler at
                    // the next check.
                    Item cipherItem = fromPlayer.Entity.World.GetItem(new AssetLocation("dravolor:synthesiscipher-" + networkMessage.inputStringCipherEnd));
                    // Both checks run before anything is spawned or removed, so a failed request
                    // neither creates a cipher nor consumes the input.
                    if (cipherItem == null || blockEntityStationOculusPedestalRM.Inventory[0].Empty) { return; }
                    ItemStack newCipher = new ItemStack(cipherItem, 1);
                    // The drop sits at the centre of the block's top face with zero velocity. For
                    // example, a pedestal at (10, 64, -3) spawns the cipher at (10.5, 65, -2.5).
                    fromPlayer.Entity.World.SpawnItemEntity(newCipher, new Vec3d(networkMessage.inputIntPosX + 0.5f, networkMessage.inputIntPosY + 1f, networkMessage.inputIntPosZ + 0.5f), new Vec3d(0, 0, 0));
                    // Exactly one item is taken from slot 0 for each cipher spawned, and the slot
                    // is then marked dirty so the reduced count is synced.
                    blockEntityStationOculusPedestalRM.Inventory[0].TakeOut(1);
                    blockEntityStationOculusPedestalRM.Inventory[0].MarkDirty();
                }
            }
        }
        public static void ClientPacketBlockEntityOculusPedestalCreateCipher(PCBlockEntityOculusPedestalCreateCipher networkMessage) { }
        /// <summary>
        /// Switches a spellforge on with a chosen recipe, or switches it off and clears its working
        /// state.
        /// </summary>
        public static void ServerPacketBlockEntitySpellForgePoweredOn(IPlayer fromPlayer, PCBlockEntitySpellForgePoweredOn networkMessage)
        {
            BlockEntityStationSpellforgeRM blockEntityStationSpellForgeRM = fromPlayer.Entity.World.BlockAccessor.GetBlockEntity(new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ)) as BlockEntityStationSpellforgeRM;
            if (blockEntityStationSpellForgeRM != null)
            {
                // A power-on request is dropped when the spell name is null or is not a key of
                // SpellForgeRecipes. Because of this, the recipe lookups below cannot miss. A
                // power-off request always passes.
                if (networkMessage.inputBoolPoweredOn && (networkMessage.inputStringSpellToCreate == null || !blockEntityStationSpellForgeRM.SpellForgeRecipes.ContainsKey(networkMessage.inputStringSpellToCreate))) { return; }
                // The powered flag is written only after the check has passed, so a rejected
                // power-on leaves the forge in its previous state.
                blockEntityStationSpellForgeRM.BlockPoweredOn = networkMessage.inputBoolPoweredOn;
                if(networkMessage.inputBoolPoweredOn)
                {
                    blockEntityStationSpellForgeRM.SelectedSpellNameFromGui = networkMessage.inputStringSpellToCreate;
                    blockEntityStationSpellForgeRM.InputItemProcessingTimeCurrent = 0f;
                    // Progress restarts at 0 and the maximum comes from the chosen recipe.
                    // Selecting a new spell while the forge is running therefore starts its timer
                    // over.
                    blockEntityStationSpellForgeRM.InputItemProcessingTimeMax = blockEntityStationSpellForgeRM.SpellForgeRecipes[networkMessage.inputStringSpellToCreate].MaxProcessingTime;
                    // The output stack is built from the recipe's output item code with a quantity
                    // of 1.
                    blockEntityStationSpellForgeRM.OutputItemResult = new ItemStack(blockEntityStationSpellForgeRM.Api.World.GetItem(new AssetLocation(blockEntityStationSpellForgeRM.SpellForgeRecipes[networkMessage.inputStringSpellToCreate].OutputItemBlockId)), 1);
                    blockEntityStationSpellForgeRM.OutputItemName = blockEntityStationSpellForgeRM.SpellForgeRecipes[networkMessage.inputStringSpellToCreate].Name;
                }   
                else
                {
                    // Powering off resets all five working fields to null or zero, so no recipe,
                    // progress or output survives a restart.
                    blockEntityStationSpellForgeRM.SelectedSpellNameFromGui = null;
                    blockEntityStationSpellForgeRM.InputItemProcessingTimeCurrent = 0f;
                    blockEntityStationSpellForgeRM.InputItemProcessingTimeMax = 0f;
                    blockEntityStationSpellForgeRM.OutputItemResult = null;
                    blockEntityStationSpellForgeRM.OutputItemName = null;
                }
                // MarkDirty(true) runs in both branches so that the on or off change is sent to
                // clients.
                blockEntityStationSpellForgeRM.MarkDirty(true);
            }
        }
        public static void ClientPacketBlockEntitySpellForgePoweredOn(PCBlockEntitySpellForgePoweredOn networkMessage) { }

        /// <summary>
        /// Adds mana to the mana lacrima held in the vault's input slot, based on the sender's
        /// current mana.
        /// </summary>
        public static void ServerPacketBlockManaVaultSiphonManaFromPlayerToManaLacrima(IPlayer fromPlayer, PCBlockManaVaultSiphonManaFromPlayerToManaLacrima networkMessage)
        {
            BlockEntityStationManaVaultRM blockEntityStationManaVaultRM = fromPlayer.Entity.World.BlockAccessor.GetBlockEntity(new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ)) as BlockEntityStationManaVaultRM;
            if (blockEntityStationManaVaultRM != null)
            {
                // The inventory index is the lacrima input slot number minus the selection box
                // offset. For example, a slot number of 3 with an offset of 1 reads inventory[2].
                int slotid = blockEntityStationManaVaultRM.SlotManaLacrimaInput - blockEntityStationManaVaultRM.SelectionBoxIndexOffset;
                ItemSlot itemSlot = blockEntityStationManaVaultRM.inventory[slotid];
                // An empty slot, a missing stack or a stack that is not a mana lacrima each stop
                // the handler before any attribute is touched.
                if (itemSlot.Empty) { return; }
                ItemStack itemStackManaLacrima = blockEntityStationManaVaultRM.inventory[slotid].Itemstack;
                if (itemStackManaLacrima == null) { return; }
                if (!(itemStackManaLacrima.Item is ItemManaLacrimaRM)) { return; }
                int desiredSiphonManaAmount = networkMessage.inputIntAmountPerTick;
                // When the player's mana is at least the per-tick request, the stored mana grows
                // by the full request. For example, with 80 mana and a request of 50, the stored
                // value rises by 50.
                if (fromPlayer.Entity.WatchedAttributes.GetInt("entitybehavior-resource-currentmana_rm", 0) >= desiredSiphonManaAmount)
                {
                    int fromPlayerCurrentMana = fromPlayer.Entity.WatchedAttributes.GetInt("entitybehavior-resource-currentmana_rm", 0);
                    int desiredSiphonAmount = desiredSiphonManaAmount;
                    int currentManaOnLacrima = itemStackManaLacrima.Attributes.GetInt("itemstack-attribute-manalacrima-storedmana_rm", 0);
                    itemStackManaLacrima.Attributes.SetInt("itemstack-attribute-manalacrima-storedmana_rm", (currentManaOnLacrima + desiredSiphonAmount));
                }
                else
                {
                    // Otherwise, if the player has any mana, the stored amount grows by all of it.
                    // For example, with 30 mana and a request of 50, it rises by 30. With 0 mana
                    // nothing is added.
                    if (fromPlayer.Entity.WatchedAttributes.GetInt("entitybehavior-resource-currentmana_rm", 0) > 0)
                    {
                        int fromPlayerCurrentMana = fromPlayer.Entity.WatchedAttributes.GetInt("entitybehavior-resource-currentmana_rm", 0);
                        int currentManaOnLacrima = itemStackManaLacrima.Attributes.GetInt("itemstack-attribute-manalacrima-storedmana_rm", 0);
                        itemStackManaLacrima.Attributes.SetInt("itemstack-attribute-manalacrima-storedmana_rm", (currentManaOnLacrima + fromPlayerCurrentMana));
                    }
                }
                // The slot and the block entity are marked dirty even when no mana was added.
                blockEntityStationManaVaultRM.inventory.MarkSlotDirty(slotid);
                blockEntityStationManaVaultRM.MarkDirty(true);
            }
        }
        public static void ClientPacketBlockManaVaultSiphonManaFromPlayerToManaLacrima(PCBlockManaVaultSiphonManaFromPlayerToManaLacrima networkMessage) { }
        /// <summary>
        /// Stores the message text as a name attribute on the stack in the sender's right hand.
        /// </summary>
        public static void ServerPacketItemNameChange(IPlayer fromPlayer, NetworkMessageItemNameChange networkMessage)
        {
            // An empty right hand ends the handler, so the rename needs a held stack.
            if (fromPlayer.Entity.RightHandItemSlot.Itemstack == null) { return; }
            fromPlayer.Entity.RightHandItemSlot.Itemstack.Attributes.SetString("player-watchedattribute-pet-storedname_rm", networkMessage.inputMessage);
        }
        public static void ClientPacketItemNameChange(NetworkMessageItemNameChange networkMessage) { }

        /// <summary>
        /// Writes a keystone's name, password and player lock from the message onto the keystone
        /// held in the right hand.
        /// </summary>
        public static void ServerPacketItemToolKeystoneSync(IPlayer fromPlayer, PCItemToolKeystoneSync networkMessage)
        {
            // The null-conditional check means both an empty hand and a non-keystone item end the
            // handler here.
            if (fromPlayer.Entity.RightHandItemSlot.Itemstack?.Collectible is not ItemToolKeystoneRM) { return; }
            ITreeAttribute syncAttributes = fromPlayer.Entity.RightHandItemSlot.Itemstack.Attributes;
            // When a creator UID is already stored, only that player may overwrite the settings. A
            // keystone with no creator recorded accepts the first sender, who then becomes its
            // creator at the end.
            if (syncAttributes.HasAttribute("item-attribute-toolkeystonegateway-creatorsplayeruid_rm") && syncAttributes.GetString("item-attribute-toolkeystonegateway-creatorsplayeruid_rm") != fromPlayer.PlayerUID) { return; }
            syncAttributes.SetString("item-attribute-toolkeystonegateway-name_rm", networkMessage.inputStringName);
            syncAttributes.SetBool("item-attribute-toolkeystonegateway-ispasswordlocked_rm", networkMessage.inputBoolIsPasswordLocked);
            syncAttributes.SetInt("item-attribute-toolkeystonegateway-passworddigit1_rm", networkMessage.inputIntPasswordDigit1);
            syncAttributes.SetInt("item-attribute-toolkeystonegateway-passworddigit2_rm", networkMessage.inputIntPasswordDigit2);
            syncAttributes.SetInt("item-attribute-toolkeystonegateway-passworddigit3_rm", networkMessage.inputIntPasswordDigit3);
            syncAttributes.SetInt("item-attribute-toolkeystonegateway-passworddigit4_rm", networkMessage.inputIntPasswordDigit4);
            syncAttributes.SetBool("item-attribute-toolkeystonegateway-islockedtoplayeruid_rm", networkMessage.inputBoolIsLockedToPlayerUID);
            // When the lock-to-player flag is set, the stored UID is the sender's own and the UID
            // in the message is ignored. When it is not set, the UID from the message is stored as
            // given.
            syncAttributes.SetString("item-attribute-toolkeystonegateway-playeruid_rm", networkMessage.inputBoolIsLockedToPlayerUID ? fromPlayer.PlayerUID : networkMessage.inputStringPlayerUID);
            // Creator UID and name are rewritten on every accepted sync, which keeps the ownership
            // check above tied to the sender.
            syncAttributes.SetString("item-attribute-toolkeystonegateway-creatorsplayeruid_rm", fromPlayer.PlayerUID);
            syncAttributes.SetString("item-attribute-toolkeystonegateway-creatorsplayername_rm", fromPlayer.PlayerName);
            fromPlayer.Entity.RightHandItemSlot.MarkDirty();
        }
        public static void ClientPacketItemToolKeystoneSync(PCItemToolKeystoneSync networkMessage) { }

        /// <summary>
        /// Writes a destination gateway's position, dimension, name and orientation onto the
        /// keystone slotted in a gateway pedestal.
        /// </summary>
        public static void ServerPacketItemToolKeystoneSyncForDestinationPosOnly(IPlayer fromPlayer, PCItemToolKeystoneSyncForDestinationPosOnly networkMessage)
        {
            // The pedestal is looked up by the connected core coordinates and dimension from the
            // message. The destination values are separate fields that are only stored, never used
            // to find a block.
            BlockEntityStationGatewayPedestalRM blockEntityStationGatewayPedestalRM = fromPlayer.Entity.World.BlockAccessor.GetBlockEntity(new BlockPos(networkMessage.inputIntConnectedCorePosX, networkMessage.inputIntConnectedCorePosY, networkMessage.inputIntConnectedCorePosZ, networkMessage.inputIntConnectedCoreDimension)) as BlockEntityStationGatewayPedestalRM;
            if (blockEntityStationGatewayPedestalRM != null)
            {
                // The destination is written only when the keystone slot holds a stack. Otherwise
                // the request is dropped without changes.
                if (!blockEntityStationGatewayPedestalRM.inventory[blockEntityStationGatewayPedestalRM.SlotKeystone].Empty)
                {
                    blockEntityStationGatewayPedestalRM.inventory[blockEntityStationGatewayPedestalRM.SlotKeystone].Itemstack.Attributes.SetInt("item-attribute-toolkeystonegateway-destinationgatewaypedestal-posx_rm", networkMessage.inputIntDestinationPosX);
                    blockEntityStationGatewayPedestalRM.inventory[blockEntityStationGatewayPedestalRM.SlotKeystone].Itemstack.Attributes.SetInt("item-attribute-toolkeystonegateway-destinationgatewaypedestal-posy_rm", networkMessage.inputIntDestinationPosY);
                    blockEntityStationGatewayPedestalRM.inventory[blockEntityStationGatewayPedestalRM.SlotKeystone].Itemstack.Attributes.SetInt("item-attribute-toolkeystonegateway-destinationgatewaypedestal-posz_rm", networkMessage.inputIntDestinationPosZ);
                    blockEntityStationGatewayPedestalRM.inventory[blockEntityStationGatewayPedestalRM.SlotKeystone].Itemstack.Attributes.SetInt("item-attribute-toolkeystonegateway-destinationgatewaypedestal-dimension_rm", networkMessage.inputIntDestinationDimension);
                    blockEntityStationGatewayPedestalRM.inventory[blockEntityStationGatewayPedestalRM.SlotKeystone].Itemstack.Attributes.SetString("item-attribute-toolkeystonegateway-destinationgatewaypedestal-name_rm", networkMessage.inputStringDestinationName);
                    blockEntityStationGatewayPedestalRM.inventory[blockEntityStationGatewayPedestalRM.SlotKeystone].Itemstack.Attributes.SetString("item-attribute-toolkeystonegateway-destinationgatewaycoreorientation_rm", networkMessage.inputStringOrientation);
                    // The slot and the block entity are both marked dirty so that the updated
                    // keystone attributes reach clients.
                    blockEntityStationGatewayPedestalRM.inventory[blockEntityStationGatewayPedestalRM.SlotKeystone].MarkDirty();
                    blockEntityStationGatewayPedestalRM.MarkDirty(true);
                }
            }
        }
        public static void ClientPacketItemToolKeystoneSyncForDestinationPosOnly(PCItemToolKeystoneSyncForDestinationPosOnly networkMessage) { }
        /// <summary>
        /// Both handlers for registered gateway info have empty bodies, so that message has no
        /// effect on either side.
        /// </summary>
        public static void ServerPacketRegisteredGatewayInfo(IPlayer fromPlayer, PCRegisteredGatewayInfo networkMessage) { }
        public static void ClientPacketRegisteredGatewayInfo(PCRegisteredGatewayInfo networkMessage) { }
        /// <summary>
        /// Stores the message string as the change type on the stack in the sender's right hand.
        /// </summary>
        public static void ServerPacketItemTransmogStone(IPlayer fromPlayer, PCItemTransmogStone networkMessage)
        {
            fromPlayer.Entity.RightHandItemSlot.Itemstack.Attributes.SetString("itementity-watchedattribute-transmogstone-changetype_rm", networkMessage.inputMessage);
        }
        public static void ClientPacketItemTransmogStone(PCItemTransmogStone networkMessage) { }
        /// <summary>
        /// Removes a rift by its id and rebroadcasts the remaining rifts.
        /// </summary>
        public static void ServerPacketRiftClose(IPlayer fromPlayer, PCRiftClose networkMessage)
        {
            // A missing rift mod system ends the handler without any change.
            ModSystemRifts modSystemRifts = fromPlayer.Entity.Api.ModLoader.GetModSystem<ModSystemRifts>(true);
            if (modSystemRifts != null)
            {
                // An unknown rift id leaves the table alone and sends no broadcast.
                if (modSystemRifts.riftsById.ContainsKey(networkMessage.inputIntRiftID))
                {
                    // The broadcast comes after the removal, so the list that clients receive no
                    // longer contains the closed rift.
                    modSystemRifts.riftsById.Remove(networkMessage.inputIntRiftID);
                    modSystemRifts.BroadCastRifts();
                }
            }
        }
        public static void ClientPacketRiftClose(PCRiftClose networkMessage) { }
    }
}
