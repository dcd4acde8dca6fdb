/*
 * Makes a flint-like blank tablet usable only once a magic-unlock flag is set on the player. The
 * tooltip checks the local player's flag, adds a warning or a per-item description, and then adds
 * the base flint info. The interact handler checks the holder's flag, sends a message and returns
 * early when the flag is unset, and otherwise runs ItemFlint's behaviour.
 */
using dravolor.src.system;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.GameContent;

namespace dravolor.src.common.item {
  public class ItemToolBlankTabletEnchantedStoneRM : ItemFlint {
    public static string NAME { get; } = "ItemToolBlankTabletEnchantedStoneRM";
    /// <summary>
    /// GetHeldItemInfo reads the same key through a literal instead of this property, so a rename
    /// must cover both.
    /// </summary>
    protected string IsMagicUnlockedTextOnly { get; } = "entitybehavior-player-ismagicunlocked_rm";

    public ItemToolBlankTabletEnchantedStoneRM() { }

    public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo) {
      string ID1 = inSlot.Itemstack.Collectible.FirstCodePart();
      string ID2 = inSlot.Itemstack.Collectible.FirstCodePart(1);

      if (world.Side.IsClient()) {
        ICoreClientAPI capi = api as ICoreClientAPI;
        // GetBool defaults to false, so a player who never had the attribute set sees the warning.
        if (!capi.World.Player.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false))
        {
          dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
          dsc.AppendLine(Lang.Get(" "));

          base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
          return;
        }
      }

      dsc.AppendLine(Lang.Get($"dravolor:tooltip-item-{ID1}-1"));
      dsc.AppendLine(" ");

      base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
    }

    public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling) {
      // Both the absent and the false cases block use, and skipping base leaves handling as passed
      // in.
      if (!byEntity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) || (byEntity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) && !byEntity.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly))) {
        RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-thisisbeyondyourcomprehension");

        return;
      }

      base.OnHeldInteractStart(slot, byEntity, blockSel, entitySel, firstEvent, ref handling);
    }
  }
}
