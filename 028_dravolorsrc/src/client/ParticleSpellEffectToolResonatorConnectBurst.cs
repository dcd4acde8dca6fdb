/*
 * Client particle source for a burst. Particles start anywhere in a box from BasePos to BasePos +
 * AddPos and fly outward and upward with randomised colour. The caller sets the public fields,
 * then the engine reads the overridden members. Each read of Pos and each call to GetVelocity
 * draws new random values.
 */
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Common.Entities;

namespace dravolor.src.client;

public class ParticleSpellEffectToolResonatorConnectBurst : ParticlesProviderBase
{
	Random rand = new Random();
	Random rand1 = new Random();
	Random rand2 = new Random();
	Random rand3 = new Random();
	Random rand4 = new Random();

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
	/// Unlike the flat variants, Y is randomised too. BasePos (0, 0, 0) with AddPos (1, 2, 1) gives
	/// Y in [0, 2) and X, Z in [0, 1).
	/// </summary>
	public override Vec3d Pos => new Vec3d(
		BasePos.X + rand.NextDouble() * AddPos.X,
		BasePos.Y + rand.NextDouble() * AddPos.Y,
		BasePos.Z + rand.NextDouble() * AddPos.Z);

	/// <summary>
	/// QuantityMul defaults to 0, so nothing spawns until it is set. A value of 0.5 gives 15.
	/// </summary>
	public override float Quantity => 30 * QuantityMul;

	public override float Size => 0.75f;

	public override EvolvingNatFloat SizeEvolve => new EvolvingNatFloat(EnumTransformFunction.LINEAR, -1f);

	public override EvolvingNatFloat OpacityEvolve => new EvolvingNatFloat(EnumTransformFunction.QUADRATIC, -16f);

	public override int VertexFlags => 250;

	public override int GetRgbaColor(ICoreClientAPI capi)
    {
        int alpha = 0;
        int red = 0;
        int green = 0;
        int blue = 0;

		// Channel ranges: alpha 0–54, red 130–254, green 0–54, blue 220–254.
		alpha = rand2.Next(55);
		red = 130 + rand1.Next(125);
		green = rand3.Next(55);
		blue = 220 + rand4.Next(35);

        return ColorUtil.ToRgba(blue, alpha, red, green);
    }

	/// <summary>
	/// X and Z spread in [-0.5, 0.5) around AddVelocity.X and Z, which fans the burst out. Y is 0.5
	/// to 0.6 plus AddVelocity.Y.
	/// </summary>
	public override Vec3f GetVelocity(Vec3d pos)
	{
		return new Vec3f(
			(float)rand.NextDouble() - 0.5f + AddVelocity.X,
			0.1f * (float)rand.NextDouble() + 0.5f + AddVelocity.Y,
			(float)rand.NextDouble() - 0.5f + AddVelocity.Z
		);
	}
}
