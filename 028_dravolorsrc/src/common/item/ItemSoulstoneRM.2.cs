/*
 * Makes a stone's tooltip depend on the client player's magic unlock flag. When the watched
 * boolean "entitybehavior-player-ismagicunlocked_rm" is present and true, the item's own language
 * line is shown; otherwise a line saying it is beyond comprehension appears. The server side adds
 * neither line. A single-space line and the base info follow on both sides.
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
public class ItemSoulstoneRM : Item
{
    public static string NAME { get; } = nameof(ItemSoulstoneRM);

    public ItemSoulstoneRM()
    {
    }

    public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
    {
        // For the code "soulstone-blue", the tooltip key becomes
        // "dravolor:tooltip-item-soulstone-1".
        string itemCode = inSlot.Itemstack.Collectible.FirstCodePart();

        if (api.World.Side.IsClient())
        {
            ICoreClientAPI capi = api as ICoreClientAPI;

            // Both presence and a true value are needed; an absent attribute gives the refusal
            // line.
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

        dsc.AppendLine(
            Lang.Get(" ")
        );

        // Base info is appended last, after the custom lines.
        base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
    }
}
