// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    public interface IPlayer
    {
        string PlayerUID { get; }
        string PlayerName { get; }
        EntityPlayer Entity { get; }
        int ClientId { get; }
        string[] Privileges { get; }
        bool HasPrivilege(string privilegeCode);
        IWorldPlayerData WorldData { get; }
        IPlayerInventoryManager InventoryManager { get; }
        string RoleCode { get; }
        BlockSelection CurrentBlockSelection { get; }
        PlayerGroupMembership[] Groups { get; }
    }
}
