// Stand-in for the host game's API.
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Server
{
    public interface IServerPlayer : IPlayer
    {
        EnumClientState ConnectionState { get; }
        IServerPlayerData ServerData { get; }
        /// <summary>Sets the player's own spawn point (null: back to the world's).</summary>
        void SetSpawnPosition(PlayerSpawnPos pos);
        string IpAddress { get; }
        string LanguageCode { get; }
        float Ping { get; }
        IPlayerRole Role { get; set; }
        /// <summary>Where the player respawns: the world's default spawn.</summary>
        FuzzyEntityPos GetSpawnPosition(bool consumeSpawn)
        {
            var p = Entity?.World?.DefaultSpawnPosition;
            return p == null ? new FuzzyEntityPos() : new FuzzyEntityPos(p.X, p.Y, p.Z);
        }
        int CurrentChunkSentRadius { get; set; }
        void SendMessage(int groupId, string message, EnumChatType chatType, string data = null);
        /// <summary>Sends the translation of the lang key, with the arguments formatted in.</summary>
        void SendLocalisedMessage(int groupId, string message, params object[] args);
        void SendIngameError(string code, string message = null, params object[] langparams);
        void Disconnect();
        void Disconnect(string message);
        void SetModData<T>(string key, T data);
        T GetModData<T>(string key, T defaultValue = default);
        void SetModdata(string key, byte[] data);
        byte[] GetModdata(string key);
        void RemoveModdata(string key);
        void BroadcastPlayerData(bool sendInventory = false);
        void SetRole(string roleCode);
        /// <summary>Raised when the player switches a control.</summary>
        event OnEntityAction InWorldAction;
    }
}
