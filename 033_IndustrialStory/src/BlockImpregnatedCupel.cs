using System.Text;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.GameContent;

namespace IndustrialStory;

/// <summary>
/// A cupel block that carries an absorbed-lead counter in its item stack attributes.
/// </summary>
public class BlockImpregnatedCupel : Block, IHasCookingSlots
{
    /// <summary>Appends the absorbed-lead units, read from the item stack's attributes.</summary>
    public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
    {
        // Only stacks that have absorbed a positive amount of lead get the extra line. A missing
        // stack or attribute counts as 0.
        base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);

        int absorbedLead = inSlot.Itemstack?.Attributes?.GetInt("absorbedLead", 0) ?? 0;
        if (absorbedLead > 0)
        {
            dsc.AppendLine(Lang.Get("Impregnated with {0} units of lead", absorbedLead));
        }
    }
}
