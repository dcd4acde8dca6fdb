// Stand-in for the host game's API.
using Vintagestory.API.Client;

namespace Vintagestory.API.Common
{
    /// <summary>A move of the source slot's stack onto the sink slot's stack.</summary>
    public class ItemStackMergeOperation : ItemStackMoveOperation
    {
        public ItemSlot SourceSlot;
        public ItemSlot SinkSlot;

        public ItemStackMergeOperation(IWorldAccessor world, EnumMouseButton mouseButton, EnumModifierKey modifiers, EnumMergePriority currentPriority, int requestedQuantity)
            : base(world, mouseButton, modifiers, currentPriority, requestedQuantity) { }
    }
}
