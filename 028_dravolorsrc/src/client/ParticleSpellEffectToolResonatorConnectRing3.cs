/*
 * Client particle source that fills a flat rectangle at BasePos.Y with stationary, randomly
 * coloured particles. There are 30 per unit of QuantityMul, each starting at size 0.75.
 * GetVelocity returns zero, so AddVelocity has no effect, and with no gravity the particles stay
 * in place.
 */
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Common.Entities;

namespace dravolor.src.client;

public class ParticleSpellEffectToolResonatorConnectRing3 : ParticlesProviderBase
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
	/// Y stays at BasePos.Y. With AddPos (2, 0, 2), X and Z offsets fall in [0, 2).
	/// </summary>
	public override Vec3d Pos => new Vec3d(
		BasePos.X + rand.NextDouble() * AddPos.X,
		BasePos.Y,
		BasePos.Z + rand.NextDouble() * AddPos.Z);

	/// <summary>
	/// The default QuantityMul of 0 spawns nothing. A value of 0.5 gives 15.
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
	/// Always zero, so the particles only shrink and fade in place.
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
