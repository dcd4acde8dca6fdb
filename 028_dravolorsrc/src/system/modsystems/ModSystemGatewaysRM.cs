/*
 * Keeps the gateway inventories in DravoLor.FullGatewayDictionary in step with the world
 * save, on the server only. When the save loads, the stored bytes are unpacked into one
 * single-slot InventoryGeneric per block position. A join handler is also attached that forwards
 * the current gateway data to each player. On each world save the whole dictionary is packed back into
 * bytes, but only if MarkGatewayDataDirty has set the static flag since the last save.
 * TryToGetItemStackAttributes reads the stored stack's attributes for a position.
 */
using System.Collections.Generic;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace dravolor.src.system.modsystems
{
    /// <summary>
    /// ModSystem for reservoir/gateway logic simulation. Extends ModSystem base class.
    /// </summary>
    public class ModSystemGatewaysRM : ModSystem
    {
        private ICoreServerAPI _sapi;
        /// <summary>
        /// Static so MarkGatewayDataDirty can be called without an instance; it is cleared only
        /// after the data is stored in OnSaveGameSaving.
        /// </summary>
        private static bool GatewayDataDirty;


        // Only called on server and client
        public override bool ShouldLoad(EnumAppSide forSide)
        {
            return forSide == EnumAppSide.Server; //Only load on server by internal command here
        }
        
        public override void StartServerSide(ICoreServerAPI api)
        {
            _sapi = api;
            // Loading fills the dictionary that saving later walks, and also attaches the player
            // join handler.
            api.Event.SaveGameLoaded += OnSaveGameLoading;
            api.Event.GameWorldSave += OnSaveGameSaving;
        }

        private void OnSaveGameLoading()
        {
            Mod.Logger.StoryEvent("Leyline essence gateways...");
            byte[] data = _sapi.WorldManager.SaveGame.GetData("dravolor-gatewaydata");
            Dictionary<BlockPos, InventoryGeneric> fullGatewayDictionary = new Dictionary<BlockPos, InventoryGeneric>();

            if (data != null)
            {
                // Each value is one inventory serialized as TreeAttribute bytes, the same format
                // OnSaveGameSaving writes.
                Dictionary<BlockPos, byte[]> dictionaryPosInventory = SerializerUtil.Deserialize<Dictionary<BlockPos, byte[]>>(data);
                
                foreach (var kvp in dictionaryPosInventory)
                {
                    TreeAttribute tree = new TreeAttribute();
                    tree.FromBytes(kvp.Value);

                    // Keeps the first inventory for a position and skips any later entry with an
                    // equal key.
                    if (!fullGatewayDictionary.ContainsKey(kvp.Key))
                    {
                        // One slot per gateway; TryToGetItemStackAttributes reads slot 0.
                        var inv = new InventoryGeneric(1, "storedgatewaypedestal-" + kvp.Key?.ToString(), _sapi);
                        fullGatewayDictionary.Add(kvp.Key, inv);
                        inv.FromTreeAttributes(tree);
                    }
                }
                DravoLor.FullGatewayDictionary = fullGatewayDictionary;
            }
            else DravoLor.FullGatewayDictionary = new Dictionary<BlockPos, InventoryGeneric>();

            // The handler packs the dictionary's current contents and sends them to each player
            // once they are playing.
            _sapi.Event.PlayerNowPlaying += (player =>
            {
                if (DravoLor.FullGatewayDictionary != null)
                    RMHelpers.SendPacketPlayerGatewayListSyncAtLogin(player.Entity.World, player, SerializeGateways());
            });

            RMReferences.Logger("<<<================================>>>");
            RMReferences.Logger("  Loading gateway data. (Valnetix Magic) ");
            RMReferences.Logger("<<<================================>>>");
        }

        private void OnSaveGameSaving()
        {
            // Without a MarkGatewayDataDirty call since the last save, the previously stored bytes
            // under the key stay unchanged.
            if (!GatewayDataDirty) return;

            Mod.Logger.Event("Gateway network saved!");

            byte[] data = SerializeGateways();
            
            _sapi.WorldManager.SaveGame.StoreData("dravolor-gatewaydata", data);
            GatewayDataDirty = false;

            RMReferences.Logger("<<<================================>>>");
            RMReferences.Logger("  Saved gateway data. (Valnetix Magic) ");
            RMReferences.Logger("<<<================================>>>");
        }

        /// <summary>
        /// Packs every gateway inventory into the bytes that the save stores and a joining player
        /// receives.
        /// </summary>
        private static byte[] SerializeGateways()
        {
            Dictionary<BlockPos, byte[]> dictionaryPosInventory =
                new Dictionary<BlockPos, byte[]>();

            foreach (var kvp in DravoLor.FullGatewayDictionary)
            {
                TreeAttribute tree = new TreeAttribute();
                kvp.Value.ToTreeAttributes(tree);
                dictionaryPosInventory.Add(kvp.Key, tree.ToBytes());
            }
            return SerializerUtil.Serialize(dictionaryPosInventory);
        }

        public ITreeAttribute TryToGetItemStackAttributes(BlockPos posIn)
        {
            ITreeAttribute attributes = new TreeAttribute();
            // Returns a fresh empty tree when the dictionary is null or empty, the position has no
            // entry, or slot 0 is empty; otherwise it returns the stored stack's Attributes.
            if (DravoLor.FullGatewayDictionary != null && DravoLor.FullGatewayDictionary.Count > 0)
            {
                if (DravoLor.FullGatewayDictionary.TryGetValue(posIn, out InventoryGeneric Inv) && !Inv[0].Empty)
                {
                    attributes = Inv[0].Itemstack.Attributes;
                }
            }

            return attributes;
        }
        
        public static void MarkGatewayDataDirty() => GatewayDataDirty = true;
    }

}
