/*
 * Geometry helpers for shapes inside a block's unit cube. The SolveVectorAt* trio finds where the
 * line through two points crosses a fixed X, Y or Z value. When that hit leaves [0,1] on another
 * axis, they flatten the line into that plane and re-solve against the violated face, calling each
 * other recursively. CreateInnerCornerBeam intersects two slope planes, positioned through an
 * offset table, and clips their common line to the unit cube or a given box with a slab test. The
 * rest compare floats or snap them to 0 or 1.
 */
using System;
using Vintagestory.API.MathTools;

namespace VSRoofing;

internal static class Utils {
    /// <summary>
    /// Rows are indexed by Slope - 1 (slopes 1 to 5) and columns by the integer value of Placement
    /// (0 to 2). E.g. slope 1 at placement 2 shifts depth by -2, and slope 5 at placement 2 shifts
    /// height by -2.
    /// </summary>
    private static readonly (int Depth, int Height)[,] DEPTH_HEIGHT_OFFSET = {
        {(0, 0), (-1, 0), (-2, 0)}, // Progressing depth and shallow height
        {(0, 0), (0, 0), (-1, 0)}, // Normal depth and progressing height offset
        {(0, 0), (0, 0), (0, 0)}, // Normal depth and normal height
        {(0, 0), (0, 0), (0, -1)}, // Normal depth and progressing height
        {(0, 0), (0, -1), (0, -2)} // Progressing depth and height
    };

    /// <summary>
    /// Moves the pivot to (0.5, 0, 0.5) before rotating and back afterwards, so the turn is about
    /// the block's center in X and Z rather than its corner; the input vector is left unchanged.
    /// </summary>
    public static Vec3f RotateAboutCenter(this Vec3f vec, float deg) {
        var v = vec.Clone();
        v.Sub(new Vec3f(0.5f, 0f, 0.5f));
        var v2 = v.RotatedCopy(deg);
        v2.Add(new Vec3f(0.5f, 0f, 0.5f));
        return v2;
    }

    /// <summary>
    /// Uses t = (zVal - p1.Z) / (p2.Z - p1.Z) and snaps near-zero coordinates to 0. If Y or X then
    /// leaves [0,1], both points get Z = zVal so the line lies in that plane, and the violated face
    /// is solved instead, Y checked before X. E.g. p1 (0,0,0), p2 (1,4,1), zVal 0.5 gives t 0.5 and
    /// Y 2, so it re-solves at Y = 1 and returns (0.25, 1, 0.5).
    /// </summary>
    public static Vec3f SolveVectorAtZValue(Vec3f p1, Vec3f p2, float zVal) {
        var vec = p2 - p1;
        var t = (zVal - p1.Z) / vec.Z;
        var xVal = ZeroClamp(p1.X + t * vec.X);
        var yVal = ZeroClamp(p1.Y + t * vec.Y);
        if (yVal > 1f) {
            var v1 = p1.Clone();
            var v2 = p2.Clone();
            v1.Z = v2.Z = zVal;
            return SolveVectorAtYValue(v1, v2, 1f);
        }

        if (yVal < 0f) {
            var v1 = p1.Clone();
            var v2 = p2.Clone();
            v1.Z = v2.Z = zVal;
            return SolveVectorAtYValue(v1, v2, 0f);
        }

        if (xVal > 1f) {
            var v1 = p1.Clone();
            var v2 = p2.Clone();
            v1.Z = v2.Z = zVal;
            return SolveVectorAtXValue(v1, v2, 1f);
        }

        if (xVal < 0f) {
            var v1 = p1.Clone();
            var v2 = p2.Clone();
            v1.Z = v2.Z = zVal;
            return SolveVectorAtXValue(v1, v2, 0f);
        }

        return new Vec3f(xVal, yVal, zVal);
    }

