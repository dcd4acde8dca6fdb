/*
 * Emits a burst of stationary deep-red particles across a horizontal rectangle whose corner is
 * BasePos and whose X/Z extent is AddPos. QuantityMul scales the count and must be set, since it
 * starts at 0.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace dravolor.src.client;

public class ParticleSpellEffectToolResonatorDisconnectRing4 : ParticlesProviderBase
{
	public float QuantityMul;

	private System.Random rand = new System.Random();

	private System.Random rand1 = new System.Random();

	private System.Random rand2 = new System.Random();

	private System.Random rand3 = new System.Random();

	private System.Random rand4 = new System.Random();

	public Vec3d BasePos = new Vec3d();

	public Vec3d AddPos = new Vec3d();

	public Vec3f AddVelocity = new Vec3f();

	public bool Async => true;

	public override bool DieInLiquid => false;

	public override float GravityEffect => 0f;

	public override float LifeLength => 0.5f;

	public override bool SwimOnLiquid => true;

	/// <summary>
	/// Each read of Pos yields a new sample. For example, BasePos (10,64,10) with AddPos (1,0,1)
	/// gives X and Z in [10,11) and Y fixed at 64.
	/// </summary>
	public override Vec3d Pos => new Vec3d(BasePos.X + rand.NextDouble() * AddPos.X, BasePos.Y, BasePos.Z + rand.NextDouble() * AddPos.Z);

	/// <summary>
	/// A QuantityMul of 0.5 gives 15 particles.
	/// </summary>
	public override float Quantity => 30f * QuantityMul;

	public override float Size => 0.75f;

	public override EvolvingNatFloat SizeEvolve => new EvolvingNatFloat(EnumTransformFunction.LINEAR, -1f);

	public override EvolvingNatFloat OpacityEvolve => new EvolvingNatFloat(EnumTransformFunction.QUADRATIC, -16f);

	public override int VertexFlags => 250;

	public override int GetRgbaColor(ICoreClientAPI capi)
	{
		int red = 0;
		int green = 0;
		int blue = 0;
		int alpha = 0;
		// Channel ranges follow from Next's exclusive bound: red 130..254, green and blue 0..54,
		// alpha 220..254.
		red = 130 + rand1.Next(125);
		green = rand2.Next(55);
		blue = rand3.Next(55);
		alpha = 220 + rand4.Next(35);
		return ColorUtil.ToRgba(alpha, red, green, blue);
	}

	public override Vec3f GetVelocity(Vec3d pos)
	{
		// Zero velocity and zero gravity keep each particle in place for its half-second life,
		// while the negative size and opacity evolution shrink and fade it.
		return new Vec3f(0f, 0f, 0f);
	}
}
