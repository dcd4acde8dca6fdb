using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.GameContent;
using dravolor.src.common.block.station;
using dravolor.src.common.blockentity.station;
using Vintagestory.API.Datastructures;

namespace dravolor.src.system
{
    public partial class NetworkMessageRM
    {

        #region Packets

        public static void ServerPacketSpellHydrateCropsUpdateBlockEntityTreeAttribute(IPlayer fromPlayer, PCSpellHydrateCropsUpdateBlockEntityTreeAttribute networkMessage)
        {
            //get the block the player is targetting and is farmland, get the block entity, get the tree attribute, raise the cropland moisture level by the modifier, save the block entity tree attribute, we are done.
            if (fromPlayer.Entity.BlockSelection != null)
            {
                if (fromPlayer.Entity.BlockSelection.Block != null)
                {
                    if (fromPlayer.Entity.BlockSelection.Block is BlockFarmland)
                    {
                        BlockEntityFarmland blockEntityFarmLand = fromPlayer.Entity.World.BlockAccessor.GetBlockEntity(fromPlayer.Entity.BlockSelection.Position) as BlockEntityFarmland;

                        if (blockEntityFarmLand != null)
                        {
                            //grab the entitys tree attribute.
                            TreeAttribute treeAttribute = new TreeAttribute();
                            blockEntityFarmLand.ToTreeAttributes(treeAttribute);

                            //if tree attribute has moisture level, set it, increase it, set it back, save it to block entity.
                            if (treeAttribute.HasAttribute("moistureLevel"))
                            {
                                treeAttribute.SetFloat("moistureLevel", treeAttribute.GetFloat("moistureLevel", 0) + networkMessage.inputFloatModifier);

                                //cap it at 1.
                                if (treeAttribute.GetFloat("moistureLevel", 0) > 1)
                                {
                                    treeAttribute.SetFloat("moistureLevel", 1);
                                }

                                //send it back to the block entity, update it.
                                blockEntityFarmLand.FromTreeAttributes(treeAttribute, fromPlayer.Entity.World);
                            }

                            blockEntityFarmLand.MarkDirty();
                            
                        }

                    }

                }
            }

        }

        public static void ClientPacketSpellHydrateCropsUpdateBlockEntityTreeAttribute(PCSpellHydrateCropsUpdateBlockEntityTreeAttribute networkMessage)
        {
            //do nothing client side.
        }

        public static void ServerPacketSpawnItemStackAndRemoveItemInHand(IPlayer fromPlayer, PCSpawnItemStackAndRemoveItemInHand networkMessage)
        {
            //nothing to consume means nothing to spawn.
            ItemSlot handSlot = ((EntityPlayer)fromPlayer.Entity).RightHandItemSlot;
            if (handSlot == null || handSlot.Empty)
            {
                return;
            }

            ItemStack stackToSpawn;
            if (networkMessage.inputBoolIsBlock)
            {
                Block blockToSpawn = fromPlayer.Entity.World.GetBlock(new AssetLocation(networkMessage.inputStringModID + networkMessage.inputStringBlockItem));
                if (blockToSpawn == null)
                {
                    return;
                }
                stackToSpawn = new ItemStack(blockToSpawn);
            }
            else
            {
                Item itemToSpawn = fromPlayer.Entity.World.GetItem(new AssetLocation(networkMessage.inputStringModID + networkMessage.inputStringBlockItem));
                if (itemToSpawn == null)
                {
                    return;
                }
                stackToSpawn = new ItemStack(itemToSpawn);
            }

            //bind the spawned stack to the player.
            stackToSpawn.Attributes.SetBool("item-attribute-soulbound_rm", true);
            stackToSpawn.Attributes.SetString("item-attribute-soulbound-playerid_rm", fromPlayer.PlayerUID);

            //spawn item
            fromPlayer.Entity.World.SpawnItemEntity(stackToSpawn, new Vec3d(networkMessage.inputDoublePosX, networkMessage.inputDoublePosY, networkMessage.inputDoublePosZ));

            //take item from hand
            ((EntityPlayer)fromPlayer.Entity).RightHandItemSlot.TakeOut(1);

            ((EntityPlayer)fromPlayer.Entity).RightHandItemSlot.MarkDirty();
        }

        public static void ClientPacketSpawnItemStackAndRemoveItemInHand(PCSpawnItemStackAndRemoveItemInHand networkMessage)
        {
            //do nothing client side.
        }

        public static void ServerPacketEntityBehaviorMeditationActive(IPlayer fromPlayer, PCEntityBehaviorMeditationActive networkMessage)
        {
            //update the player attribute
            ((EntityPlayer)fromPlayer.Entity).WatchedAttributes.SetBool("entitybehavior-meditation-active_rm", networkMessage.inputBoolMeditationActive);
        }
        