    /// <summary>
    /// Same scheme with X fixed; overflow is checked on Y first, then on Z.
    /// </summary>
    public static Vec3f SolveVectorAtXValue(Vec3f p1, Vec3f p2, float xVal) {
        var vec = p2 - p1;
        var t = (xVal - p1.X) / vec.X;
        var zVal = ZeroClamp(p1.Z + t * vec.Z);
        var yVal = ZeroClamp(p1.Y + t * vec.Y);
        if (yVal > 1f) {
            var v1 = p1.Clone();
            var v2 = p2.Clone();
            v1.X = v2.X = xVal;
            return SolveVectorAtYValue(v1, v2, 1f);
        }

        if (yVal < 0f) {
            var v1 = p1.Clone();
            var v2 = p2.Clone();
            v1.X = v2.X = xVal;
            return SolveVectorAtYValue(v1, v2, 0f);
        }

        if (zVal > 1f) {
            var v1 = p1.Clone();
            var v2 = p2.Clone();
            v1.X = v2.X = xVal;
            return SolveVectorAtZValue(v1, v2, 1f);
        }

        if (zVal < 0f) {
            var v1 = p1.Clone();
            var v2 = p2.Clone();
            v1.X = v2.X = xVal;
            return SolveVectorAtZValue(v1, v2, 0f);
        }

        return new Vec3f(xVal, yVal, zVal);
    }

    /// <summary>
    /// Same scheme with Y fixed; overflow is checked on Z first, then on X.
    /// </summary>
    public static Vec3f SolveVectorAtYValue(Vec3f p1, Vec3f p2, float yVal) {
        var vec = p2 - p1;
        var t = (yVal - p1.Y) / vec.Y;
        var xVal = ZeroClamp(p1.X + t * vec.X);
        var zVal = ZeroClamp(p1.Z + t * vec.Z);
        if (zVal > 1f) {
            var v1 = p1.Clone();
            var v2 = p2.Clone();
            v1.Y = v2.Y = yVal;
            return SolveVectorAtZValue(v1, v2, 1f);
        }

        if (zVal < 0f) {
            var v1 = p1.Clone();
            var v2 = p2.Clone();
            v1.Y = v2.Y = yVal;
            return SolveVectorAtZValue(v1, v2, 0f);
        }

        if (xVal > 1f) {
            var v1 = p1.Clone();
            var v2 = p2.Clone();
            v1.Y = v2.Y = yVal;
            return SolveVectorAtXValue(v1, v2, 1f);
        }

        if (xVal < 0f) {
            var v1 = p1.Clone();
            var v2 = p2.Clone();
            v1.Y = v2.Y = yVal;
            return SolveVectorAtXValue(v1, v2, 0f);
        }

        return new Vec3f(xVal, yVal, zVal);
    }

    /// <summary>
    /// Clamps in place and returns the same instance, so the caller's vector is changed.
    /// </summary>
    public static Vec3f ClampVectorToRange(Vec3f v, float min = 0f, float max = 1f) {
        v.X = Math.Clamp(v.X, min, max);
        v.Y = Math.Clamp(v.Y, min, max);
        v.Z = Math.Clamp(v.Z, min, max);
        return v;
    }

