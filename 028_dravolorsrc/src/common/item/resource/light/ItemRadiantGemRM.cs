/*
 * An item whose held tooltip shows its description to players with the magic-unlocked flag and a
 * refusal message to those without it.
 */
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;

namespace dravolor.src.common.item.resource.light;

public class ItemRadiantGemRM : Item
{

  public static string NAME { get; } = "ItemRadiantGemRM";
  
  public ItemRadiantGemRM() : base() { }

  #region world interaction

  public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
  {
    // The key is built from the first code part alone, so a code x-y gives
    // dravolor:tooltip-item-x-1.
    string code = inSlot.Itemstack.Collectible.FirstCodePart();

    if (api.World.Side.IsClient())
    {
      ICoreClientAPI capi = api as ICoreClientAPI;
      // The attribute has to exist and be true; otherwise the refusal line is shown instead.
      if (capi.World.Player.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm") && capi.World.Player.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false))
      {
        dsc.AppendLine(Lang.Get($"dravolor:tooltip-item-{code}-1"));
      }
      else
      {
        dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
      }
    }
    dsc.AppendLine(Lang.Get(" "));
    base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
  }
}

#endregion
