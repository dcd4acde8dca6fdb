/*
 * Describes short-lived quad particles that drift slowly upward from a block area without gravity.
 * Each emission starts at BasePos offset by AddPos, spawns 30 × QuantityMul particles, and lets
 * each one shrink and fade over 0.35 seconds. GetRgbaColor picks each particle's tint from the
 * first state flag that is set, and GetVelocity gives it a small vertical speed. Callers control
 * the effect through the public flags, positions, AddVelocity and QuantityMul.
 */
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace dravolor.src.client.particle.block.utility;

public class ParticleStabilityStabilizerArea : ParticlesProviderBase
{
    public bool Async => true;
    public bool IsPortalOn = false;
    public bool IsPortalOnRequiresEssenceNeutral = false;
    public bool IsPortalOnRequiresEssenceLight = false;
    public bool IsPortalOnRequiresEssenceDark = false;
    public bool IsPortalOnRequiresEssenceAnything = false;
    private readonly Random rand = new();
    /// <summary>
    /// Pos is rebuilt as BasePos + AddPos on every read, so either vector can move between
    /// emissions.
    /// </summary>
    public Vec3d BasePos = new();
    public Vec3d AddPos = new();
    public Vec3f AddVelocity = new();
    /// <summary>
    /// Scales the base count of 30; at its default of 0, Quantity is 0.
    /// </summary>
    public float QuantityMul;
    public override bool DieInLiquid => false;
    public override float GravityEffect => 0f;
    public override float LifeLength => 0.35f;
    public override bool SwimOnLiquid => true;
    public override Vec3d Pos => new(BasePos.X + AddPos.X, BasePos.Y + AddPos.Y, BasePos.Z + AddPos.Z);
    public override float Quantity => 30f * QuantityMul;
    public override float Size => 0.5f;
    public override EnumParticleModel ParticleModel => EnumParticleModel.Quad;
    /// <summary>
    /// Size shrinks linearly and opacity drops quadratically across the 0.35-second life.
    /// </summary>
    public override EvolvingNatFloat SizeEvolve => new(EnumTransformFunction.LINEAR, -1f);
    public override EvolvingNatFloat OpacityEvolve => new(EnumTransformFunction.QUADRATIC, -16f);
    public override int VertexFlags => 250;

    /// <summary>
    /// The first flag set in declaration order decides the tint. Next(n) yields 0..n−1, giving
    /// 130..254 for the pale channels and 220..254 for alpha.
    /// </summary>
    public override int GetRgbaColor(ICoreClientAPI capi) {
        int r = 0;
        int g = 0;
        int b = 0;
        int a = 0;

        if (IsPortalOn) {
            // Red and blue stay at 0..24 for a near-pure green.
            r = capi.World.Rand.Next(25);
            // Green spans 230..254, inside the 0..255 channel range.
            g = 230 + capi.World.Rand.Next(25);
            b = capi.World.Rand.Next(25);
            a = 220 + capi.World.Rand.Next(35);
        }
        else if (IsPortalOnRequiresEssenceNeutral) {
            r = 130 + capi.World.Rand.Next(125);
            g = 130 + capi.World.Rand.Next(125);
            b = 130 + capi.World.Rand.Next(125);
            a = 220 + capi.World.Rand.Next(35);
        }
        else if (IsPortalOnRequiresEssenceLight) {
            r = 130 + capi.World.Rand.Next(125);
            g = 130 + capi.World.Rand.Next(125);
            b = 130 + capi.World.Rand.Next(125);
            a = 220 + capi.World.Rand.Next(35);
        }
        else if (IsPortalOnRequiresEssenceDark) {
            r = 130 + capi.World.Rand.Next(125);
            g = 30 + capi.World.Rand.Next(125);
            b = 130 + capi.World.Rand.Next(125);
            a = 220 + capi.World.Rand.Next(35);
        }
        else if (IsPortalOnRequiresEssenceAnything) {
            r = 130 + capi.World.Rand.Next(125);
            g = 30 + capi.World.Rand.Next(125);
            b = 130 + capi.World.Rand.Next(125);
            a = 220 + capi.World.Rand.Next(35);
        }
        else {
            r = 130 + capi.World.Rand.Next(125);
            g = 130 + capi.World.Rand.Next(125);
            b = 130 + capi.World.Rand.Next(125);
            a = 220 + capi.World.Rand.Next(35);
        }

        // ToRgba expects alpha first.
        return ColorUtil.ToRgba(a, r, g, b);
    }

    /// <summary>
    /// Only Y is set: 0.05 up to 0.06 plus AddVelocity.Y, so the drift is slow. X and Z of
    /// AddVelocity are ignored.
    /// </summary>
    public override Vec3f GetVelocity(Vec3d pos) {
        return new Vec3f(0, 0.01f * (float)rand.NextDouble() + 0.05f + AddVelocity.Y, 0);
    }
}
