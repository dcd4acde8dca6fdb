/*
 * Hides a flint-derived blank tablet's use behind the player's magic-unlock flag. On the client,
 * the tooltip reads the local player's watched attribute and prepends a warning or an
 * item-specific line before the base flint text. Interaction reads the acting entity's attribute,
 * then either sends a message and stops, or passes control to ItemFlint.
 */
using dravolor.src.system;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.GameContent;

namespace dravolor.src.common.item {
  public class ItemToolBlankTabletNetheriteRM : ItemFlint {
    public static string NAME { get; } = "ItemToolBlankTabletNetheriteRM";
    /// <summary>
    /// OnHeldInteractStart looks up this key, and GetHeldItemInfo hardcodes the same string, so
    /// change them together.
    /// </summary>
    protected string IsMagicUnlockedTextOnly { get; } = "entitybehavior-player-ismagicunlocked_rm";

    public ItemToolBlankTabletNetheriteRM() { }

    public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo) {
      string ID1 = inSlot.Itemstack.Collectible.FirstCodePart();
      string ID2 = inSlot.Itemstack.Collectible.FirstCodePart(1);

      // The server side never enters this check and always builds the unlocked tooltip.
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

    public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling) {
      // Use is blocked whenever the attribute is missing or false, and returning before base
      // leaves handling unchanged.
      if (!byEntity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) || (byEntity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) && !byEntity.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly))) {
        RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-thisisbeyondyourcomprehension");

        return;
      }

      base.OnHeldInteractStart(slot, byEntity, blockSel, entitySel, firstEvent, ref handling);
    }
  }
}
