// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    public delegate bool ActionBoolReturn<T>(T t);
}
