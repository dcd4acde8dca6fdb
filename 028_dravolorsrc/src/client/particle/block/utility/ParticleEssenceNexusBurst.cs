/*
 * Emits a burst whose count, lifetime, size and vertex flags come directly from public fields
 * instead of constants. The caller must therefore set QuantityMul, LifeLengthMul, SizeMul and
 * VertexFlagsMul as well as the position and velocity vectors. Each particle moves at exactly
 * AddVelocity. Its colour comes from the first essence flag that is set.
 */
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

#nullable disable
namespace dravolor.src.client.particle.block.utility;

public class ParticleEssenceNexusBurst : ParticlesProviderBase
{
  public bool IsPortalOnRequiresEssenceNeutral = false;
  public bool IsPortalOnRequiresEssenceLight = false;
  public bool IsPortalOnRequiresEssenceDark = false;
  private Random rand = new Random();
  public float QuantityMul;
  /// <summary>
  /// LifeLengthMul, SizeMul and VertexFlagsMul are returned as they are, not multiplied; left at
  /// their defaults of 0 they give a lifetime, size and flags of 0.
  /// </summary>
  public float LifeLengthMul;
  public float SizeMul;
  public int VertexFlagsMul;
  public Vec3d BasePos = new Vec3d();
  public Vec3d AddPos = new Vec3d();
  public Vec3f AddVelocity = new Vec3f();

  public bool Async => true;

  public override bool DieInLiquid => false;

  public override float GravityEffect => 0.0f;

  public override float LifeLength => this.LifeLengthMul;

  public override bool SwimOnLiquid => true;

  public override Vec3d Pos
  {
    get
    {
      // Each axis spans only 75% of AddPos; for example, BasePos.Y 5 and AddPos.Y 2 give Y from 5
      // up to 6.5.
      return new Vec3d(this.BasePos.X + this.rand.NextDouble() * 0.75 * this.AddPos.X, this.BasePos.Y + this.rand.NextDouble() * 0.75 * this.AddPos.Y, this.BasePos.Z + this.rand.NextDouble() * 0.75 * this.AddPos.Z);
    }
  }

  public override float Quantity => this.QuantityMul;

  public override float Size => this.SizeMul;

  public override EnumParticleModel ParticleModel => EnumParticleModel.Quad;

  public override EvolvingNatFloat SizeEvolve
  {
    // A factor of 0 keeps the size at SizeMul for the whole life.
    get => new EvolvingNatFloat(EnumTransformFunction.LINEAR, 0.0f);
  }

  public override EvolvingNatFloat OpacityEvolve
  {
    get => new EvolvingNatFloat(EnumTransformFunction.QUADRATIC, -16f);
  }

  public override int VertexFlags => this.VertexFlagsMul;

  public override int GetRgbaColor(ICoreClientAPI capi)
  {
    int red = 0;
    int green = 0;
    int blue = 0;
    int alpha = 0;
    // This else-if chain is tested in the order Neutral, Light, Dark, so the first flag that is
    // set wins; with no flag set, the final branch gives the same pale range as Light.
    if (this.IsPortalOnRequiresEssenceNeutral)
    {
      red = capi.World.Rand.Next(5);
      // In this branch green and blue are 200 to 249 and red is only 0 to 4, which gives cyan.
      green = 200 + capi.World.Rand.Next(50);
      blue = 200 + capi.World.Rand.Next(50);
      alpha = 220 + capi.World.Rand.Next(35);
    }
    else if (this.IsPortalOnRequiresEssenceLight)
    {
      red = 130 + capi.World.Rand.Next(125);
      green = 130 + capi.World.Rand.Next(125);
      blue = 130 + capi.World.Rand.Next(125);
      alpha = 220 + capi.World.Rand.Next(35);
    }
    else if (this.IsPortalOnRequiresEssenceDark)
    {
      red = 130 + capi.World.Rand.Next(125);
      // Green starts at 30 (up to 154) while red and blue reach 254, which gives a magenta lean.
      green = 30 + capi.World.Rand.Next(125);
      blue = 130 + capi.World.Rand.Next(125);
      alpha = 220 + capi.World.Rand.Next(35);
    }
    else
    {
      red = 130 + capi.World.Rand.Next(125);
      green = 130 + capi.World.Rand.Next(125);
      blue = 130 + capi.World.Rand.Next(125);
      alpha = 220 + capi.World.Rand.Next(35);
    }
    // Order is alpha, red, green, blue, so alpha (220 to 254) always fills the first argument.
    return ColorUtil.ToRgba(alpha, red, green, blue);
  }

  public override Vec3f GetVelocity(Vec3d pos)
  {
    // A fresh Vec3f is built from the components, so the particle gets its own vector instead of
    // the AddVelocity instance; there is no random spread.
    return new Vec3f(this.AddVelocity.X, this.AddVelocity.Y, this.AddVelocity.Z);
  }
}
