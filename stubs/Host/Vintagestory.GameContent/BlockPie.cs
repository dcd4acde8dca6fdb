// Stand-in for the host game's API.
using System.Text;
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>A pie: a meal block whose contents are crust and fillings.</summary>
    public class BlockPie : BlockMeal
    {
        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }
    }
}
