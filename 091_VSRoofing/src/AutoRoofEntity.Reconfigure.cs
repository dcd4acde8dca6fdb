/*
 * Recomputes the slope, placement and corner shape of an auto-roof block entity from the roof
 * pieces around it, then pushes the result on to its neighbours and its render state.
 * ReconfigureEntity sends each roof type to its own calculator, can pin the result back to the old
 * slope when Locked, and compares snapshots of the old state with the new one to decide whether
 * anything changed. On a change it re-runs nearby pieces through UpdateNeighbourEntities, reshapes
 * chisel voxels, rebuilds boxes and mesh, and marks the entity dirty. CalculateStandardSlopeInfo
 * reads a standard piece's shape from the pieces behind, in front of, above, below and beside it.
 */
using System;
using Newtonsoft.Json.Linq;
using Vintagestory.API;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace VSRoofing
{
    public partial class AutoRoofEntity : BlockEntityChisel, IRotatable
    {
        /// <summary>
        /// Returns true when the piece's shape or derived roof info changed, or when init is true.
        /// The two flags let a caller skip the neighbour cascade or the chisel reshaping for this
        /// call.
        /// </summary>
        public bool ReconfigureEntity(bool init = false, bool reconfigureNeighbors = true, bool reconfigureChisel = true)
        {
            // Only a RoofBlock with a "side" variant that is not HardLocked is handled. Anything
            // else returns false with no state touched, which also ends a neighbour cascade at
            // non-roof or hard-locked blocks.
            if (!(Block is RoofBlock)
                || !Block.Variant.ContainsKey("side")
                || HardLocked) return false;

            bool updated = false;
            // These snapshots are taken before any recalculation so the comparisons further down
            // can tell whether this call changed anything.
            var oldInfo = Info;
            var oldSlopeCorner = RoofCornerType;
            var oldCornerInfo = CornerInfo;
            var oldRidgeCornerInfo = RidgeCornerInfo;
            var oldRidgeInfo = RidgeInfo;
            var oldConnectInfo = RidgeConnectInfo;

            // Ridge pieces set only the ridge fields, and eave pieces set Info, RoofCornerType and
            // CornerInfo at once. Every other type goes through the standard calculator and is
            // split up below.
            switch (RoofType)
            {
                case AutoRoofType.Ridge:
                    (RidgeInfo, RidgeConnectInfo) = CalculateRidgeSlopeInfo();
                    break;
                case AutoRoofType.Eave:
                    (Info, RoofCornerType, CornerInfo) = CalculateEaveSlopeInfo();
                    break;
                default:
                    (AutoSlopeInfo newInfo, AutoSlopeCornerType newSlopeCorner, (AutoSlopeCornerInfo?, AutoSlopeCornerInfo?) newCornerInfo) = CalculateStandardSlopeInfo();
                    (AutoSlopeCornerInfo? newSInfo1, AutoSlopeCornerInfo? newSInfo2) = newCornerInfo;
                    Info = newInfo;
                    RoofCornerType = newSlopeCorner;
                    // InnerRidge keeps both halves in RidgeCornerInfo and leaves CornerInfo as it
                    // was. None clears both fields. Any other corner type keeps only the first
                    // half in CornerInfo and leaves RidgeCornerInfo alone.
                    switch (RoofCornerType)
                    {
                        case AutoSlopeCornerType.InnerRidge:
                            RidgeCornerInfo = (newSInfo1, newSInfo2);
                            break;
                        case AutoSlopeCornerType.None:
                            CornerInfo = null;
                            RidgeCornerInfo = null;
                            break;
                        default:
                            CornerInfo = newSInfo1;
                            break;
                    }
                    break;
            }

            // When Locked, Info goes back to its old value, and every ridge entry and
            // ridge-connect half that is present is rebuilt from that slope. Slope 3 gives Middle
            // and any other slope gives Lower; for example, Info.Slope 2 turns each present entry
            // into Slope 2, Lower. Direction is kept, and a missing side eave variant becomes
            // Outer.
            if (Locked)
            {
                Info = oldInfo;
                for (int i = 0; i < 4; i++)
                {
                    if (RidgeInfo[i] != null) RidgeInfo[i] = new AutoSlopeInfo() { Slope = Info.Slope, Placement = Info.Slope == 3 ? AutoSlopePlacement.Middle : AutoSlopePlacement.Lower };
                }
                for (int i = 0; i < 4; i++)
                {
                    if (RidgeConnectInfo[i].Item1 != null) RidgeConnectInfo[i].Item1 = new AutoSlopeCornerInfo() { Slope = Info.Slope, Placement = Info.Slope == 3 ? AutoSlopePlacement.Middle : AutoSlopePlacement.Lower, Direction = RidgeConnectInfo[i].Item1?.Direction, SideEaveVariant = RidgeConnectInfo[i].Item1?.SideEaveVariant ?? EaveVariant.Outer };
                    if (RidgeConnectInfo[i].Item2 != null) RidgeConnectInfo[i].Item2 = new AutoSlopeCornerInfo() { Slope = Info.Slope, Placement = Info.Slope == 3 ? AutoSlopePlacement.Middle : AutoSlopePlacement.Lower, Direction = RidgeConnectInfo[i].Item2?.Direction, SideEaveVariant = RidgeConnectInfo[i].Item2?.SideEaveVariant ?? EaveVariant.Outer };
                }
            }

            // A change counts when any slope or corner field differs, or when init forces
            // it. For InnerRidge both ridge-corner halves are compared, each by presence and then
            // by value; for other corner types only CornerInfo is compared.
            updated = updated
                || init || !oldInfo.Equals(Info)
                || RoofCornerType != oldSlopeCorner
                || (RoofCornerType != AutoSlopeCornerType.None && (
                    RoofCornerType == AutoSlopeCornerType.InnerRidge ?
                        (RidgeCornerInfo?.Item1 == null && oldRidgeCornerInfo?.Item1 != null)
                        || (RidgeCornerInfo?.Item1 != null && oldRidgeCornerInfo?.Item1 == null)
                        || (RidgeCornerInfo?.Item1 != null && !RidgeCornerInfo.Value.Item1.Equals(oldRidgeCornerInfo?.Item1))
                        || (RidgeCornerInfo?.Item2 == null && oldRidgeCornerInfo?.Item2 != null)
                        || (RidgeCornerInfo?.Item2 != null && oldRidgeCornerInfo?.Item2 == null)
                        || (RidgeCornerInfo?.Item2 != null && !RidgeCornerInfo.Value.Item2.Equals(oldRidgeCornerInfo?.Item2))
                    :
                        (CornerInfo == null && oldCornerInfo != null) || (CornerInfo != null && oldCornerInfo == null) || !CornerInfo.Equals(oldCornerInfo)));

            // Each ridge slot is compared by presence first and then by Equals. The loop stops at
            // the first slot that differs, so ridgeUpdated holds the result for that slot.
            bool ridgeUpdated = false;
            if (RoofType == AutoRoofType.Ridge)
            {
                for (int i = 0; i < 4; i++)
                {
                    ridgeUpdated = (
                        ((RidgeInfo[i] == null && oldRidgeInfo[i] != null) || (RidgeInfo[i] != null && oldRidgeInfo[i] == null) || !RidgeInfo[i].Equals(oldRidgeInfo[i])));
                    if (ridgeUpdated) break;
                }
            }

            updated = updated || ridgeUpdated;
            if (updated)
            {
                // Neighbours are refreshed only when this piece's own shape changed. Each
                // neighbour runs ReconfigureEntity with init false, so the cascade ends
                // where no neighbour changes any further.
                if (reconfigureNeighbors) UpdateNeighbourEntities();
                updated = true;
                if (reconfigureChisel)
                {
                    // Chisel reshaping is skipped when the piece has no voxel cuboids.
                    if (VoxelCuboids.Count > 0)
                        ReconfigureChisel();
                }
            }

            // RoofInfo, and RidgeRoofInfo for ridges, are recomputed on every call, even when the
            // slopes did not change, and any difference in them also counts as an update.
            var oldRoofInfo = RoofInfo;
            RoofInfo = CalculateRoofInfo();
            if (RoofType == AutoRoofType.Ridge)
            {
                var oldRidgeRoofInfo = RidgeRoofInfo;
                RidgeRoofInfo = CalculateRidgeRoofInfo();
                if (!oldRidgeRoofInfo.Equals(RidgeRoofInfo)) updated = true;
            }

            updated |= !oldRoofInfo.Equals(RoofInfo);

            // With |=, CheckSlopeSupport runs on every call that gets this far, whatever the
            // earlier result was.
            updated |= CheckSlopeSupport();

            // Collision boxes and light absorption are rebuilt on both sides. Selection boxes and
            // the cached mesh are only touched on the client. On the server the cast yields null,
            // so MarkDirty gets no player.
            if (updated)
            {
                GenerateCollisionBoxes();
                UpdateLightAbsorption();
                if (Api?.Side == EnumAppSide.Client)
                {
                    GenerateSelectionBoxes();
                    ClearMeshData();
                }
                
                MarkDirty(true, (Api as ICoreClientAPI)?.World.Player);
            }

            return updated;
        }

        /// <summary>
        /// Chooses which adjacent positions to re-run, based on how each roof type links to the
        /// pieces around it. Eave and ridge types only visit the four faces before the vertical
        /// ones in ALLFACES, while Standard visits all six. Only the three listed roof types cause
        /// any neighbour refresh.
        /// </summary>
        private void UpdateNeighbourEntities()
        {
            switch (RoofType)
            {
                case AutoRoofType.Standard:
                    for (int i = 0; i < 6; i++)
                    {
                        BlockPos BlockPos = Pos.AddCopy(BlockFacing.ALLFACES[i]);
                        // GetBlockEntity with the AutoRoofEntity type returns null for positions
                        // that hold no roof entity, so the null-conditional call skips them.
                        Api?.World.BlockAccessor.GetBlockEntity<AutoRoofEntity>(BlockPos)?.ReconfigureEntity(false);
                    }
                    // Besides the six faces, a standard piece refreshes three diagonals: the piece
                    // one step down in front (opposite "side"), the piece one step up behind
                    // (toward "side"), and, for an outer corner, the piece one step down opposite
                    // the corner direction.
                    BlockPos bPos1 = Pos.AddCopy(BlockFacing.FromCode(Block.Variant["side"]).Opposite).AddCopy(BlockFacing.DOWN);
                    Api?.World.BlockAccessor.GetBlockEntity<AutoRoofEntity>(bPos1)?.ReconfigureEntity(false);
                    if (RoofCornerType == AutoSlopeCornerType.Outer)
                    {
                        BlockPos bPos2 = Pos.AddCopy(BlockFacing.FromCode(CornerInfo?.Direction).Opposite).AddCopy(BlockFacing.DOWN);
                        Api?.World.BlockAccessor.GetBlockEntity<AutoRoofEntity>(bPos2)?.ReconfigureEntity(false);
                    }
                    BlockPos bPos3 = Pos.AddCopy(BlockFacing.FromCode(Block.Variant["side"])).AddCopy(BlockFacing.UP);
                    Api?.World.BlockAccessor.GetBlockEntity<AutoRoofEntity>(bPos3)?.ReconfigureEntity(false);
                    break;
                case AutoRoofType.Ridge:
                    // A ridge refreshes each horizontal neighbour and also the piece one step
                    // below it, where the slopes that run into the ridge sit.
                    for (int i = 0; i < 4; i++)
                    {
                        BlockPos BlockPos = Pos.AddCopy(BlockFacing.ALLFACES[i]);
                        Api?.World.BlockAccessor.GetBlockEntity<AutoRoofEntity>(BlockPos)?.ReconfigureEntity(false);
                        BlockPos bPos = Pos.AddCopy(BlockFacing.ALLFACES[i]).AddCopy(BlockFacing.DOWN);
                        Api?.World.BlockAccessor.GetBlockEntity<AutoRoofEntity>(bPos)?.ReconfigureEntity(false);
                    }
                    break;
                case AutoRoofType.Eave:
                    for (int i = 0; i < 4; i++)
                    {
                        BlockPos BlockPos = Pos.AddCopy(BlockFacing.ALLFACES[i]);
                        Api?.World.BlockAccessor.GetBlockEntity<AutoRoofEntity>(BlockPos)?.ReconfigureEntity(false);
                    }
                    break;
            }
        }

        /// <summary>
        /// The side variant's direction counts as the back and its opposite as the front. The
        /// result starts as slope 3, Middle, with no corner, and stays so when no neighbour
        /// matches. The neighbour lookups all run up front because several branches below share
        /// them.
        /// </summary>
        protected (AutoSlopeInfo, AutoSlopeCornerType, (AutoSlopeCornerInfo?, AutoSlopeCornerInfo?)) CalculateStandardSlopeInfo()
        {
            var info = new AutoSlopeInfo()
            {
                Slope = 3,
                Placement = AutoSlopePlacement.Middle
            };

            (AutoSlopeCornerInfo? topCorner, AutoSlopeCornerInfo? botCorner) cornerInfo = (null, null);

            var backNeighbourInfo = GetMatchingAutoSlopeInfo(Pos.AddCopy(BlockFacing.FromCode(Block.Variant["side"])), CornerMatch.Outer);
            var upNeighbourInfo = GetPerpendicularAutoSlopeInfo(Pos.AddCopy(BlockFacing.FromCode(Block.Variant["side"])));
            var frontNeighbourInfo = GetMatchingAutoSlopeInfo(Pos.AddCopy(BlockFacing.FromCode(Block.Variant["side"]).Opposite), CornerMatch.Inner);
            var (sideNeighbourInfo, sideNeighbourDirection) = GetPerpendicularAutoSlopeInfo(Pos.AddCopy(BlockFacing.FromCode(Block.Variant["side"]).Opposite), AutoRoofType.Standard);
            var ridgeNeighbourInfo = GetMatchingRidgeAutoSlopeInfo(Pos.AddCopy(BlockFacing.FromCode(Block.Variant["side"]).Opposite), Block.Variant["side"]);
            var upNeighbour = GetMatchingAutoSlopeInfo(Pos.AddCopy(BlockFacing.UP));
            var downNeighbour = GetMatchingAutoSlopeInfo(Pos.AddCopy(BlockFacing.DOWN));

            // The left check looks at the clockwise face of "side" and the right check at the
            // counter-clockwise face. Both use the Outer match.
            bool leftCornerNeighbour = GetMatchingAutoSlopeInfo(Pos.AddCopy(BlockFacing.FromCode(Block.Variant["side"]).GetCW()), CornerMatch.Outer) != null;
            bool rightCornerNeighbour = GetMatchingAutoSlopeInfo(Pos.AddCopy(BlockFacing.FromCode(Block.Variant["side"]).GetCCW()), CornerMatch.Outer) != null;

            // A matching piece both behind and in front puts this piece mid-run: slope 1, Middle,
            // with the corner read from the front position.
            if (backNeighbourInfo != null && frontNeighbourInfo != null)
            {
                info.Slope = 1;
                info.Placement = AutoSlopePlacement.Middle;
                (var roofCorner, cornerInfo) = GetAutoSlopeInnerCornerInfo(Pos.AddCopy(BlockFacing.FromCode(Block.Variant["side"]).Opposite));
                return (info, roofCorner, cornerInfo);
            }
            else if (backNeighbourInfo != null)
            {
                // With only a back match, slope 1 follows a Middle back piece and slope 2 follows
                // any other placement, always placed Lower. For example, a back piece at Lower
                // gives slope 2, Lower.
                info.Slope = backNeighbourInfo?.Placement == AutoSlopePlacement.Middle ? 1 : 2;
                info.Placement = AutoSlopePlacement.Lower;

                // A matching perpendicular piece in front makes an Inner corner carrying that
                // piece's slope and placement, which default to 3 and Middle. Failing that, any
                // ridge half found in front makes an InnerRidge corner.
                if (sideNeighbourInfo != null)
                {
                    AutoSlopeCornerInfo c = new()
                    {
                        Slope = sideNeighbourInfo?.Slope ?? 3,
                        Placement = sideNeighbourInfo?.Placement ?? AutoSlopePlacement.Middle,
                        Direction = sideNeighbourDirection
                    };

                    return (info, AutoSlopeCornerType.Inner, (c, null));
                }
                else if (ridgeNeighbourInfo.Item1 != null || ridgeNeighbourInfo.Item2 != null)
                {
                    return (info, AutoSlopeCornerType.InnerRidge, ridgeNeighbourInfo);
                }

                return (info, AutoSlopeCornerType.None, cornerInfo);
            }
            else if (upNeighbourInfo.Item1 != null)
            {
                // If the perpendicular piece faces clockwise of "side", the counter-clockwise
                // check is used, otherwise the clockwise one. With no piece there, this piece
                // copies the perpendicular piece's slope and becomes an Outer corner.
                bool cornerNeighbour = upNeighbourInfo.Item2 == BlockFacing.FromCode(Block.Variant["side"]).GetCW().Code ? rightCornerNeighbour : leftCornerNeighbour;
                if (!cornerNeighbour)
                {
                    info = upNeighbourInfo.Item1 ?? new AutoSlopeInfo() { Slope = 3, Placement = AutoSlopePlacement.Middle };

                    cornerInfo.topCorner = new()
                    {
                        Slope = upNeighbourInfo.Item1?.Slope ?? 3,
                        Placement = upNeighbourInfo.Item1?.Placement ?? AutoSlopePlacement.Middle,
                        Direction = upNeighbourInfo.Item2
                    };

                    return (info, AutoSlopeCornerType.Outer, cornerInfo);
                }
                else if (frontNeighbourInfo != null)
                {
                    info.Slope = frontNeighbourInfo?.Placement == AutoSlopePlacement.Middle ? 1 : 2;
                    info.Placement = AutoSlopePlacement.Upper;

                    (var roofCorner, cornerInfo) = GetAutoSlopeInnerCornerInfo(Pos.AddCopy(BlockFacing.FromCode(Block.Variant["side"]).Opposite));
                    return (info, roofCorner, cornerInfo);
                }
            }
            else if (frontNeighbourInfo != null)
            {
                info.Slope = frontNeighbourInfo?.Placement == AutoSlopePlacement.Middle ? 1 : 2;
                info.Placement = AutoSlopePlacement.Upper;

                (var roofCorner, cornerInfo) = GetAutoSlopeInnerCornerInfo(Pos.AddCopy(BlockFacing.FromCode(Block.Variant["side"]).Opposite));
                return (info, roofCorner, cornerInfo);
            }

            // The steep slopes 4 and 5 come only from pieces straight above or below, and only
            // when the piece's maximum allows them. Over 4, a piece with both gets 5, Middle; with
            // only one, it gets 5 if that piece is Middle, else 4, placed Lower under an upper
            // piece or Upper over a lower one. At a maximum of 4 the slope is 4 with the same
            // placements.
            if (GetMaxSlope() > 4)
            {
                if (upNeighbour != null && downNeighbour != null)
                {
                    info.Slope = 5;
                    info.Placement = AutoSlopePlacement.Middle;
                }
                else if (upNeighbour != null)
                {
                    info.Slope = upNeighbour?.Placement == AutoSlopePlacement.Middle ? 5 : 4;
                    info.Placement = AutoSlopePlacement.Lower;
                }
                else if (downNeighbour != null)
                {
                    info.Slope = downNeighbour?.Placement == AutoSlopePlacement.Middle ? 5 : 4;
                    info.Placement = AutoSlopePlacement.Upper;
                }
            }
            else if (GetMaxSlope() > 3)
            {
                if (upNeighbour != null)
                {
                    info.Slope = 4;
                    info.Placement = AutoSlopePlacement.Lower;
                }
                else if (downNeighbour != null)
                {
                    info.Slope = 4;
                    info.Placement = AutoSlopePlacement.Upper;
                }
            }

            // The corner rules repeat those of the back-only branch, so steep and default pieces
            // can also form Inner or InnerRidge corners.
            if (sideNeighbourInfo != null)
            {
                AutoSlopeCornerInfo c = new()
                {
                    Slope = sideNeighbourInfo?.Slope ?? 3,
                    Placement = sideNeighbourInfo?.Placement ?? AutoSlopePlacement.Middle,
                    Direction = sideNeighbourDirection
                };

                return (info, AutoSlopeCornerType.Inner, (c, null));
            }
            else if (ridgeNeighbourInfo.Item1 != null || ridgeNeighbourInfo.Item2 != null)
            {
                return (info, AutoSlopeCornerType.InnerRidge, ridgeNeighbourInfo);
            }

            return (info, AutoSlopeCornerType.None, cornerInfo);
        }
    }
}
