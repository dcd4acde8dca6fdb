// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>A handbook page about one stack.</summary>
    public class GuiHandbookItemStackPage
    {
        /// <summary>The page code of a stack: "block-" or "item-" and its code.</summary>
        public static string PageCodeForStack(ItemStack stack)
            => (stack.Class == EnumItemClass.Block ? "block-" : "item-") + stack.Collectible.Code.ToShortString();
    }
}
