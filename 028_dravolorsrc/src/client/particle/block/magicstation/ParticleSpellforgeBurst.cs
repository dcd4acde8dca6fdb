/*
 * Describes a short particle burst whose colour is chosen by four public element flags. The
 * spawning code sets these flags and fills BasePos, AddPos, AddVelocity and QuantityMul before the
 * particle system reads the provider.
 */
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

#nullable disable
namespace dravolor.src.client.particle.block.magicstation;

public class ParticleSpellforgeBurst : ParticlesProviderBase
{
  public bool IsElementNeutral = false;
  public bool IsElementLight = false;
  public bool IsElementDark = false;
  public bool IsElementAnything = false;
  public float QuantityMul;
  private Random rand = new Random();
  private Random rand1 = new Random();
  private Random rand2 = new Random();
  private Random rand3 = new Random();
  private Random rand4 = new Random();
  public Vec3d BasePos = new Vec3d();
  public Vec3d AddPos = new Vec3d();
  public Vec3f AddVelocity = new Vec3f();

  public bool Async => true;

  public override bool DieInLiquid => false;

  public override float GravityEffect => 0.0f;

  public override float LifeLength => 0.5f;

  public override bool SwimOnLiquid => true;

  public override Vec3d Pos
  {
    get
    {
      // Each axis is BasePos plus a random fraction of AddPos. For example, BasePos.X 10 and
      // AddPos.X 2 place X anywhere from 10 up to 12.
      return new Vec3d(BasePos.X + rand.NextDouble() * AddPos.X, BasePos.Y + rand.NextDouble() * AddPos.Y, BasePos.Z + rand.NextDouble() * AddPos.Z);
    }
  }

  /// <summary>
  /// For example, a QuantityMul of 0.5 gives a Quantity of 15, and an unset QuantityMul (0) gives
  /// 0.
  /// </summary>
  public override float Quantity => 30f * QuantityMul;

  public override float Size => 0.75f;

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
    int blue = 0;
    int green = 0;
    int red = 0;
    int alpha = 0;
    // Drawn from 80 to 227 before any flag is tested; if no flag is set, alpha and every channel
    // stay 0.
    int sharedAlpha = capi.World.Rand.Next(80, 228);
    // These are separate ifs, not else-if, so when several flags are set the later block
    // overwrites the earlier one: Anything beats Dark, Dark beats Neutral, and Neutral beats
    // Light.
    if (this.IsElementLight)
    {
      blue = 130 + capi.World.Rand.Next(125);
      green = 130 + capi.World.Rand.Next(125);
      red = 130 + capi.World.Rand.Next(125);
      alpha = sharedAlpha;
    }
    if (this.IsElementNeutral)
    {
      blue = 200 + this.rand.Next(55);
      green = 150 + capi.World.Rand.Next(55);
      red = 10 + this.rand.Next(55);
      alpha = sharedAlpha;
    }
    if (this.IsElementDark)
    {
      blue = 140 + this.rand.Next(55);
      green = capi.World.Rand.Next(25);
      red = 140 + this.rand.Next(55);
      alpha = sharedAlpha;
    }
    if (this.IsElementAnything)
    {
      blue = 10;
      green = 35;
      red = 58;
      alpha = sharedAlpha;
    }
    // Argument order is alpha, red, green, blue.
    return ColorUtil.ToRgba(alpha, red, green, blue);
  }

  public override Vec3f GetVelocity(Vec3d pos)
  {
    // X and Z each get -0.5 to 0.5 and Y gets 0.5 to 0.6, and then AddVelocity is added, so an
    // AddVelocity.Y of 1 lifts Y to 1.5 to 1.6.
    return new Vec3f(1f * (float) this.rand.NextDouble() - 0.5f + this.AddVelocity.X, 0.1f * (float) this.rand.NextDouble() + 0.5f + this.AddVelocity.Y, 1f * (float) this.rand.NextDouble() - 0.5f + this.AddVelocity.Z);
  }
}
