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
        public float offsetX, offsetY, offsetZ;
        /// <summary>Shape elements left out when meshing.</summary>
        public string[] IgnoreElements;
        public string[] SelectiveElements;
        public int? QuantityElements;
        public CompositeShape Clone() => new CompositeShape { Base = Base?.Clone(), rotateX = rotateX, rotateY = rotateY, rotateZ = rotateZ, VoxelizeTexture = VoxelizeTexture, offsetX = offsetX, offsetY = offsetY, offsetZ = offsetZ, IgnoreElements = (string[])IgnoreElements?.Clone() };
        /// <summary>Loads a shape asset (as Shape.TryGet).</summary>
        public Shape TryGet(ICoreAPI api, AssetLocation shapePath) => Shape.TryGet(api, shapePath);
        public Shape TryGet(ICoreAPI api, string shapePath) => Shape.TryGet(api, shapePath);
        public override string ToString() => Base?.ToString();
        public Vec3f RotateXYZCopy => new Vec3f(rotateX, rotateY, rotateZ);
    }
}
