/*
 * Emits pale particles that rise straight up from a small square centred on BasePos and last 0.35
 * seconds. Callers set BasePos, QuantityMul and AddVelocity.Y, and each particle gets a random
 * pale colour with a high alpha.
 */
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

#nullable disable
namespace dravolor.src.client.particle.block.magicstation;

public class ParticleThaumicWorkbenchAreaLight : ParticlesProviderBase
{
  private Random rand = new Random();
  public float QuantityMul;
  public Vec3d BasePos = new Vec3d();
  public Vec3d AddPos = new Vec3d();
  public Vec3f AddVelocity = new Vec3f();

  public bool Async => true;

  public override bool DieInLiquid => false;

  public override float GravityEffect => 0.0f;

  public override float LifeLength => 0.35f;

  public override bool SwimOnLiquid => true;

  public override Vec3d Pos
  {
    get
    {
      // X and Z each range over BasePos plus or minus 0.25; for example, BasePos.Z 8 yields Z from
      // 7.75 up to 8.25, and Y is BasePos.Y unchanged.
      return new Vec3d(this.BasePos.X - 0.25 + this.rand.NextDouble() * 0.5, this.BasePos.Y, this.BasePos.Z - 0.25 + this.rand.NextDouble() * 0.5);
    }
  }

  /// <summary>
  /// With QuantityMul left at its default 0 the quantity is 0; 1.5 gives 45.
  /// </summary>
  public override float Quantity => 30f * this.QuantityMul;

  public override float Size => 0.75f;

  public override EnumParticleModel ParticleModel => EnumParticleModel.Quad;

  public override EvolvingNatFloat SizeEvolve
  {
    // Size evolves linearly with factor -1 and opacity quadratically with -16, so particles shrink
    // and fade over their short life.
    get => new EvolvingNatFloat(EnumTransformFunction.LINEAR, -1f);
  }

  public override EvolvingNatFloat OpacityEvolve
  {
    get => new EvolvingNatFloat(EnumTransformFunction.QUADRATIC, -16f);
  }

  public override int VertexFlags => 250;

  public override int GetRgbaColor(ICoreClientAPI capi)
  {
    int a = 0;
    int b = 0;
    int e = 0;
    int g = 0;
    // Three channels each range from 130 to 254, which keeps the colour pale, and alpha (220 to
    // 254) is passed first.
    int red = 130 + capi.World.Rand.Next(125);
    int green = 130 + capi.World.Rand.Next(125);
    int blue = 130 + capi.World.Rand.Next(125);
    int alpha = 220 + capi.World.Rand.Next(35);
    return ColorUtil.ToRgba(alpha, red, green, blue);
  }

  public override Vec3f GetVelocity(Vec3d pos)
  {
    // Only Y moves, at 0.5 to 0.6 plus AddVelocity.Y, so an AddVelocity.Y of 0.2 gives 0.7 to 0.8.
    return new Vec3f(0.0f, 0.1f * (float) this.rand.NextDouble() + 0.5f + this.AddVelocity.Y, 0.0f);
  }
}
