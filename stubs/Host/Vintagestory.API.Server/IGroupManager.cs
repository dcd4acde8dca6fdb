// Stand-in for the host game's API.
namespace Vintagestory.API.Server
{
    public interface IGroupManager
    {
        PlayerGroup GetPlayerGroupByName(string name);
    }
}
