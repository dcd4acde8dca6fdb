// Stand-in for the host game's API.
using Vintagestory.API.Client;

namespace Vintagestory.API.Common
{
    /// <summary>A move of items between slots: what was asked for and what moved.</summary>
    public class ItemStackMoveOperation
    {
        public IWorldAccessor World;
        public EnumMouseButton MouseButton;
        public EnumModifierKey Modifiers;
        public EnumMergePriority CurrentPriority;
        public int RequestedQuantity;
        public int MovableQuantity;
        public int MovedQuantity;
        public IPlayer ActingPlayer;

        public ItemStackMoveOperation() { }

        public ItemStackMoveOperation(IWorldAccessor world, EnumMouseButton mouseButton, EnumModifierKey modifiers, EnumMergePriority currentPriority, int requestedQuantity = 1)
        {
            World = world; MouseButton = mouseButton; Modifiers = modifiers; CurrentPriority = currentPriority; RequestedQuantity = requestedQuantity;
        }
    }
}
