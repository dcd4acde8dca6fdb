// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    /// <summary>A change of the active hotbar slot, from one slot number to another.</summary>
    public class ActiveSlotChangeEventArgs
    {
        public int FromSlot { get; }
        public int ToSlot { get; }

        public ActiveSlotChangeEventArgs(int fromSlot, int toSlot)
        {
            FromSlot = fromSlot;
            ToSlot = toSlot;
        }
    }
}
