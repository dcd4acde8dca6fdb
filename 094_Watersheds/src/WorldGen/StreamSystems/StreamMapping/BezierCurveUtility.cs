/*
 * Turns an ordered list of stream chunk sections into a smoothed 2D polyline. It treats each
 * section's stream-map X and Z as one control point of a single Bézier curve whose degree is the
 * section count minus one. ComputeCurve picks evenly spaced parameter values and hands each one to
 * CalculateBezierPoint, which evaluates the Bernstein form directly.
 */
using Watersheds.WorldGen.Coordinates;
using System.Linq;
using System;
using System.Numerics;

namespace Watersheds.WorldGen.StreamSystems.StreamMapping {
    public static class BezierCurveUtility {

        public static Vector2[] ComputeCurve<TCoordinate>(StreamChunkSection<TCoordinate>[] chunkPoints, int numPoints) where TCoordinate : IChunkCoordinate {
            if (chunkPoints == null || chunkPoints.Length == 0) return Array.Empty<Vector2>();
            if (chunkPoints.Length < 2) return chunkPoints.Select(p => new Vector2(p.streamMapCoordinate.Value.X, p.streamMapCoordinate.Value.Z)).ToArray();

            Vector2[] curvePoints = new Vector2[numPoints];
            for (int i = 0; i < numPoints; i++) {
                // Spreads t over both curve ends inclusively; numPoints 5 gives t = 0, 0.25, 0.5,
                // 0.75, 1, so the first and last samples land exactly on the first and last
                // control points.
                float t = (float)i / (numPoints - 1);
                curvePoints[i] = CalculateBezierPoint<TCoordinate>(chunkPoints, t);
            }

            return curvePoints;
        }

        public static Vector2 CalculateBezierPoint<TCoordinate>(StreamChunkSection<TCoordinate>[] chunkPoints, float progressThroughCurve) where TCoordinate : IChunkCoordinate {
            double x = 0, y = 0;
            int n = chunkPoints.Length - 1;

            double u = progressThroughCurve;
            long[] binomialCoefficients = new long[n + 1];

            binomialCoefficients[0] = 1;
            for (int i = 1; i <= n; i++) {
                // Builds row n of Pascal's triangle multiplicatively; the integer division is
                // exact because C(n,i-1)·(n-i+1) is always divisible by i, e.g. n=3 yields 1, 3,
                // 3, 1.
                binomialCoefficients[i] = binomialCoefficients[i - 1] * (n - i + 1) / i;
            }

            for (int i = 0; i <= n; i++) {
                double b = binomialCoefficients[i] * Math.Pow(u, i) * Math.Pow(1 - u, n - i);
                x += chunkPoints[i].streamMapCoordinate.Value.X * b;
                // The map's Z axis becomes the Vector2 Y component.
                y += chunkPoints[i].streamMapCoordinate.Value.Z * b;
            }

            return new Vector2((float)x, (float)y);
        }
    }
}
