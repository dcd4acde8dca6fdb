// Stand-in for the host game's API.
namespace Vintagestory.GameContent
{
    /// <summary>Marks a container block that cooks in a furnace's cooking slots.</summary>
    public interface IHasCookingSlots
    {
    }
}
