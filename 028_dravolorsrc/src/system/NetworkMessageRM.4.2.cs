/*
 * Handles the gateway-station and meditation packets on each side. The server handlers apply what
 * a player sends: a meditation flag on that player's entity, or a new destination on a gateway
 * core block entity. They can also serialize the shared DravoLor.FullGatewayDictionary and send it
 * back out. The client handler rebuilds that dictionary from the bytes and replaces the shared
 * field. Both sides use the same wire shape: a SerializerUtil dictionary from block position to
 * the bytes of one inventory's tree attributes. Several handlers have empty bodies and do nothing
 * when their packet arrives.
 */
using dravolor.src.common.block.station;
using dravolor.src.common.blockentity.station;
using System.Collections.Generic;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;

namespace dravolor.src.system
{
    public partial class NetworkMessageRM
    {
        // ##########################################################################################
        // ###   ClientPacketSpawnItemStackAndRemoveItemInHand
        // ##########################################################################################
        public static void ClientPacketSpawnItemStackAndRemoveItemInHand(PCSpawnItemStackAndRemoveItemInHand networkMessage)
        {
        }
        // ##########################################################################################
        // ###   ServerPacketEntityBehaviorMeditationActive
        // ##########################################################################################
        public static void ServerPacketEntityBehaviorMeditationActive(IPlayer fromPlayer, PCEntityBehaviorMeditationActive networkMessage)
        {
            // Watched attributes are synced from the server to clients, so the flag set here from
            // the packet's value reaches clients that track this player entity.
            fromPlayer.Entity.WatchedAttributes.SetBool("entitybehavior-meditation-active_rm", networkMessage.inputBoolMeditationActive);
        }
        // ##########################################################################################
        // ###   ClientPacketEntityBehaviorMeditationActive
        // ##########################################################################################
        public static void ClientPacketEntityBehaviorMeditationActive(PCEntityBehaviorMeditationActive networkMessage)
        {
        }
        // ##########################################################################################
        // ###   ServerPacketBlockGatewaySetDestination
        // ##########################################################################################
        public static void ServerPacketBlockGatewaySetDestination(IPlayer fromPlayer, PCBlockGatewaySetDestination networkMessage)
        {
            // The gateway core position is rebuilt from the three coordinates in the packet and
            // read in the sending player's world.
            var block = fromPlayer.Entity.World.BlockAccessor.GetBlock(new BlockPos(networkMessage.inputIntGatewayCorePosX, networkMessage.inputIntGatewayCorePosY, networkMessage.inputIntGatewayCorePosZ));

            // The block type is checked before the block entity is looked up, so a position
            // holding some other block is ignored.
            if (block is BlockStationGatewayCoreRM)
            {
                // The as-cast yields null when there is no block entity or it is of another type,
                // and the null check below then skips the update.
                var gatewayCore = fromPlayer.Entity.World.BlockAccessor.GetBlockEntity(new BlockPos(networkMessage.inputIntGatewayCorePosX, networkMessage.inputIntGatewayCorePosY, networkMessage.inputIntGatewayCorePosZ)) as BlockEntityStationGatewayCoreRM;

                if (gatewayCore != null)
                {
                    // The destination position and its display name are stored as two separate
                    // values, both taken as given from the packet.
                    gatewayCore.CurrentDestinationGatewayPos = new Vec3i(networkMessage.inputIntDestinationPosX, networkMessage.inputIntDestinationPosY, networkMessage.inputIntDestinationPosZ);
                    gatewayCore.CurrentDestinationGatewayName = networkMessage.inputStringDestinationName;
                    // MarkDirty saves the changed block entity and sends it to clients; true asks
                    // clients to redraw the block.
                    gatewayCore.MarkDirty(true, null);
                }
            }
        }
        // ##########################################################################################
        // ###   ClientPacketBlockGatewaySetDestination
        // ##########################################################################################
        public static void ClientPacketBlockGatewaySetDestination(PCBlockGatewaySetDestination networkMessage)
        {
        }
        // ##########################################################################################
        // ###   ServerPacketSyncGatewayListMessageAtLogin
        // ##########################################################################################
        public static void ServerPacketSyncGatewayListMessageAtLogin(IPlayer fromPlayer, PCSyncGatewayListMessageAtLogin networkMessage)
        {
        }
        // ##########################################################################################
        // ###   ClientPacketSyncGatewayListMessageAtLogin
        // ##########################################################################################
        public static void ClientPacketSyncGatewayListMessageAtLogin(PCSyncGatewayListMessageAtLogin networkMessage)
        {
            // The new dictionary is filled completely before it is assigned to the shared field,
            // so code reading DravoLor.FullGatewayDictionary sees either the old map or the
            // finished new one.
            Dictionary<BlockPos, InventoryGeneric> gatewayDictionary = new Dictionary<BlockPos, InventoryGeneric>();

            // A null payload clears the client's list instead of keeping the previous one (see the
            // else branch).
            if (networkMessage.inventorycontents != null)
            {
                // Deserialize the byte array back into the dictionary
                Dictionary<BlockPos, byte[]> inventorycontentsDictionary = SerializerUtil.Deserialize<Dictionary<BlockPos, byte[]>>(networkMessage.inventorycontents);
                // Each entry maps a gateway position to the tree-attribute bytes of one inventory,
                // as produced by ServerPacketSyncGatewayListMessageToPlayers.
                foreach (var content in inventorycontentsDictionary)
                {
                    // Convert byte array back to ITreeAttribute
                    var state = new TreeAttribute();
                    // The bytes are loaded into a TreeAttribute first, because the inventory
                    // restores its contents from a tree, not from raw bytes.
                    state.FromBytes(content.Value);

                    // Add the deserialized inventory to your dictionary
                    if (!gatewayDictionary.ContainsKey(content.Key))
                    {
                        // Create a new InventoryGeneric
                        InventoryGeneric bigInventory = new InventoryGeneric(1, "storedgatewaypedestal-" + content.Key?.ToString(), DravoLor.api, null);
                        // Each inventory has one slot and an id built from its position. It is
                        // added to the map and then filled, and both refer to the same object.
                        gatewayDictionary.Add(content.Key, bigInventory);

                        // Deserialize the ITreeAttribute into the inventory
                        bigInventory.FromTreeAttributes(state);
                    }
                }
                // Update the GatewayDictionary with the new data
                DravoLor.FullGatewayDictionary = gatewayDictionary;
            }
            else
            {
                // An empty dictionary is set rather than null, so later code can iterate the
                // shared field without a null check.
                DravoLor.FullGatewayDictionary = new Dictionary<BlockPos, InventoryGeneric>();
            }
        }
        // ##########################################################################################
        // ###   ServerPacketSyncGatewayListMessageToPlayers
        // ##########################################################################################
        public static void ServerPacketSyncGatewayListMessageToPlayers(IPlayer fromPlayer, PCSyncGatewayListMessageToPlayers networkMessage)
        {
            // This array is passed unchanged to the send helper below and has no entries.
            IServerPlayer[] serverPlayersArray = [];
            Dictionary<BlockPos, byte[]> gatewayInventoriesDictionary = [];
            // Each inventory is written to a tree and then to bytes, keyed by its position. This
            // is the reverse of the client-side loop.
            foreach (var item in DravoLor.FullGatewayDictionary)
            {
                TreeAttribute state = new TreeAttribute();
                item.Value.ToTreeAttributes(state);
                gatewayInventoriesDictionary.Add(item.Key, state.ToBytes());
            }
            // The whole position-to-bytes map goes into one byte array that travels as the
            // packet's payload.
            byte[] inventoriesBytes = SerializerUtil.Serialize(gatewayInventoriesDictionary);

            // The packet is built using the requesting player's world, the empty array from above
            // and the serialized inventories.
            RMHelpers.SendPacketPlayerGatewayListSyncAtLogin(fromPlayer.Entity.World, serverPlayersArray, inventoriesBytes);
        }
        // ##########################################################################################
        // ###   ClientPacketSyncGatewayListMessageToPlayers
        // ##########################################################################################
        public static void ClientPacketSyncGatewayListMessageToPlayers(PCSyncGatewayListMessageToPlayers networkMessage)
        {
        }
    }
}
