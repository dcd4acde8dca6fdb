using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

#nullable disable
namespace dravolor.src.client.particle.block.utility;

/// <summary>
/// Essence nexus burst whose lifetime, count, size and vertex flags all come from caller fields,
/// each zero by default. Only the first true essence flag in the chain selects the colour.
/// </summary>
public class ParticleEssenceNexusBurst : ParticlesProviderBase
{
  public bool IsPortalOnRequiresEssenceNeutral = false;
  public bool IsPortalOnRequiresEssenceLight = false;
  public bool IsPortalOnRequiresEssenceDark = false;
  private Random rand = new Random();
  public float QuantityMul;
  public float LifeLengthMul;
  public float SizeMul;
  public int VertexFlagsMul;
  public Vec3d BasePos = new Vec3d();
  public Vec3d AddPos = new Vec3d();
  public Vec3f AddVelocity = new Vec3f();

  public bool Async => true;

  public override bool DieInLiquid => false;

  public override float GravityEffect => 0.0f;

  /// <summary>
  /// Defaults to zero, so the caller must set LifeLengthMul before spawning, or particles get no
  /// lifetime.
  /// </summary>
  public override float LifeLength => this.LifeLengthMul;

  public override bool SwimOnLiquid => true;

  public override Vec3d Pos
  {
    get
    {
      // Spread covers only three quarters of AddPos; for example, an AddPos.X of 2 gives offsets
      // from 0 up to 1.5.
      return new Vec3d(this.BasePos.X + this.rand.NextDouble() * 0.75 * this.AddPos.X, this.BasePos.Y + this.rand.NextDouble() * 0.75 * this.AddPos.Y, this.BasePos.Z + this.rand.NextDouble() * 0.75 * this.AddPos.Z);
    }
  }

  /// <summary>
  /// Used as the count directly, not scaled by 30 as in the workbench providers.
  /// </summary>
  public override float Quantity => this.QuantityMul;

  public override float Size => this.SizeMul;

  public override EnumParticleModel ParticleModel => EnumParticleModel.Quad;

  public override EvolvingNatFloat SizeEvolve
  {
    // A rate of zero keeps the size constant over the particle's life.
    get => new EvolvingNatFloat(EnumTransformFunction.LINEAR, 0.0f);
  }

  public override EvolvingNatFloat OpacityEvolve
  {
    get => new EvolvingNatFloat(EnumTransformFunction.QUADRATIC, -16f);
  }

  /// <summary>
  /// Passed straight through; the caller's value is used as the vertex flags, despite the Mul name.
  /// </summary>
  public override int VertexFlags => this.VertexFlagsMul;

  public override int GetRgbaColor(ICoreClientAPI capi)
  {
    int a = 0;
    int b = 0;
    int e = 0;
    int g = 0;
    if (this.IsPortalOnRequiresEssenceNeutral)
    {
      a = capi.World.Rand.Next(5);
      b = 200 + capi.World.Rand.Next(50);
      e = 200 + capi.World.Rand.Next(50);
      g = 220 + capi.World.Rand.Next(35);
    }
    else if (this.IsPortalOnRequiresEssenceLight)
    {
      a = 130 + capi.World.Rand.Next(125);
      b = 130 + capi.World.Rand.Next(125);
      e = 130 + capi.World.Rand.Next(125);
      g = 220 + capi.World.Rand.Next(35);
    }
    else if (this.IsPortalOnRequiresEssenceDark)
    {
      a = 130 + capi.World.Rand.Next(125);
      b = 30 + capi.World.Rand.Next(125);
      e = 130 + capi.World.Rand.Next(125);
      g = 220 + capi.World.Rand.Next(35);
    }
    else
    {
      a = 130 + capi.World.Rand.Next(125);
      b = 130 + capi.World.Rand.Next(125);
      e = 130 + capi.World.Rand.Next(125);
      g = 220 + capi.World.Rand.Next(35);
    }
    // Order is g, a, b, e, so g (220 to 254) always fills the first argument.
    return ColorUtil.ToRgba(g, a, b, e);
  }

  public override Vec3f GetVelocity(Vec3d pos)
  {
    // No random jitter, so every particle moves at exactly AddVelocity.
    return new Vec3f(this.AddVelocity.X, this.AddVelocity.Y, this.AddVelocity.Z);
  }
}
