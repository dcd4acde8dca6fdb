// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    /// <summary>A carried bag: a collectible (or behaviour) whose stacks hold other stacks.</summary>
    public interface IHeldBag
    {
        bool IsEmpty(ItemStack bagstack);
        ItemStack[] GetContents(ItemStack bagstack, IWorldAccessor world);
    }
}
