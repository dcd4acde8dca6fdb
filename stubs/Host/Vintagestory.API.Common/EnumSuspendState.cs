// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    public enum EnumSuspendState { Ready, Wait, Suspended }
}
