// Stand-in for the host game's API.
namespace Vintagestory.API.Server
{
    /// <summary>The server's stored data of every player it has seen, online or not.</summary>
    public interface IPlayerDataManager
    {
        IServerPlayerData GetPlayerDataByUid(string playerUid);
        IServerPlayerData GetPlayerDataByLastKnownName(string playerName);
    }
}
