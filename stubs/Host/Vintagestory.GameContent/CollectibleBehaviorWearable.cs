// Stand-in for the host game's API.
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace Vintagestory.GameContent
{
    /// <summary>Makes an item wearable clothing whose condition (0..1, stack attribute "condition") wears down and can be mended.</summary>
    public class CollectibleBehaviorWearable : CollectibleBehavior
    {
        public CollectibleBehaviorWearable(CollectibleObject collObj) : base(collObj) { }

        /// <summary>Adds changeVal to the slot's condition, kept within 0..1.</summary>
        public void ChangeCondition(ItemSlot slot, float changeVal)
        {
            if (slot?.Itemstack == null || changeVal == 0) return;
            float condition = slot.Itemstack.Attributes.GetFloat("condition", 1);
            slot.Itemstack.Attributes.SetFloat("condition", GameMath.Clamp(condition + changeVal, 0, 1));
            slot.MarkDirty();
        }
    }
}
