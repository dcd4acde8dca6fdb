/*
 * Places small, warm particles (red 230–254, green 190–214, blue 0–24) on a flat X/Z rectangle at
 * BasePos.Y, one per unit of QuantityMul. They have no velocity and no gravity, so each stays
 * where Pos put it while it shrinks and fades.
 */
using dravolor.src.client.particle.spelleffect;
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace dravolor.src.client.particle.spelleffect.toolresonator
{
    public class ParticleSpellEffectToolResonatorViewerRing2 : ParticlesProviderBase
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
        public override Vec3d Pos => new Vec3d(
    BasePos.X + rand.NextDouble() * AddPos.X,
    BasePos.Y,
    BasePos.Z + rand.NextDouble() * AddPos.Z
);

        /// <summary>
        /// QuantityMul starts at 0. For example, 3 gives 3 particles.
        /// </summary>
        public override float Quantity => 1 * QuantityMul;
        public override float Size => 0.25f;

/// <summary>
/// Together with the 0.25 size, the -0.2 factor makes these particles smaller and slower to shrink
/// than the -1 used by the area and burst effects.
/// </summary>
public override EvolvingNatFloat SizeEvolve
    => new EvolvingNatFloat(EnumTransformFunction.LINEAR, -0.2f);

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
/// With zero velocity and zero GravityEffect, the particle stays at its spawn point, and
/// AddVelocity is never read.
/// </summary>
public override Vec3f GetVelocity(Vec3d pos)
    => new Vec3f(
        0f,
        0f,
        0f
    );
    }
}
