/*
 * Builds the held-item tooltip for a stone whose text depends on whether the client player has
 * unlocked magic. On the client it reads the player's watched boolean
 * "entitybehavior-player-ismagicunlocked_rm" and shows either the item's own tooltip line or a
 * refusal line. On the server neither line is added. The engine's standard item info then follows.
 */
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;

namespace dravolor.src.common.item;

/// <summary>
/// Item for stones, acting as an access key to certain things.
/// </summary>
public class ItemBloodstoneRM : Item
{
    public static string NAME { get; } = nameof(ItemBloodstoneRM);

    public ItemBloodstoneRM()
    {
    }

    public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
    {
        // The first dash-separated part of the code picks the language key, so "bloodstone-red"
        // reads "dravolor:tooltip-item-bloodstone-1".
        string itemCode = inSlot.Itemstack.Collectible.FirstCodePart();

        if (api.World.Side.IsClient())
        {
            ICoreClientAPI capi = api as ICoreClientAPI;

            // A missing attribute counts the same as false, so players without it get the refusal
            // text.
            if (capi.World.Player.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm") && capi.World.Player.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm"))
            {
                dsc.AppendLine(
                    Lang.Get("dravolor:tooltip-item-" + itemCode + "-1")
                );
            }
            else
            {
                dsc.AppendLine(
                    Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension")
                );
            }
        }

        // Adds the lookup of a single space as its own line before the base info.
        dsc.AppendLine(
            Lang.Get(" ")
        );

        base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
    }
}