        public static void ClientPacketEntityBehaviorMeditationActive(PCEntityBehaviorMeditationActive networkMessage)
        {
            //do nothing client side.
        }

        public static void ServerPacketBlockGatewaySetDestination(IPlayer fromPlayer, PCBlockGatewaySetDestination networkMessage)
        {
            //get block entity and update it with data.
            Block block = fromPlayer.Entity.World.BlockAccessor.GetBlock(new BlockPos(networkMessage.inputIntGatewayCorePosX, networkMessage.inputIntGatewayCorePosY, networkMessage.inputIntGatewayCorePosZ, networkMessage.inputIntGatewayCoreDimension));
            if (block is BlockStationGatewayCoreRM)
            {
                //get block entity of it.
                BlockEntityStationGatewayCoreRM stationGateway = fromPlayer.Entity.World.BlockAccessor.GetBlockEntity(new BlockPos(networkMessage.inputIntGatewayCorePosX, networkMessage.inputIntGatewayCorePosY, networkMessage.inputIntGatewayCorePosZ, networkMessage.inputIntGatewayCoreDimension)) as BlockEntityStationGatewayCoreRM;

                if (stationGateway != null)
                {
                    stationGateway.CurrentDestinationGatewayPos = new Vec3i(networkMessage.inputIntDestinationPosX, networkMessage.inputIntDestinationPosY, networkMessage.inputIntDestinationPosZ);
                    stationGateway.CurrentDestinationGatewayName = networkMessage.inputStringDestinationName;
                    stationGateway.CurrentDestinationGatewayDimension = networkMessage.inputIntDestinationDimension;

                    stationGateway.MarkDirty();
                }
            }
        }

        public static void ClientPacketBlockGatewaySetDestination(PCBlockGatewaySetDestination networkMessage)
        {
            //do nothing client side.
        }
        public static void ServerPacketSyncGatewayListMessageAtLogin (IPlayer fromPlayer, PCSyncGatewayListMessageAtLogin networkMessage)
        {
            //Server received update message, do nothing.
        }

        public static void ClientPacketSyncGatewayListMessageAtLogin(PCSyncGatewayListMessageAtLogin networkMessage)
        {
            //received sync message from server, update shared modsystem.
            Dictionary<BlockPos, InventoryGeneric> receivedDic = new Dictionary<BlockPos, InventoryGeneric>();

            //if we have content, break it down.
            if (networkMessage.inventorycontents != null)
            {
                foreach (KeyValuePair<BlockPos, byte[]> entry in SerializerUtil.Deserialize<Dictionary<BlockPos, byte[]>>(networkMessage.inventorycontents))
                {
                    //read the tree attribute from its bytes
                    TreeAttribute treeAttribute = new TreeAttribute();
                    treeAttribute.FromBytes(entry.Value);

                    //get the tree attribute and break it down into ItemStacks
                    if (!receivedDic.ContainsKey(entry.Key))
                    {
                        //add InvGeneric
                        InventoryGeneric inventoryGeneric = new InventoryGeneric(1, "storedgatewaypedestal-" + entry.Key, DravoLor.api);

                        //Add it to the container
                        receivedDic.Add(entry.Key, inventoryGeneric);
                        inventoryGeneric.FromTreeAttributes(treeAttribute);
                    }

                }

                DravoLor.FullGatewayDictionary = receivedDic;
                
            }
            else
            {
                DravoLor.FullGatewayDictionary = new Dictionary<BlockPos, InventoryGeneric>();
            }

        }


        public static void ServerPacketSyncGatewayListMessageToPlayers(IPlayer fromPlayer, PCSyncGatewayListMessageToPlayers networkMessage)
        {
            IServerPlayer[] allPlayers = new IServerPlayer[0];

            //send message to the clients to sync the payload, split up the dictionary.
            Dictionary<BlockPos, byte[]> sendGateway = new Dictionary<BlockPos, byte[]>();
            foreach (KeyValuePair<BlockPos, InventoryGeneric> entry in DravoLor.FullGatewayDictionary)
            {
                //entry to byte array.
                TreeAttribute treeAttribute = new TreeAttribute();
                entry.Value.ToTreeAttributes(treeAttribute);

                sendGateway.Add(entry.Key, treeAttribute.ToBytes());
            }

            byte[] inventoryContents = SerializerUtil.Serialize(sendGateway);

            RMHelpers.SendPacketPlayerGatewayListSyncAtLogin(fromPlayer.Entity.World, allPlayers, inventoryContents);

        }

        public static void ClientPacketSyncGatewayListMessageToPlayers(PCSyncGatewayListMessageToPlayers networkMessage)
        {
            //do nothing, client received this message.
        }

        #endregion
    }

}
