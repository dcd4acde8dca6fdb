/*
 * Defines a resource item whose only custom behavior is its tooltip. On the client, a player
 * without the magic-unlocked watched attribute sees a placeholder line. Anyone else, and any
 * server-side call, gets the lore line keyed by the first code part with suffix 1, then a blank
 * line and the base item info.
 */
using Vintagestory.API.Common;
using Vintagestory.API.Client;
using Vintagestory.API.Config;
using System.Text;

namespace dravolor.src.common.item.resource;

public class ItemRusticCompoundRM : Item
{
  public static string NAME { get; } = "ItemRusticCompoundRM";

  public ItemRusticCompoundRM() { }

  public override void GetHeldItemInfo(
    ItemSlot inSlot,
    StringBuilder dsc,
    IWorldAccessor world,
    bool withDebugInfo
  )
  {
    string nameFirst = inSlot.Itemstack.Collectible.FirstCodePart();
    if (world.Side.IsClient())
    {
      ICoreClientAPI capi = api as ICoreClientAPI;
      if (!capi.World.Player.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false))
      {
        dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
        dsc.AppendLine(Lang.Get(" "));
        base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        return;
      }
    }

    dsc.AppendLine(Lang.Get("dravolor:tooltip-item-" + nameFirst + "-" + 1));
    dsc.AppendLine(Lang.Get(" "));

    base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
  }
}
