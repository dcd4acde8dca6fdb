/*
 * Rewrites the held-item info for nuggets whose item attributes carry a positive metalUnits and a
 * non-empty metalCode. The last line of the base text is replaced with a smelting line naming the
 * unit count and the translated metal. Otherwise the base text is left unchanged.
 */
using System.Text;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.GameContent;

namespace IndustrialStory;

/// <summary>
/// Same roastable nugget base, but HUD reads the exported-gear attributes (metalUnits + metalCode)
/// instead of crust/blockMaterial. Keeps the vanilla part+materialgroup fallback for other nuggets.
/// </summary>
public class ItemRoastableNugget : ItemNugget
{
    public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
    {
        var stk = inSlot?.Itemstack;
        var metalUnits = stk?.ItemAttributes?["metalUnits"].AsInt(0) ?? 0;
        var metalCode = stk?.ItemAttributes?["metalCode"].AsString(null);
        if (metalUnits <= 0 || string.IsNullOrEmpty(metalCode))
        {
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
            return;
        }

        var tmp = new StringBuilder();
        base.GetHeldItemInfo(inSlot, tmp, world, withDebugInfo);
        // Trailing line breaks are trimmed first, so the last newline separates the final line,
        // which is then dropped. With a single line, idx is -1, head is empty and only the
        // smelting line is written.
        var txt = tmp.ToString().TrimEnd('\r', '\n');
        var idx = txt.LastIndexOf('\n');
        var head = idx >= 0 ? txt.Substring(0, idx) : "";
        if (head.Length > 0)
        {
            dsc.AppendLine(head);
        }
        var matName = Lang.Get("material-" + metalCode);
        dsc.AppendLine(Lang.Get("game:smeltdesc-smeltore-plural", metalUnits.ToString(), matName));
    }
}
