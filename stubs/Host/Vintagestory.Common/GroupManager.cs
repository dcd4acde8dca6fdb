// Stand-in for the host game's API.
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Server;

namespace Vintagestory.Common
{
    /// <summary>The server's player groups; a member added is told of the group in its Groups and counted among the group's online players.</summary>
    public class GroupManager : IGroupManager
    {
        public readonly List<PlayerGroup> PlayerGroups = new List<PlayerGroup>();

        public PlayerGroup GetPlayerGroupByName(string name) => PlayerGroups.FirstOrDefault(g => g.Name == name);

        public PlayerGroup AddPlayerGroup(string name, string ownerUid = null)
        {
            var group = new PlayerGroup { Uid = PlayerGroups.Count + 1, Name = name, OwnerUID = ownerUid };
            PlayerGroups.Add(group);
            return group;
        }

        public void AddMember(PlayerGroup group, ServerPlayer player)
        {
            if (player.GroupMemberships.Any(m => m.GroupUid == group.Uid)) return;
            player.GroupMemberships.Add(new PlayerGroupMembership { GroupUid = group.Uid, GroupName = group.Name });
            group.OnlinePlayers.Add(player);
        }
    }
}
