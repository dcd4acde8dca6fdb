/*
 * Places larger warm particles (red 230–254, green 190–214, blue 0–24) on a flat X/Z rectangle at
 * BasePos.Y, thirty per unit of QuantityMul. They have no velocity and no gravity, so each stays
 * in place while it shrinks and fades.
 */
using dravolor.src.client.particle.spelleffect;
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace dravolor.src.client.particle.spelleffect.toolresonator
{
    public class ParticleSpellEffectToolResonatorViewerRing4 : ParticlesProviderBase
    {
        private Random rand = new Random();
        private Random rand1 = new Random();
        private Random rand2 = new Random();
        private Random rand3 = new Random();
        private Random rand4 = new Random();

        public Vec3d BasePos = new Vec3d();
        public Vec3d AddPos = new Vec3d();
        public Vec3f AddVelocity = new Vec3f();
        public float QuantityMul;

        public bool Async => true;

        public override bool DieInLiquid => false;
        public override float GravityEffect => 0f;
        public override float LifeLength => 0.5f;
        public override bool SwimOnLiquid => true;
        /// <summary>
        /// AddPos.Y is ignored, so the height is always BasePos.Y.
        /// </summary>
        public override Vec3d Pos => new Vec3d(
    BasePos.X + rand.NextDouble() * AddPos.X,
    BasePos.Y,
    BasePos.Z + rand.NextDouble() * AddPos.Z
);

        /// <summary>
        /// QuantityMul starts at 0. For example, 0.1 gives 3 particles.
        /// </summary>
        public override float Quantity => 30 * QuantityMul;
        public override float Size => 0.75f;

public override EvolvingNatFloat SizeEvolve
    => new EvolvingNatFloat(EnumTransformFunction.LINEAR, -1);

public override EvolvingNatFloat OpacityEvolve
    => new EvolvingNatFloat(EnumTransformFunction.QUADRATIC, -16);

        public override int VertexFlags => 0xFA;

        public override int GetRgbaColor(ICoreClientAPI capi)
        {
            int red = 0, green = 0, blue = 0, alpha = 0;
            red   = (230 + capi.World.Rand.Next(25));
            green = (190 + capi.World.Rand.Next(25));
            blue  = (0   + capi.World.Rand.Next(25));
            alpha = (220 + capi.World.Rand.Next(35));

            return ColorUtil.ToRgba(alpha, red, green, blue);
        }

/// <summary>
/// With zero velocity and zero GravityEffect, the particle stays put, and AddVelocity is never
/// read.
/// </summary>
public override Vec3f GetVelocity(Vec3d pos)
    => new Vec3f(
        0f,
        0f,
        0f
    );
    }
}
