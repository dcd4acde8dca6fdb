/*
 * Builds the held-item tooltip for the Arcanus Crystal. A client player whose magic is unlocked
 * sees two localized lore lines, and any other player sees a fixed message instead. The standard
 * block info is then added after them.
 */
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;

namespace dravolor.src.common.block;

/// <summary>
/// Arcanus Crystal Block.
/// </summary>
public class BlockArcanusCrystalRM : Vintagestory.API.Common.Block
{
    public static string NAME { get; } = "BlockArcanusCrystalRM";

    public BlockArcanusCrystalRM() { }

    public override void GetHeldItemInfo(
        ItemSlot inSlot,
        StringBuilder dsc,
        IWorldAccessor world,
        bool withDebugInfo
    )
    {
        // Code parts build the language keys, e.g. a code "mod-crystal-x" gives keys
        // "dravolor:tooltip-block-mod-crystal-1" and "-2".
        string modID = inSlot.Itemstack.Collectible.FirstCodePart(0);
        string itemN = inSlot.Itemstack.Collectible.FirstCodePart(1);
        string itemM = inSlot.Itemstack.Collectible.FirstCodePart(2);

        // The unlock test reads the local player, which only the client has; on the server only
        // the trailing line and base info are written.
        if (api.World.Side.IsClient())
        {
            var api1 = api as ICoreClientAPI;

            // The attribute must both exist and be true; a player without it falls through to the
            // refusal message.
            if (api1.World.Player.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm") &&
                api1.World.Player.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm"))
            {
                dsc.AppendLine(Lang.Get(
                    "dravolor:tooltip-block-" + modID + "-" + itemN + "-1"
                ));
                dsc.AppendLine(Lang.Get(
                    ""
                ));

                dsc.AppendLine(Lang.Get(
                    "dravolor:tooltip-block-" + modID + "-" + itemN + "-2"
                ));
                dsc.AppendLine(Lang.Get(
                    ""
                ));
            }
            else
            {
                // Shown in place of the lore lines, so the crystal's description stays hidden
                // until magic is unlocked.
                dsc.AppendLine(Lang.Get(
                    "dravolor:msg-world-thisisbeyondyourcomprehension"
                ));
            }
        }

        dsc.AppendLine(Lang.Get(
            " "
        ));

        // Base info comes last, so the mod's lines sit above the standard block details in the
        // tooltip.
        base.GetHeldItemInfo(
            inSlot,
            dsc,
            world,
            withDebugInfo
        );
    }
}
