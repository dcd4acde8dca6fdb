// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    public enum EnumLogType { Chat, Event, StoryEvent, Build, VerboseDebug, Debug, Notification, Warning, Error, Fatal, Audit, Worldgen }
}
