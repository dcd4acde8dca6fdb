/*
 * Client particle source whose colour scheme is picked by five public flags. Particles spawn in a
 * box from BasePos to BasePos + AddPos, move outward and upward, and live for 1.5, longer than the
 * resonator effects at 0.5. The caller sets the flags, vectors and QuantityMul, then the engine
 * reads Pos, Quantity, colour and velocity, with each read drawing fresh random values.
 */
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Common.Entities;

namespace dravolor.src.client;

public class ParticleTransmutationSpiral : ParticlesProviderBase
{
	Random rand = new Random();
	Random rand1 = new Random();
	Random rand2 = new Random();
	Random rand3 = new Random();
	Random rand4 = new Random();

	public Vec3d BasePos = new Vec3d();
	public Vec3d AddPos = new Vec3d();
	/// <summary>
	/// The flags are not exclusive. GetRgbaColor checks them in order, and each later true flag
	/// overwrites the earlier result, so IsAuraFailure beats any tier. With no flag set, all four
	/// channels stay 0.
	/// </summary>
	public bool IsAuraTier1;
	public bool IsAuraTier2;
	public bool IsAuraTier3;
	public bool IsAuraTier4;
	public bool IsAuraFailure;
	public Vec3f AddVelocity = new Vec3f();
	public float QuantityMul;

	public bool Async => true;

	public override bool DieInLiquid => false;

	public override float GravityEffect => 0f;

	public override float LifeLength => 1.5f;

	public override bool SwimOnLiquid => true;

	public override Vec3d Pos => new Vec3d(
		BasePos.X + rand.NextDouble() * AddPos.X,
		BasePos.Y + rand.NextDouble() * AddPos.Y,
		BasePos.Z + rand.NextDouble() * AddPos.Z);

	/// <summary>
	/// QuantityMul defaults to 0, so nothing spawns until it is set. A value of 1 gives 30.
	/// </summary>
	public override float Quantity => 30 * QuantityMul;

	public override float Size => 1f;

	public override EvolvingNatFloat SizeEvolve => new EvolvingNatFloat(EnumTransformFunction.LINEAR, -1f);

	public override EvolvingNatFloat OpacityEvolve => new EvolvingNatFloat(EnumTransformFunction.QUADRATIC, -16f);

	public override int VertexFlags => 100;

	public override int GetRgbaColor(ICoreClientAPI capi)
    {
        int alpha = 0;
        int red = 0;
        int green = 0;
        int blue = 0;

        if (IsAuraTier1)
        {
            // Tier 1 draws alpha, red and green from rand, the same generator used for position
            // and velocity. Each falls in 130–254, and blue in 220–254.
            alpha = 130 + rand.Next(125);
            red = 130 + rand.Next(125);
            green = 130 + rand.Next(125);
            blue = 220 + rand4.Next(35);
        }
        if (IsAuraTier2)
        {
            // Tier 2: alpha and green 0–9, red 130–254, blue 220–254.
            alpha = rand1.Next(10);
            red = 130 + rand1.Next(125);
            green = rand1.Next(10);
            blue = 220 + rand4.Next(35);
        }
        if (IsAuraTier3)
        {
            // Tier 3: alpha 0–124, red and green 130–254.
            alpha = rand1.Next(125);
            red = 130 + rand2.Next(125);
            green = 130 + rand3.Next(125);
            blue = 220 + rand4.Next(35);
        }
        if (IsAuraTier4)
        {
            alpha = 130 + rand1.Next(125);
            // Next(0) returns 0, so red is always exactly 100 in this tier.
            red = 100 + rand2.Next(0);
            green = 130 + rand3.Next(125);
            blue = 220 + rand4.Next(35);
        }
        if (IsAuraFailure)
        {
            // Failure: alpha 130–254, red and green 10–34, blue 220–254.
            alpha = 130 + rand1.Next(125);
            red = 10 + rand2.Next(25);
            green = 10 + rand3.Next(25);
            blue = 220 + rand4.Next(35);
        }

        // The channels are passed to ColorUtil.ToRgba in the order blue, alpha, red, green.
        return ColorUtil.ToRgba(blue, alpha, red, green);
    }

	/// <summary>
	/// X and Z lie in [-0.5, 0.5) around AddVelocity.X and Z. Y is 0.5 to 0.6 plus AddVelocity.Y.
	/// </summary>
	public override Vec3f GetVelocity(Vec3d pos)
	{
		return new Vec3f(
			1 * (float)rand.NextDouble() - 0.5f + AddVelocity.X,
			0.1f * (float)rand.NextDouble() + 0.5f + AddVelocity.Y,
			1 * (float)rand.NextDouble() - 0.5f + AddVelocity.Z
		);
	}
}
