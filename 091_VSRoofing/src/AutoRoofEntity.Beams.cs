/*
 * Builds the set of line segments ("beams") that frame an auto-roof block, choosing the geometry
 * from RoofType and, for the Standard and Eave types, from RoofCornerType as well. Each segment is
 * first laid out in an unrotated unit-block frame, where X carries depth values, Y heights and Z
 * the position across the block. Both of its end points are then turned by
 * Utils.RotateAboutCenter, using the base rotation of a facing code. Step sizes and start offsets
 * come from a slope value and a placement column looked up in HEIGHT_DEPTH_OFFSET. The same
 * formulas are applied to the block's own Info, to corner data (CornerInfo, RidgeCornerInfo) and
 * to each ridge slot, and the segments come back as two named arrays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace VSRoofing
{
    public partial class AutoRoofEntity : BlockEntityChisel, IRotatable
    {
        /// <summary>
        /// Returns a dictionary with exactly two keys. "secondary" receives only the top beam of a
        /// Standard roof with no corner. Every other beam goes into "primary", including the top
        /// beams of Inner and InnerRidge corners. A RoofType matching none of the three cases
        /// leaves both lists untouched, so both arrays come back empty rather than null.
        /// </summary>
        private Dictionary<string, Beam[]> GenerateBeams()
        {
            // Holds every segment except the Standard no-corner top beam and becomes the "primary"
            // array.
            var beams = new List<Beam>();
            // Filled only by the Standard roof's top beam when RoofCornerType is None; becomes the
            // "secondary" array.
            var beams2 = new List<Beam>();

            var roofType = RoofType;

            switch (roofType)
            {
                case AutoRoofType.Standard:
                    {

                        // Step sizes by slope. Slope 1 gives stepHeight 1/3 and stepDepth 1,
                        // because Math.Max turns the divisor of -1 into 1. Slope 2 gives 1/2 and
                        // 1, Slope 3 gives 1 and 1, Slope 4 gives 1 (4 - 4 = 0 is clamped to 1)
                        // and 1/2, and Slope 5 gives 1 and 1/3. Shallow slopes split the height
                        // into steps over a full block of depth, and steep slopes split the depth
                        // under a full block of height.
                        float stepHeight = 1f / Math.Max(4 - Info.Slope, 1);
                        float stepDepth = 1f / Math.Max(Info.Slope - 2, 1);

                        // At most one of the two offsets can be non-zero. Slopes 1 and 2 read rows
                        // 0 and 1 as a count of height steps, slopes 4 and 5 read rows 1 and 0 as
                        // a count of depth steps, and slope 3 leaves both at 0. The placement enum
                        // is the column, so it picks where within the slope's steps this block's
                        // segment starts. A slope below 1 or above 5 yields a negative row index
                        // and throws.
                        float startHeightOffset = Info.Slope < 3 ? HEIGHT_DEPTH_OFFSET[Info.Slope - 1, (int)Info.Placement] : 0f;
                        float startDepthOffset = Info.Slope > 3 ? HEIGHT_DEPTH_OFFSET[5 - Info.Slope, (int)Info.Placement] : 0f;

                        // Z positions of the left and right pitch beams: the two side faces of the
                        // block.
                        float beamBottomOffset = 0f;
                        float beamTopOffset = 1f;

                        // With no corner, up to four separate edges are drawn, each switched on by
                        // its own RoofInfo flag.
                        if (RoofCornerType == AutoSlopeCornerType.None)
                        {

                            // Left pitch beam on the Z = 0 face, rising from the start point
                            // (depth offset, height offset) by one step in each direction.
                            // Example: Slope 2 with a start height offset h runs from (0, h/2, 0)
                            // to (1, h/2 + 1/2, 0).
                            if (RoofInfo.LeftBeam)
                            {
                                var beam = new Beam();
                                beam.Start = new Vec3f(stepDepth * startDepthOffset, startHeightOffset * stepHeight, beamBottomOffset);
                                beam.End = new Vec3f(stepDepth * startDepthOffset + stepDepth, startHeightOffset * stepHeight + stepHeight, beamBottomOffset);

                                // Both ends are rotated with the same side-based rotation;
                                // rotating only one end would skew the segment. Every beam below
                                // follows this pattern of building in the local frame, then
                                // rotating.
                                beam.Start = Utils.RotateAboutCenter(beam.Start, RoofBlock.GetBaseRotation(Block.Variant["side"]));
                                beam.End = Utils.RotateAboutCenter(beam.End, RoofBlock.GetBaseRotation(Block.Variant["side"]));

                                beams.Add(beam);
                            }

                            // The same pitch line as the left beam, moved to the Z = 1 face.
                            if (RoofInfo.RightBeam)
                            {
                                var beam = new Beam();
                                beam.Start = new Vec3f(stepDepth * startDepthOffset, startHeightOffset * stepHeight, beamTopOffset);
                                beam.End = new Vec3f(stepDepth * startDepthOffset + stepDepth, startHeightOffset * stepHeight + stepHeight, beamTopOffset);

                                beam.Start = Utils.RotateAboutCenter(beam.Start, RoofBlock.GetBaseRotation(Block.Variant["side"]));
                                beam.End = Utils.RotateAboutCenter(beam.End, RoofBlock.GetBaseRotation(Block.Variant["side"]));

                                beams.Add(beam);
                            }

                            // Span across the block for the bottom and top beams. With no side
                            // eave it covers the whole width, 0 to 1. With SideEaveVariant Left it
                            // runs 0 to 0.5, and with any other variant 1 to 0.5, so an eave keeps
                            // only half of the edge.
                            float zBottomOffset = SideEaveVariant == EaveVariant.None ? 0f : SideEaveVariant == EaveVariant.Left ? 0f : 1f;
                            float zTopOffset = SideEaveVariant == EaveVariant.None ? 1f : 0.5f;

                            // Bottom edge: both ends sit at the slope's start depth and height and
                            // differ only in Z.
                            if (RoofInfo.BottomBeam)
                            {
                                var beam = new Beam();
                                beam.Start = new Vec3f(stepDepth * startDepthOffset, startHeightOffset * stepHeight, zBottomOffset);
                                beam.End = new Vec3f(stepDepth * startDepthOffset, startHeightOffset * stepHeight, zTopOffset);

                                beam.Start = Utils.RotateAboutCenter(beam.Start, RoofBlock.GetBaseRotation(Block.Variant["side"]));
                                beam.End = Utils.RotateAboutCenter(beam.End, RoofBlock.GetBaseRotation(Block.Variant["side"]));

                                beams.Add(beam);
                            }

                            // Top edge, one stepDepth and one stepHeight beyond the bottom edge,
                            // over the same Z span.
                            if (RoofInfo.TopBeam)
                            {
                                var beam = new Beam();
                                beam.Start = new Vec3f(stepDepth * startDepthOffset + stepDepth, startHeightOffset * stepHeight + stepHeight, zBottomOffset);
                                beam.End = new Vec3f(stepDepth * startDepthOffset + stepDepth, startHeightOffset * stepHeight + stepHeight, zTopOffset);

                                beam.Start = Utils.RotateAboutCenter(beam.Start, RoofBlock.GetBaseRotation(Block.Variant["side"]));
                                beam.End = Utils.RotateAboutCenter(beam.End, RoofBlock.GetBaseRotation(Block.Variant["side"]));

                                // Unlike every other beam in the method, this one goes to the
                                // secondary list.
                                beams2.Add(beam);
                            }
                        }
                        else if (RoofCornerType == AutoSlopeCornerType.Outer)
                        {
                            // reversed is true when the corner's direction equals the side facing
                            // turned counter-clockwise. It mirrors the diagonal beam across Z, and
                            // it swaps which facing rotates the second pitch beam and the bottom
                            // pieces.
                            var direction = BlockFacing.FromCode(Block.Variant["side"]).GetCCW();
                            var reversed = direction == BlockFacing.FromCode(CornerInfo?.Direction);

                            // In this branch upper and lower hold the start and end depth (X) of
                            // the step, while left and right hold the start and end height (Y).
                            float upper = startDepthOffset * stepDepth;
                            float lower = startDepthOffset * stepDepth + stepDepth;

                            float left = startHeightOffset * stepHeight;
                            float right = startHeightOffset * stepHeight + stepHeight;

                            // The diagonal beam reuses its depth values as Z, so in plan it
                            // crosses the block at 45 degrees. Example: Slope 5 with depth offset
                            // d runs from X = Z = d/3 to X = Z = d/3 + 1/3.
                            float z0 = upper;
                            float z = lower;

                            // Mirroring Z to 1 - Z puts the diagonal on the other side of the
                            // block when the corner turns the other way.
                            if (reversed)
                            {
                                z0 = 1 - z0;
                                z = 1 - z;
                            }

                            var beam = new Beam
                            {
                                Start = new Vec3f(upper, left, z0),
                                End = new Vec3f(lower, right, z)
                            };

                            beam.Start = Utils.RotateAboutCenter(beam.Start, RoofBlock.GetBaseRotation(Block.Variant["side"]));
                            beam.End = Utils.RotateAboutCenter(beam.End, RoofBlock.GetBaseRotation(Block.Variant["side"]));

                            beams.Add(beam);

                            // Second pitch beam on the Z = 0 face; the facing that rotates it is
                            // chosen below.
                            beam = new Beam
                            {
                                Start = new Vec3f(stepDepth * startDepthOffset, startHeightOffset * stepHeight, beamBottomOffset),
                                End = new Vec3f(stepDepth * startDepthOffset + stepDepth, startHeightOffset * stepHeight + stepHeight, beamBottomOffset)
                            };

                            // When reversed, the side facing rotates this beam. Otherwise the
                            // corner's own direction does, so the pitch line sits on the corner's
                            // face.
                            beam.Start = Utils.RotateAboutCenter(beam.Start, RoofBlock.GetBaseRotation(reversed ? Block.Variant["side"] : CornerInfo?.Direction));
                            beam.End = Utils.RotateAboutCenter(beam.End, RoofBlock.GetBaseRotation(reversed ? Block.Variant["side"] : CornerInfo?.Direction));

                            beams.Add(beam);

                            // An extra pitch beam on the Z = 1 face, added only for the
                            // non-reversed corner and only when CornerRightBeam is set.
                            if (!reversed && RoofInfo.CornerRightBeam)
                            {
                                beam = new Beam
                                {
                                    Start = new Vec3f(stepDepth * startDepthOffset, startHeightOffset * stepHeight, beamTopOffset),
                                    End = new Vec3f(stepDepth * startDepthOffset + stepDepth, startHeightOffset * stepHeight + stepHeight, beamTopOffset)
                                };
                                beam.Start = Utils.RotateAboutCenter(beam.Start, RoofBlock.GetBaseRotation(Block.Variant["side"]));
                                beam.End = Utils.RotateAboutCenter(beam.End, RoofBlock.GetBaseRotation(Block.Variant["side"]));
                                beams.Add(beam);
                            }

                            // Two bottom-edge pieces, each running from a block edge to where the
                            // diagonal begins. Here upper and lower both become the start depth,
                            // and left and right are reused as Z ends rather than heights.
                            if (RoofInfo.BottomBeam)
                            {
                                // Non-reversed, the first piece runs from Z = 1 to Z = start
                                // depth. Reversed, it runs from Z = 0 to Z = 1 - start depth,
                                // matching the mirrored diagonal.
                                if (!reversed)
                                {
                                    upper = lower = stepDepth * startDepthOffset;

                                    left = 1;
                                    right = stepDepth * startDepthOffset;
                                }
                                else
                                {
                                    upper = lower = stepDepth * startDepthOffset;

                                    left = 0;
                                    right = 1 - stepDepth * startDepthOffset;
                                }

                                // Both ends use the start height, so the piece is level.
                                beam = new Beam { Start = new Vec3f(upper, startHeightOffset * stepHeight, left), End = new Vec3f(lower, startHeightOffset * stepHeight, right) };
                                beam.Start = Utils.RotateAboutCenter(beam.Start, RoofBlock.GetBaseRotation(Block.Variant["side"]));
                                beam.End = Utils.RotateAboutCenter(beam.End, RoofBlock.GetBaseRotation(Block.Variant["side"]));
                                beams.Add(beam);

                                // The second piece takes the other Z span of the first and is
                                // rotated by the corner's direction instead of the side.
                                if (!reversed)
                                {
                                    upper = lower = stepDepth * startDepthOffset;

                                    left = 0;
                                    right = 1 - stepDepth * startDepthOffset;
                                }
                                else
                                {
                                    upper = lower = stepDepth * startDepthOffset;

                                    left = 1;
                                    right = stepDepth * startDepthOffset;
                                }

                                beam = new Beam { Start = new Vec3f(upper, startHeightOffset * stepHeight, left), End = new Vec3f(lower, startHeightOffset * stepHeight, right) };

                                // Rotating by the corner direction places this piece on the
                                // corner's own bottom edge.
                                beam.Start = Utils.RotateAboutCenter(beam.Start, RoofBlock.GetBaseRotation(CornerInfo?.Direction));
                                beam.End = Utils.RotateAboutCenter(beam.End, RoofBlock.GetBaseRotation(CornerInfo?.Direction));

                                beams.Add(beam);
                            }

                        }
                        else if (RoofCornerType == AutoSlopeCornerType.Inner)
                        {
                            // .Value on a nullable throws InvalidOperationException when it has no
                            // value, so an Inner corner needs CornerInfo set.
                            var corner = CornerInfo.Value;
                            // The corner's step sizes and offsets use the same formulas as the
                            // block's own, but with the corner's slope and placement, so the beams
                            // below can end at the corner slope's heights and depths.
                            float corner_stepHeight = 1f / Math.Max(4 - corner.Slope, 1);
                            float corner_stepDepth = 1f / Math.Max(corner.Slope - 2, 1);

                            float corner_startHeightOffset = corner.Slope < 3 ? HEIGHT_DEPTH_OFFSET[corner.Slope - 1, (int)corner.Placement] : 0f;
                            float corner_startDepthOffset = corner.Slope > 3 ? HEIGHT_DEPTH_OFFSET[5 - corner.Slope, (int)corner.Placement] : 0f;

                            // invertXT is true when the corner's direction equals the side turned
                            // counter-clockwise. It selects which half of the branch below runs,
                            // and with it whether corner depths are used as Z directly or as 1
                            // minus Z.
                            var invertXT = BlockFacing.FromCode(Block.Variant["side"]).GetCCW() == BlockFacing.FromCode(corner.Direction);

                            // CreateInnerCornerBeam returns two points, and either may be null. A
                            // beam between them is drawn only when both are set. Later segments
                            // start on the line through these points, so containedBeamGenerated
                            // decides which fallback each of them uses.
                            var innerBeamPoints = Utils.CreateInnerCornerBeam(Info, corner, invertXT);
                            Vec3f containedStart = innerBeamPoints.Item1;
                            Vec3f containedEnd = innerBeamPoints.Item2;

                            bool containedBeamGenerated = containedStart != null && containedEnd != null;

                            if (containedBeamGenerated)
                            {
                                var beami = new Beam();
                                // The clones give this beam its own vectors, because
                                // containedStart and containedEnd are still read, unrotated, by
                                // the SolveVector calls below.
                                beami.Start = containedStart.Clone();
                                beami.End = containedEnd.Clone();

                                beami.Start = Utils.RotateAboutCenter(beami.Start, RoofBlock.GetBaseRotation(Block.Variant["side"]));
                                beami.End = Utils.RotateAboutCenter(beami.End, RoofBlock.GetBaseRotation(Block.Variant["side"]));

                                beams.Add(beami);
                            }

                            // Inverted half: the top beam lies on the Z = 0 face and the
                            // valley-side beam on the X = 0 face, with corner depths mirrored as 1
                            // minus Z.
                            if (invertXT)
                            {
                                // The top beam is considered only for a shallow corner (Slope 1 or
                                // 2) whose placement index is 0 or 1.
                                if (corner.Slope < 3 && ((int)corner.Placement) < 2)
                                {
                                    // top beam
                                    if (containedBeamGenerated)
                                    {
                                        var beamt = new Beam();
                                        // Starts where the contained line crosses Z = 0 and runs
                                        // to the top of this block's step on the same face.
                                        beamt.Start = Utils.SolveVectorAtZValue(containedStart, containedEnd, 0);
                                        beamt.End = new Vec3f(stepDepth * startDepthOffset + stepDepth, startHeightOffset * stepHeight + stepHeight, 0);
                                        // Kept only when the crossing lies at a smaller depth than
                                        // the step's top, so a segment of zero or reversed depth
                                        // is dropped.
                                        if (beamt.Start.X < beamt.End.X)
                                        {
                                            beamt.Start = Utils.RotateAboutCenter(beamt.Start, RoofBlock.GetBaseRotation(Block.Variant["side"]));
                                            beamt.End = Utils.RotateAboutCenter(beamt.End, RoofBlock.GetBaseRotation(Block.Variant["side"]));
                                            beams.Add(beamt);
                                        }
                                    }
                                    else if ((Info.Placement == AutoSlopePlacement.Upper) || (Info.Placement == AutoSlopePlacement.Middle && (corner.Placement == AutoSlopePlacement.Lower)))
                                    {
                                        // Without a contained line, the full pitch line on Z = 0
                                        // is drawn when this block is Upper, or Middle against a
                                        // Lower corner.
                                        var beamt = new Beam();

                                        beamt.Start = new Vec3f(stepDepth * startDepthOffset, startHeightOffset * stepHeight, 0f);
                                        beamt.End = new Vec3f(stepDepth * startDepthOffset + stepDepth, startHeightOffset * stepHeight + stepHeight, 0f);

                                        beamt.Start = Utils.RotateAboutCenter(beamt.Start, RoofBlock.GetBaseRotation(Block.Variant["side"]));
                                        beamt.End = Utils.RotateAboutCenter(beamt.End, RoofBlock.GetBaseRotation(Block.Variant["side"]));

                                        beams.Add(beamt);
                                    }
                                }

                                // Beam on the X = 0 face climbing to the end of the corner slope's
                                // step.
                                if (containedBeamGenerated)
                                {
                                    var beamv = new Beam();

                                    // The start is the point where the contained line reaches this
                                    // block's start depth. Its X is then forced to 0, so the beam
                                    // stays on the X = 0 face while keeping that point's Y and Z.
                                    beamv.Start = Utils.SolveVectorAtXValue(containedStart, containedEnd, stepDepth * startDepthOffset);
                                    beamv.Start.X = 0;

                                    // Z is 1 minus the corner's end depth, mirroring the corner
                                    // slope's depth across the block.
                                    beamv.End = new Vec3f(0f, corner_startHeightOffset * corner_stepHeight + corner_stepHeight, 1 - (corner_startDepthOffset * corner_stepDepth + corner_stepDepth));

                                    beamv.Start = Utils.RotateAboutCenter(beamv.Start, RoofBlock.GetBaseRotation(Block.Variant["side"]));
                                    beamv.End = Utils.RotateAboutCenter(beamv.End, RoofBlock.GetBaseRotation(Block.Variant["side"]));

                                    beams.Add(beamv);
                                }
                                else if (CornerInfo?.Placement == AutoSlopePlacement.Upper || (CornerInfo?.Placement == AutoSlopePlacement.Middle && Info.Placement == AutoSlopePlacement.Lower))
                                {
                                    // Without a contained line, the corner slope's full pitch is
                                    // drawn on X = 0 with Z mirrored from 1. This happens when the
                                    // corner is Upper, or Middle against a Lower block.
                                    var beamv = new Beam();

                                    beamv.Start = new Vec3f(0f, corner_startHeightOffset * corner_stepHeight, 1 - corner_startDepthOffset * corner_stepDepth);
                                    beamv.End = new Vec3f(0f, corner_startHeightOffset * corner_stepHeight + corner_stepHeight, 1 - (corner_startDepthOffset * corner_stepDepth + corner_stepDepth));

                                    beamv.Start = Utils.RotateAboutCenter(beamv.Start, RoofBlock.GetBaseRotation(Block.Variant["side"]));
                                    beamv.End = Utils.RotateAboutCenter(beamv.End, RoofBlock.GetBaseRotation(Block.Variant["side"]));

                                    beams.Add(beamv);
                                }
                            }
                            else
                            {
                                // Non-inverted half. beamh is added in only one of the two
                                // branches; if neither condition holds it is discarded.
                                var beamh = new Beam();
                                if (containedBeamGenerated)
                                {
                                    // The line is solved with its points in the opposite order to
                                    // the inverted case. The beam starts at the Z = 0 crossing and
                                    // ends at the step's top on Z = 0, with no comparison of
                                    // depths.
                                    beamh.Start = Utils.SolveVectorAtZValue(containedEnd, containedStart, 0);
                                    beamh.End = new Vec3f(stepDepth * startDepthOffset + stepDepth, startHeightOffset * stepHeight + stepHeight, 0);
                                    beamh.Start = Utils.RotateAboutCenter(beamh.Start, RoofBlock.GetBaseRotation(Block.Variant["side"]));
                                    beamh.End = Utils.RotateAboutCenter(beamh.End, RoofBlock.GetBaseRotation(Block.Variant["side"]));

                                    beams.Add(beamh);
                                }
                                else if ((Info.Placement == AutoSlopePlacement.Upper) || (Info.Placement == AutoSlopePlacement.Middle && CornerInfo?.Placement == AutoSlopePlacement.Lower))
                                {
                                    // Same fallback as the inverted case: the full pitch on Z = 0
                                    // for an Upper block, or a Middle block against a Lower
                                    // corner.
                                    beamh.Start = new Vec3f(stepDepth * startDepthOffset, startHeightOffset * stepHeight, 0f);
                                    beamh.End = new Vec3f(stepDepth * startDepthOffset + stepDepth, startHeightOffset * stepHeight + stepHeight, 0f);
                                    beamh.Start = Utils.RotateAboutCenter(beamh.Start, RoofBlock.GetBaseRotation(Block.Variant["side"]));
                                    beamh.End = Utils.RotateAboutCenter(beamh.End, RoofBlock.GetBaseRotation(Block.Variant["side"]));
                                    beams.Add(beamh);
                                }

                                // The X = 0 beam. Unlike the inverted case, the corner depth is
                                // used directly as Z, not as 1 minus it.
                                var beamv = new Beam();

                                // Requires both a contained line and this block's own slope to be
                                // 1 or 2.
                                if (containedBeamGenerated && Info.Slope < 3)
                                {
                                    // Starts where the contained line crosses X = 0.
                                    beamv.Start = Utils.SolveVectorAtXValue(containedStart, containedEnd, 0);
                                    beamv.End = new Vec3f(0f, corner_startHeightOffset * corner_stepHeight + corner_stepHeight, corner_startDepthOffset * corner_stepDepth + corner_stepDepth);

                                    beamv.Start = Utils.RotateAboutCenter(beamv.Start, RoofBlock.GetBaseRotation(Block.Variant["side"]));
                                    beamv.End = Utils.RotateAboutCenter(beamv.End, RoofBlock.GetBaseRotation(Block.Variant["side"]));

                                    beams.Add(beamv);
                                }
                                else if (Info.Slope == 1)
                                {
                                    // The Slope 1 fallback draws the corner's full pitch line on X
                                    // = 0. It needs the corner also to have slope 1 and be Upper,
                                    // with this block Middle.
                                    if (Info.Slope == CornerInfo?.Slope && CornerInfo?.Placement == AutoSlopePlacement.Upper)
                                    {
                                        if (Info.Placement == AutoSlopePlacement.Middle)
                                        {
                                            beamv.Start = new Vec3f(0f, corner_startHeightOffset * corner_stepHeight, corner_startDepthOffset * corner_stepDepth);
                                            beamv.End = new Vec3f(0f, corner_startHeightOffset * corner_stepHeight + corner_stepHeight, corner_startDepthOffset * corner_stepDepth + corner_stepDepth);
                                            beamv.Start = Utils.RotateAboutCenter(beamv.Start, RoofBlock.GetBaseRotation(Block.Variant["side"]));
                                            beamv.End = Utils.RotateAboutCenter(beamv.End, RoofBlock.GetBaseRotation(Block.Variant["side"]));
                                            beams.Add(beamv);
                                        }
                                    }
                                }
                            }

                            // A right pitch beam on Z = 1 exists only in the inverted case; the
                            // non-inverted half draws no Z = 1 pitch line here.
                            if (invertXT && RoofInfo.RightBeam)
                            {
                                var beam = new Beam();
                                beam.Start = new Vec3f(stepDepth * startDepthOffset, startHeightOffset * stepHeight, 1f);
                                beam.End = new Vec3f(stepDepth * startDepthOffset + stepDepth, startHeightOffset * stepHeight + stepHeight, 1f);

                                beam.Start = Utils.RotateAboutCenter(beam.Start, RoofBlock.GetBaseRotation(Block.Variant["side"]));
                                beam.End = Utils.RotateAboutCenter(beam.End, RoofBlock.GetBaseRotation(Block.Variant["side"]));

                                beams.Add(beam);
                            }

                            // Full-width top edge, added to primary in an Inner corner.
                            if (RoofInfo.TopBeam)
                            {
                                var beam = new Beam();
                                beam.Start = new Vec3f(stepDepth * startDepthOffset + stepDepth, startHeightOffset * stepHeight + stepHeight, 0);
                                beam.End = new Vec3f(stepDepth * startDepthOffset + stepDepth, startHeightOffset * stepHeight + stepHeight, 1);

                                beam.Start = Utils.RotateAboutCenter(beam.Start, RoofBlock.GetBaseRotation(Block.Variant["side"]));
                                beam.End = Utils.RotateAboutCenter(beam.End, RoofBlock.GetBaseRotation(Block.Variant["side"]));

                                beams.Add(beam);
                            }

                            // Drawn for a slope-3 corner or an Upper corner. It is a level beam at
                            // the corner's step-end height, from X = 0 to this block's step-end
                            // depth. z2 and z3 are equal, so it stays on one Z face: 0 when
                            // inverted, 1 otherwise.
                            if (corner.Slope == 3 || corner.Placement == AutoSlopePlacement.Upper)
                            {
                                var beam = new Beam();

                                float z2 = (invertXT) ? 0 : 1;
                                float z3 = (invertXT) ? 0 : 1;
                                float x = 0;
                                float x1 = (startDepthOffset * stepDepth + stepDepth);

                                beam.Start = new Vec3f(x, corner_startHeightOffset * corner_stepHeight + corner_stepHeight, z2);
                                beam.End = new Vec3f(x1, corner_startHeightOffset * corner_stepHeight + corner_stepHeight, z3);

                                beam.Start = Utils.RotateAboutCenter(beam.Start, RoofBlock.GetBaseRotation(Block.Variant["side"]));
                                beam.End = Utils.RotateAboutCenter(beam.End, RoofBlock.GetBaseRotation(Block.Variant["side"]));

                                beams.Add(beam);
                            }
                        }
                        else if(RoofCornerType == AutoSlopeCornerType.InnerRidge)
                        {
                            // InnerRidge needs RidgeCornerInfo, because .Value throws when it is
                            // null. ExtendsTop and ExtendsBottom may each be absent, and each one
                            // that is present is handled in its own part below.
                            var cornerInfo = RidgeCornerInfo.Value;

                            var corner = cornerInfo.ExtendsTop;
                            var corner2 = cornerInfo.ExtendsBottom;

                            // Set once a ridge line at Z = 0.5 has been drawn, so the
                            // ExtendsBottom part and the final fallback do not draw a second one.
                            bool containedBeamGenerated = false;

                            if (corner != null)
                            {

                                float corner_stepHeight = 1f / Math.Max(4 - corner.Value.Slope, 1);
                                float corner_stepDepth = 1f / Math.Max(corner.Value.Slope - 2, 1);

                                float corner_startHeightOffset = corner.Value.Slope < 3 ? HEIGHT_DEPTH_OFFSET[corner.Value.Slope - 1, (int)corner.Value.Placement] : 0f;
                                float corner_startDepthOffset = corner.Value.Slope > 3 ? HEIGHT_DEPTH_OFFSET[5 - corner.Value.Slope, (int)corner.Value.Placement] : 0f;

                                // The pitch offsets are a full step for slopes 4 and 5 and half a
                                // step otherwise, and they set the ridge line's height. Example: a
                                // Slope 2 corner has corner_stepHeight 1/2, so
                                // corner_pitchBeamTopOffset is 1/4.
                                var corner_pitchBeamBottomOffset = corner.Value.Slope > 3 ? corner_stepDepth : corner_stepDepth / 2;
                                var corner_pitchBeamTopOffset = corner.Value.Slope > 3 ? corner_stepHeight : corner_stepHeight / 2;



                                // For ExtendsTop the contained line is searched within the Z = 0
                                // to 0.5 half of the block, without inversion.
                                var innerBeamPoints = Utils.CreateInnerCornerBeam(Info, corner.Value, false, new Cuboidf(0, 0, 0, 1, 1, 1f / 2));
                                Vec3f containedStart = innerBeamPoints.Item1;
                                Vec3f containedEnd = innerBeamPoints.Item2;

                                if (containedStart != null && containedEnd != null)
                                {
                                    var beami = new Beam();
                                    beami.Start = containedStart.Clone();
                                    beami.End = containedEnd.Clone();

                                    beami.Start = Utils.RotateAboutCenter(beami.Start, RoofBlock.GetBaseRotation(Block.Variant["side"]));
                                    beami.End = Utils.RotateAboutCenter(beami.End, RoofBlock.GetBaseRotation(Block.Variant["side"]));

                                    beams.Add(beami);

                                    beami = new Beam();

                                    float centerZ = 1f / 2;
                                    // Ridge line along X at Z = 0.5. Its start is where the
                                    // contained line reaches Z = 0.5, with X capped at 1 so it
                                    // stays inside the block.
                                    Vec3f point = Utils.SolveVectorAtZValue(containedStart, containedEnd, centerZ);

                                    beami.Start = point;
                                    beami.Start.X = beami.Start.X > 1 ? 1 : beami.Start.X;
                                    // The end is a clone, so setting its X to 0 leaves the start
                                    // unchanged. Both ends then get the corner's mid-step height,
                                    // which makes the line level.
                                    beami.End = beami.Start.Clone();
                                    beami.End.X = 0;
                                    // With a Slope 2 corner and start height offset h, the height
                                    // is h/2 + 1/4.
                                    beami.Start.Y = beami.End.Y = corner_startHeightOffset * corner_stepHeight + corner_pitchBeamTopOffset;

                                    beami.Start = Utils.RotateAboutCenter(beami.Start, RoofBlock.GetBaseRotation(Block.Variant["side"]));
                                    beami.End = Utils.RotateAboutCenter(beami.End, RoofBlock.GetBaseRotation(Block.Variant["side"]));

                                    beams.Add(beami);
                                    containedBeamGenerated = true;

                                    beami = new Beam();

                                    float centerZ1 = 0;
                                    // The third piece runs from the contained line's Z = 0
                                    // crossing to the top of this block's step on Z = 0.
                                    Vec3f point1 = Utils.SolveVectorAtZValue(containedStart, containedEnd, centerZ1);

                                    beami.Start = point1;
                                    beami.End = new Vec3f(stepDepth * startDepthOffset + stepDepth, startHeightOffset * stepHeight + stepHeight, centerZ1);
                                    beami.Start = Utils.RotateAboutCenter(beami.Start, RoofBlock.GetBaseRotation(Block.Variant["side"]));
                                    beami.End = Utils.RotateAboutCenter(beami.End, RoofBlock.GetBaseRotation(Block.Variant["side"]));

                                    beams.Add(beami);
                                }
                                else
                                {
                                    // Without a contained line, the block falls back to the full
                                    // pitch line on Z = 0, under the same placement rule as the
                                    // Inner corner.
                                    if (Info.Placement == AutoSlopePlacement.Upper || (Info.Placement == AutoSlopePlacement.Middle && corner.Value.Placement == AutoSlopePlacement.Lower))
                                    {
                                        var beami = new Beam();
                                        beami.Start = new Vec3f(stepDepth * startDepthOffset, startHeightOffset * stepHeight, 0f);
                                        beami.End = new Vec3f(stepDepth * startDepthOffset + stepDepth, startHeightOffset * stepHeight + stepHeight, 0f);
                                        beami.Start = Utils.RotateAboutCenter(beami.Start, RoofBlock.GetBaseRotation(Block.Variant["side"]));
                                        beami.End = Utils.RotateAboutCenter(beami.End, RoofBlock.GetBaseRotation(Block.Variant["side"]));
                                        beams.Add(beami);
                                    }
                                    // Short beam on the X = 1 face for two shallow slopes with an
                                    // Upper corner. Because the corner slope is below 3, its depth
                                    // offset is 0 and its step depth 1. Z therefore runs from 0 to
                                    // 0.5 while Y rises half a corner step.
                                    if (Info.Slope < 3 && corner.Value.Slope < 3 && Info.Placement >= 0 && corner.Value.Placement == AutoSlopePlacement.Upper)
                                    {
                                        var beami = new Beam();
                                        beami.Start = new Vec3f(1, corner_startHeightOffset * corner_stepHeight, corner_startDepthOffset * corner_stepDepth);
                                        beami.End = new Vec3f(1, corner_startHeightOffset * corner_stepHeight + corner_pitchBeamTopOffset, corner_startDepthOffset * corner_stepDepth + corner_pitchBeamBottomOffset);
                                        beami.Start = Utils.RotateAboutCenter(beami.Start, RoofBlock.GetBaseRotation(Block.Variant["side"]));
                                        beami.End = Utils.RotateAboutCenter(beami.End, RoofBlock.GetBaseRotation(Block.Variant["side"]));
                                        beams.Add(beami);
                                    }
                                }


                            }

                            if (corner2 != null)
                            {

                                float corner_stepHeight = 1f / Math.Max(4 - corner2.Value.Slope, 1);
                                float corner_stepDepth = 1f / Math.Max(corner2.Value.Slope - 2, 1);

                                float corner_startHeightOffset = corner2.Value.Slope < 3 ? HEIGHT_DEPTH_OFFSET[corner2.Value.Slope - 1, (int)corner2.Value.Placement] : 0f;
                                float corner_startDepthOffset = corner2.Value.Slope > 3 ? HEIGHT_DEPTH_OFFSET[5 - corner2.Value.Slope, (int)corner2.Value.Placement] : 0f;

                                var corner_pitchBeamBottomOffset = corner2.Value.Slope > 3 ? corner_stepDepth : corner_stepDepth / 2;
                                var corner_pitchBeamTopOffset = corner2.Value.Slope > 3 ? corner_stepHeight : corner_stepHeight / 2;




                                // For ExtendsBottom the contained line is searched within the Z =
                                // 0.5 to 1 half, with inversion on, mirroring the top part.
                                var innerBeamPoints = Utils.CreateInnerCornerBeam(Info, corner2.Value, true, new Cuboidf(0, 0, 1f / 2, 1, 1, 1));
                                Vec3f containedStart = innerBeamPoints.Item1;
                                Vec3f containedEnd = innerBeamPoints.Item2;

                                if (containedStart != null && containedEnd != null)
                                {
                                    var beami = new Beam();
                                    beami.Start = containedStart.Clone();
                                    beami.End = containedEnd.Clone();

                                    beami.Start = Utils.RotateAboutCenter(beami.Start, RoofBlock.GetBaseRotation(Block.Variant["side"]));
                                    beami.End = Utils.RotateAboutCenter(beami.End, RoofBlock.GetBaseRotation(Block.Variant["side"]));

                                    beams.Add(beami);

                                    // The mid-line is drawn only if the top part did not already
                                    // draw one; this part adds no Z = 0 piece.
                                    if (!containedBeamGenerated)
                                    {
                                        beami = new Beam();

                                        float centerZ = 1f / 2;
                                        Vec3f point = Utils.SolveVectorAtZValue(containedStart, containedEnd, centerZ);

                                        beami.Start = point;
                                        beami.Start.X = beami.Start.X > 1 ? 1 : beami.Start.X;
                                        beami.End = beami.Start.Clone();
                                        beami.End.X = 0;
                                        beami.Start.Y = beami.End.Y = corner_startHeightOffset * corner_stepHeight + corner_pitchBeamTopOffset;

                                        beami.Start = Utils.RotateAboutCenter(beami.Start, RoofBlock.GetBaseRotation(Block.Variant["side"]));
                                        beami.End = Utils.RotateAboutCenter(beami.End, RoofBlock.GetBaseRotation(Block.Variant["side"]));

                                        beams.Add(beami);
                                        containedBeamGenerated = true;
                                    }
                                }
                                else
                                {
                                    // The same short X = 1 beam for the bottom part. Its start Z
                                    // is 1 minus the depth offset, which is 1 here, and its end Z
                                    // is 0.5.
                                    if (Info.Slope < 3 && corner2.Value.Slope < 3 && Info.Placement >= 0 && corner2.Value.Placement == AutoSlopePlacement.Upper)
                                    {
                                        var beami = new Beam();
                                        beami.Start = new Vec3f(1, corner_startHeightOffset * corner_stepHeight, 1 - corner_startDepthOffset * corner_stepDepth);
                                        beami.End = new Vec3f(1, corner_startHeightOffset * corner_stepHeight + corner_pitchBeamTopOffset, corner_startDepthOffset * corner_stepDepth + corner_pitchBeamBottomOffset);
                                        beami.Start = Utils.RotateAboutCenter(beami.Start, RoofBlock.GetBaseRotation(Block.Variant["side"]));
                                        beami.End = Utils.RotateAboutCenter(beami.End, RoofBlock.GetBaseRotation(Block.Variant["side"]));
                                        beams.Add(beami);
                                    }
                                }

                            }


                            // Fallback ridge line when no contained line produced one. It is level
                            // at Z = 0.5 across this block's step depth, and only for a shallow
                            // block placed below Upper.
                            if (!containedBeamGenerated)
                            {
                                // A lifted comparison against a null ExtendsBottom is false, so
                                // the .Value reads inside run only when it exists. ExtendsBottom
                                // is tried first, and ExtendsTop only when this test fails.
                                if (Info.Slope < 3 && Info.Placement < AutoSlopePlacement.Upper && (cornerInfo.ExtendsBottom?.Placement > AutoSlopePlacement.Lower))
                                {
                                    float corner_stepHeight = 1f / Math.Max(4 - cornerInfo.ExtendsBottom.Value.Slope, 1);
                                    float corner_stepDepth = 1f / Math.Max(cornerInfo.ExtendsBottom.Value.Slope - 2, 1);

                                    float corner_startHeightOffset = cornerInfo.ExtendsBottom.Value.Slope < 3 ? HEIGHT_DEPTH_OFFSET[cornerInfo.ExtendsBottom.Value.Slope - 1, (int)cornerInfo.ExtendsBottom.Value.Placement] : 0f;
                                    float corner_startDepthOffset = cornerInfo.ExtendsBottom.Value.Slope > 3 ? HEIGHT_DEPTH_OFFSET[5 - cornerInfo.ExtendsBottom.Value.Slope, (int)cornerInfo.ExtendsBottom.Value.Placement] : 0f;

                                    var corner_pitchBeamBottomOffset = cornerInfo.ExtendsBottom.Value.Slope > 3 ? corner_stepDepth : corner_stepDepth / 2;
                                    var corner_pitchBeamTopOffset = cornerInfo.ExtendsBottom.Value.Slope > 3 ? corner_stepHeight : corner_stepHeight / 2;

                                    var beami = new Beam();
                                    // beamTopOffset / 2 is 0.5, the middle of the width. The
                                    // height is the extension's start height plus its pitch top
                                    // offset, not this block's.
                                    beami.Start = new Vec3f(stepDepth * startDepthOffset, corner_startHeightOffset * corner_stepHeight + corner_pitchBeamTopOffset, beamTopOffset / 2);
                                    beami.End = new Vec3f(stepDepth * startDepthOffset + stepDepth, corner_startHeightOffset * corner_stepHeight + corner_pitchBeamTopOffset, beamTopOffset / 2);
                                    beami.Start = Utils.RotateAboutCenter(beami.Start, RoofBlock.GetBaseRotation(Block.Variant["side"]));
                                    beami.End = Utils.RotateAboutCenter(beami.End, RoofBlock.GetBaseRotation(Block.Variant["side"]));
                                    beams.Add(beami);
                                }
                                else if(Info.Slope < 3 && Info.Placement < AutoSlopePlacement.Upper && (cornerInfo.ExtendsTop?.Placement > AutoSlopePlacement.Lower))
                                {
                                    float corner_stepHeight = 1f / Math.Max(4 - cornerInfo.ExtendsTop.Value.Slope, 1);
                                    float corner_stepDepth = 1f / Math.Max(cornerInfo.ExtendsTop.Value.Slope - 2, 1);

                                    float corner_startHeightOffset = cornerInfo.ExtendsTop.Value.Slope < 3 ? HEIGHT_DEPTH_OFFSET[cornerInfo.ExtendsTop.Value.Slope - 1, (int)cornerInfo.ExtendsTop.Value.Placement] : 0f;
                                    float corner_startDepthOffset = cornerInfo.ExtendsTop.Value.Slope > 3 ? HEIGHT_DEPTH_OFFSET[5 - cornerInfo.ExtendsTop.Value.Slope, (int)cornerInfo.ExtendsTop.Value.Placement] : 0f;

                                    var corner_pitchBeamBottomOffset = cornerInfo.ExtendsTop.Value.Slope > 3 ? corner_stepDepth : corner_stepDepth / 2;
                                    var corner_pitchBeamTopOffset = cornerInfo.ExtendsTop.Value.Slope > 3 ? corner_stepHeight : corner_stepHeight / 2;

                                    var beami = new Beam();
                                    beami.Start = new Vec3f(stepDepth * startDepthOffset, corner_startHeightOffset * corner_stepHeight + corner_pitchBeamTopOffset, beamTopOffset / 2);
                                    beami.End = new Vec3f(stepDepth * startDepthOffset + stepDepth, corner_startHeightOffset * corner_stepHeight + corner_pitchBeamTopOffset, beamTopOffset / 2);
                                    beami.Start = Utils.RotateAboutCenter(beami.Start, RoofBlock.GetBaseRotation(Block.Variant["side"]));
                                    beami.End = Utils.RotateAboutCenter(beami.End, RoofBlock.GetBaseRotation(Block.Variant["side"]));
                                    beams.Add(beami);
                                }
                            }

                            // Full-width top edge, added to primary here as well.
                            if (RoofInfo.TopBeam)
                            {
                                var beam = new Beam();
                                beam.Start = new Vec3f(stepDepth * startDepthOffset + stepDepth, startHeightOffset * stepHeight + stepHeight, 0);
                                beam.End = new Vec3f(stepDepth * startDepthOffset + stepDepth, startHeightOffset * stepHeight + stepHeight, 1);

                                beam.Start = Utils.RotateAboutCenter(beam.Start, RoofBlock.GetBaseRotation(Block.Variant["side"]));
                                beam.End = Utils.RotateAboutCenter(beam.End, RoofBlock.GetBaseRotation(Block.Variant["side"]));

                                beams.Add(beam);
                            }
                        }

                        break;
                    }
                case AutoRoofType.Eave:
                    {

                        // Eave uses the same step values, but its beams cover only the upper half
                        // of each step.
                        float stepHeight = 1f / Math.Max(4 - Info.Slope, 1);
                        float stepDepth = 1f / Math.Max(Info.Slope - 2, 1);

                        float startHeightOffset = Info.Slope < 3 ? HEIGHT_DEPTH_OFFSET[Info.Slope - 1, (int)Info.Placement] : 0f;
                        float startDepthOffset = Info.Slope > 3 ? HEIGHT_DEPTH_OFFSET[5 - Info.Slope, (int)Info.Placement] : 0f;

                        if (RoofCornerType == AutoSlopeCornerType.None)
                        {
                            // Z faces of the left and right eave beams.
                            float lowerBeamDepth = 0;
                            float upperBeamDepth = 1;

                            if (RoofInfo.LeftBeam)
                            {
                                var beam = new Beam();
                                // Starts halfway through the step (half stepDepth, half
                                // stepHeight) and ends at its top. Example: Slope 3 with zero
                                // offsets runs from (0.5, 0.5, 0) to (1, 1, 0).
                                beam.Start = new Vec3f(stepDepth * startDepthOffset + stepDepth / 2, startHeightOffset * stepHeight + stepHeight / 2, lowerBeamDepth);
                                beam.End = new Vec3f(stepDepth * startDepthOffset + stepDepth, startHeightOffset * stepHeight + stepHeight, lowerBeamDepth);

                                beam.Start = Utils.RotateAboutCenter(beam.Start, RoofBlock.GetBaseRotation(Block.Variant["side"]));
                                beam.End = Utils.RotateAboutCenter(beam.End, RoofBlock.GetBaseRotation(Block.Variant["side"]));

                                beams.Add(beam);
                            }

                            if (RoofInfo.RightBeam)
                            {
                                var beam = new Beam();
                                beam.Start = new Vec3f(stepDepth * startDepthOffset + stepDepth / 2, startHeightOffset * stepHeight + stepHeight / 2, upperBeamDepth);
                                beam.End = new Vec3f(stepDepth * startDepthOffset + stepDepth, startHeightOffset * stepHeight + stepHeight, upperBeamDepth);

                                beam.Start = Utils.RotateAboutCenter(beam.Start, RoofBlock.GetBaseRotation(Block.Variant["side"]));
                                beam.End = Utils.RotateAboutCenter(beam.End, RoofBlock.GetBaseRotation(Block.Variant["side"]));

                                beams.Add(beam);
                            }
                        }
                        else if (RoofCornerType == AutoSlopeCornerType.Outer)
                        {

                            // Outer eave corner: a single diagonal from the half step to the step
                            // end, mirrored to 1 - Z when reversed as in the Standard outer
                            // corner; no bottom or side pieces.
                            var direction = BlockFacing.FromCode(Block.Variant["side"]).GetCCW();
                            var reversed = direction == BlockFacing.FromCode(CornerInfo?.Direction);

                            // upper and lower are depths and left and right are heights, both
                            // starting at the half step.
                            float upper = stepDepth * startDepthOffset + stepDepth / 2;
                            float lower = stepDepth * startDepthOffset + stepDepth;

                            float left = startHeightOffset * stepHeight + stepHeight / 2;
                            float right = startHeightOffset * stepHeight + stepHeight;

                            float z0 = upper;
                            float z = lower;

                            if (reversed)
                            {
                                z0 = 1 - z0;
                                z = 1 - z;
                            }

                            var beam = new Beam
                            {
                                Start = new Vec3f(upper, left, z0),
                                End = new Vec3f(lower, right, z)
                            };

                            beam.Start = Utils.RotateAboutCenter(beam.Start, RoofBlock.GetBaseRotation(Block.Variant["side"]));
                            beam.End = Utils.RotateAboutCenter(beam.End, RoofBlock.GetBaseRotation(Block.Variant["side"]));

                            beams.Add(beam);
                        }
                        else if (RoofCornerType == AutoSlopeCornerType.Inner)
                        {
                            // .Value throws when CornerInfo is null, so an Inner eave corner needs
                            // it set.
                            var corner = CornerInfo.Value;

                            var invertXT = BlockFacing.FromCode(Block.Variant["side"]).GetCCW() == BlockFacing.FromCode(corner.Direction);

                            // The Z half of the search box follows invertXT: 0 to 0.5 when
                            // inverted, 0.5 to 1 otherwise.
                            var upperHalf = invertXT ? 0f : 1f / 2;
                            var lowerHalf = invertXT ? 1f / 2 : 1f;

                            // Only the range 0.5 to 1 in X and Y is searched, the same upper half
                            // of depth and height the other eave beams use. Only the contained
                            // line is drawn.
                            var cuboid = new Cuboidf(1f / 2, 1f / 2, upperHalf, 1, 1, lowerHalf);

                            var innerBeamPoints = Utils.CreateInnerCornerBeam(Info, corner, invertXT, cuboid);
                            Vec3f containedStart = innerBeamPoints.Item1;
                            Vec3f containedEnd = innerBeamPoints.Item2;

                            if (containedStart != null && containedEnd != null)
                            {
                                var beami = new Beam();
                                beami.Start = containedStart.Clone();
                                beami.End = containedEnd.Clone();

                                beami.Start = Utils.RotateAboutCenter(beami.Start, RoofBlock.GetBaseRotation(Block.Variant["side"]));
                                beami.End = Utils.RotateAboutCenter(beami.End, RoofBlock.GetBaseRotation(Block.Variant["side"]));

                                beams.Add(beami);
                            }
                        }
                        break;
                    }
                // Ridge: up to four roof sections, one per slot of the ridge array, each built
                // from that slot's slope info.
                case AutoRoofType.Ridge:
                    {
                        AutoSlopeInfo?[] ridgeInfo;
                        // An empty ridge gets a four-slot array with Info placed in the slots of
                        // the side turned clockwise and counter-clockwise. Slots are indexed by
                        // BlockFacing.Index.
                        if (EmptyRidge())
                        {
                            ridgeInfo = new AutoSlopeInfo?[4];
                            ridgeInfo[BlockFacing.FromCode(Block.Variant["side"]).GetCW().Index] = Info;
                            ridgeInfo[BlockFacing.FromCode(Block.Variant["side"]).GetCCW().Index] = Info;
                        }
                        else
                        {
                            // Otherwise the stored RidgeInfo is read by the same facing indexes.
                            ridgeInfo = RidgeInfo;
                        }

                        // generate a roof section for each direction
                        for (int i = 0; i < 4; i++)
                        {
                            // Slot i and its neighbours, found by rotating ALLFACES[i] and reading
                            // the neighbouring facing's Index.
                            var thisRidgeInfo = ridgeInfo[i];
                            var ccwRidgeInfo = ridgeInfo[BlockFacing.ALLFACES[i].GetCCW().Index];
                            var cwRidgeInfo = ridgeInfo[BlockFacing.ALLFACES[i].GetCW().Index];
                            var oppositeRidgeInfo = ridgeInfo[BlockFacing.ALLFACES[i].Opposite.Index];

                            // A slot with info draws its own edge beams; an empty slot may draw a
                            // connecting beam and a corner ridge piece instead.
                            if (thisRidgeInfo != null)
                            {
                                var direction = thisRidgeInfo.Value;
                                // Same step formulas as above, using this slot's slope and
                                // placement.
                                float stepHeight = 1f / Math.Max(4 - direction.Slope, 1);
                                float stepDepth = 1f / Math.Max(direction.Slope - 2, 1);

                                float startHeightOffset = direction.Slope < 3 ? HEIGHT_DEPTH_OFFSET[direction.Slope - 1, (int)direction.Placement] : 0f;
                                float startDepthOffset = direction.Slope > 3 ? HEIGHT_DEPTH_OFFSET[5 - direction.Slope, (int)direction.Placement] : 0f;

                                // Slope 5 Middle halves both steps and doubles the depth offset.
                                // The start depth, stepDepth * startDepthOffset, is unchanged, but
                                // each step is half as long: stepDepth 1/3 becomes 1/6 and offset
                                // d becomes 2d, so the start stays at d/3.
                                if(direction.Slope == 5 && direction.Placement == AutoSlopePlacement.Middle)
                                {
                                    stepHeight /= 2;
                                    stepDepth /= 2;
                                    startDepthOffset *= 2;
                                }

                                // A full step for slopes 4 and 5 and half a step otherwise.
                                var beamBottomOffset = direction.Slope > 3 ? stepDepth : stepDepth / 2;
                                var beamTopOffset = direction.Slope > 3 ? stepHeight : stepHeight / 2;

                                // z is the beam's start Z and z0 the Z its end may reach: 1/3 for
                                // slope 5 and 1/2 otherwise. In the Slope 5 Middle case with a
                                // clockwise neighbour, the beam instead starts at 1/3 and reaches
                                // 1/2.
                                var z0 = direction.Slope > 4 ? 1f / 3 : 1f / 2;
                                var z = 0.0f;
                                if(direction.Slope == 5 && direction.Placement == AutoSlopePlacement.Middle && cwRidgeInfo != null)
                                {
                                    z = 1f / 3;
                                    z0 = 1f / 2;
                                }

                                // Without a clockwise neighbour the end stays at Z = 0 and the
                                // beam lies on the face. With one, the end moves in to z0, so the
                                // beam slants toward the block's middle.
                                var edgeBhind = cwRidgeInfo == null ? 0f : z0;

                                // Depth
                                if (RidgeRoofInfo[i] == EaveVariant.None || RidgeRoofInfo[i] == EaveVariant.Left)
                                {
                                    // Drawn when this slot's eave variant is None or Left, and
                                    // rotated by the code of the face opposite slot i.
                                    var beam = new Beam();
                                    beam.Start = new Vec3f(stepDepth * startDepthOffset, startHeightOffset * stepHeight, z);
                                    beam.End = new Vec3f(stepDepth * startDepthOffset + beamBottomOffset, startHeightOffset * stepHeight + beamTopOffset, edgeBhind);
                                    beam.Start = Utils.RotateAboutCenter(beam.Start, RoofBlock.GetBaseRotation(BlockFacing.ALLFACES[i].Opposite.Code));
                                    beam.End = Utils.RotateAboutCenter(beam.End, RoofBlock.GetBaseRotation(BlockFacing.ALLFACES[i].Opposite.Code));
                                    beams.Add(beam);
                                }

                                if (RidgeRoofInfo[i] == EaveVariant.None || RidgeRoofInfo[i] == EaveVariant.Right)
                                {
                                    var beam = new Beam();
                                    // The Z = 1 edge is added only when the counter-clockwise slot
                                    // holds no info.
                                    if (ccwRidgeInfo == null)
                                    {
                                        // If the counter-clockwise slot's connect entry has a
                                        // second item with this slope, continue ends the iteration
                                        // without the Z = 1 beam. The slot has already taken the
                                        // info branch, so nothing else is skipped.
                                        if(RidgeConnectInfo[BlockFacing.ALLFACES[i].GetCCW().Index].Item2 != null && RidgeConnectInfo[BlockFacing.ALLFACES[i].GetCCW().Index].Item2?.Slope == direction.Slope)
                                        {
                                            continue;
                                        }
                                        beam = new Beam();
                                        // Same rise as the depth beam, but on Z = 1 and with no
                                        // inward slant.
                                        beam.Start = new Vec3f(stepDepth * startDepthOffset, startHeightOffset * stepHeight, 1);
                                        beam.End = new Vec3f(stepDepth * startDepthOffset + beamBottomOffset, startHeightOffset * stepHeight + beamTopOffset, 1);
                                        beam.Start = Utils.RotateAboutCenter(beam.Start, RoofBlock.GetBaseRotation(BlockFacing.ALLFACES[i].Opposite.Code));
                                        beam.End = Utils.RotateAboutCenter(beam.End, RoofBlock.GetBaseRotation(BlockFacing.ALLFACES[i].Opposite.Code));
                                        beams.Add(beam);
                                    }
                                }
                            }
                            else
                            {
                                // For an empty slot with no clockwise neighbour but both connect
                                // entries set, a beam runs from Z = 0 to 1/3 for slope 5, or 1/2
                                // otherwise. It uses the first entry's slope.
                                if (thisRidgeInfo == null && cwRidgeInfo == null && RidgeConnectInfo[i].Item1 != null && RidgeConnectInfo[i].Item2 != null)
                                {
                                    var direction = RidgeConnectInfo[i].Item1.Value;
                                    float stepHeight = 1f / Math.Max(4 - direction.Slope, 1);
                                    float stepDepth = 1f / Math.Max(direction.Slope - 2, 1);

                                    float startHeightOffset = direction.Slope < 3 ? HEIGHT_DEPTH_OFFSET[direction.Slope - 1, (int)direction.Placement] : 0f;
                                    float startDepthOffset = direction.Slope > 3 ? HEIGHT_DEPTH_OFFSET[5 - direction.Slope, (int)direction.Placement] : 0f;

                                    var beamBottomOffset = direction.Slope > 3 ? stepDepth : stepDepth / 2;
                                    var beamTopOffset = direction.Slope > 3 ? stepHeight : stepHeight / 2;

                                    var z = direction.Slope > 4 ? 1f / 3 : 1f / 2;


                                    var beam3 = new Beam();
                                    beam3.Start = new Vec3f(stepDepth * startDepthOffset, startHeightOffset * stepHeight, 0);
                                    beam3.End = new Vec3f(stepDepth * startDepthOffset + beamBottomOffset, startHeightOffset * stepHeight + beamTopOffset, z);
                                    beam3.Start = Utils.RotateAboutCenter(beam3.Start, RoofBlock.GetBaseRotation(BlockFacing.ALLFACES[i].Opposite.Code));
                                    beam3.End = Utils.RotateAboutCenter(beam3.End, RoofBlock.GetBaseRotation(BlockFacing.ALLFACES[i].Opposite.Code));
                                    beams.Add(beam3);
                                }
                                

                                // corner
                                var corner = ccwRidgeInfo ?? cwRidgeInfo ?? RidgeConnectInfo[i].Item1 ?? RidgeConnectInfo[i].Item2;
                                // The corner piece takes its slope from the first non-null of the
                                // counter-clockwise neighbour, the clockwise neighbour and the two
                                // connect entries. rightHand is true when the clockwise
                                // neighbour's eave variant is Left, or, with no clockwise
                                // neighbour, when the counter-clockwise one's is Right.
                                var rightHand = false;
                                if (cwRidgeInfo != null)
                                {
                                    rightHand = RidgeRoofInfo[BlockFacing.ALLFACES[i].GetCW().Index] == EaveVariant.Left;
                                }
                                else if (ccwRidgeInfo != null)
                                {
                                    rightHand = RidgeRoofInfo[BlockFacing.ALLFACES[i].GetCCW().Index] == EaveVariant.Right;
                                }
                                if(corner!= null)
                                {
                                    // Only for slopes below 5 and when rightHand is false. The
                                    // beam is level and runs from the centre (0.5, h, 0.5) to the
                                    // X = 1 edge, rotated by slot i's own face code rather than
                                    // its opposite. For Slope 2 with start offset h0, h is h0/2 +
                                    // 1/4.
                                    if(corner.Value.Slope < 5 && !rightHand)
                                    {
                                        var direction = corner.Value;
                                        float stepHeight = 1f / Math.Max(4 - direction.Slope, 1);
                                        float stepDepth = 1f / Math.Max(direction.Slope - 2, 1);

                                        float startHeightOffset = direction.Slope < 3 ? HEIGHT_DEPTH_OFFSET[direction.Slope - 1, (int)direction.Placement] : 0f;
                                        float startDepthOffset = direction.Slope > 3 ? HEIGHT_DEPTH_OFFSET[5 - direction.Slope, (int)direction.Placement] : 0f;

                                        var beamBottomOffset = direction.Slope > 3 ? stepDepth : stepDepth / 2;
                                        var beamTopOffset = direction.Slope > 3 ? stepHeight : stepHeight / 2;

                                        var beam = new Beam();
                                        beam.Start = new Vec3f(1f / 2, startHeightOffset * stepHeight + beamTopOffset, 1f / 2);
                                        beam.End = new Vec3f(1, startHeightOffset * stepHeight + beamTopOffset, 1f / 2);
                                        beam.Start = Utils.RotateAboutCenter(beam.Start, RoofBlock.GetBaseRotation(BlockFacing.ALLFACES[i].Code));
                                        beam.End = Utils.RotateAboutCenter(beam.End, RoofBlock.GetBaseRotation(BlockFacing.ALLFACES[i].Code));
                                        beams.Add(beam);
                                    }
                                }
                            }
                        }

                        break;
                    }
            }

            // ToArray copies each list, so every call returns new arrays under the same two keys.
            return new Dictionary<string, Beam[]>() { { "primary", beams.ToArray() }, { "secondary", beams2.ToArray() } };
        }
    }
}
