// Stand-in for the host game's API.
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Common
{
    /// <summary>A plain particle spawn description; spawning it draws nothing in the stand-in.</summary>
    public class SimpleParticleProperties : IParticlePropertiesProvider
    {
        public SimpleParticleProperties() { }

        public SimpleParticleProperties(float minQuantity, float maxQuantity, int color, Vec3d minPos, Vec3d maxPos, Vec3f minVelocity, Vec3f maxVelocity, float lifeLength = 1, float gravityEffect = 1, float minSize = 1, float maxSize = 1, EnumParticleModel model = EnumParticleModel.Cube)
        {
            MinQuantity = minQuantity; AddQuantity = maxQuantity - minQuantity; Color = color;
            MinPos = minPos; AddPos = maxPos.SubCopy(minPos);
            MinVelocity = minVelocity; AddVelocity = new Vec3f(maxVelocity.X - minVelocity.X, maxVelocity.Y - minVelocity.Y, maxVelocity.Z - minVelocity.Z);
            LifeLength = lifeLength; GravityEffect = gravityEffect; MinSize = minSize; MaxSize = maxSize; ParticleModel = model;
        }

        public float MinQuantity;
        public Vec3d MinPos = new Vec3d();
        public Vec3f MinVelocity = new Vec3f();
        public float LifeLength;
        public float addLifeLength;
        public string ClimateColorMap, SeasonColorMap;
        public float WindAffectednes, Bounciness;
        public bool WithTerrainCollision = true;
        public float AddQuantity;
        public Vec3d AddPos = new Vec3d();
        public Vec3f AddVelocity = new Vec3f();
        public float GravityEffect = 1;
        public float MinSize = 1, MaxSize = 1;
        public int Color;
        public EnumParticleModel ParticleModel = EnumParticleModel.Cube;
        public bool ShouldDieInLiquid;
        public bool ShouldDieInAir;
        public bool ShouldSwimOnLiquid;
        /// <summary>Glow of the particles (HSV-packed light level).</summary>
        public int LightEmission;
        public bool SelfPropelled;
        public bool RandomVelocityChange;
        /// <summary>Glow and other vertex flags of the particles.</summary>
        public int VertexFlags;
        public EvolvingNatFloat OpacityEvolve;
        public EvolvingNatFloat SizeEvolve;
        /// <summary>Takes the particles' colour from this block.</summary>
        public Block ColorByBlock;
        public void Init(ICoreAPI api) { }
        public bool WindAffected;
        /// <summary>Spawned by the async particle manager.</summary>
        public bool Async;
        /// <summary>A copy whose vectors are its own.</summary>
        public SimpleParticleProperties Clone(IWorldAccessor worldForResolve)
        {
            var c = (SimpleParticleProperties)MemberwiseClone();
            c.MinPos = MinPos?.Clone(); c.AddPos = AddPos?.Clone(); c.MinVelocity = MinVelocity?.Clone(); c.AddVelocity = AddVelocity?.Clone();
            return c;
        }
    }
}
