// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    public enum EnumItemUseCancelReason { ReleasedMouse, ChangeSlot, Destroyed, MovedAway, Death, OpenedGui, ReleasedShift, SelectionChanged }
}
