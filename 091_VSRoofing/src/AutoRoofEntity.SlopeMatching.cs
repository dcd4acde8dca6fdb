/*
 * Works out the slope of an auto-roof block entity from the roof blocks around it. Each result is
 * built from the neighbours' Info, CornerInfo and RidgeInfo, which are read through
 * Api.World.BlockAccessor. CalculateEaveSlopeInfo looks at the blocks above and in front of an
 * eave, and at the block beside it. CalculateRidgeSlopeInfo looks at the block below a ridge, then
 * at each of its four horizontal neighbours and the block diagonally beneath each. The matching
 * helpers decide whether a neighbour's slope applies to this block, using this block's "side"
 * variant or an explicit direction as the reference. None of these methods write entity state;
 * they return tuples for the caller to store.
 */
using System;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace VSRoofing;

public partial class AutoRoofEntity : BlockEntityChisel, IRotatable
{
    /// <summary>
    /// Calculates ideal slope info for an eave placed on a side.
    /// </summary>
    /// <returns>A tuple containing <see cref="AutoSlopeInfo"/>, <see cref="AutoSlopeCornerType"/> and <see cref="AutoSlopeCornerInfo"/></returns>
    protected (AutoSlopeInfo info, AutoSlopeCornerType autoSlopeCornerType, AutoSlopeCornerInfo? autoSlopeCornerInfo) CalculateEaveSlopeInfo()
    {
        // Fallback when no neighbour matches: slope 3, middle placement, no corner and no corner
        // info.
        AutoSlopeInfo info = new() { Slope = 3, Placement = AutoSlopePlacement.Middle };
        AutoSlopeCornerInfo? addInfo = null;
        AutoSlopeCornerType roofCornerType = AutoSlopeCornerType.None;

        // The block one up and one forward is matched against this block's side, and so are any
        // ridge facing back. The block straight ahead is accepted only if it is an eave whose side
        // is perpendicular to this one.
        AutoSlopeInfo? topInfo = GetMatchingAutoSlopeInfo(Pos.AddCopy(BlockFacing.UP).AddCopy(BlockFacing.FromCode(Block.Variant["side"])));
        (AutoSlopeInfo? perpInfo, string? perpDir) = GetPerpendicularAutoSlopeInfo(Pos.AddCopy(BlockFacing.FromCode(Block.Variant["side"])), AutoRoofType.Eave);
        // The blocks diagonally above, to the clockwise and counter-clockwise sides, are matched
        // against those directions. Main or eave roofs facing that way, or ridges, count as a
        // match, which is what makes an inner corner possible.
        AutoSlopeInfo? topCWInfo = GetMatchingAutoSlopeInfo(Pos.AddCopy(BlockFacing.UP).AddCopy(BlockFacing.FromCode(Block.Variant["side"]).GetCW()), BlockFacing.FromCode(Block.Variant["side"]).GetCW().Code);
        AutoSlopeInfo? topCCWInfo = GetMatchingAutoSlopeInfo(Pos.AddCopy(BlockFacing.UP).AddCopy(BlockFacing.FromCode(Block.Variant["side"]).GetCCW()), BlockFacing.FromCode(Block.Variant["side"]).GetCCW().Code);

        // A match above takes priority over a perpendicular eave; the two are never combined.
        if (topInfo != null)
        {
            info.Slope = topInfo?.Slope ?? 3;
            // The int cast maps a Middle neighbour to enum value 1 and anything else to value 2,
            // so a neighbour's placement decides where this eave sits under it.
            info.Placement = (AutoSlopePlacement)(topInfo?.Placement == AutoSlopePlacement.Middle ? 1 : 2);

            // The clockwise side is tested first, so if both diagonals match the inner corner
            // follows the clockwise neighbour.
            if (topCWInfo != null)
            {
                roofCornerType = AutoSlopeCornerType.Inner;
                // A non-null topCWInfo can only come from an AutoRoofEntity at that position,
                // which is why the null-forgiving read of SideEaveVariant there holds.
                addInfo = new AutoSlopeCornerInfo()
                {
                    Slope = topCWInfo.Value.Slope,
                    Placement = (AutoSlopePlacement)(topCWInfo.Value.Placement == AutoSlopePlacement.Middle ? 1 : 2),
                    Direction = BlockFacing.FromCode(Block.Variant["side"]).GetCW().Code,
                    SideEaveVariant = Api!.World.BlockAccessor.GetBlockEntity<AutoRoofEntity>(Pos.AddCopy(BlockFacing.UP).AddCopy(BlockFacing.FromCode(Block.Variant["side"]).GetCW()))!.SideEaveVariant
                };
            }
            else if (topCCWInfo != null)
            {
                roofCornerType = AutoSlopeCornerType.Inner;
                // Mirror of the clockwise case, storing the counter-clockwise direction code and
                // that neighbour's SideEaveVariant.
                addInfo = new AutoSlopeCornerInfo()
                {
                    Slope = topCCWInfo.Value.Slope,
                    Placement = (AutoSlopePlacement)(topCCWInfo.Value.Placement == AutoSlopePlacement.Middle ? 1 : 2),
                    Direction = BlockFacing.FromCode(Block.Variant["side"]).GetCCW().Code,
                    SideEaveVariant = Api!.World.BlockAccessor.GetBlockEntity<AutoRoofEntity>(Pos.AddCopy(BlockFacing.UP).AddCopy(BlockFacing.FromCode(Block.Variant["side"]).GetCCW()))!.SideEaveVariant
                };
            }
        }
        else if (perpInfo != null)
        {
            // The perpendicular eave's info is copied whole, and the outer corner repeats its
            // slope. perpDir is non-null here because the helper returns both values or neither.
            info = perpInfo.Value;
            roofCornerType = AutoSlopeCornerType.Outer;
            addInfo = new AutoSlopeCornerInfo()
            {
                Slope = info.Slope,
                Placement = info.Placement,
                Direction = perpDir!,
            };
        }

        return (info, roofCornerType, addInfo);
    }

