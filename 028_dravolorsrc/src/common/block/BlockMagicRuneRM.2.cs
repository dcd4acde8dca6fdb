/*
 * Defines the Magic Rune block, which adds one localized description line above the standard
 * held-item info and reports a fixed mesh colour.
 */
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace dravolor.src.common.block;

/// <summary>
/// Block of Magic Rune.
/// </summary>
public class BlockMagicRuneRM : Vintagestory.API.Common.Block
{
    public static string NAME { get; } = "BlockMagicRuneRM";
    
    public BlockMagicRuneRM() { }

    public override void GetHeldItemInfo(
        ItemSlot inSlot,
        StringBuilder dsc,
        IWorldAccessor world,
        bool withDebugInfo
    )
    {
        // The first two code parts make the tooltip key, e.g. "mod-rune" gives
        // "dravolor:tooltip-block-mod-rune".
        string modID = inSlot.Itemstack.Collectible.FirstCodePart(0);
        string itemN = inSlot.Itemstack.Collectible.FirstCodePart(1);

        // One tooltip line for every variant that shares the first two code parts, since the later
        // parts are not read.
        dsc.AppendLine(Lang.Get(
            "dravolor:tooltip-block-" + modID + "-" + itemN
        ));
        dsc.AppendLine(Lang.Get(
            ""
        ));

        // Base info follows, so the rune's description stays at the top.
        base.GetHeldItemInfo(
            inSlot,
            dsc,
            world,
            withDebugInfo
        );
    }

    //For mesh coloring
    public override int GetColor(ICoreClientAPI capi, BlockPos pos)
    {
        // The same colour for every position; nothing in the block or config changes it.
        int iColor = 0xffffff;
        
        return iColor;
    }
}
