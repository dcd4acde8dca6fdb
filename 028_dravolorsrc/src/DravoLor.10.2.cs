/*
 * Drops one gateway from the shared static gateway dictionary and pushes an updated list out,
 * ensures a player owns a void vault inventory, and removes Harmony patches when the mod is
 * disposed. Gateway removal and resync run in one call, and the serialized list is rebuilt from
 * every entry left after the removal.
 */
using Vintagestory.Server;
using Vintagestory.API.Common;
using Vintagestory.GameContent;
using System.Collections.Generic;
using HarmonyLib;
using System;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Path = System.IO.Path;
using File = System.IO.File;
using dravolor.src.system;
using dravolor.src.system.craftingtables.thaumicworkbench.inventory;
using dravolor.src.system.enums;
using dravolor.src.system.interfaces;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Client;
using Vintagestory.API.Util;
using Vintagestory.Common;

namespace dravolor.src
{
    public partial class DravoLor : ModSystem
    {
        public static void RemoveFullGatewayInfoToDictionary(BlockPos posIn, ICoreAPI apiIn)
            {
            // With no dictionary yet, nothing is removed and no sync is sent.
            if (FullGatewayDictionary != null)
            {
                // A position not in the dictionary is skipped, but the sync below still runs.
                if (FullGatewayDictionary.ContainsKey(posIn))
                {
                    FullGatewayDictionary.Remove(posIn);
                }

                if (apiIn.World.Side.IsClient())
                {
                    RMHelpers.SendPacketClientPlayerGatewayListSyncToPlayers(apiIn.World);
                }

                if (apiIn.World.Side.IsServer())
                {
                    // Each remaining gateway is written into its own TreeAttribute and stored as
                    // bytes under its BlockPos, so the whole map can be serialized in one step.
                    var fullGatewayConvertedForTransferSerialized = new Dictionary<BlockPos, byte[]>();
                    foreach(var selectedGateway in FullGatewayDictionary)
                    {
                        var treeAtt = new TreeAttribute();
                        selectedGateway.Value.ToTreeAttributes(treeAtt);
                        fullGatewayConvertedForTransferSerialized.Add(selectedGateway.Key, treeAtt.ToBytes());
                    }
                    var packetData = SerializerUtil.Serialize(fullGatewayConvertedForTransferSerialized);
                    // The sync call gets an empty recipient array along with the packet bytes.
                    var noRecipientPlayers = new IServerPlayer[]
                    {
                    };
                    RMHelpers.SendPacketPlayerGatewayListSyncAtLogin(apiIn.World, noRecipientPlayers, packetData);
                }
            }
        
        }

        public void RunVoidVaultPlayerInventory(IPlayer player)
        {
            if (player is null)
            {
                return;
            }

            var playerInv = player.InventoryManager as PlayerInventoryManager;
            // Null here means no inventory with this ID exists, or the one found is not an
            // InventoryPlayerVoidVaultRM, so a new one is built.
            var voidVaultInventory = playerInv.GetOwnInventory("voidvault") as InventoryPlayerVoidVaultRM;
            if (voidVaultInventory is null)
            {
                try
                {
                    voidVaultInventory = new InventoryPlayerVoidVaultRM("voidvault", player.PlayerUID, player.Entity.Api);
                    // The inventory is registered under its own InventoryID. Exceptions from
                    // construction or Add are logged below and not rethrown.
                    playerInv.Inventories.Add(voidVaultInventory.InventoryID, voidVaultInventory);
                }
                catch (Exception e)
                {
                    Mod.Logger.Error("Could not create void vault inventory for player {0}: {1}", player.PlayerUID, e);
                }
            }
        }

        public override void Dispose()
        {
            // Removes only the patches made under this mod's ID. Nothing happens if harmony is
            // null.
            harmony?.UnpatchAll(Mod.Info.ModID);
        }
    }
}