    /// <summary>
    /// Calculates slopes for ridges.
    /// </summary>
    /// <returns>A tuple containing an array of <see cref="AutoSlopeInfo"/>s for each direction, and an array of tuples containing <see cref="AutoSlopeCornerInfo"/>s for corners</returns>
    protected (AutoSlopeInfo?[] info, (AutoSlopeCornerInfo? info1, AutoSlopeCornerInfo? info2)[] cornerInfo) CalculateRidgeSlopeInfo()
    {
        // Both arrays are indexed by BlockFacing index, the same index the matchers use for
        // RidgeInfo[f.Opposite.Index]. Slots left unset stay null.
        AutoSlopeInfo?[] info = new AutoSlopeInfo?[4];
        (AutoSlopeCornerInfo? info1, AutoSlopeCornerInfo? info2)[] cornerInfo = new (AutoSlopeCornerInfo?, AutoSlopeCornerInfo?)[4];

        // Check for corner ridge
        AutoRoofEntity? ru = Api?.World.BlockAccessor.GetBlockEntity<AutoRoofEntity>(Pos.AddCopy(BlockFacing.DOWN));
        // A ridge directly below is checked first, because a corner ridge carries on upward from
        // it.
        if (ru?.RoofType == AutoRoofType.Ridge)
        {
            bool isCornerRidge = false;
            for (int i = 0; i < info.Length; i++)
            {
                // A slope of 5 in the lower ridge's entry is what this code treats as a corner
                // ridge; each such direction is copied up.
                if (ru.RidgeInfo[i]?.Slope == 5)
                {
                    isCornerRidge = true;
                    AutoSlopeInfo ridgeInfo = ru.RidgeInfo[i]!.Value;
                    // The copy is forced to middle placement; directions that are not 5 stay null
                    // in info.
                    ridgeInfo.Placement = AutoSlopePlacement.Middle;

                    info[i] = ridgeInfo;
                }
            }

            // An early return skips the neighbour scan, so every cornerInfo entry stays (null,
            // null).
            if (isCornerRidge)
                return (info, cornerInfo);
        }

        // Calculate for regular ridge
        for (int i = 0; i < 4; i++)
        {
            // Check for immediate direct match
            AutoSlopeInfo? directMatchInfo = GetMatchingAutoSlopeInfo(Pos.AddCopy(BlockFacing.ALLFACES[i]), BlockFacing.ALLFACES[i].Opposite.Code, CornerMatch.All, false);
            
            // Check for lower diagonal match
            AutoSlopeInfo? topMatchInfo = GetMatchingAutoSlopeInfo(Pos.AddCopy(BlockFacing.ALLFACES[i]).AddCopy(BlockFacing.DOWN), BlockFacing.ALLFACES[i].Opposite.Code, CornerMatch.All, false);
            
            // A direct neighbour takes precedence over the one diagonally below, which takes
            // precedence over a ridge corner. Ridges are excluded from the first two matches
            // (matchRidge false) and are handled only in the last branch.
            if (directMatchInfo is AutoSlopeInfo matching)
            {
                // A level neighbour turns this side into an upper piece. For example, a Middle
                // neighbour gives slope 1, and any other placement gives slope 2.
                info[i] = new()
                {
                    Slope = matching.Placement == AutoSlopePlacement.Middle ? 1 : 2,
                    Placement = AutoSlopePlacement.Upper
                };
            }
            else if (topMatchInfo is AutoSlopeInfo matching1)
            {
                // A lower neighbour's slope is kept. For example, slope 3 places this side Middle,
                // while slope 2 places it Lower.
                info[i] = new()
                {
                    Slope = matching1.Slope,
                    Placement = matching1.Slope == 3 ? AutoSlopePlacement.Middle : AutoSlopePlacement.Lower
                };
            }
            else
            {
                (AutoSlopeCornerInfo?, AutoSlopeCornerInfo?) ruInfo = GetMatchingRidgeAutoSlopeInfo(Pos.AddCopy(BlockFacing.ALLFACES[i]), BlockFacing.ALLFACES[i].Code);

                cornerInfo[i] = (ruInfo.Item1, ruInfo.Item2);
            }
        }

        return (info, cornerInfo);
    }


