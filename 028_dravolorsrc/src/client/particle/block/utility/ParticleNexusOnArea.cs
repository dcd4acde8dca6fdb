/*
 * Spawns small constant-size particles at the single point BasePos plus AddPos that drift slowly
 * upward. Their colour reflects the portal's state: IsPortalOn takes priority over the essence
 * flags, which are tested in a fixed order. The caller sets the flags, the position vectors,
 * QuantityMul and optionally LifeLengthMul.
 */
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

#nullable disable
namespace dravolor.src.client.particle.block.utility;

public class ParticleNexusOnArea : ParticlesProviderBase
{
  public bool IsPortalOn = false;
  public bool IsPortalOnRequiresEssenceNeutral = false;
  public bool IsPortalOnRequiresEssenceLight = false;
  public bool IsPortalOnRequiresEssenceDark = false;
  public bool IsPortalOnRequiresEssenceAnything = false;
  /// <summary>
  /// Returned directly as LifeLength, so the default gives 0.35-second particles unless the caller
  /// changes it.
  /// </summary>
  public float LifeLengthModifier = 0.35f;
  private Random rand = new Random();
  public float QuantityMul;
  public Vec3d BasePos = new Vec3d();
  public Vec3d AddPos = new Vec3d();
  public Vec3f AddVelocity = new Vec3f();

  public bool Async => true;

  public override bool DieInLiquid => false;

  public override float GravityEffect => 0.0f;

  public override float LifeLength => this.LifeLengthModifier;

  public override bool SwimOnLiquid => true;

  public bool TerrainCollision => false;

  public override Vec3d Pos
  {
    get
    {
      // There is no random offset, so every particle from one spawn starts at exactly the same
      // point; for example, BasePos (1,2,3) plus AddPos (0.5,1,0.5) gives (1.5,3,3.5).
      return new Vec3d(this.BasePos.X + this.AddPos.X, this.BasePos.Y + this.AddPos.Y, this.BasePos.Z + this.AddPos.Z);
    }
  }

  /// <summary>
  /// Quantity is QuantityMul itself; its default of 0 gives 0.
  /// </summary>
  public override float Quantity => this.QuantityMul;

  public override float Size => 0.15f;

  public override EnumParticleModel ParticleModel => EnumParticleModel.Quad;

  public override EvolvingNatFloat SizeEvolve
  {
    // A linear factor of 0 holds the size at 0.15 throughout.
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
    // IsPortalOn is tested first, so while it is set the essence flags have no effect on the
    // colour.
    if (this.IsPortalOn)
    {
      red = capi.World.Rand.Next(25);
      // The sum here ranges up to 354, so it is capped at 255, the usual channel range, before
      // being passed to ToRgba.
      green = Math.Min(255, 230 + capi.World.Rand.Next(125));
      blue = capi.World.Rand.Next(25);
      alpha = 220 + capi.World.Rand.Next(35);
    }
    else if (this.IsPortalOnRequiresEssenceNeutral)
    {
      red = this.rand.Next(125);
      green = 200 + capi.World.Rand.Next(55);
      blue = 200 + this.rand.Next(55);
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
      red = 140 + this.rand.Next(55);
      green = capi.World.Rand.Next(25);
      blue = 140 + this.rand.Next(55);
      alpha = 220 + capi.World.Rand.Next(35);
    }
    else if (this.IsPortalOnRequiresEssenceAnything)
    {
      red = 130 + capi.World.Rand.Next(125);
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
    // Order alpha, red, green, blue; alpha ranges from 220 to 254 in every branch.
    return ColorUtil.ToRgba(alpha, red, green, blue);
  }

  public override Vec3f GetVelocity(Vec3d pos)
  {
    // The upward drift is 0.05 to 0.06 plus AddVelocity.Y, with no horizontal motion.
    return new Vec3f(0.0f, 0.01f * (float) this.rand.NextDouble() + 0.05f + this.AddVelocity.Y, 0.0f);
  }
}
