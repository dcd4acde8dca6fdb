/*
 * Supplies particles that start on a flat rectangle at height BasePos.Y, drift straight up and
 * shrink and fade within half a second, coloured rust brown or, with UseOtherColor set, a light
 * cyan.
 */
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
namespace dravolor.src.client.particle.spelleffect.world;

//SPELL SIMPLES
public class ParticleSpellEffectWorldRustArea : ParticlesProviderBase {
    public float QuantityMul;

    private Random rand = new Random();

    private Random rand1 = new Random();

    private Random rand2 = new Random();

    private Random rand3 = new Random();

    private Random rand4 = new Random();

    public Vec3d BasePos = new Vec3d();

    public Vec3d AddPos = new Vec3d();

    public Vec3f AddVelocity = new Vec3f();

    public bool UseOtherColor = false;

    public bool Async => true;

    public override float LifeLength => 0.5f;

    public override float GravityEffect => 0f;

    public override float Size => 0.5f;

    /// <summary>
    /// Size shrinks linearly and opacity drops quadratically over the 0.5 second life.
    /// </summary>
    public override EvolvingNatFloat SizeEvolve => new EvolvingNatFloat(EnumTransformFunction.LINEAR, -1);

    public override EvolvingNatFloat OpacityEvolve => new EvolvingNatFloat(EnumTransformFunction.QUADRATIC, -16f);

    public override bool DieInLiquid => false;

    public override bool SwimOnLiquid => true;

    public override Vec3d Pos => new Vec3d(this.BasePos.X + this.rand.NextDouble() * this.AddPos.X, this.BasePos.Y, this.BasePos.Z + this.rand.NextDouble() * this.AddPos.Z);

    /// <summary>
    /// QuantityMul starts at 0, so nothing is emitted until a caller sets it; at 1 this gives 30.
    /// </summary>
    public override float Quantity => 30f * this.QuantityMul;

    public override int VertexFlags => 250;

    public override int GetRgbaColor(ICoreClientAPI capi) {
        int red = 0;
        int green = 0;
        int blue = 0;
        int alpha = 0;
        // Random.Next(1) returns only 0, so the base colour is fixed at 58, 35, 10 and only alpha
        // varies, from 128 to 152.
        red = 58 + this.rand1.Next(1);
        green = 35 + this.rand2.Next(1);
        blue = 10 + this.rand3.Next(1);
        alpha = 128 + this.rand4.Next(25);
        // The alternate colour overwrites all four channels: red 0, green and blue each 210 to
        // 239, alpha 128 to 152.
        if (this.UseOtherColor) {
            red = this.rand1.Next(1);
            green = 210 + this.rand2.Next(30);
            blue = 210 + this.rand3.Next(30);
            alpha = 128 + this.rand4.Next(25);
        }
        return ColorUtil.ToRgba(alpha, red, green, blue);
    }

    public override Vec3f GetVelocity(Vec3d pos)
    {
        // Vertical motion only: 0.5 to 0.6 upward plus AddVelocity.Y.
        return new Vec3f(0f, 0.1f * (float)rand.NextDouble() + 0.5f + AddVelocity.Y, 0f);
    }
}
