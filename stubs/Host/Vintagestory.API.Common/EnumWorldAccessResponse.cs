// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    /// <summary>Why a player may or may not act at a position.</summary>
    public enum EnumWorldAccessResponse { Granted, InSpectatorMode, InGuestMode, NoPrivilege, NotEnoughFlags, LandClaimed, DeniedByMod }
}
