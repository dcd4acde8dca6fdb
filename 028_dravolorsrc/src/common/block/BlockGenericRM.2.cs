/*
 * Defines a generic buildable block whose held-item tooltip starts with one localized description
 * line before the standard block info.
 */
using System.Text;
using Vintagestory.API.Common;
using Vintagestory.API.Config;

namespace dravolor.src.common.block;

/// <summary>
/// Generic Block to build.
/// </summary>
public class BlockGenericRM : Vintagestory.API.Common.Block
{
    public static string NAME { get; } = "BlockGenericRM";
    
    public BlockGenericRM() { }
    
    public override void GetHeldItemInfo(
        ItemSlot inSlot,
        StringBuilder dsc,
        IWorldAccessor world,
        bool withDebugInfo
    )
    {
        // The first two code parts make the tooltip key, e.g. "mod-stone" gives
        // "dravolor:tooltip-block-mod-stone".
        string modID = inSlot.Itemstack.Collectible.FirstCodePart(0);
        string itemN = inSlot.Itemstack.Collectible.FirstCodePart(1);
        
        // A missing translation key shows in the tooltip as the key text itself, as Lang.Get
        // returns the key.
        dsc.AppendLine(Lang.Get(
                "dravolor:tooltip-block-" + modID + "-" + itemN
            ));
        dsc.AppendLine(Lang.Get(
                ""
            ));
            
        // Base info is added after the custom line, so the description appears first.
        base.GetHeldItemInfo(
            inSlot,
            dsc,
            world,
            withDebugInfo
        );
    }
}
