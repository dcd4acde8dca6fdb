/*
 * An item whose held tooltip shows its description to a player whose magic-unlocked attribute is
 * present and true; other players see a refusal message.
 */
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;

namespace dravolor.src.common.item.resource.light;

public class ItemLightEssenceAshRM : Item
{

  public static string NAME { get; } = "ItemLightEssenceAshRM";
  
  public ItemLightEssenceAshRM() : base() { }

  #region world interaction

  public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
  {
    string code = inSlot.Itemstack.Collectible.FirstCodePart();
    // The second code part joins the first in the key, so a code x-y looks up
    // dravolor:tooltip-item-x-y-1.
    string code2 = inSlot.Itemstack.Collectible.FirstCodePart(1);

    // The local player is available only through the client API, so on the server only the blank
    // separator line and the base info are added.
    if (api.World.Side.IsClient())
    {
      ICoreClientAPI capi = api as ICoreClientAPI;
      if (capi.World.Player.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm") && capi.World.Player.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false))
      {
        dsc.AppendLine(Lang.Get($"dravolor:tooltip-item-{code}-{code2}-1"));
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
