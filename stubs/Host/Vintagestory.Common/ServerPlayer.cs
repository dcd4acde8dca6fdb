// Stand-in for the host game's API.
using System;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Server;
using Vintagestory.API.Util;

namespace Vintagestory.Common
{
    /// <summary>A joined player on the stand-in server. Messages sent to it are kept in Messages.</summary>
    public class ServerPlayer : IServerPlayer
    {
        public string PlayerUID { get; set; }
        public string PlayerName { get; set; }
        EntityPlayer entity;
        /// <summary>The player's entity; its controls are the ones WorldData.EntityControls reads, as on the host.</summary>
        public EntityPlayer Entity { get => entity; set { entity = value; if (value != null) World.EntityControls = value.Controls; } }
        public int ClientId { get; set; }
        public ServerPlayerData Data { get; } = new ServerPlayerData();

        public ServerPlayer() { Data.RoleChanged = role => Role = role; }

        public IServerPlayerData ServerData => Data;
        /// <summary>The player's own spawn point, null for the world's.</summary>
        public PlayerSpawnPos SpawnPosition;
        public void SetSpawnPosition(PlayerSpawnPos pos) => SpawnPosition = pos;
        public WorldPlayerData World { get; } = new WorldPlayerData();
        public IWorldPlayerData WorldData => World;
        public PlayerInventoryManager Inventory { get; set; }
        public IPlayerInventoryManager InventoryManager => Inventory;
        public EnumClientState ConnectionState { get; set; } = EnumClientState.Playing;
        /// <summary>
        /// The IP address, language code and ping are fixed values here, while on the host they
        /// come from the player's client connection.
        /// </summary>
        public string IpAddress => "127.0.0.1";
        public string LanguageCode => "en";
        public float Ping => 0;
        public int CurrentChunkSentRadius { get; set; }
        public IPlayerRole Role { get; set; }
        public string RoleCode => Role?.Code ?? Data.RoleCode;
        public BlockSelection CurrentBlockSelection { get; set; }
        public readonly List<PlayerGroupMembership> GroupMemberships = new List<PlayerGroupMembership>();
        public PlayerGroupMembership[] Groups => GroupMemberships.ToArray();
        public readonly List<string> Messages = new List<string>();
        public readonly Dictionary<string, byte[]> ModData = new Dictionary<string, byte[]>();
        public Func<string, IPlayerRole> RoleLookup;
        public Action<ServerPlayer> OnDisconnect;
        public bool IsAdmin => RoleCode == "admin";

        public string[] Privileges => IsAdmin ? Privilege.AllCodes() : (Role?.Privileges ?? new List<string>()).Concat(Data.PermaPrivileges).Except(Data.DeniedPrivileges).ToArray();

        public bool HasPrivilege(string privilegeCode)
        {
            if (Data.DeniedPrivileges.Contains(privilegeCode)) return false;
            return IsAdmin || Data.PermaPrivileges.Contains(privilegeCode) || (Role?.Privileges?.Contains(privilegeCode) ?? false);
        }

        /// <summary>
        /// The message is only recorded in Messages, where the host would send it to the player's
        /// client as chat; the group, chat type and data arguments are ignored.
        /// </summary>
        public void SendMessage(int groupId, string message, EnumChatType chatType, string data = null) { lock (Messages) Messages.Add(message); }
        public void SendLocalisedMessage(int groupId, string message, params object[] args) => SendMessage(groupId, Vintagestory.API.Config.Lang.Get(message, args), EnumChatType.Notification);
        public void SendIngameError(string code, string message = null, params object[] langparams) { lock (Messages) Messages.Add(message ?? code); }
        public void Disconnect() => Disconnect(null);
        public event OnEntityAction InWorldAction;
        /// <summary>The player switches a control: the InWorldAction handlers, then the entity's controls.</summary>
        public void TriggerInWorldAction(EnumEntityAction action, bool on)
        {
            var handled = EnumHandling.PassThrough;
            InWorldAction?.Invoke(action, on, ref handled);
            if (handled == EnumHandling.PassThrough) Entity?.Controls.PerformAction(action, on);
        }
        /// <summary>
        /// The disconnect message is ignored and nothing reaches a client; this only marks the
        /// player offline and calls OnDisconnect.
        /// </summary>
        public void Disconnect(string message) { ConnectionState = EnumClientState.Offline; OnDisconnect?.Invoke(this); }

        public void SetModData<T>(string key, T data) => ModData[key] = SerializerUtil.Serialize(data);
        public T GetModData<T>(string key, T defaultValue = default) => ModData.TryGetValue(key, out var b) ? SerializerUtil.Deserialize<T>(b) : defaultValue;
        public void SetModdata(string key, byte[] data) => ModData[key] = data;
        public byte[] GetModdata(string key) => ModData.TryGetValue(key, out var b) ? b : null;
        public void RemoveModdata(string key) => ModData.Remove(key);
        /// <summary>
        /// Empty in this stub, whereas the host sends the player's data to clients.
        /// </summary>
        public void BroadcastPlayerData(bool sendInventory = false) { }

        /// <summary>Adds (or replaces) one of the player's inventories, by its id.</summary>
        public void SetInventory(InventoryBase inv) => Inventory.Inventories[inv.InventoryID] = inv;

        public void SetRole(string roleCode)
        {
            Data.RoleCode = roleCode;
            Role = RoleLookup?.Invoke(roleCode) ?? new PlayerRole { Code = roleCode, Name = roleCode };
        }
    }
}