    /// <summary>
    /// Returns the matching <see cref="AutoSlopeInfo"/> from given <see cref="BlockPos"/>.
    /// </summary>
    /// <param name="pos">Target position.</param>
    /// <param name="cornerMatch">What type of corner matches to accept.</param>
    /// <param name="matchRidge">Whether to match with ridges besides corners.</param>
    /// <returns>Matching <see cref="AutoSlopeInfo"/>.</returns>
    protected AutoSlopeInfo? GetMatchingAutoSlopeInfo(BlockPos pos, CornerMatch cornerMatch = CornerMatch.All, bool matchRidge = true)
    {
        // Only Main roofs are matched on side or corner. Eaves fall through and return null from
        // this overload, unless matchRidge applies.
        AutoRoofEntity? entity = Api?.World.BlockAccessor.GetBlockEntity<AutoRoofEntity>(pos);
        
        if (entity != null && entity.RoofType == AutoRoofType.Main)
        {
            // Reject neighbours whose own side and whose corner direction both differ from this
            // block's side.
            if (entity.Block.Variant["side"] != Block.Variant["side"] && entity.CornerInfo?.Direction != Block.Variant["side"])
            {
                return null;
            }

            // Equal sides take precedence, so the main Info is returned even if the corner
            // direction also matches.
            if (entity.Block.Variant["side"] == Block.Variant["side"])
            {
                return entity.Info;
            }
            if (entity.CornerInfo?.Direction == Block.Variant["side"])
            {
                // CornerMatch.All is compared by equality and accepts any corner type. Otherwise
                // each flag bit accepts only the corner type it names.
                if (cornerMatch == CornerMatch.All)
                {
                    // CornerInfo cannot be null here, because its Direction just compared equal to
                    // the side.
                    AutoSlopeCornerInfo cornerInfo = entity.CornerInfo ?? default!;
                    return new AutoSlopeInfo()
                    {
                        Slope = cornerInfo.Slope,
                        Placement = cornerInfo.Placement
                    };
                }
                else if ((cornerMatch & CornerMatch.Outer) == CornerMatch.Outer && entity.RoofCornerType == AutoSlopeCornerType.Outer)
                {
                    AutoSlopeCornerInfo cornerInfo = entity.CornerInfo ?? default!;
                    return new AutoSlopeInfo()
                    {
                        Slope = cornerInfo.Slope,
                        Placement = cornerInfo.Placement
                    };
                }
                else if ((cornerMatch & CornerMatch.Inner) == CornerMatch.Inner && entity.RoofCornerType == AutoSlopeCornerType.Inner)
                {
                    AutoSlopeCornerInfo cornerInfo = entity.CornerInfo ?? default!;
                    return new AutoSlopeInfo()
                    {
                        Slope = cornerInfo.Slope,
                        Placement = cornerInfo.Placement
                    };
                }
                else if ((cornerMatch & CornerMatch.InnerRidge) == CornerMatch.InnerRidge && entity.RoofCornerType == AutoSlopeCornerType.InnerRidge)
                {
                    AutoSlopeCornerInfo cornerInfo = entity.CornerInfo ?? default!;
                    return new AutoSlopeInfo()
                    {
                        Slope = cornerInfo.Slope,
                        Placement = cornerInfo.Placement
                    };
                }
            }

            // The corner direction matched, but no requested flag fits the neighbour's corner
            // type.
            return null;
        }
        // This is reached only for non-Main entities. The ridge entry read is the one facing back
        // toward this block, opposite this block's side.
        if (matchRidge && entity?.RoofType == AutoRoofType.Ridge)
        {
            BlockFacing f = BlockFacing.FromCode(Block.Variant["side"]);
            return entity.RidgeInfo[f.Opposite.Index];
        }

        return null;
    }

