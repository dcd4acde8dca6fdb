/*
 * Throws warm particles, with red 230–254, green 190–214 and blue 0–24, out of a full 3D box. Each
 * gets a random sideways speed as well as a lift. The emitter sends thirty particles per unit of
 * QuantityMul. A caller sets BasePos, AddPos, AddVelocity and QuantityMul, and Pos and GetVelocity
 * are rolled again for each particle.
 */
using dravolor.src.client.particle.spelleffect;
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace dravolor.src.client.particle.spelleffect.toolresonator
{
    public class ParticleSpellEffectToolResonatorViewerBurst : ParticlesProviderBase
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
        /// The spread covers all three axes, including height, anywhere from BasePos to BasePos +
        /// AddPos.
        /// </summary>
        public override Vec3d Pos => new Vec3d(
    BasePos.X + rand.NextDouble() * AddPos.X,
    BasePos.Y + rand.NextDouble() * AddPos.Y,
    BasePos.Z + rand.NextDouble() * AddPos.Z
);

        /// <summary>
        /// QuantityMul starts at 0, so nothing is requested until it is set. For example, 2 gives
        /// 60.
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
/// X and Z each get a random value from -0.5 to 0.5 plus AddVelocity, and Y gets 0.5 to 0.6 plus
/// AddVelocity.Y. For example, AddVelocity (1, 0, 0) gives an x speed of 0.5 to 1.5.
/// </summary>
public override Vec3f GetVelocity(Vec3d pos)
    => new Vec3f(
        1f * (float)rand.NextDouble() - 0.5f + AddVelocity.X,
        0.1f * (float)rand.NextDouble() + 0.5f + AddVelocity.Y,
        1f * (float)rand.NextDouble() - 0.5f + AddVelocity.Z
    );
    }
}
