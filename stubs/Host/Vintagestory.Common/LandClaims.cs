// Stand-in for the host game's API.
using System.Collections.Generic;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace Vintagestory.Common
{
    /// <summary>Claimed boxes (inclusive corners) by owner uid; a position outside every claim is free to all.</summary>
    public class LandClaims : ILandClaimAPI
    {
        public List<LandClaim> All { get; } = new List<LandClaim>();
        public readonly List<(BlockPos Min, BlockPos Max, string OwnerUid)> Areas = new List<(BlockPos, BlockPos, string)>();

        public LandClaim[] Get(BlockPos pos) => All.FindAll(c => c.Areas.Exists(a =>
            pos.X >= a.MinX && pos.X <= a.MaxX && pos.Y >= a.MinY && pos.Y <= a.MaxY && pos.Z >= a.MinZ && pos.Z <= a.MaxZ)).ToArray();

        public EnumWorldAccessResponse TestAccess(IPlayer player, BlockPos pos, EnumBlockAccessFlags accessFlag)
            => TryAccess(player, pos, accessFlag) ? EnumWorldAccessResponse.Granted : EnumWorldAccessResponse.LandClaimed;

        /// <summary>
        /// Ignores accessFlag and admits only the owner uid, unlike the game, which also admits
        /// players and groups the claim permits.
        /// </summary>
        public bool TryAccess(IPlayer player, BlockPos pos, EnumBlockAccessFlags accessFlag)
        {
            foreach (var (min, max, owner) in Areas)
            {
                bool inside = pos.X >= min.X && pos.X <= max.X && pos.Y >= min.Y && pos.Y <= max.Y && pos.Z >= min.Z && pos.Z <= max.Z;
                if (inside && player?.PlayerUID != owner) return false;
            }
            return true;
        }
    }
}
