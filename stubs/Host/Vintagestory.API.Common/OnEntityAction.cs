// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    public delegate void OnEntityAction(EnumEntityAction action, bool on, ref EnumHandling handled);
}
