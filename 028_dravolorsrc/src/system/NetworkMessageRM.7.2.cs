/*
 * Server-side handlers for packets that clients send to this mod, each paired with a client-side
 * method that takes the same message type. Each server handler finds its target from the sending
 * player or from block coordinates in the packet: the player's watched attributes, the item held
 * in the right hand, a station block entity, or the rift mod system. It checks the target's type
 * or contents and returns early when they don't fit, then copies packet fields into attributes or
 * block-entity properties. Finally it marks the changed slot, entity or attributes dirty, or
 * broadcasts, so the engine sends the new state back to clients. The class holds no state of its
 * own, so the handlers can be called in any order.
 */
using ProtoBuf;
using dravolor.src.common.blockentity.station;
using dravolor.src.common.block.station;
using dravolor.src.common.blockentity;
using dravolor.src.common.block;
using dravolor.src.common.item.tool;
using dravolor.src.system.enums.spells;
using System.Collections.Generic;
using System.Text;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Client;
using Vintagestory.API.Server;
using Vintagestory.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Config;
using Vintagestory.API.Util;
using Vintagestory.GameContent;
using System.Numerics;
using Cairo;
using Vintagestory.API.Client.Tesselation;

namespace dravolor.src.system
{
    /// <summary>
    /// Static handlers only. Every Client* method here has an empty body, and
    /// ServerPacketRegisteredGatewayInfo is the only Server* method that is empty as well.
    /// </summary>
    public class NetworkMessageRM
    {
        /// <summary>
        /// Copies one memorized spell's nine fields into watched attributes. The zero-based
        /// inputIntSpellSlot picks the one-based key set: 2 writes the slot3 keys. A value outside
        /// 0 to 5 matches no branch, so no slot is written, but the closing steps that follow the
        /// branches still run.
        /// </summary>
        public static void ServerPacketPlayerSanctumSoulboundItemGrimoireSpellMemorize(IPlayer fromPlayer, PCPlayerSanctumSoulboundItemGrimoireSpellMemorize networkMessage)
        {
            if (networkMessage.inputIntSpellSlot == 0)
            {
                fromPlayer.Entity.WatchedAttributes.SetString("entitybehavior-memorizedspellfromsanctum-slot1-name_rm", networkMessage.inputStringGrimoirePathName);
                // Each branch writes its one-based slot number here, but the closing steps set
                // this key to 0, so the per-branch value does not last past the call.
                fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-castingtool-currentlyselectedspell-sanctumslot_rm", 1);
                fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-memorizedspellfromsanctum-slot1-manacost_rm", networkMessage.inputIntManaCost);
                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot1-casttime_rm", networkMessage.inputFloatCastTime);
                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot1-duration_rm", networkMessage.inputFloatDuration);
                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot1-damage_rm", networkMessage.inputFloatDamage);
                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot1-stats_rm", networkMessage.inputFloatStats);
                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot1-effect_rm", networkMessage.inputFloatEffect);
                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot1-range_rm", networkMessage.inputFloatRange);
            }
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
            // The selected spell name is always copied from slot1, whichever slot was just
            // written. If slot1 has never been set, the name of ESpellNames.nospell is used. For
            // example, memorizing into slot 4 on a fresh player leaves the selected name as
            // nospell.
            fromPlayer.Entity.WatchedAttributes.SetString("entitybehavior-castingtool-currentlyselectedspell-name_rm", fromPlayer.Entity.WatchedAttributes.GetString("entitybehavior-memorizedspellfromsanctum-slot1-name_rm", ESpellNames.nospell.ToString()));
            fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-castingtool-currentlyselectedspell-sanctumslot_rm", 0);
            // Flags every watched attribute as changed before the broadcast, so clients get all
            // the slot keys and not only the last one written. The cast expects this to run on the
            // server, where the sender is an IServerPlayer.
            fromPlayer.Entity.WatchedAttributes.MarkAllDirty();
            (fromPlayer as IServerPlayer).BroadcastPlayerData();
        }
        /// <summary>
        /// Client side of the memorize packet; it does nothing on receipt.
        /// </summary>
        public static void ClientPacketPlayerSanctumSoulboundItemGrimoireSpellMemorize(PCPlayerSanctumSoulboundItemGrimoireSpellMemorize networkMessage)
        {
        }
        /// <summary>
        /// Turns the item in the pedestal's first inventory slot into a cipher item, which drops
        /// above the block.
        /// </summary>
        public static void ServerPacketBlockEntityOculusPedestalCreateCipher(IPlayer fromPlayer, PCBlockEntityOculusPedestalCreateCipher networkMessage)
        {
            // The block at the packet position is checked first and the block entity second, so a
            // stale or wrong position returns without touching anything.
            Block block = fromPlayer.Entity.World.BlockAccessor.GetBlock(new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ));
            if (block is BlockStationOculusPedestalRM)
            {
                BlockEntityStationOculusPedestalRM beocp = fromPlayer.Entity.World.BlockAccessor.GetBlockEntity(new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ)) as BlockEntityStationOculusPedestalRM;
                if (beocp != null)
                {
                    // The item code is built from the packet suffix. For example, a suffix of x
                    // looks up dravolor:synthesiscipher-x.
                    Item cipherItem = fromPlayer.Entity.World.GetItem(new AssetLocation("dravolor:" + "synthesiscipher" + "-" + networkMessage.inputStringCipherEnd));
                    // These checks run before anything is spawned, so an unknown suffix or an
                    // empty input slot produces no item and consumes nothing.
                    if (cipherItem == null || beocp.Inventory[0].Empty)
                    {
                        return;
                    }
                    ItemStack resultItemStack = new ItemStack(cipherItem, 1);

                    // Spawns the cipher centred on the block in X and Z and one block above it,
                    // with zero velocity. For a block at (10, 64, -3) the item appears at (10.5,
                    // 65, -2.5).
                    fromPlayer.Entity.World.SpawnItemEntity(resultItemStack, new Vec3d((double)networkMessage.inputIntPosX + 0.5f, (double)networkMessage.inputIntPosY + 1f, networkMessage.inputIntPosZ + 0.5f), new Vec3d());

                    // Exactly one input item is consumed for each cipher. MarkDirty queues the
                    // reduced slot for syncing.
                    beocp.Inventory[0].TakeOut(1);
                    beocp.Inventory[0].MarkDirty();
                }
            }
        }
        public static void ClientPacketBlockEntityOculusPedestalCreateCipher(PCBlockEntityOculusPedestalCreateCipher networkMessage)
        {
        }
        /// <summary>
        /// Turns the spell forge on or off. Turning it on needs a spell name that exists in
        /// SpellForgeRecipes and otherwise changes nothing. Turning it off is always accepted.
        /// </summary>
        public static void ServerPacketBlockEntitySpellForgePoweredOn(IPlayer fromPlayer, PCBlockEntitySpellForgePoweredOn networkMessage)
        {
            BlockEntityStationSpellforgeRM bespellforge = fromPlayer.Entity.World.BlockAccessor.GetBlockEntity(new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ)) as BlockEntityStationSpellforgeRM;
            if (bespellforge != null)
            {
                // The null test comes first, and because || short-circuits, ContainsKey is never
                // asked about a null name.
                if (networkMessage.inputBoolPoweredOn && (networkMessage.inputStringSpellToCreate == null || !bespellforge.SpellForgeRecipes.ContainsKey(networkMessage.inputStringSpellToCreate)))
                {
                    return;
                }
                // Assigned only after validation, so a rejected power-on leaves the forge's
                // previous state intact.
                bespellforge.BlockPoweredOn = networkMessage.inputBoolPoweredOn;
                if (networkMessage.inputBoolPoweredOn)
                {
                    bespellforge.SelectedSpellNameFromGui = networkMessage.inputStringSpellToCreate;
                    // Progress restarts at 0 on every accepted power-on, even if the same spell
                    // was already running. The maximum comes from the chosen recipe.
                    bespellforge.InputItemProcessingTimeCurrent = 0;
                    bespellforge.InputItemProcessingTimeMax = bespellforge.SpellForgeRecipes[networkMessage.inputStringSpellToCreate].MaxProcessingTime;
                    // The output is one item, resolved through World.GetItem from the recipe's
                    // OutputItemBlockId, so that id is expected to name an item.
                    bespellforge.OutputItemResult = new ItemStack(bespellforge.Api.World.GetItem(new AssetLocation(bespellforge.SpellForgeRecipes[networkMessage.inputStringSpellToCreate].OutputItemBlockId)), 1);
                    bespellforge.OutputItemName = bespellforge.SpellForgeRecipes[networkMessage.inputStringSpellToCreate].Name;
                }
                else
                {
                    // Powering off clears the selection, progress and output together, so no
                    // leftover recipe data stays in the idle state.
                    bespellforge.SelectedSpellNameFromGui = null;
                    bespellforge.InputItemProcessingTimeCurrent = 0;
                    bespellforge.InputItemProcessingTimeMax = 0;
                    bespellforge.OutputItemResult = null;
                    bespellforge.OutputItemName = null;
                }
                // Sends the changed fields to clients and asks them to redraw the block.
                bespellforge.MarkDirty(redrawOnClient: true);
            }
        }
        /// <summary>
        /// Client side of the forge power packet; it does nothing on receipt.
        /// </summary>
        public static void ClientPacketBlockEntitySpellForgePoweredOn(PCBlockEntitySpellForgePoweredOn networkMessage)
        {
        }
        /// <summary>
        /// Moves mana into the mana lacrima held in the vault's input slot, one tick's worth per
        /// packet.
        /// </summary>
        public static void ServerPacketBlockManaVaultSiphonManaFromPlayerToManaLacrima(IPlayer fromPlayer, PCBlockManaVaultSiphonManaFromPlayerToManaLacrima networkMessage)
        {
            BlockEntityStationManaVaultRM bmanavault = fromPlayer.Entity.World.BlockAccessor.GetBlockEntity(new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ)) as BlockEntityStationManaVaultRM;
            if (bmanavault != null)
            {
                // The inventory index is the selection-box slot number minus the offset. For
                // example, a slot number of 5 and an offset of 4 give index 1.
                int manalacrimaslotindex = bmanavault.SlotManaLacrimaInput - bmanavault.SelectionBoxIndexOffset;
                ItemSlot manalacrimaslot = bmanavault.inventory[manalacrimaslotindex];

                if (manalacrimaslot.Empty)
                {
                    return;
                }

                ItemStack manalacrimastack = bmanavault.inventory[manalacrimaslotindex].Itemstack;
                // Item is null when the stack holds a block, so the is test also rejects blocks as
                // well as other items.
                if (manalacrimastack == null || !(manalacrimastack.Item is ItemManaLacrimaRM))
                {
                    return;
                }

                // The packet sets the amount per tick. If the player has at least that much mana,
                // the full amount is added. If the player has less but more than zero, all of the
                // player's mana is added. With 0 or less, nothing is added. For example, with an
                // amount of 10, a player with 25 mana adds 10 and a player with 4 adds 4.
                int manatotransfer = networkMessage.inputIntAmountPerTick;
                if (fromPlayer.Entity.WatchedAttributes.GetInt("entitybehavior-resource-currentmana_rm", 0) >= manatotransfer)
                {
                    int manastoadd = manatotransfer;
                    // The stored total starts at 0 on a lacrima that has never held mana.
                    int finalstoredmana = manalacrimastack.Attributes.GetInt("itemstack-attribute-manalacrima-storedmana_rm", 0) + manastoadd;
                    manalacrimastack.Attributes.SetInt("itemstack-attribute-manalacrima-storedmana_rm", finalstoredmana);
                }
                else
                {
                    if (fromPlayer.Entity.WatchedAttributes.GetInt("entitybehavior-resource-currentmana_rm", 0) > 0)
                    {
                        int currentplayermana = fromPlayer.Entity.WatchedAttributes.GetInt("entitybehavior-resource-currentmana_rm", 0);
                        int finalstoredmana = manalacrimastack.Attributes.GetInt("itemstack-attribute-manalacrima-storedmana_rm", 0) + currentplayermana;
                        manalacrimastack.Attributes.SetInt("itemstack-attribute-manalacrima-storedmana_rm", finalstoredmana);
                    }
                }

                // Marks both the slot and the block entity so the new stored value reaches
                // clients.
                bmanavault.inventory.MarkSlotDirty(manalacrimaslotindex);
                bmanavault.MarkDirty(redrawOnClient: true);
            }
        }
        public static void ClientPacketBlockManaVaultSiphonManaFromPlayerToManaLacrima(PCBlockManaVaultSiphonManaFromPlayerToManaLacrima networkMessage)
        {
        }
        /// <summary>
        /// Stores the packet text as a name string on the stack in the sender's right hand. It does
        /// nothing when the hand is empty.
        /// </summary>
        public static void ServerPacketItemNameChange(IPlayer fromPlayer, NetworkMessageItemNameChange networkMessage)
        {
            if (fromPlayer.Entity.RightHandItemSlot.Itemstack == null)
            {
                return;
            }
            fromPlayer.Entity.RightHandItemSlot.Itemstack.Attributes.SetString("player-watchedattribute-pet-storedname_rm", networkMessage.inputMessage);
        }
        /// <summary>
        /// Client side of the rename packet; it does nothing on receipt.
        /// </summary>
        public static void ClientPacketItemNameChange(NetworkMessageItemNameChange networkMessage)
        {
        }
        /// <summary>
        /// Writes the gateway settings from the packet onto the keystone the sender is holding in
        /// the right hand.
        /// </summary>
        public static void ServerPacketItemToolKeystoneSync(IPlayer fromPlayer, PCItemToolKeystoneSync networkMessage)
        {
            // The null-conditional makes an empty hand fail the type test, so only a held
            // ItemToolKeystoneRM goes on.
            if (!(fromPlayer.Entity.RightHandItemSlot.Itemstack?.Collectible is ItemToolKeystoneRM))
            {
                return;
            }
            ITreeAttribute itemattributes = fromPlayer.Entity.RightHandItemSlot.Itemstack.Attributes;
            // Only the recorded creator may change a keystone. A keystone with no creator
            // attribute yet is accepted from any sender, and the steps below then record that
            // sender as the creator.
            if (itemattributes.HasAttribute("item-attribute-toolkeystonegateway-creatorsplayeruid_rm") && itemattributes.GetString("item-attribute-toolkeystonegateway-creatorsplayeruid_rm") != fromPlayer.PlayerUID)
            {
                return;
            }
            itemattributes.SetString("item-attribute-toolkeystonegateway-name_rm", networkMessage.inputStringName);
            itemattributes.SetBool("item-attribute-toolkeystonegateway-ispasswordlocked_rm", networkMessage.inputBoolIsPasswordLocked);
            itemattributes.SetInt("item-attribute-toolkeystonegateway-passworddigit1_rm", networkMessage.inputIntPasswordDigit1);
            itemattributes.SetInt("item-attribute-toolkeystonegateway-passworddigit2_rm", networkMessage.inputIntPasswordDigit2);
            itemattributes.SetInt("item-attribute-toolkeystonegateway-passworddigit3_rm", networkMessage.inputIntPasswordDigit3);
            itemattributes.SetInt("item-attribute-toolkeystonegateway-passworddigit4_rm", networkMessage.inputIntPasswordDigit4);
            itemattributes.SetBool("item-attribute-toolkeystonegateway-islockedtoplayeruid_rm", networkMessage.inputBoolIsLockedToPlayerUID);
            // When locking to a player is chosen, the sender's own UID is stored and the packet's
            // UID field is ignored. Otherwise the packet's UID is stored as given.
            itemattributes.SetString("item-attribute-toolkeystonegateway-playeruid_rm", networkMessage.inputBoolIsLockedToPlayerUID ? fromPlayer.PlayerUID : networkMessage.inputStringPlayerUID);
            // After the ownership check the sender is either the existing creator or the first
            // one, so rewriting the creator UID and name on every sync keeps the same owner.
            itemattributes.SetString("item-attribute-toolkeystonegateway-creatorsplayeruid_rm", fromPlayer.PlayerUID);
            itemattributes.SetString("item-attribute-toolkeystonegateway-creatorsplayername_rm", fromPlayer.PlayerName);

            // Queues the changed keystone attributes for syncing to the client.
            fromPlayer.Entity.RightHandItemSlot.MarkDirty();
        }
        /// <summary>
        /// Client side of the keystone sync; it does nothing on receipt.
        /// </summary>
        public static void ClientPacketItemToolKeystoneSync(PCItemToolKeystoneSync networkMessage)
        {
        }
        /// <summary>
        /// Writes a destination position, name and orientation onto the keystone that sits in the
        /// gateway pedestal at the connected-core coordinates.
        /// </summary>
        public static void ServerPacketItemToolKeystoneSyncForDestinationPosOnly(IPlayer fromPlayer, PCItemToolKeystoneSyncForDestinationPosOnly networkMessage)
        {
            BlockEntityStationGatewayPedestalRM bgw = fromPlayer.Entity.World.BlockAccessor.GetBlockEntity(new BlockPos(networkMessage.inputIntConnectedCorePosX, networkMessage.inputIntConnectedCorePosY, networkMessage.inputIntConnectedCorePosZ)) as BlockEntityStationGatewayPedestalRM;
            if (bgw != null)
            {
                // An empty keystone slot means there is nothing to write to, so the packet is
                // dropped.
                if (!bgw.inventory[bgw.SlotKeystone].Empty)
                {
                    bgw.inventory[bgw.SlotKeystone].Itemstack.Attributes.SetInt("item-attribute-toolkeystonegateway-destinationgatewaypedestal-posx_rm", networkMessage.inputIntDestinationPosX);
                    bgw.inventory[bgw.SlotKeystone].Itemstack.Attributes.SetInt("item-attribute-toolkeystonegateway-destinationgatewaypedestal-posy_rm", networkMessage.inputIntDestinationPosY);
                    bgw.inventory[bgw.SlotKeystone].Itemstack.Attributes.SetInt("item-attribute-toolkeystonegateway-destinationgatewaypedestal-posz_rm", networkMessage.inputIntDestinationPosZ);
                    bgw.inventory[bgw.SlotKeystone].Itemstack.Attributes.SetString("item-attribute-toolkeystonegateway-destinationgatewaypedestal-name_rm", networkMessage.inputStringDestinationName);
                    bgw.inventory[bgw.SlotKeystone].Itemstack.Attributes.SetString("item-attribute-toolkeystonegateway-destinationgatewaycoreorientation_rm", networkMessage.inputStringOrientation);

                    // Marks both the slot and the pedestal so clients see the new destination.
                    bgw.inventory[bgw.SlotKeystone].MarkDirty();
                    bgw.MarkDirty(redrawOnClient: true);
                }
            }
        }
        /// <summary>
        /// Client side of the destination sync; it does nothing on receipt.
        /// </summary>
        public static void ClientPacketItemToolKeystoneSyncForDestinationPosOnly(PCItemToolKeystoneSyncForDestinationPosOnly networkMessage)
        {
        }
        /// <summary>
        /// Both handlers for this message type have empty bodies, so receiving it on either side
        /// has no effect.
        /// </summary>
        public static void ServerPacketRegisteredGatewayInfo(IPlayer fromPlayer, PCRegisteredGatewayInfo networkMessage)
        {
        }
        public static void ClientPacketRegisteredGatewayInfo(PCRegisteredGatewayInfo networkMessage)
        {
        }
        /// <summary>
        /// Stores the packet text as the transmog change type on the held stack. It expects the
        /// sender to be holding an item in the right hand when the packet arrives.
        /// </summary>
        public static void ServerPacketItemTransmogStone(IPlayer fromPlayer, PCItemTransmogStone networkMessage)
        {
            fromPlayer.Entity.RightHandItemSlot.Itemstack.Attributes.SetString("itementity-watchedattribute-transmogstone-changetype_rm", networkMessage.inputMessage);
        }
        /// <summary>
        /// Client side of the transmog packet; it does nothing on receipt.
        /// </summary>
        public static void ClientPacketItemTransmogStone(PCItemTransmogStone networkMessage)
        {
        }
        /// <summary>
        /// Removes a rift by its id from the rift mod system and tells clients about the change.
        /// </summary>
        public static void ServerPacketRiftClose(IPlayer fromPlayer, PCRiftClose networkMessage)
        {
            var riftsystem = fromPlayer.Entity.Api.ModLoader.GetModSystem<ModSystemRifts>();
            if (riftsystem != null)
            {
                // An unknown id changes nothing and triggers no broadcast, so a repeated close
                // packet for the same rift has no further effect.
                if (riftsystem.riftsById.ContainsKey(networkMessage.inputIntRiftID))
                {
                    riftsystem.riftsById.Remove(networkMessage.inputIntRiftID);
                    // Broadcasts the rift collection after the removal so clients drop the closed
                    // rift.
                    riftsystem.BroadCastRifts();
                }
            }
        }
        /// <summary>
        /// Client side of the rift close packet; it does nothing on receipt.
        /// </summary>
        public static void ClientPacketRiftClose(PCRiftClose networkMessage)
        {
        }
    }
}
