/*
 * Defines a bag item with a one-line localized tooltip, a two-handed idle animation, and storage
 * flags that let it move into general slots while empty. OnLoaded caches the client API and builds
 * a particle template.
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

  public class ItemMageweaveBagRM : Item
  {
    private ICoreClientAPI capi { get; set; }
    public ParticleSystemRM ParticlesRM;
    public SimpleParticleProperties particlesHeld;
    public static string NAME { get; } = "ItemMageweaveBagRM";

    public ItemMageweaveBagRM() {
    }
    public override void OnLoaded(ICoreAPI api)
    {
      base.OnLoaded(api);
      capi = (api as ICoreClientAPI);
      ParticlesRM = new ParticleSystemRM();
      ParticlesRM.InitEntityParticles();

      // Quantity 1, translucent light grey, velocity -0.1 to 0.1 per axis, life 1.5 (up to 2.0
      // with addLifeLength), no gravity, size 0.5 to 0.75, and quadratic shrinking.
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
      particlesHeld.SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.6f);
      particlesHeld.AddPos.Set(0.1f, 0.1f, 0.1f);
      particlesHeld.addLifeLength = 0.5f;
      particlesHeld.RandomVelocityChange = true;
    }
    public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
    {
      string tabletTypeCodePart0 = inSlot.Itemstack.Collectible.FirstCodePart(0);
      string tabletTypeCodePart1 = inSlot.Itemstack.Collectible.FirstCodePart(1);

      // The description key is built from the first two code parts plus the suffix "-1".
      dsc.AppendLine(Lang.Get("dravolor:tooltip-item-" + tabletTypeCodePart0 + "-" + tabletTypeCodePart1 + "-1"));
      dsc.AppendLine(Lang.Get(" "));

      base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
    }
    public override string GetHeldTpIdleAnimation(ItemSlot activeHotbarSlot, Entity forEntity, EnumHand hand) {
      return "holdbothhandslarge";
    }

    public override EnumItemStorageFlags GetStorageFlags(ItemStack itemstack)
    {
      // Empty bags gain General alongside Backpack, while filled ones fall back to the declared
      // StorageFlags. The bag's contents therefore decide where it may be stored.
      if ((StorageFlags & EnumItemStorageFlags.Backpack) > 0 && IsEmptyBackPack(itemstack))
      {
        return EnumItemStorageFlags.General | EnumItemStorageFlags.Backpack;
      }
      return StorageFlags;
    }
  }
}
