// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    public class MealMeshCache
    {
        /// <summary>True when any content stack has rotted (its code is "rot").</summary>
        public static bool ContentsRotten(ItemStack[] contentStacks)
        {
            foreach (var stack in contentStacks ?? new ItemStack[0])
                if (stack?.Collectible?.Code?.Path == "rot") return true;
            return false;
        }
    }
}
