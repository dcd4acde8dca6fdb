/*
 * Gives a resource item a tooltip that depends on the player: its own lang line once the local
 * player has unlocked magic, and a shared "beyond your comprehension" message otherwise. A blank
 * line and the standard base info always follow.
 */
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;

namespace dravolor.src.common.item.resource;

public class ItemShiftingFibersRM : Item
{
    public static string NAME { get; } = nameof(ItemShiftingFibersRM);

    /// <summary>
    /// Adds the tooltip lines, depending on whether the player has unlocked magic.
    /// </summary>
    /// <param name="inSlot"></param>
    /// <param name="dsc"></param>
    /// <param name="world"></param>
    /// <param name="withDebugInfo"></param>
    public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world,
        bool withDebugInfo)
    {
        // The first code part selects the per-item lang key "dravolor:tooltip-item-<part>-1".
        var HeldItemFirstCodePart =
            inSlot.Itemstack.Collectible.FirstCodePart(0);

        // The unlock attribute belongs to the local player, so it is only read on the client.
        if (Vintagestory.API.Common.EnumAppSideExtensions.IsClient(api.World.Side))
        {
            ICoreClientAPI capi = api as ICoreClientAPI;

            // The attribute must both exist and be true to show the real description.
            if (capi.World.Player.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm") &&
                capi.World.Player.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false))
                dsc.AppendLine(Lang.Get($"dravolor:tooltip-item-{HeldItemFirstCodePart}-1"));
            else
                dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
        }

        // Adds a spacer line before the base information.
        dsc.AppendLine(Lang.Get(" "));

        base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
    }
}
