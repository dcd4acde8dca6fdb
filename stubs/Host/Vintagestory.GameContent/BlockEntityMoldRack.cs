// Stand-in for the host game's API.
namespace Vintagestory.GameContent
{
    /// <summary>The rack block entity; the stand-in adds nothing to the display, and what a part builds on it overrides the inventory and the slots' places.</summary>
    public abstract class BlockEntityMoldRack : BlockEntityDisplay
    {
    }
}
