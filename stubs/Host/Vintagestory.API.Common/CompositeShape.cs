// Stand-in for the host game's API.
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Common
{
    /// <summary>The shape a block is drawn with: its asset location and rotation in degrees.</summary>
    public class CompositeShape
    {
        public AssetLocation Base;
        public float rotateX, rotateY, rotateZ;
        public bool VoxelizeTexture;
        public Vec3f RotateXYZCopy => new Vec3f(rotateX, rotateY, rotateZ);
    }
}
