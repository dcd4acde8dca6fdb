/*
 * Defines a particle source for short upward bursts whose colour band is chosen by a set of tier
 * flags. The caller supplies position, quantity and drift through public fields. Each read of Pos
 * picks a fresh random point in the box from BasePos to BasePos + AddPos, and each velocity is a
 * small random spread pushed upward and offset by AddVelocity. Particles ignore gravity, live 1.5
 * seconds and shrink and fade over that time. When several flags are set, the last matching branch
 * in GetRgbaColor decides the colour.
 */
using Vintagestory.API.Client;
using Vintagestory.API.MathTools;

namespace dravolor.src.client
{

    /// <summary>
    /// Particle effect for item inertia bursts, generating particles that rise upward with tier-dependent colors.
    /// </summary>
    public class ParticleItemInertBurst : Vintagestory.API.Common.ParticlesProviderBase
    {
        /// <summary>
        /// Flag indicating that this particle effect is for the lowest tier activity level of the monitoring aura
        /// </summary>
        public bool IsAuraTier1;

        /// <summary>
        /// Flag indicating that this particle effect is for the low tier activity level of the monitoring aura
        /// </summary>
        public bool IsAuraTier2;

        /// <summary>
        /// Flag indicating that this particle effect is for the middle tier activity level of the monitoring aura
        /// </summary>
        public bool IsAuraTier3;

        /// <summary>
        /// Flag indicating that this particle effect is for the highest tier activity level of the monitoring aura
        /// </summary>
        public bool IsAuraTier4;

        /// <summary>
        /// Flag indicating that this particle effect is a complete failure of a spell
        /// </summary>
        public bool IsAuraFailure;
        
        /// <summary>
        /// Quantity multiplier used when setting the emitter quantity.
        /// Set externally to control emitter quantity.
        /// </summary>
        public float QuantityMul;

        /// <summary>
        /// rand serves position, velocity and the tier 1 colour channels; rand1 to rand4 serve the
        /// other colour channels and the opacity.
        /// </summary>
        private System.Random rand = new System.Random();
        private System.Random rand1 = new System.Random();
        private System.Random rand2 = new System.Random();
        private System.Random rand3 = new System.Random();
        private System.Random rand4 = new System.Random();
        /// <summary>
        /// Base position vector for particle emission.
        /// </summary>
        public Vec3d BasePos = new Vec3d(0,0,0);
        /// <summary>
        /// Additional position offset vector for particle scatter.
        /// </summary>
        public Vec3d AddPos = new Vec3d(0,0,0);
        /// <summary>
        /// Additional velocity vector for wind drift.
        /// </summary>
        public Vec3f AddVelocity = new Vec3f(0,0,0);

        /// <summary>
        /// Indicates that particles are generated asynchronously.
        /// </summary>
        public bool Async => true;

        /// <summary>
        /// Indicates that particles should not be removed when floating on liquid.
        /// </summary>
        public override bool DieInLiquid => false;

        /// <summary>
        /// Gravity effect multiplier for particle motion.
        /// Zero means only the velocity drives the upward drift.
        /// </summary>
        public override float GravityEffect => 0.0f;

        /// <summary>
        /// Maximum lifetime of each particle in seconds.
        /// </summary>
        public override float LifeLength => 1.5f;

        /// <summary>
        /// Indicates that particles can swim on liquid surfaces.
        /// </summary>
        public override bool SwimOnLiquid => true;

        /// <summary>
        /// Compute particle position with a random offset between zero and AddPos on each axis.
        /// </summary>
        public override Vec3d Pos => new System.Func<Vec3d>(() => {
            // The Func wrapper is invoked on every get, so each read yields a new point; for
            // BasePos (10, 5, 10) and AddPos (1, 0, 1), X and Z land in [10, 11) and Y stays at 5.
            return new Vec3d(BasePos.X + rand.NextDouble() * AddPos.X,
                             BasePos.Y + rand.NextDouble() * AddPos.Y,
                             BasePos.Z + rand.NextDouble() * AddPos.Z);
        })();

