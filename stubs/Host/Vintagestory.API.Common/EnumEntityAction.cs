// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    /// <summary>A control an entity's driver switches on or off.</summary>
    public enum EnumEntityAction { Forward, Backward, Left, Right, Jump, Sneak, Sprint, Glide, FloorSit, LeftMouseDown, RightMouseDown, Up, Down, CtrlKey, ShiftKey }
}