    /// <summary>
    /// Same rules as the overload above, but compared against the given direction instead of this
    /// block's side, and eaves are accepted as well as main roofs.
    /// </summary>
    protected AutoSlopeInfo? GetMatchingAutoSlopeInfo(BlockPos pos, string direction, CornerMatch cornerMatch = CornerMatch.All, bool matchRidge = true)
    {
        AutoRoofEntity? entity = Api?.World.BlockAccessor.GetBlockEntity<AutoRoofEntity>(pos);

        if (entity != null && (entity.RoofType == AutoRoofType.Main || entity.RoofType == AutoRoofType.Eave))
        {
            if (entity.Block.Variant["side"] != direction && entity.CornerInfo?.Direction != direction)
            {
                return null;
            }

            if (entity.Block.Variant["side"] == direction)
            {
                return entity.Info;
            }
            if (entity.CornerInfo?.Direction == direction)
            {
                if (cornerMatch == CornerMatch.All)
                {
                    AutoSlopeCornerInfo cornerInfo = entity.CornerInfo ?? default!;
                    return new AutoSlopeInfo()
                    {
                        Slope = cornerInfo.Slope,
                        Placement = cornerInfo.Placement
                    };
                }
                else if ((cornerMatch & CornerMatch.Outer) == CornerMatch.Outer && entity.RoofCornerType == AutoSlopeCornerType.Outer)
                {
                    AutoSlopeCornerInfo cornerInfo = entity.CornerInfo ?? default!;
                    return new AutoSlopeInfo()
                    {
                        Slope = cornerInfo.Slope,
                        Placement = cornerInfo.Placement
                    };
                }
                else if ((cornerMatch & CornerMatch.Inner) == CornerMatch.Inner && entity.RoofCornerType == AutoSlopeCornerType.Inner)
                {
                    AutoSlopeCornerInfo cornerInfo = entity.CornerInfo ?? default!;
                    return new AutoSlopeInfo()
                    {
                        Slope = cornerInfo.Slope,
                        Placement = cornerInfo.Placement
                    };
                }
                else if ((cornerMatch & CornerMatch.InnerRidge) == CornerMatch.InnerRidge && entity.RoofCornerType == AutoSlopeCornerType.InnerRidge)
                {
                    AutoSlopeCornerInfo cornerInfo = entity.CornerInfo ?? default!;
                    return new AutoSlopeInfo()
                    {
                        Slope = cornerInfo.Slope,
                        Placement = cornerInfo.Placement
                    };
                }
            }

            return null;
        }
        if (matchRidge && entity?.RoofType == AutoRoofType.Ridge)
        {
            // The ridge entry is read at the index opposite the given direction.
            BlockFacing f = BlockFacing.FromCode(direction);
            return entity.RidgeInfo[f.Opposite.Index];
        }

        return null;
    }

    /// <summary>
    /// Returns perpendicular <see cref="AutoSlopeInfo"/> from given <see cref="BlockPos"/>.
    /// </summary>
    /// <param name="pos">Target position.</param>
    /// <returns>Matching perpendicular <see cref="AutoSlopeInfo"/> encapsulated in a tuple with direction.</returns>
    protected (AutoSlopeInfo? info, string? dir) GetPerpendicularAutoSlopeInfo(BlockPos pos)
    {
        // Accepts any AutoRoofEntity whose side is a quarter turn from this block's side, whatever
        // its roof type.
        AutoRoofEntity? entity = Api?.World.BlockAccessor.GetBlockEntity<AutoRoofEntity>(pos);
        if (entity?.Block.Variant["side"] == BlockFacing.FromCode(Block.Variant["side"]).GetCCW().Code ||
            entity?.Block.Variant["side"] == BlockFacing.FromCode(Block.Variant["side"]).GetCW().Code)
        {
            return (entity?.Info, entity!.Block.Variant["side"]);
        }

        return (null, null);
    }

