/*
 * Defines an essence-holding item whose tooltip shows its stored essence only to players with
 * magic unlocked. OnLoaded caches the client API and prepares a particle template. GetHeldItemInfo
 * reads the stored amount from the stack's attributes and shows it against the configured maximum.
 */
namespace dravolor.src.common.item.tool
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

  using dravolor.src.common.particle;
  using dravolor.src.system;

  public class ItemEssenceLacrimaRM : Item
  {
    private ICoreClientAPI capi { get; set; }
    public ParticleSystemRM ParticlesRM;
    public SimpleParticleProperties particlesHeld;
    public static string NAME { get; } = "ItemEssenceLacrimaRM";

    public ItemEssenceLacrimaRM() {
    }
    public override void OnLoaded(ICoreAPI api)
    {
      base.OnLoaded(api);
      capi = (api as ICoreClientAPI);
      ParticlesRM = new ParticleSystemRM();
      ParticlesRM.InitEntityParticles();

      // Arguments in order: quantity 1 to 1, a translucent light grey, a zero position range,
      // velocity from -0.1 to 0.1 on each axis, life 1.5, no gravity, size 0.5 to 0.75, and the
      // cube model.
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
      // Particles shrink over their life. AddPos spreads the start point by up to 0.1 on each
      // axis, and addLifeLength stretches the life to between 1.5 and 2.0.
      particlesHeld.SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.6f);
      particlesHeld.AddPos.Set(0.1f, 0.1f, 0.1f);
      particlesHeld.addLifeLength = 0.5f;
      particlesHeld.RandomVelocityChange = true;
    }
    public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
    {
      string tabletTypeCodePart0 = inSlot.Itemstack.Collectible.FirstCodePart(0);
      string tabletTypeCodePart1 = inSlot.Itemstack.Collectible.FirstCodePart(1);

      // The client player's watched attribute decides what shows. If the flag is missing or false,
      // or on the server where capi is null, only the "beyond comprehension" line appears.
      if (capi != null && capi.World.Player.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm")) {
        if (capi.World.Player.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false)) {
          dsc.AppendLine(Lang.Get("dravolor:tooltip-item-" + tabletTypeCodePart0 + "-" + tabletTypeCodePart1 + "-1"));
          dsc.AppendLine("");
          // A stack without the stored attribute reports 0, so a fresh item reads as empty against
          // ITEM_ESSENCELACRIMA_MAXESSENCE.
          int storedAmount = 0;
          if (inSlot.Itemstack.Attributes.HasAttribute("itemstack-attribute-essencelacrima-stored_rm")) {
            storedAmount = inSlot.Itemstack.Attributes.GetInt("itemstack-attribute-essencelacrima-stored_rm", 0);
          }
          dsc.AppendLine(Lang.Get("dravolor:tooltip-item-" + tabletTypeCodePart0 + "-" + tabletTypeCodePart1 + "-2", storedAmount, DravoLor.config.ITEM_ESSENCELACRIMA_MAXESSENCE));
        } else {
          dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
        }
      } else {
        dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
      }
      dsc.AppendLine(Lang.Get(" "));

      base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
    }
    public override EnumItemStorageFlags GetStorageFlags(ItemStack itemstack)
    {
      // While IsEmptyBackPack reports the stack empty and the flags include Backpack, the item may
      // also go into general slots. Otherwise only the declared StorageFlags apply.
      if ((StorageFlags & EnumItemStorageFlags.Backpack) > 0 && IsEmptyBackPack(itemstack))
      {
        return EnumItemStorageFlags.General | EnumItemStorageFlags.Backpack;
      }
      return StorageFlags;
    }
    /// <summary>
    /// Returns the same two-handed idle animation for every slot, entity and hand.
    /// </summary>
    public override string GetHeldTpIdleAnimation(ItemSlot activeHotbarSlot, Entity forEntity, EnumHand hand) {
      return "holdbothhandslarge";
    }
  }
}
