using System;
using System.Numerics;
using Watersheds.WorldGen.Coordinates;
using Watersheds.WorldGen.Terrain;

namespace Watersheds.WorldGen.StreamSystems.StreamMapping;

/// <summary>
/// Noise variation utilities for stream paths
/// </summary>
public class StreamPathVariation
{
    /// <summary>
    /// A fixed seed gives the same noise for the same curve points in every world and every call.
    /// </summary>
    private const int PERLIN_SEED = 42; // Fixed seed for consistent noise generation

    /// <summary>
    /// Generate noise variation along the curve with perpendicular displacement.
    /// When meandering is enabled, skips noise variation to preserve the smooth sine wave pattern.
    /// </summary>
    /// <param name="baseBezierCurvePoints">Base Bezier curve points to apply variation to</param>
    /// <param name="shapeNoise">Noise parameters</param>
    /// <param name="noiseProvider">Optional: per-pixel noise (index -> StreamShapeNoise) for scale morphing. If null or returns null, use shapeNoise.</param>
    /// <param name="meanderingEnabled">If true, skip noise variation to preserve smooth meandering pattern</param>
    /// <returns>Array of Vector2 points with noise variation applied (or original points if meandering enabled)</returns>
    public static Vector2[] GenerateNoiseVariation(
        Vector2[] baseBezierCurvePoints,
        StreamShapeNoise shapeNoise,
        Func<int, StreamShapeNoise>? noiseProvider = null,
        bool meanderingEnabled = false
    )
    {
        // When meandering is enabled, skip noise variation to preserve smooth sine wave pattern
        // The meandering algorithm already provides the desired curve shape
        if (meanderingEnabled)
        {
            // The input array itself is returned, not a copy, in this case and when there are
            // fewer than two points.
            return baseBezierCurvePoints; // Return original points without noise variation
        }

        if (baseBezierCurvePoints.Length < 2)
        {
            return baseBezierCurvePoints;
        }

        var noisyPoints = new Vector2[baseBezierCurvePoints.Length];

        // Create Perlin noise provider
        var perlinNoise = new WatershedsPerlinNoise(PERLIN_SEED);

        // Apply noise variation
        for (int i = 0; i < baseBezierCurvePoints.Length; i++)
        {
            var useNoise = noiseProvider != null ? noiseProvider(i) : null;
            // The per-index noise from noiseProvider wins; shapeNoise is used when the provider is
            // absent or returns null.
            var noiseToUse = useNoise ?? shapeNoise;
            var noiseValue = perlinNoise.OctaveNoise(
                baseBezierCurvePoints[i].X / noiseToUse.scale,
                baseBezierCurvePoints[i].Y / noiseToUse.scale,
                noiseToUse.octaves,
                noiseToUse.persistence,
                noiseToUse.lacunarity
            );

            // Calculate perpendicular displacement
            var tangentVector = baseBezierCurvePoints[i];
            Vector2 tangent;
            // The tangent is the forward difference to the next point, or the backward difference
            // at the last point; that is why at least two points are needed.
            if (i < baseBezierCurvePoints.Length - 1)
            {
                var nextPoint = baseBezierCurvePoints[i + 1];
                tangent = nextPoint - tangentVector;
            }
            else
            {
                var prevPoint = baseBezierCurvePoints[i - 1];
                tangent = tangentVector - prevPoint;
            }
            var normal = new Vector2(-tangent.Y, tangent.X);

            // Two identical neighbouring points give a zero tangent, so the point is kept as is
            // rather than normalised into NaN.
            if (normal.LengthSquared() <= float.Epsilon)
            {
                noisyPoints[i] = tangentVector;
                continue;
            }

            tangent = Vector2.Normalize(normal);
            // Displacement is at right angles to the path, scaled by noise times the displacement
            // setting, so the length along the curve barely changes.
            noisyPoints[i] = tangentVector + tangent * (noiseValue * noiseToUse.displacement);
        }

        return noisyPoints;
    }
}
