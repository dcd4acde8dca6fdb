/*
 * Gates a flint-based blank tablet behind a magic-unlock flag kept in watched attributes. The
 * tooltip reads the local player's flag and shows either a warning or a per-item line, then the
 * base flint info. Interaction reads the holder's flag and either sends a message and stops, or
 * hands over to ItemFlint.
 */
using dravolor.src.system;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.GameContent;

namespace dravolor.src.common.item {
  public class ItemToolBlankTabletAstralithRM : ItemFlint {
    public static string NAME { get; } = "ItemToolBlankTabletAstralithRM";
    /// <summary>
    /// OnHeldInteractStart reads this key, while GetHeldItemInfo spells the same key as a literal,
    /// so both must change together.
    /// </summary>
    protected string IsMagicUnlockedTextOnly { get; } = "entitybehavior-player-ismagicunlocked_rm";

    public ItemToolBlankTabletAstralithRM() { }

    public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo) {
      string ID1 = inSlot.Itemstack.Collectible.FirstCodePart();
      string ID2 = inSlot.Itemstack.Collectible.FirstCodePart(1);

      if (world.Side.IsClient()) {
        ICoreClientAPI capi = api as ICoreClientAPI;
        if (!capi.World.Player.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false))
        {
          dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
          dsc.AppendLine(Lang.Get(" "));

          base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
          return;
        }
      }

      // The key is built from the collectible's first code part, so a code whose first part is "x"
      // looks up "dravolor:tooltip-item-x-1".
      dsc.AppendLine(Lang.Get($"dravolor:tooltip-item-{ID1}-1"));
      dsc.AppendLine(" ");

      base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
    }

    public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling) {
      // A missing or false flag blocks use, and returning before base leaves handling unchanged,
      // so no flint action starts.
      if (!byEntity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) || (byEntity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) && !byEntity.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly))) {
        RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-thisisbeyondyourcomprehension");

        return;
      }

      base.OnHeldInteractStart(slot, byEntity, blockSel, entitySel, firstEvent, ref handling);
    }
  }
}
