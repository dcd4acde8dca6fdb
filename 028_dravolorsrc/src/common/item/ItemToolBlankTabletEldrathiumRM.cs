/*
 * Locks a flint-derived blank tablet until the player's magic-unlock watched attribute is true.
 * GetHeldItemInfo checks the local client player and prepends either a warning or a tooltip line
 * to the base flint info. OnHeldInteractStart checks the interacting entity and either sends a
 * player message and stops, or defers to ItemFlint.
 */
using dravolor.src.system;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.GameContent;

namespace dravolor.src.common.item {
  public class ItemToolBlankTabletEldrathiumRM : ItemFlint {
    public static string NAME { get; } = "ItemToolBlankTabletEldrathiumRM";
    /// <summary>
    /// OnHeldInteractStart uses this key, and GetHeldItemInfo repeats it as a literal, so the two
    /// must stay identical.
    /// </summary>
    protected string IsMagicUnlockedTextOnly { get; } = "entitybehavior-player-ismagicunlocked_rm";

    public ItemToolBlankTabletEldrathiumRM() { }

    public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo) {
      string ID1 = inSlot.Itemstack.Collectible.FirstCodePart();
      string ID2 = inSlot.Itemstack.Collectible.FirstCodePart(1);

      // On the server this branch is skipped, so the unlocked tooltip is always built there.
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

      dsc.AppendLine(Lang.Get($"dravolor:tooltip-item-{ID1}-1"));
      dsc.AppendLine(" ");

      base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
    }
    /// <summary>
    /// Without the flag, or with it set to false, a message is sent and base is skipped, so the
    /// flint behaviour never runs.
    /// </summary>
    public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling) {
      if (!byEntity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) || (byEntity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) && !byEntity.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly))) {
        RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-thisisbeyondyourcomprehension");

        return;
      }

      base.OnHeldInteractStart(slot, byEntity, blockSel, entitySel, firstEvent, ref handling);
    }
  }
}
