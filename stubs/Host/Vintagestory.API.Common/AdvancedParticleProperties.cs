// Stand-in for the host game's API.
using System.Linq;
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Common
{
    /// <summary>A particle set a block emits; the stand-in keeps the values and renders nothing.</summary>
    public class AdvancedParticleProperties : IParticlePropertiesProvider
    {
        public NatFloat[] HsvaColor;
        public NatFloat GravityEffect;
        /// <summary>A new set spawns one particle of size 1 living 1 second at its base position.</summary>
        public NatFloat[] PosOffset = { NatFloat.createUniform(0, 0), NatFloat.createUniform(0, 0), NatFloat.createUniform(0, 0) };
        public NatFloat[] Velocity;
        public NatFloat Quantity = NatFloat.createUniform(1, 0);
        public NatFloat Size = NatFloat.createUniform(1, 0);
        public EvolvingNatFloat SizeEvolve;
        public NatFloat LifeLength = NatFloat.createUniform(1, 0);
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

        /// <summary>A copy whose base position and numbers can be changed without touching this one.</summary>
        public AdvancedParticleProperties Clone()
        {
            var c = (AdvancedParticleProperties)MemberwiseClone();
            c.PosOffset = PosOffset?.Select(n => n?.Clone()).ToArray();
            c.Quantity = Quantity?.Clone();
            c.Size = Size?.Clone();
            c.LifeLength = LifeLength?.Clone();
            c.basePos = basePos?.Clone();
            c.baseVelocity = baseVelocity?.Clone();
            return c;
        }
    }
}
