/*
 * An item whose held tooltip shows its description only to a player with the magic-unlocked flag,
 * and a refusal message to others.
 */
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;

namespace dravolor.src.common.item.resource.dark;

public class ItemShadowGemRM : Item
{

  public static string NAME { get; } = "ItemShadowGemRM";
  
  public ItemShadowGemRM() : base() { }

  #region world interaction

  public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
  {
    // Only the first code part forms the key, so a code x-y looks up dravolor:tooltip-item-x-1.
    string code = inSlot.Itemstack.Collectible.FirstCodePart();

    // The unlock check reads the local player, so the description or refusal is added only on the
    // client, and the server adds just the blank line.
    if (api.World.Side.IsClient())
    {
      ICoreClientAPI capi = api as ICoreClientAPI;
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
