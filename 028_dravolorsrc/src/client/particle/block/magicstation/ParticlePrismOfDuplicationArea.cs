/*
 * Supplies short-lived particles that rise from one fixed point, tinted by which of four school
 * flags is set. Callers set BasePos, AddPos, AddVelocity, QuantityMul and one flag before use, and
 * the getters read those fields on every call. Color uses only the client world's random source.
 * The private rand adds jitter to upward speed.
 */
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.Client.NoObf;

namespace dravolor.src.client.particle.block.magicstation
{
    public class ParticlePrismOfDuplicationArea : ParticlesProviderBase
    {
        public bool Async
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Quantity is 30 times this value. At its default of 0, Quantity is 0.
        /// </summary>
        public float QuantityMul;

        private Random rand = new Random();

        public Vec3d BasePos = new Vec3d();

        public Vec3d AddPos = new Vec3d();

        public Vec3f AddVelocity = new Vec3f();

        /// <summary>
        /// GetRgbaColor tests these in the order Alteration, Invocation, Enchantment, Conjuration
        /// and uses only the first true one. If none is true, every channel and the opacity are 0.
        /// </summary>
        public bool IsAlteration = false;
        public bool IsInvocation = false;
        public bool IsEnchantment = false;
        public bool IsConjuration = false;

        public override Vec3d Pos
        {
            get
            {
                // The spawn point is fixed at BasePos + AddPos; AddPos is an offset, not an area.
                return new Vec3d(BasePos.X + AddPos.X, BasePos.Y + AddPos.Y, BasePos.Z + AddPos.Z);
            }
        }
        public override float Quantity
        {
            get
            {
                return 30f * QuantityMul;
            }
        }
        public override float Size
        {
            get
            {
                return 0.5f;
            }
        }
        public override EnumParticleModel ParticleModel
        {
            get
            {
                return EnumParticleModel.Quad;
            }
        }
        public override float GravityEffect
        {
            get
            {
                return 0f;
            }
        }
        public override float LifeLength
        {
            get
            {
                // The lifetime is 0.25, shorter than the 0.35 used by the ritual altar and portal
                // area effects.
                return 0.25f;
            }
        }
        public override bool DieInLiquid
        {
            get
            {
                return false;
            }
        }
        public override bool SwimOnLiquid
        {
            get
            {
                return true;
            }
        }

        public override EvolvingNatFloat SizeEvolve
        {
            get
            {
                return new EvolvingNatFloat(EnumTransformFunction.LINEAR, -1f);
            }
        }

        public override EvolvingNatFloat OpacityEvolve
        {
            get
            {
                return new EvolvingNatFloat(EnumTransformFunction.QUADRATIC, -16f);
            }
        }

        public override int VertexFlags
        {
            get
            {
                return 250;
            }
        }

        public override int GetRgbaColor(ICoreClientAPI capi)
        {
            int red = 0;
            int green = 0;
            int blue = 0;
            int opacity = 0;
            {
                // Alteration: red 0..24, green 230..254, blue 210..234, a cyan tone.
                if(IsAlteration)
                {
                    red = 0 + capi.World.Rand.Next(25);
                    green = 0 + 230 + capi.World.Rand.Next(25);
                    blue = 0 + 210 + capi.World.Rand.Next(25);
                    opacity = 220 + capi.World.Rand.Next(35);
                }
                else if(IsInvocation)
                {
                    red = 0 + 230 + capi.World.Rand.Next(25);
                    green = 0 + 0 + capi.World.Rand.Next(25);
                    blue = 0 + 0 + capi.World.Rand.Next(25);
                    opacity = 220 + capi.World.Rand.Next(35);
                }
                else if(IsEnchantment)
                {
                    red = 0 + 230 + capi.World.Rand.Next(25);
                    green = 0 + 0 + capi.World.Rand.Next(25);
                    blue = 0 + 230 + capi.World.Rand.Next(25);
                    opacity = 220 + capi.World.Rand.Next(35);
                }
                else if(IsConjuration)
                {
                    red = 0 + 230 + capi.World.Rand.Next(25);
                    green = 0 + 190 + capi.World.Rand.Next(25);
                    blue = 0 + 0 + capi.World.Rand.Next(25);
                    opacity = 220 + capi.World.Rand.Next(35);
                }

            }

            // Each school case draws opacity in 220..254, so particles start close to opaque
            // before OpacityEvolve fades them.
            return ColorUtil.ToRgba(opacity, red, green, blue);
        }
        public override Vec3f GetVelocity(Vec3d pos)
        {
            // Only the vertical component is set, to 0.5..0.6 plus AddVelocity.Y. Horizontal
            // AddVelocity is ignored.
            return new Vec3f(0, (0.1f * (float)rand.NextDouble()) + 0.5f + AddVelocity.Y, 0);
        }
    }
}
