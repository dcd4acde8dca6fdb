// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    /// <summary>Hands out a set of slots (e.g. a firepit's cooking slots).</summary>
    public interface ISlotProvider
    {
        ItemSlot[] Slots { get; }
    }
}
