// Stand-in for the host game's API.
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Common
{
    public interface ILandClaimAPI
    {
        /// <summary>True when the player may do this at pos (no claim covers it, or the player owns it).</summary>
        bool TryAccess(IPlayer player, BlockPos pos, EnumBlockAccessFlags accessFlag);
        /// <summary>Like TryAccess, but tells why access is refused.</summary>
        EnumWorldAccessResponse TestAccess(IPlayer player, BlockPos pos, EnumBlockAccessFlags accessFlag);
        /// <summary>Every land claim of the world.</summary>
        System.Collections.Generic.List<LandClaim> All { get; }
        /// <summary>The claims whose areas hold pos (an empty array where none does).</summary>
        LandClaim[] Get(BlockPos pos);
    }
}