        /// <summary>
        /// Determines how many particles per emission. Multiplied by QuantityMul
        /// so callers can control output. Default is 1 particle per emission at QuantityMul=1.
        /// </summary>
        public override float Quantity => 1f * QuantityMul;

        /// <summary>
        /// Base size of particles.
        /// </summary>
        public override float Size => 1;

        /// <summary>
        /// Size evolution over lifetime, using a linear function for shrinking.
        /// </summary>
        public override EvolvingNatFloat SizeEvolve => new EvolvingNatFloat(EnumTransformFunction.LINEAR, -1);

        /// <summary>
        /// Opacity evolution over lifetime, using a quadratic fade-out function.
        /// </summary>
        public override EvolvingNatFloat OpacityEvolve => new EvolvingNatFloat(EnumTransformFunction.QUADRATIC, -16);

        /// <summary>
        /// Vertex flags used for rendering.
        /// </summary>
        public override int VertexFlags => 250;

        /// <summary>
        /// Gets the particle color as RGBA value, chosen randomly within a range that depends on the aura tier.
        /// </summary>
        public override int GetRgbaColor(ICoreClientAPI capi)
        {
            // All channels start at 0, so with no flag set the result is fully transparent black.
            int rndrd = 0;
            int rndrg = 0;
            int rndrb = 0;
            int rndopacity = 0;


            // Random.Next(n) returns 0 to n - 1, so tier 1 gives every colour channel 130 to 254,
            // light random colours, with opacity 220 to 254.
            if (IsAuraTier1)
            {
                rndrd = 130 + rand.Next(125);
                rndrg = 130 + rand.Next(125);
                rndrb = 130 + rand.Next(125);
                rndopacity = 220 + rand4.Next(35);
            }

            // These are separate ifs rather than else-if, so a later flag overwrites an earlier
            // one; tier 2 keeps red and blue at 0 to 9 and green at 130 to 254.
            if (IsAuraTier2)
            {
                rndrd = 0 + rand1.Next(1*10);
                rndrg = 130 + rand1.Next(125);
                rndrb = 0 + rand1.Next(1*10);
                rndopacity = 220 + rand4.Next(35);
            }

            // Tier 3: red 0 to 124, green and blue 130 to 254.
            if (IsAuraTier3)
            {
                rndrd = 0 + rand1.Next(25*5);
                rndrg = 130 + rand2.Next(125);
                rndrb = 130 + rand3.Next(125);
                rndopacity = 220 + rand4.Next(35);
            }

            // Tier 4: red and blue 130 to 254, with green fixed.
            if (IsAuraTier4)
            {
                rndrd = 130 + rand1.Next(125);
                // Next(0) always returns 0, so green is exactly 100.
                rndrg = 100 + rand2.Next(0);
                rndrb = 130 + rand3.Next(125);
                rndopacity = 220 + rand4.Next(35);
            }

            // Checked last, so a failure overrides any tier flag: red 130 to 254, green and blue
            // 10 to 34.
            if (IsAuraFailure)
            {
                rndrd = 130 + rand1.Next(125);
                rndrg = 10 + rand2.Next(1*25);
                rndrb = 10 + rand3.Next(1*25);
                rndopacity = 220 + rand4.Next(35);
            }

            // Opacity is passed first, then red, green and blue.
            return ColorUtil.ToRgba(rndopacity, rndrd, rndrg, rndrb);

        }

        /// <summary>
        /// Gets the particle velocity at a given position.
        /// Combines a random upward/outward drift with the AddVelocity wind vector.
        /// Falls back to random-only drift when AddVelocity is zero (default).
        /// </summary>
        public override Vec3f GetVelocity(Vec3d pos)
        {
            // X and Z spread over [-0.5, 0.5) and Y over [0.5, 0.6) before AddVelocity is added;
            // with no gravity the particles keep rising, and AddVelocity (0.2, 0, 0) shifts X to
            // [-0.3, 0.7).
            return new Vec3f(
                1f * (float)rand.NextDouble() - 0.5f + AddVelocity.X,
                0.1f * (float)rand.NextDouble() + 0.5f + AddVelocity.Y,
                1f * (float)rand.NextDouble() - 0.5f + AddVelocity.Z
            );

        }
    }
}
