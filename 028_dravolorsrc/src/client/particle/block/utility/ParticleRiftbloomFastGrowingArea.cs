/*
 * Emits identically coloured particles from the point BasePos plus AddPos. They move at
 * AddVelocity with its Y part scaled by 1.5, and shrink and fade over half a second. The caller
 * must set QuantityMul, since Quantity is that value unchanged.
 */
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

#nullable disable
namespace dravolor.src.client.particle.block.utility;

public class ParticleRiftbloomFastGrowingArea : ParticlesProviderBase
{
  private Random rand = new Random();
  public float QuantityMul;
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
      // There is no randomness here, so all particles start at one point; for example, BasePos
      // (0,64,0) plus AddPos (0.5,1,0.5) gives (0.5,65,0.5).
      return new Vec3d(this.BasePos.X + this.AddPos.X, this.BasePos.Y + this.AddPos.Y, this.BasePos.Z + this.AddPos.Z);
    }
  }

  public override float Quantity => this.QuantityMul;

  public override float Size => 0.5f;

  public override EnumParticleModel ParticleModel => EnumParticleModel.Quad;

  public override EvolvingNatFloat SizeEvolve
  {
    get => new EvolvingNatFloat(EnumTransformFunction.LINEAR, -1f);
  }

  public override EvolvingNatFloat OpacityEvolve
  {
    get => new EvolvingNatFloat(EnumTransformFunction.QUADRATIC, -16f);
  }

  public override int VertexFlags => 200;

  public override int GetRgbaColor(ICoreClientAPI capi)
  {
    int a = 0;
    int b = 0;
    int e = 0;
    int g = 0;
    // The colour is built from four constant components, so every particle gets the same colour
    // and no random source is used.
    return ColorUtil.ColorFromRgba(10, 35, 58, 128);
  }

  public override Vec3f GetVelocity(Vec3d pos)
  {
    // X and Z pass through unchanged while Y is multiplied by 1.5; for example, AddVelocity (0.1,
    // 0.2, 0) yields (0.1, 0.3, 0).
    return new Vec3f(this.AddVelocity.X * 1f, this.AddVelocity.Y * 1.5f, this.AddVelocity.Z * 1f);
  }
}
