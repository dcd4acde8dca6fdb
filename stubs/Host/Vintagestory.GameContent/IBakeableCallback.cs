// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>A collectible told when one of its stacks bakes into another.</summary>
    public interface IBakeableCallback
    {
        void OnBaked(ItemStack oldStack, ItemStack newStack);
    }
}
