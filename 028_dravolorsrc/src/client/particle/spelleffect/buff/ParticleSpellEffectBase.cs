/*
 * Holds the shared, configurable setup for buff spell-effect particles. Public modifier fields set
 * quantity, size, life length, gravity, vertex flags, the evolve factors and one fixed RGBA
 * colour. Subclasses override Pos and GetVelocity to change where particles spawn and how they
 * move. By default, particles appear on a flat X/Z rectangle at height BasePos.Y and rise.
 */
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace dravolor.src.client.particle.spelleffect.buff
{
    public class ParticleSpellEffectBase : ParticlesProviderBase
    {
        public float QuantityModifier = 1f;
        public float SizeModifier = 0.5f;
        public float LifeLengthModifier = 0.5f;
        public int VertexFlagsModifier = 0xFA;
        public float GravityEffectModifier = 0.0f;
        public int RedColor = 0xFF;
        public int GreenColor = 0xFF;
        public int BlueColor = 0xFF;
        public int AlphaColor = 0xFF;

        /// <summary>
        /// These become the factors of the quadratic opacity curve and the linear size curve built
        /// below.
        /// </summary>
        public float OpacityEvolveModifier = -16;
        public float SizeEvolveModifier = -1;

        protected Random rand = new Random();
        protected Random rand1 = new Random();
        protected Random rand2 = new Random();
        protected Random rand3 = new Random();
        protected Random rand4 = new Random();

        public Vec3d BasePos = new Vec3d();
        public Vec3d AddPos = new Vec3d();
        public Vec3f AddVelocity = new Vec3f();
        public bool Async => true;

        public override bool DieInLiquid => false;
        public override float GravityEffect => GravityEffectModifier;
        public override float LifeLength => LifeLengthModifier;
        public override bool SwimOnLiquid => true;
        /// <summary>
        /// AddPos.Y is ignored, so spawns lie on a flat plane at BasePos.Y. For example, AddPos (2,
        /// 5, 2) spreads them over 2 by 2 with no height.
        /// </summary>
        public override Vec3d Pos => new Vec3d(
    BasePos.X + rand.NextDouble() * AddPos.X,
    BasePos.Y,
    BasePos.Z + rand.NextDouble() * AddPos.Z
);

        public override float Quantity => QuantityModifier;
        public override float Size => SizeModifier;
        public override EvolvingNatFloat SizeEvolve => new EvolvingNatFloat(EnumTransformFunction.LINEAR, SizeEvolveModifier);
        public override EvolvingNatFloat OpacityEvolve => new EvolvingNatFloat(EnumTransformFunction.QUADRATIC, OpacityEvolveModifier);
        public override int VertexFlags => VertexFlagsModifier;

        /// <summary>
        /// Every call returns the same colour, taken from the four channel fields. ToRgba takes
        /// alpha first.
        /// </summary>
        public override int GetRgbaColor(ICoreClientAPI capi)
        {
            int red = 0, green = 0, blue = 0, alpha = 0;
            red = (RedColor);
            green = (GreenColor);
            blue = (BlueColor);
            alpha = (AlphaColor);

            return ColorUtil.ToRgba(alpha, red, green, blue);
        }

/// <summary>
/// The velocity points straight up, at 0.5 to 0.6 plus AddVelocity.Y. For example, 0.2 gives 0.7 to
/// 0.8. AddVelocity X and Z are not used.
/// </summary>
public override Vec3f GetVelocity(Vec3d pos)
    => new Vec3f(
        0f,
        0.100f * (float)rand.NextDouble() + 0.5f + AddVelocity.Y,
        0f
    );
    }

}
