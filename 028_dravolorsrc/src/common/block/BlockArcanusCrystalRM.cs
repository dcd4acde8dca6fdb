/*
 * Builds the held-item tooltip for the crystal blocks and shows the lore only to a player whose
 * magic is unlocked. On the client it reads the local player's watched attributes to choose
 * between two lore lines and a fallback message. On the server only the trailing line and the base
 * block info are added.
 */
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using dravolor.src.common.particle;
using dravolor.src.system.enums;
using Vintagestory.GameContent;

namespace dravolor.src.common.block;

public class BlockArcanusCrystalRM : Block
{
    public static string NAME { get; } = "BlockArcanusCrystalRM";

    public BlockArcanusCrystalRM()
    {
    }

    public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
    {
        // The first two dash-separated parts of the block code pick the language keys, so a code
        // starting arcanuscrystal-blue gives dravolor:tooltip-block-arcanuscrystal-blue-1
        // and -2.
        var s1 = inSlot.Itemstack.Collectible.FirstCodePart(0);
        var s2 = inSlot.Itemstack.Collectible.FirstCodePart(1);
        var s3 = inSlot.Itemstack.Collectible.FirstCodePart(2);
        if (api.World.Side.IsClient())
        {
            var capi = api as ICoreClientAPI;

            // The attribute must both exist and be true, so a player on whom it was never set gets
            // the fallback message.
            if (capi.World.Player.Entity.WatchedAttributes.HasAttribute(
                    "entitybehavior-player-ismagicunlocked_rm") &&
                capi.World.Player.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm") == true)
            {
                dsc.AppendLine(Lang.Get("dravolor:tooltip-block-" + s1 + "-" + s2 + "-1"));
                dsc.AppendLine(Lang.Get(""));
                dsc.AppendLine(Lang.Get("dravolor:tooltip-block-" + s1 + "-" + s2 + "-2"));
                dsc.AppendLine(Lang.Get(""));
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