    /// <summary>
    /// Returns the entry and exit points of the two slope planes' intersection line within the unit
    /// cube, or two nulls when the line misses it.
    /// </summary>
    public static (Vec3f v1, Vec3f v2) CreateInnerCornerBeam(AutoSlopeInfo primary, AutoSlopeInfo secondary, bool isCCW) {
        // vector pointing down and up slope
        var slopePrimary = primary.Slope >= 3 ? primary.Slope - 2 : 1f / (4 - primary.Slope);
        // Slopes 3 to 5 give gradients 1, 2 and 3, and slopes 1 and 2 give 1/3 and 1/2; e.g. a
        // primary slope of 4 gives v1 = (-2, 1, 0).
        var slopeSecondary = secondary.Slope >= 3 ? secondary.Slope - 2 : 1f / (4 - secondary.Slope);
        var v1 = new Vec3f(-slopePrimary, 1f, 0);
        Vec3f v2;
        Vec3f offset1;
        Vec3f offset2;
        if (isCCW) {
            // another vector pointing up slope rotated 90 degrees left
            v2 = new Vec3f(0, 1f, slopeSecondary);
            // point located depth offset in the direction of negY
            offset1 = new Vec3f(0, 0, 1);
            // point located depth offset in the direction of negZ
            offset2 = new Vec3f(0, 0, 1);
        }
        else {
            // another vector pointing up slope
            v2 = new Vec3f(0, 1, -slopeSecondary);
            // point located at origin
            offset1 = new Vec3f(0, 0, 0);
            // point located at origin
            offset2 = new Vec3f(0, 0, 0);
        }

        // The primary entry shifts the first plane's point along X (depth) and Y (height). The
        // secondary entry shifts the second plane's point along Z, with the depth sign flipped for
        // counter-clockwise corners, and along Y.
        var height = DEPTH_HEIGHT_OFFSET[primary.Slope - 1, (int)primary.Placement].Height;
        var depth = DEPTH_HEIGHT_OFFSET[primary.Slope - 1, (int)primary.Placement].Depth;
        offset1.X += depth;
        offset1.Y += height;
        height = DEPTH_HEIGHT_OFFSET[secondary.Slope - 1, (int)secondary.Placement].Height;
        depth = DEPTH_HEIGHT_OFFSET[secondary.Slope - 1, (int)secondary.Placement].Depth;
        offset2.Z += depth * (isCCW ? -1 : 1);
        offset2.Y += height;
        // check for intersection with unit cube
        var perpVec = v1.Cross(v2);
        // v1 and v2 serve as plane normals through offset1 and offset2. Their cross product is the
        // direction of the intersection line, and the next expression is the point on that line
        // nearest the origin, divided by the squared length.
        var perpVecLength = perpVec.Length();
        var point = (perpVec.Cross(v2) * (v1.Dot(offset1) * -1) + v1.Cross(perpVec) * (v2.Dot(offset2) * -1)) /
                    (perpVecLength * perpVecLength);
        var intersects = true;
        var t0 = float.NegativeInfinity;
        var t1 = float.PositiveInfinity;
        // On each axis the line's parameters at faces 0 and 1 form an interval, and the running
        // intersection [t0, t1] must stay non-empty. An axis the line runs parallel to is accepted
        // only if the point already lies inside that slab.
        for (var i = 0; i < 3; i++) {
            if (Math.Abs(perpVec[i]) < float.Epsilon) {
                if (0 <= point[i] && point[i] <= 1) {
                    continue;
                }

                intersects = false;
                break;
            }

            var intSlice0 = (0 - point[i]) / perpVec[i];
            var intSlice1 = (1 - point[i]) / perpVec[i];
            var across0 = Math.Min(intSlice0, intSlice1);
            var across1 = Math.Max(intSlice0, intSlice1);
            t0 = Math.Max(across0, t0);
            t1 = Math.Min(across1, t1);
            if (t0 >= t1) {
                intersects = false;
                break;
            }
        }

        // t0 and t1 are the entry and exit parameters, so both returned points lie on the cube's
        // surface.
        var v1_int = intersects ? point.AddCopy(perpVec * t0) : null;
        var v2_int = intersects ? point.AddCopy(perpVec * t1) : null;

        return (v1_int, v2_int);
    }

