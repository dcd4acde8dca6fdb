// Stand-in for the host game's API.
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Common
{
    /// <summary>A player interacts with an entity (mode 0 attack, 1 use).</summary>
    public delegate void PlayerInteractEntityDelegate(Entity entity, IPlayer byPlayer, ItemSlot slot, Vec3d hitPosition, int mode, ref EnumHandling handling);
}
