/*
 * Emits cyan-leaning particles that rise straight up from a 0.5-wide square around BasePos for
 * 0.35 seconds. The spawning code sets BasePos, QuantityMul and AddVelocity.Y, and GetRgbaColor
 * picks a random shade with strong green and blue each time.
 */
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

#nullable disable
namespace dravolor.src.client.particle.block.magicstation;

public class ParticleThaumicWorkbenchAreaNeutral : ParticlesProviderBase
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
      // X and Z are offset by -0.25 to 0.25 from BasePos; for example, BasePos.X 2 spreads X over
      // 1.75 up to 2.25, and Y is not randomised.
      return new Vec3d(this.BasePos.X - 0.25 + this.rand.NextDouble() * 0.5, this.BasePos.Y, this.BasePos.Z - 0.25 + this.rand.NextDouble() * 0.5);
    }
  }

  /// <summary>
  /// Quantity is 30 times QuantityMul, so 0 by default and 30 when QuantityMul is 1.
  /// </summary>
  public override float Quantity => 30f * this.QuantityMul;

  public override float Size => 0.75f;

  public override EnumParticleModel ParticleModel => EnumParticleModel.Quad;

  public override EvolvingNatFloat SizeEvolve
  {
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
    // red may fall anywhere from 0 to 124, while green and blue stay between 200 and 254; alpha
    // is passed first.
    int red = this.rand.Next(125);
    // Green uses the world's random source while red and blue use this instance's own Random.
    int green = 200 + capi.World.Rand.Next(55);
    int blue = 200 + this.rand.Next(55);
    int alpha = 220 + capi.World.Rand.Next(35);
    return ColorUtil.ToRgba(alpha, red, green, blue);
  }

  public override Vec3f GetVelocity(Vec3d pos)
  {
    // Horizontal speed is zero; upward speed is 0.5 to 0.6 plus AddVelocity.Y.
    return new Vec3f(0.0f, 0.1f * (float) this.rand.NextDouble() + 0.5f + this.AddVelocity.Y, 0.0f);
  }
}
