/*
 * Spawns tiny motionless particles at the point BasePos plus AddPos, lasting 0.1 seconds at a
 * constant size of 0.1. GetRgbaColor gives them a rusty orange-brown only when at least one of the
 * three essence flags is set. The caller also sets QuantityMul, which is used as the quantity
 * without scaling.
 */
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

#nullable disable
namespace dravolor.src.client.particle.block.utility;

public class ParticleRustCrystalConversionArea : ParticlesProviderBase
{
  public bool IsPortalOnRequiresEssenceLight = false;
  public bool IsPortalOnRequiresEssenceNeutral = false;
  public bool IsPortalOnRequiresEssenceDark = false;
  private Random rand = new Random();
  public float QuantityMul;
  public Vec3d BasePos = new Vec3d();
  public Vec3d AddPos = new Vec3d();
  public Vec3f AddVelocity = new Vec3f();

  public bool Async => true;

  public override bool DieInLiquid => false;

  public override float GravityEffect => 0.0f;

  /// <summary>
  /// Together with zero velocity and no gravity, this very short life makes each particle a brief
  /// speck in place.
  /// </summary>
  public override float LifeLength => 0.1f;

  public override bool SwimOnLiquid => true;

  public override Vec3d Pos
  {
    get
    {
      // There is no random offset; for example, BasePos (3,10,3) plus AddPos (0.5,0.5,0.5) puts
      // every particle at (3.5,10.5,3.5).
      return new Vec3d(this.BasePos.X + this.AddPos.X, this.BasePos.Y + this.AddPos.Y, this.BasePos.Z + this.AddPos.Z);
    }
  }

  public override float Quantity => this.QuantityMul;

  public override float Size => 0.1f;

  public override EnumParticleModel ParticleModel => EnumParticleModel.Quad;

  public override EvolvingNatFloat SizeEvolve
  {
    // A linear factor of 0 keeps the size fixed at 0.1.
    get => new EvolvingNatFloat(EnumTransformFunction.LINEAR, 0.0f);
  }

  public override EvolvingNatFloat OpacityEvolve
  {
    get => new EvolvingNatFloat(EnumTransformFunction.QUADRATIC, -16f);
  }

  public override int VertexFlags => 250;

  public override int GetRgbaColor(ICoreClientAPI capi)
  {
    int red = 0;
    int green = 0;
    int blue = 0;
    int alpha = 0;
    // The three branches set identical ranges (red 120 to 144, green 70 to 74, blue 0 to 4), so
    // any one flag, or several, gives the same rust tone. Because the checks are separate ifs, a
    // later flag redraws the values but keeps the same ranges.
    if (this.IsPortalOnRequiresEssenceLight)
    {
      red = 120 + capi.World.Rand.Next(25);
      green = 70 + capi.World.Rand.Next(5);
      blue = capi.World.Rand.Next(5);
      alpha = 220 + capi.World.Rand.Next(35);
    }
    if (this.IsPortalOnRequiresEssenceNeutral)
    {
      red = 120 + capi.World.Rand.Next(25);
      green = 70 + capi.World.Rand.Next(5);
      blue = capi.World.Rand.Next(5);
      alpha = 220 + capi.World.Rand.Next(35);
    }
    // With none of the three flags set, all four values stay 0.
    if (this.IsPortalOnRequiresEssenceDark)
    {
      red = 120 + capi.World.Rand.Next(25);
      green = 70 + capi.World.Rand.Next(5);
      blue = capi.World.Rand.Next(5);
      alpha = 220 + capi.World.Rand.Next(35);
    }
    // Order alpha, red, green, blue; it is the same as the nexus providers.
    return ColorUtil.ToRgba(alpha, red, green, blue);
  }

  public override Vec3f GetVelocity(Vec3d pos) => new Vec3f(0.0f, 0.0f, 0.0f);
}