    protected (AutoSlopeInfo? info, string? dir) GetPerpendicularAutoSlopeInfo(BlockPos pos, AutoRoofType type)
    {
        AutoRoofEntity? entity = Api?.World.BlockAccessor.GetBlockEntity<AutoRoofEntity>(pos);
        // A missing entity gives a null RoofType, which never equals type, so an empty position
        // returns (null, null) here.
        if (entity?.RoofType != type) return (null, null);

        if (entity?.Block.Variant["side"] == BlockFacing.FromCode(Block.Variant["side"]).GetCCW().Code ||
            entity?.Block.Variant["side"] == BlockFacing.FromCode(Block.Variant["side"]).GetCW().Code)
        {
            // Info and side code are returned together, so a caller can rely on dir being set
            // whenever info is.
            return (entity?.Info, entity!.Block.Variant["side"]);
        }

        return (null, null);
    }

    protected (AutoSlopeCornerType cornerType, (AutoSlopeCornerInfo? info, AutoSlopeCornerInfo? info1) info) GetAutoSlopeInnerCornerInfo(BlockPos pos)
    {
        // Without an Api no neighbour can be read, so no corner is reported.
        if (Api == null) return (AutoSlopeCornerType.None, (null, null));
        
        // Requires an AutoRoofEntity at pos; the lookup is null-forgiving.
        AutoSlopeCornerType type = Api.World.BlockAccessor.GetBlockEntity<AutoRoofEntity>(pos)!.RoofCornerType;

        switch (type)
        {
            // Outer and inner corners carry a single CornerInfo, so the second slot is always
            // null.
            case AutoSlopeCornerType.Outer:
            case AutoSlopeCornerType.Inner:
                return (type, (Api.World.BlockAccessor.GetBlockEntity<AutoRoofEntity>(pos)!.CornerInfo, null));
            // Inner ridge corners carry two infos in RidgeCornerInfo; if the entity lookup fails,
            // both come back null.
            case AutoSlopeCornerType.InnerRidge:
                (AutoSlopeCornerInfo? info, AutoSlopeCornerInfo? info1) = Api.World.BlockAccessor.GetBlockEntity<AutoRoofEntity>(pos)?.RidgeCornerInfo ?? (null, null);

                return (type, (info, info1));

            // None and any other type report no corner info.
            default:
                return (type, (null, null));
        }
    }

    /// <summary>
    /// Returns the <see cref="AutoSlopeCornerInfo"/>s if a matching ridge is present on <see cref="BlockPos"/>.
    /// </summary>
    /// <param name="pos">Target position.</param>
    /// <param name="direction">Direction to check (facing torwards this <see cref="BlockPos"/>)</param>
    /// <returns>A tuple of <see cref="AutoSlopeCornerInfo"/>s for both sides.</returns>
    protected (AutoSlopeCornerInfo? info0, AutoSlopeCornerInfo? info1) GetMatchingRidgeAutoSlopeInfo(BlockPos pos, string direction)
    {
        // Anything other than a ridge at pos yields (null, null).
        AutoRoofEntity? e = Api?.World.BlockAccessor.GetBlockEntity<AutoRoofEntity>(pos);

        if (e?.RoofType == AutoRoofType.Ridge)
        {
            BlockFacing f = BlockFacing.FromCode(direction);
            // For a horizontal face, the opposite of the clockwise face is the counter-clockwise
            // face. So rInfo0 is the ridge's counter-clockwise slot and is tagged with that code,
            // and rInfo1 is likewise the clockwise slot.
            AutoSlopeInfo? rInfo0 = e.RidgeInfo[f.GetCW().Opposite.Index];
            AutoSlopeInfo? rInfo1 = e.RidgeInfo[f.GetCCW().Opposite.Index];

            AutoSlopeCornerInfo? info0 = null;
            AutoSlopeCornerInfo? info1 = null;

            // Each side is filled independently, so a ridge that slopes only one way gives one
            // corner info and one null.
            if (rInfo0 != null)
            {
                info0 = new()
                {
                    Slope = rInfo0.Value.Slope,
                    Placement = rInfo0.Value.Placement,
                    Direction = f.GetCCW().Code
                };
            }

            if (rInfo1 != null)
            {
                info1 = new()
                {
                    Slope = rInfo1.Value.Slope,
                    Placement = rInfo1.Value.Placement,
                    Direction = f.GetCW().Code
                };
            }

            return (info0, info1);
        }

        return (null, null);
    }
}
