// Stand-in for the host game's API.
namespace Vintagestory.API.Server
{
    public enum EnumClientState { Offline, Connecting, Connected, Playing, Queued }
}
