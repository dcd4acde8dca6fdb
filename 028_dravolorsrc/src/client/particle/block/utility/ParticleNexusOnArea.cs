using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

#nullable disable
namespace dravolor.src.client.particle.block.utility;

/// <summary>
/// Nexus area particles. IsPortalOn is tested first and overrides every essence flag; after it,
/// only the first true flag in the chain is used.
/// </summary>
public class ParticleNexusOnArea : ParticlesProviderBase
{
  public bool IsPortalOn = false;
  public bool IsPortalOnRequiresEssenceNeutral = false;
  public bool IsPortalOnRequiresEssenceLight = false;
  public bool IsPortalOnRequiresEssenceDark = false;
  public bool IsPortalOnRequiresEssenceAnything = false;
  public float LifeLengthModifier = 0.35f;
  private Random rand = new Random();
  public float QuantityMul;
  public Vec3d BasePos = new Vec3d();
  public Vec3d AddPos = new Vec3d();
  public Vec3f AddVelocity = new Vec3f();

  public bool Async => true;

  public override bool DieInLiquid => false;

  public override float GravityEffect => 0.0f;

  /// <summary>
  /// Public and mutable, defaulting to 0.35 seconds.
  /// </summary>
  public override float LifeLength => this.LifeLengthModifier;

  public override bool SwimOnLiquid => true;

  /// <summary>
  /// Not an override, so this property may not reach the particle system.
  /// </summary>
  public bool TerrainCollision => false;

  public override Vec3d Pos
  {
    get
    {
      // Every particle spawns at the same point, BasePos plus AddPos, with no random spread.
      return new Vec3d(this.BasePos.X + this.AddPos.X, this.BasePos.Y + this.AddPos.Y, this.BasePos.Z + this.AddPos.Z);
    }
  }

  public override float Quantity => this.QuantityMul;

  public override float Size => 0.15f;

  public override EnumParticleModel ParticleModel => EnumParticleModel.Quad;

  public override EvolvingNatFloat SizeEvolve
  {
    get => new EvolvingNatFloat(EnumTransformFunction.LINEAR, 0.0f);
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
    if (this.IsPortalOn)
    {
      a = capi.World.Rand.Next(25);
      // The sum here ranges up to 354, so it is capped at 255, the usual channel range, before
      // being passed to ToRgba.
      b = Math.Min(255, 230 + capi.World.Rand.Next(125));
      e = capi.World.Rand.Next(25);
      g = 220 + capi.World.Rand.Next(35);
    }
    else if (this.IsPortalOnRequiresEssenceNeutral)
    {
      a = this.rand.Next(125);
      b = 200 + capi.World.Rand.Next(55);
      e = 200 + this.rand.Next(55);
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
      a = 140 + this.rand.Next(55);
      b = capi.World.Rand.Next(25);
      e = 140 + this.rand.Next(55);
      g = 220 + capi.World.Rand.Next(35);
    }
    else if (this.IsPortalOnRequiresEssenceAnything)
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
    // Order g, a, b, e; g ranges from 220 to 254 in every branch.
    return ColorUtil.ToRgba(g, a, b, e);
  }

  public override Vec3f GetVelocity(Vec3d pos)
  {
    // A slow rise of 0.05 to 0.06 plus AddVelocity.Y, about a tenth of the workbench speed.
    return new Vec3f(0.0f, 0.01f * (float) this.rand.NextDouble() + 0.05f + this.AddVelocity.Y, 0.0f);
  }
}
