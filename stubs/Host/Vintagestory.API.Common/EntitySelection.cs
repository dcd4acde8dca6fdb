// Stand-in for the host game's API.
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Common
{
    public class EntitySelection
    {
        public Entity Entity;
        public Vec3d Position;
        public BlockFacing Face;
        public Vec3d HitPosition;
        public int SelectionBoxIndex;
    }
}
