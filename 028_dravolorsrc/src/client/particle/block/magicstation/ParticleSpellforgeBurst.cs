using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

#nullable disable
namespace dravolor.src.client.particle.block.magicstation;

/// <summary>
/// Particle provider for a spell forge burst. Colour depends on which element flags are set; all of
/// them are checked in order, so when several are true the last one set wins, and with none set
/// every channel stays zero.
/// </summary>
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
      // Spawn point lies in the box from BasePos to BasePos plus AddPos; a negative AddPos
      // component spreads toward lower coordinates.
      return new Vec3d(BasePos.X + rand.NextDouble() * AddPos.X, BasePos.Y + rand.NextDouble() * AddPos.Y, BasePos.Z + rand.NextDouble() * AddPos.Z);
    }
  }

  /// <summary>
  /// With QuantityMul left at zero no particles are spawned; 2 gives 60.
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
    int a = 0;
    int b = 0;
    int e = 0;
    int g = 0;
    // Shared value for the first argument of every element branch, from 80 to 227.
    int num = capi.World.Rand.Next(80, 228);
    if (this.IsElementLight)
    {
      a = 130 + capi.World.Rand.Next(125);
      b = 130 + capi.World.Rand.Next(125);
      e = 130 + capi.World.Rand.Next(125);
      g = num;
    }
    if (this.IsElementNeutral)
    {
      a = 200 + this.rand.Next(55);
      b = 150 + capi.World.Rand.Next(55);
      e = 10 + this.rand.Next(55);
      g = num;
    }
    if (this.IsElementDark)
    {
      a = 140 + this.rand.Next(55);
      b = capi.World.Rand.Next(25);
      e = 140 + this.rand.Next(55);
      g = num;
    }
    // Checked last, so it overrides any other element flag that is also true.
    if (this.IsElementAnything)
    {
      a = 10;
      b = 35;
      e = 58;
      g = num;
    }
    // Argument order is g, e, b, a; the branch variables fill ToRgba positions in that order, not
    // by their letters.
    return ColorUtil.ToRgba(g, e, b, a);
  }

  public override Vec3f GetVelocity(Vec3d pos)
  {
    // Horizontal spread is plus or minus 0.5 around AddVelocity; upward speed is 0.5 to 0.6 plus
    // AddVelocity.Y.
    return new Vec3f(1f * (float) this.rand.NextDouble() - 0.5f + this.AddVelocity.X, 0.1f * (float) this.rand.NextDouble() + 0.5f + this.AddVelocity.Y, 1f * (float) this.rand.NextDouble() - 0.5f + this.AddVelocity.Z);
  }
}
