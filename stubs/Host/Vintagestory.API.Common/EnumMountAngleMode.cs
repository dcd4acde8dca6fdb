// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    /// <summary>How a mounted entity's facing follows the seat.</summary>
    public enum EnumMountAngleMode { Unaffected, PushYaw, Push, FixateYaw, Fixate }
}
