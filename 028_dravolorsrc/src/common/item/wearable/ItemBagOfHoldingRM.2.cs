/*
 * Defines a bag item with a one-line tooltip, backpack-aware storage flags, a two-handed idle pose
 * and a particle helper. OnLoaded builds the particlesHeld template, which SpawnParticles later
 * reconfigures and emits.
 */
namespace dravolor.src.common.item.wearable
{
  using System.Text;

  using Vintagestory.API.Common;
  using Vintagestory.API.Common.Entities;
  using Vintagestory.API.Util;
  using Vintagestory.API.Config;
  using Vintagestory.API.Server;
  using Vintagestory.API.Client;
  using Vintagestory.API.MathTools;
  using Vintagestory.API.Datastructures;
  using Vintagestory.GameContent;

  using dravolor.src.common.particle;

  public class ItemBagOfHoldingRM : Item
  {
    private ICoreClientAPI capi { get; set; }
    public ParticleSystemRM ParticlesRM;
    public SimpleParticleProperties particlesHeld;
    public static string NAME { get; } = "ItemBagOfHoldingRM";
    protected string IsMagicUnlockedTextOnly { get; } = "entitybehavior-player-ismagicunlocked_rm";
    public ItemBagOfHoldingRM() {
    }
    public override void OnLoaded(ICoreAPI api)
    {
      base.OnLoaded(api);
      capi = (api as ICoreClientAPI);
      ParticlesRM = new ParticleSystemRM();
      ParticlesRM.InitEntityParticles();

      particlesHeld = new SimpleParticleProperties(
        1, 1,
        ColorUtil.ToRgba(50, 220, 220, 220),
        new Vec3d(),
        new Vec3d(),
        new Vec3f(-0.1f, -0.1f, -0.1f),
        new Vec3f(0.1f, 0.1f, 0.1f),
        1.5f,
        0,
        0.5f,
        0.75f,
        EnumParticleModel.Cube
      );
      // The template shrinks particles quadratically over their life, spreads their start point by
      // 0.1 per axis, and gives lifetimes of 1.5 to 2.0.
      particlesHeld.SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.6f);
      particlesHeld.AddPos.Set(0.1f, 0.1f, 0.1f);
      particlesHeld.addLifeLength = 0.5f;
      particlesHeld.RandomVelocityChange = true;
    }
    public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
    {
      string tabletTypeCodePart0 = inSlot.Itemstack.Collectible.FirstCodePart(0);
      string tabletTypeCodePart1 = inSlot.Itemstack.Collectible.FirstCodePart(1);

      // The tooltip key combines the first two code parts with the suffix "-1".
      dsc.AppendLine(Lang.Get("dravolor:tooltip-item-" + tabletTypeCodePart0 + "-" + tabletTypeCodePart1 + "-1"));
      dsc.AppendLine(Lang.Get(" "));

      base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
    }
    public override string GetHeldTpIdleAnimation(ItemSlot activeHotbarSlot, Entity forEntity, EnumHand hand) {
      return "holdbothhandslarge";
    }

    public override EnumItemStorageFlags GetStorageFlags(ItemStack itemstack)
    {
      // An empty bag can also sit in general slots. A bag with contents keeps only its declared
      // StorageFlags.
      if ((StorageFlags & EnumItemStorageFlags.Backpack) > 0 && IsEmptyBackPack(itemstack))
      {
        return EnumItemStorageFlags.General | EnumItemStorageFlags.Backpack;
      }
      return StorageFlags;
    }
    /// <summary>
    /// Emits at the given position every time final is true. Otherwise a random draw above 0.8 lets
    /// roughly one call in five through.
    /// </summary>
    private void SpawnParticles(IWorldAccessor world, Vec3d pos, bool final)
    {
      if (final || world.Rand.NextDouble() > 0.8)
      {
        // Hue ranges from 110 to 124 and sat from 100 to 149, since Next(n) returns 0 to n-1. sat
        // is passed as the third HSV component.
        int hue = 110 + world.Rand.Next(15);
        int sat = 100 + world.Rand.Next(50);

        // These writes change the shared particlesHeld template itself, so they persist for later
        // spawns. They also switch it from the cube model set in OnLoaded to quads.
        particlesHeld.MinPos = pos;

        particlesHeld.Color = ColorUtil.ReverseColorBytes(ColorUtil.HsvToRgba(hue, 180, sat));
        particlesHeld.MinSize = 0.02f;
        particlesHeld.MaxSize = 0.25f;
        particlesHeld.ParticleModel = EnumParticleModel.Quad;
        particlesHeld.OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -150);
        // This second Color assignment replaces the first and adds an alpha of 150.
        particlesHeld.Color = ColorUtil.ReverseColorBytes(ColorUtil.HsvToRgba(hue, 180, sat, 150));

        world.SpawnParticles(particlesHeld);
      }
    }
  }
}
