// Stand-in for the host game's API.
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Datastructures
{
    /// <summary>A box (in 1/16 block units when read from json) with a rotation about Origin.</summary>
    public class RotatableCube : Cuboidf
    {
        public float RotateX, RotateY, RotateZ;
        public Vec3d Origin = new Vec3d(0.5, 0.5, 0.5);

        /// <summary>The box turned by its rotation about its origin.</summary>
        public Cuboidf RotatedCopy() => RotatedCopy(RotateX, RotateY, RotateZ, Origin);
    }
}
