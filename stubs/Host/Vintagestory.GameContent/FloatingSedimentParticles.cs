// Stand-in for the host game's API.
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace Vintagestory.GameContent
{
    /// <summary>Sediment stirred up from the ground under water; spawning it draws nothing in the stand-in.</summary>
    public class FloatingSedimentParticles : IParticlePropertiesProvider
    {
        public Vec3d BasePos = new Vec3d();
        public Vec3d AddPos = new Vec3d();
        public BlockPos SedimentPos = new BlockPos();
        public Block SedimentBlock;
        public float quantity;
        public int waterColor;
    }
}
