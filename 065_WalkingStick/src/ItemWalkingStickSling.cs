using Vintagestory.API.Common;

namespace WalkingStick
{
    /// <summary>The sling stick; its walk-speed and hunger stats come from WalkingStickServer.</summary>
    public class ItemWalkingStickSling : Item
    {
    }
}