    /// <summary>
    /// Same construction as the overload above, but clipped to boundingBox, whose indices i and i +
    /// 3 are read as the minimum and maximum on axis i.
    /// </summary>
    public static (Vec3f, Vec3f) CreateInnerCornerBeam(AutoSlopeInfo primary, AutoSlopeInfo secondary, bool isCCW, Cuboidf boundingBox) {
        // vector pointing down slope
        var slopePrimary = primary.Slope >= 3 ? primary.Slope - 2 : 1f / (4 - primary.Slope);
        var slopeSecondary = secondary.Slope >= 3 ? secondary.Slope - 2 : 1f / (4 - secondary.Slope);
        var v1 = new Vec3f(-slopePrimary, 1, 0);

        Vec3f v2;
        Vec3f offset1;
        Vec3f offset2;
        if (isCCW) {
            // another vector pointing up slope rotated 90 degrees left
            v2 = new Vec3f(0, 1, slopeSecondary);
            // direct point located depth offset in the direction of negY
            offset1 = new Vec3f(0, 0, 1);
            // direct point located depth offset in the direction of negZ
            offset2 = new Vec3f(0, 0, 1);
        }
        else {
            // another vector pointing up slope
            v2 = new Vec3f(0, 1, -slopeSecondary);
            // direct point located at origin
            offset1 = new Vec3f(0, 0, 0);
            // direct point located at origin
            offset2 = new Vec3f(0, 0, 0);
        }

        var height = DEPTH_HEIGHT_OFFSET[primary.Slope - 1, (int)primary.Placement].Height;
        var depthOffset = DEPTH_HEIGHT_OFFSET[primary.Slope - 1, (int)primary.Placement].Depth;
        offset1.X += depthOffset;
        offset1.Y += height;
        height = DEPTH_HEIGHT_OFFSET[secondary.Slope - 1, (int)secondary.Placement].Height;
        depthOffset = DEPTH_HEIGHT_OFFSET[secondary.Slope - 1, (int)secondary.Placement].Depth;
        offset2.Z += depthOffset * (isCCW ? -1 : 1);
        offset2.Y += height;
        // check for intersection with unit cube
        var perpVec = v1.Cross(v2);
        var perpVecLength = perpVec.Length();
        var point = (perpVec.Cross(v2) * (v1.Dot(offset1) * -1) + v1.Cross(perpVec) * (v2.Dot(offset2) * -1)) /
                    (perpVecLength * perpVecLength);
        var intersects = true;
        // t0 --> point of entry
        // t1 --> point of exit
        float t0 = float.NegativeInfinity, t1 = float.PositiveInfinity;
        for (var i = 0; i < 3; i++) {
            if (Math.Abs(perpVec[i]) < float.Epsilon) {
                // ray parallel to axis
                if (boundingBox[i] <= point[i] && point[i] <= boundingBox[i + 3]) {
                    continue;
                }

                intersects = false;
                break;
            }

            var intSlice0 = (boundingBox[i] - point[i]) / perpVec[i];
            // Stepping the far face down by one float pulls it slightly inward so the exit point stays inside the box.
            var intSlice1 = (MathF.BitDecrement(boundingBox[i + 3]) - point[i]) / perpVec[i]; // far side
            var across0 = Math.Min(intSlice0, intSlice1);
            var across1 = Math.Max(intSlice0, intSlice1);
            t0 = Math.Max(across0, t0);
            t1 = Math.Min(across1, t1);

            // ray intersects unit cube entirely without crossing
            if (t0 >= t1) {
                intersects = false;
                break;
            }
        }

        var v1_int = intersects ? point.AddCopy(perpVec * t0) : null;
        var v2_int = intersects ? point.AddCopy(perpVec * t1) : null;

        return (v1_int, v2_int);
    }


    /// <summary>
    /// Tests in order: exact equality, then epsilon squared as an absolute bound when a value is
    /// zero, then an absolute bound for opposite signs, else the difference over the summed
    /// magnitudes. E.g. 100 and 100.001 with epsilon 1e-5 give about 0.001 / 200 = 5e-6, so true.
    /// </summary>
    public static bool AlmostEqual(float x, float y, float epsilon) {
        // Check if the numbers are really close -- needed
        // when comparing numbers near zero.
        if (x == y) {
            return true;
        }

        var absX = Math.Abs(x);
        var absY = Math.Abs(y);
        var diff = Math.Abs(x - y);
        if (x * y == 0) {
            // If x or y is zero or both are extremely close to it,
            // relative error is less meaningful here
            return diff < epsilon * epsilon;
        }

        // Magnitudes sum to the difference exactly when the signs are opposite, where the relative
        // ratio would always be 1.
        if (absX + absY == diff) {
            return diff < epsilon;
        }

        return diff / (absX + absY) < epsilon;
    }

    /// <summary>
    /// Values within epsilon of zero become exactly 0, so float noise such as -1e-9 does not trip
    /// the below-zero checks in the solvers.
    /// </summary>
    public static float ZeroClamp(float value, float epsilon = 0.000001f) {
        return Math.Abs(value) < epsilon ? 0 : value;
    }

    /// <summary>
    /// Like ZeroClamp, but values within epsilon of 1 also become exactly 1; anything else passes
    /// through unchanged.
    /// </summary>
    public static float Snap01(float value, float epsilon = 0.000001f) {
        if (MathF.Abs(value) < epsilon) {
            return 0;
        }

        if (MathF.Abs(value - 1) < epsilon) {
            return 1;
        }

        return value;
    }
}
