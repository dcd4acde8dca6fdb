/*
 * Restricts a flint-based blank tablet to players whose magic-unlock watched attribute is true.
 * The client tooltip shows a warning or a code-keyed description above the base flint info,
 * depending on the local player's flag. Starting an interaction checks the acting entity's flag
 * instead and either messages the player or falls through to ItemFlint.
 */
using dravolor.src.system;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.GameContent;

namespace dravolor.src.common.item {
  public class ItemToolBlankTabletFlintRM : ItemFlint {
    public static string NAME { get; } = "ItemToolBlankTabletFlintRM";
    /// <summary>
    /// Shared with GetHeldItemInfo only by value, since that method uses the literal string, so
    /// keep both in step.
    /// </summary>
    protected string IsMagicUnlockedTextOnly { get; } = "entitybehavior-player-ismagicunlocked_rm";

    public ItemToolBlankTabletFlintRM() { }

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

      // The tooltip key uses FirstCodePart(), so a code starting "x" yields
      // "dravolor:tooltip-item-x-1".
      dsc.AppendLine(Lang.Get($"dravolor:tooltip-item-{ID1}-1"));
      dsc.AppendLine(" ");

      base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
    }
    public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling) {
      // An absent or false flag triggers the message, and the early return keeps base flint
      // handling from starting.
      if (!byEntity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) || (byEntity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) && !byEntity.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly))) {
        RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-thisisbeyondyourcomprehension");

        return;
      }

      base.OnHeldInteractStart(slot, byEntity, blockSel, entitySel, firstEvent, ref handling);
    }
  }
}
