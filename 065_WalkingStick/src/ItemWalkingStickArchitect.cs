using Vintagestory.API.Common;

namespace WalkingStick
{
    /// <summary>The architect stick; its walk-speed and hunger stats come from WalkingStickServer.</summary>
    public class ItemWalkingStickArchitect : Item
    {
    }
}
