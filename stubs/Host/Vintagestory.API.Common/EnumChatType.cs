// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    public enum EnumChatType { CommandSuccess, CommandError, OwnMessage, OthersMessage, JoinLeave, AllGroups, GroupInvite, Notification, Macro }
}
