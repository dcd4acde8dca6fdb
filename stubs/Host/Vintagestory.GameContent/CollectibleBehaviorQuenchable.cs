// Stand-in for the host game's API.
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace Vintagestory.GameContent
{
    /// <summary>A hot collectible dipped in water cools at once to the given temperature.</summary>
    public class CollectibleBehaviorQuenchable : CollectibleBehavior
    {
        public CollectibleBehaviorQuenchable(CollectibleObject collObj) : base(collObj) { }

        /// <summary>Cools the slot's stack to <paramref name="toTemperature"/>; false when it was not hotter.</summary>
        public virtual bool CoolToTemperature(IWorldAccessor world, ItemSlot slot, Vec3d pos, float toTemperature)
        {
            var stack = slot?.Itemstack;
            if (stack == null || stack.Collectible.GetTemperature(world, stack) <= toTemperature) return false;
            stack.Collectible.SetTemperature(world, stack, toTemperature, false);
            slot.MarkDirty();
            return true;
        }
    }
}
