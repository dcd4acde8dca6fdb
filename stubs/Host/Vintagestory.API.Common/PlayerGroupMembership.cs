// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    /// <summary>A player's membership of a player group.</summary>
    public class PlayerGroupMembership
    {
        public int GroupUid;
        public string GroupName;
    }
}
