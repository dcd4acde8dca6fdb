// Stand-in for the host game's API.
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Common
{
    /// <summary>A particle set a block emits; the stand-in keeps the values and renders nothing.</summary>
    public class AdvancedParticleProperties : IParticlePropertiesProvider
    {
        public NatFloat[] HsvaColor;
        public NatFloat GravityEffect;
        public NatFloat[] PosOffset;
        public NatFloat[] Velocity;
        public NatFloat Quantity;
        public NatFloat Size;
        public EvolvingNatFloat SizeEvolve;
        public NatFloat LifeLength;
        public bool TerrainCollision = true;
        public EnumParticleModel ParticleModel;
        public float WindAffectednes;
        public float WindAffectednesAtPos;
        public Vec3d basePos = new Vec3d();
        public EvolvingNatFloat OpacityEvolve;
        public EvolvingNatFloat RedEvolve, GreenEvolve, BlueEvolve;
        public EvolvingNatFloat[] VelocityEvolve;
        /// <summary>Particles each particle spawns while it lives, and when it dies.</summary>
        public AdvancedParticleProperties[] SecondaryParticles, DeathParticles;
        public bool DieInAir;
        public bool DieInLiquid;
        public bool SwimOnLiquid;
        public int Color;
        public bool ColorByBlock;
        public bool SelfPropelled;
        public bool RandomVelocityChange;
        public int VertexFlags;
        public Vec3f baseVelocity = new Vec3f();

        public void Init(ICoreAPI api) { }

        /// <summary>A copy whose base position can be moved without touching this one.</summary>
        public AdvancedParticleProperties Clone()
        {
            var c = (AdvancedParticleProperties)MemberwiseClone();
            c.basePos = basePos?.Clone();
            c.baseVelocity = baseVelocity?.Clone();
            return c;
        }
    }
}
