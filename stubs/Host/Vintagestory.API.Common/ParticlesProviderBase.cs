// Stand-in for the host game's API.
using Vintagestory.API.Client;
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Common
{
    /// <summary>A base for particle providers: every property has a plain default, subclasses override what they shape.</summary>
    public abstract class ParticlesProviderBase : IParticlePropertiesProvider
    {
        public virtual bool Async => false;
        public virtual bool DieInLiquid => false;
        public virtual bool SwimOnLiquid => false;
        public virtual float GravityEffect => 1f;
        public virtual float LifeLength => 1f;
        public virtual float Quantity => 1f;
        public virtual float Size => 1f;
        public virtual Vec3d Pos => new Vec3d();
        public virtual EvolvingNatFloat SizeEvolve => null;
        public virtual EvolvingNatFloat OpacityEvolve => null;
        public virtual int VertexFlags => 0;
        public virtual EnumParticleModel ParticleModel => EnumParticleModel.Cube;
        public virtual int GetRgbaColor(ICoreClientAPI capi) => -1;
        public virtual Vec3f GetVelocity(Vec3d pos) => new Vec3f();
    }
}
