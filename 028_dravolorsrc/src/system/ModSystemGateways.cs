/*
 * Keeps the server's gateway inventories, a map from block position to a one-slot InventoryGeneric
 * held in DravoLor.FullGatewayDictionary, in step with the world save. When the save game loads,
 * the stored bytes are rebuilt into inventories and the static map is replaced. When the world
 * saves, PackGateways turns each inventory into tree-attribute bytes and the whole map is
 * serialized under the same key. The load handler also hooks player joins so each joining player
 * is sent that packed map. TryToGetItemStackAttributes reads the attributes of the stack in a
 * gateway's slot.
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

namespace dravolor.src.system
{
    public class ModSystemGateways : ModSystem
    {
        private ICoreServerAPI _sapi;

        /// <summary>
        /// Loads only on the server, where the save game and player joins are handled.
        /// </summary>
        public override bool ShouldLoad(EnumAppSide forSide)
        {
            return forSide == EnumAppSide.Server;
        }

        public override void StartServerSide(ICoreServerAPI api)
        {
            this._sapi = api;
            api.Event.SaveGameLoaded += this.OnSaveGameLoading;
            api.Event.GameWorldSave += this.OnSaveGameSaving;
        }

        private void OnSaveGameLoading()
        {
            this.Mod.Logger.StoryEvent("Leyline essence gateways...");
            byte[] data = this._sapi.WorldManager.SaveGame.GetData("dravolor-gatewaydata");
            Dictionary<BlockPos, InventoryGeneric> dictionary = new Dictionary<BlockPos, InventoryGeneric>{ };
            // Each stored value is a TreeAttribute byte blob, rebuilt into a one-slot inventory
            // named after its position. A key already in the map is skipped, so the first entry
            // for a position wins. With no saved data the map is set to a new empty dictionary, so
            // later code sees a non-null map either way.
            if (data != null) { Dictionary<BlockPos, byte[]> dictionary2 = SerializerUtil.Deserialize<Dictionary<BlockPos, byte[]>>(data); foreach (KeyValuePair<BlockPos, byte[]> keyValuePair in dictionary2) { TreeAttribute newInv = new TreeAttribute{ }; newInv.FromBytes(keyValuePair.Value); if (!dictionary.ContainsKey(keyValuePair.Key)) { InventoryGeneric inventory = new InventoryGeneric(1, "storedgatewaypedestal-" + keyValuePair.Key?.ToString(), this._sapi); dictionary.Add(keyValuePair.Key, inventory); inventory.FromTreeAttributes(newInv); } } DravoLor.FullGatewayDictionary = dictionary; } else DravoLor.FullGatewayDictionary = new Dictionary<BlockPos, InventoryGeneric>();
            // Players get the live dictionary, serialized in the same format as the save data,
            // when they join.
            _sapi.Event.PlayerJoin += delegate (IServerPlayer player)
            {
                if (DravoLor.FullGatewayDictionary != null)
                {
                    RMHelpers.SendPacketPlayerGatewayListSyncAtLogin(player.Entity.World, player, SerializerUtil.Serialize(PackGateways()));
                }
            };
            RMReferences.Logger("<<<================================>>>");
            RMReferences.Logger("  Loading gateway data. (Valnetix Magic) ");
            RMReferences.Logger("<<<================================>>>");
        }

        /// <summary>The position-to-bytes map of every gateway inventory, as the save stores it.</summary>
        private static Dictionary<BlockPos, byte[]> PackGateways()
        {
            Dictionary<BlockPos, byte[]> dictionary = new Dictionary<BlockPos, byte[]>{ };
            // Every inventory is written into a fresh TreeAttribute and stored as bytes, giving
            // the position-to-bytes shape that the load handler reads back.
            foreach (KeyValuePair<BlockPos, InventoryGeneric> keyValuePair in DravoLor.FullGatewayDictionary) { TreeAttribute treeAttribute = new TreeAttribute{ }; keyValuePair.Value.ToTreeAttributes(treeAttribute); dictionary.Add(keyValuePair.Key, treeAttribute.ToBytes()); }
            return dictionary;
        }

        private void OnSaveGameSaving()
        {
            this.Mod.Logger.Event("Gateway network saved!");
            Dictionary<BlockPos, byte[]> dictionary = PackGateways();
            {
                byte[] bytes = SerializerUtil.Serialize(dictionary);
                // Stored under the same key that OnSaveGameLoading reads, so the two strings must
                // stay identical.
                _sapi.WorldManager.SaveGame.StoreData("dravolor-gatewaydata", bytes);
                RMReferences.Logger("<<<================================>>>");
                RMReferences.Logger("  Saved gateway data. (Valnetix Magic) ");
                RMReferences.Logger("<<<================================>>>");
            }
        }

        public ITreeAttribute TryToGetItemStackAttributes(BlockPos posIn)
        {
            ITreeAttribute treeAttribute = new TreeAttribute();
            // Slot 0's stack attributes are returned only when the map holds this position and the
            // slot has a stack. In every other case, including a null or empty map, the caller
            // gets a new empty TreeAttribute rather than null.
            if (DravoLor.FullGatewayDictionary != null) { if (DravoLor.FullGatewayDictionary.Count > 0) { if (DravoLor.FullGatewayDictionary.TryGetValue(posIn, out InventoryGeneric inventoryGeneric) && !inventoryGeneric[0].Empty) { treeAttribute = inventoryGeneric[0].Itemstack.Attributes; } } }
            return treeAttribute;
        }
    }
}
