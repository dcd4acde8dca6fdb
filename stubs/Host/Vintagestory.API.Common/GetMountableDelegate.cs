// Stand-in for the host game's API.
using Vintagestory.API.Datastructures;

namespace Vintagestory.API.Common
{
    public delegate IMountableSeat GetMountableDelegate(IWorldAccessor world, TreeAttribute tree);
}
