// Stand-in for the host game's API.
namespace Vintagestory.API.Client
{
    public enum EnumChannelState { NotFound, Registered, Connected }
}
