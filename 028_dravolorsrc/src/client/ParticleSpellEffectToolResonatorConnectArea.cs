/*
 * Client particle source that scatters particles over a flat horizontal rectangle starting at
 * BasePos and sends them straight upward with randomised colour. The caller sets the public
 * fields, then the engine reads Pos, Quantity, colour and velocity. Each read of Pos and each call
 * to GetVelocity draws new random values.
 */
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Common.Entities;

namespace dravolor.src.client;

public class ParticleSpellEffectToolResonatorConnectArea : ParticlesProviderBase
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
	/// AddPos.Y is ignored. With BasePos (10, 5, 10) and AddPos (2, 0, 2), X and Z fall in [10, 12)
	/// and Y stays 5.
	/// </summary>
	public override Vec3d Pos => new Vec3d(
		BasePos.X + rand.NextDouble() * AddPos.X,
		BasePos.Y,
		BasePos.Z + rand.NextDouble() * AddPos.Z);

	/// <summary>
	/// QuantityMul defaults to 0, so nothing spawns until it is set. A value of 2 gives 60.
	/// </summary>
	public override float Quantity => 30 * QuantityMul;

	public override float Size => 0.5f;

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
	/// Upward speed is 0.5 to 0.6 plus AddVelocity.Y. X and Z stay zero, so AddVelocity.X and Z
	/// have no effect here.
	/// </summary>
	public override Vec3f GetVelocity(Vec3d pos)
	{
		return new Vec3f(
			0,
			0.1f* (float)rand.NextDouble() + 0.5f + AddVelocity.Y,
			0
		);
	}
}
