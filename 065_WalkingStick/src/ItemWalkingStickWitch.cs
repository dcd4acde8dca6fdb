using Vintagestory.API.Common;

namespace WalkingStick
{
    /// <summary>The witch stick; its walk-speed and hunger stats come from WalkingStickServer.</summary>
    public class ItemWalkingStickWitch : Item
    {
    }
}
