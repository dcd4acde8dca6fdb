/*
 * Client particle source that spawns QuantityMul small, motionless particles at random points on a
 * flat rectangle at height BasePos.Y. Colour is randomised per particle. AddVelocity is never
 * read, because GetVelocity always returns zero.
 */
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Common.Entities;

namespace dravolor.src.client;

public class ParticleSpellEffectToolResonatorConnectRing1 : ParticlesProviderBase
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
	/// Y is fixed at BasePos.Y, while X and Z each add a random fraction of AddPos. For example,
	/// AddPos.X = 4 gives an X offset in [0, 4).
	/// </summary>
	public override Vec3d Pos => new Vec3d(
		BasePos.X + rand.NextDouble() * AddPos.X,
		BasePos.Y,
		BasePos.Z + rand.NextDouble() * AddPos.Z);

	/// <summary>
	/// The count equals QuantityMul directly, and QuantityMul is 0 by default.
	/// </summary>
	public override float Quantity => 1f * QuantityMul;

	public override float Size => 0.25f;

	/// <summary>
	/// A factor of -0.2 makes these shrink more gently than the variants that use -1.
	/// </summary>
	public override EvolvingNatFloat SizeEvolve => new EvolvingNatFloat(EnumTransformFunction.LINEAR, -0.2f);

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
	/// Zero velocity and zero gravity keep each particle where it spawned until its 0.5 lifetime
	/// ends.
	/// </summary>
	public override Vec3f GetVelocity(Vec3d pos)
	{
		return new Vec3f(
			0,
			0,
			0
		);
	}
}
