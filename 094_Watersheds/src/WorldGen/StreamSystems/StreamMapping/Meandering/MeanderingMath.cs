using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace Watersheds.WorldGen.StreamSystems.StreamMapping.Meandering;

/// <summary>
/// Stateless helpers for stream polylines. Every routine takes an explicit length so callers can
/// pass a pooled array whose tail holds stale points.
/// </summary>
public static class MeanderingMath
{
    /// <summary>
    /// Array based overload for convenience.
    /// </summary>
    public static Vector2 CalculateTangent(Vector2[] points, int index, int lookAroundDistance)
    {
        // Treats the whole array as active. Use the length-bounded overload when only a prefix is
        // valid.
        return CalculateTangent(points, points.Length, index, lookAroundDistance);
    }

    /// <summary>
    /// Calculates the tangent direction at a specific point index (Length-Bounded override).
    /// This gives us the way the flow should be going in plain english.
    /// </summary>
    /// <param name="points"></param>
    /// <param name="pointsLength">Which of the points in the array to consider active using length.</param>
    /// <param name="index">Which point to determine the tangent for</param>
    /// <param name="lookAroundDistance">How many points before and after to factor in when looking at this one. Works like a smoothing filter.</param>
    /// <returns>Vector pointing in the direction the stream should be flowing.</returns>
    public static Vector2 CalculateTangent(Vector2[] points, int pointsLength, int index, int lookAroundDistance)
    {
        // Values below 1 are raised to 1, so zero or negative smoothing still yields the
        // central-difference tangent.
        lookAroundDistance = Math.Max(1, lookAroundDistance);

        // Points index should never be past this, but there is catching at the bottom just in case
        if (index > 0 && index < pointsLength - 1)
        {
            if (lookAroundDistance == 1)
            {
                // Central difference across the point. If the two neighbours coincide, Normalize
                // of a zero vector gives NaN components.
                Vector2 tangent = points[index + 1] - points[index - 1];
                return Vector2.Normalize(tangent);
            }

            Vector2 flowVector = Vector2.Zero;
            int hits = 0;

            // Better tangent from total flow direction over multiple points
            for (int step = 1; step <= lookAroundDistance; step++)
            {
                // Clamping at the ends can pair the same end point with several steps, which
                // weights the path ends more heavily near the borders.
                int prevIndex = Math.Max(0, index - step);
                int nextIndex = Math.Min(pointsLength - 1, index + step);

                // Equal indices would add a zero vector and still count as a hit, so they are
                // skipped.
                if (prevIndex != nextIndex)
                {
                    flowVector += points[nextIndex] - points[prevIndex];
                    hits++;
                }
            }

            // A loop that doubles back can sum to nearly zero. Below 0.0001 squared length the
            // direction is unreliable, so the single-step difference is used instead.
            if (hits > 0 && flowVector.LengthSquared() > 0.0001f)
            {
                return Vector2.Normalize(flowVector);
            }

            // Fallback: use the simple next and last tangent calc
            Vector2 forwardVector = points[index + 1] - points[index - 1];
            return Vector2.Normalize(forwardVector);
        }
        else
        {
            // Handle edge cases differently:

            if (index == 0 && pointsLength > 1)
            {
                // At the start of the path the tangent looks forward up to lookAroundDistance
                // points, clamped to the last index. For example, with 3 points and distance 5 it
                // uses point 2 minus point 0.
                int forwardIndex = Math.Min(pointsLength - 1, lookAroundDistance);
                Vector2 tangent = points[forwardIndex] - points[0];
                return Vector2.Normalize(tangent);
            }
            else if (index == pointsLength - 1 && pointsLength > 1)
            {
                // Mirror of the start case: it looks back up to lookAroundDistance points, clamped
                // to index 0.
                int backwardIndex = Math.Max(0, pointsLength - 1 - lookAroundDistance);
                Vector2 tangent2 = points[index] - points[backwardIndex];
                return Vector2.Normalize(tangent2);
            }
        }

        // Default fallback just in case
        return Vector2.UnitX;
    }

    /// <summary>
    /// Calculates the bitangent direction at a specific point index (perpendicular to the tangent).
    /// If tangent runs across a stream towards it's direction of flow, the bitangent runs parallel to the stream.
    /// </summary>
    /// <param name="tangent">Tangent vector to calculate bitangent from.</param>
    /// <returns>Vector perpendicular to the provided tangent.</returns>
    public static Vector2 CalculateBitangent(Vector2 tangent)
    {
        // Rotates the tangent 90 degrees counter-clockwise, so (1,0) becomes (0,1). The length of
        // the tangent is kept.
        return new Vector2(-tangent.Y, tangent.X);
    }

    /// <summary>
    /// Create curvature for a specific point - for use on one point at a time or with noise.
    /// </summary>
    /// <param name="points">List of points to determine curvature with.</param>
    /// <param name="pointIndex">The index of the point to calculate the curvature at.</param>
    /// <param name="lookAroundDistance">How much to look in front of and behind pointIndex to calculate curvature.</param>
    /// <returns>Curvature(how abruptly the points turned.) of the point at pointIndex.</returns>
    public static float CreateCurvatureForPoint(Vector2[] points, int pointIndex, int lookAroundDistance)
    {
        return CreateCurvatureForPoint(points, points.Length, pointIndex, lookAroundDistance);
    }

    /// <summary>
    /// Create curvature for a specific point - for use on one point at a time or with noise. (Length-Bounded Override)
    /// </summary>
    /// <param name="points">List of points to determine curvature with.</param>
    /// <param name="pointsLength">Number of points in the array.</param>
    /// <param name="pointIndex">The index of the point to calculate the curvature at.</param>
    /// <param name="lookAroundDistance">How much to look in front of and behind pointIndex to calculate curvature.</param>
    /// <returns>Curvature(how abruptly the points turned.) of the point at pointIndex.</returns>
    public static float CreateCurvatureForPoint(Vector2[] points, int pointsLength, int pointIndex, int lookAroundDistance)
    {
        // Fewer than three points, or an endpoint, has no entry and exit pair, so it reports zero
        // curvature.
        if (pointsLength < 3 || pointIndex < 1 || pointIndex >= pointsLength - 1)
        {
            return 0; // No curvature at endpoints, return straight forward.
        }

        lookAroundDistance = Math.Max(1, lookAroundDistance);

        // Clamp to array bounds for edge lookaround points.
        int prevAnchorIndex = Math.Max(0, pointIndex - lookAroundDistance);
        // The anchors are lookAroundDistance away on each side. Because they are clamped, the
        // window shrinks near the path ends, and pathLength shrinks with it.
        int nextAnchorIndex = Math.Min(pointsLength - 1, pointIndex + lookAroundDistance);

        // Entry tangent: the direction you are moving coming into this point.
        // Exit tangent: the direction you will be moving leaving this point.
        Vector2 entryTangent = CalculateTangent(points, pointsLength, prevAnchorIndex, 1);
        // Both anchor tangents are unit vectors, so the length of turn lies in [0, 2]. For
        // example, a full reversal gives a length of 2.
        Vector2 exitTangent = CalculateTangent(points, pointsLength, nextAnchorIndex, 1);

        float pathLength = 0f;
        // This sums the arc length between the anchors rather than the straight chord, so a
        // winding window reads as gentler.
        for (int i = prevAnchorIndex; i < nextAnchorIndex; i++)
        {
            pathLength += Vector2.Distance(points[i], points[i + 1]);
        }

        // Coincident points would otherwise divide by zero.
        if (pathLength < 0.0001f) return 0;


        var turn = exitTangent - entryTangent;
        // get the turn magnitude and divide by the total path length to normalize it. https://tutorial.math.lamar.edu/classes/calciii/curvature_a.aspx
        float curvature = turn.Length() / pathLength;

        // Calculate if it's a left or right turn
        Vector2 currentTangent = CalculateTangent(points, pointsLength, pointIndex, 1);

        // This is the 2D cross product. A positive value means turn points to the left of travel,
        // which is counter-clockwise in standard axes, and yields positive curvature.
        float crossProduct = currentTangent.X * turn.Y - currentTangent.Y * turn.X;

        if (crossProduct >= 0)
        {
            return curvature;
        }
        return -curvature;
    }

    /// <summary>
    /// Resamples a Vector2 array into a pre-allocated output buffer at a bounded stride, discarding duplicates and overshoots.
    /// </summary>
    /// <param name="points">The input path polyline vertices.</param>
    /// <param name="pointsLength">Number of valid vertices in the input.</param>
    /// <param name="outputBuffer">Pre-allocated array to write resampled points into.</param>
    /// <param name="targetSpacing">Target distance between points.</param>
    /// <returns>Number of points written into the resampled array.</returns>
    public static int ResamplePointsIntoBuffer(Vector2[] points, int pointsLength, Vector2[] outputBuffer, float targetSpacing)
    {
        // Zero or one point cannot be resampled, so the input is copied through unchanged.
        // outputBuffer must be at least pointsLength long.
        if (pointsLength < 2)
        {
            Array.Copy(points, outputBuffer, pointsLength);
            return pointsLength;
        }

        int count = 0;
        outputBuffer[count++] = points[0];

        // Carries the distance walked since the last emitted point across segment boundaries.
        float fractionalOffset = 0f;

        for (int segmentIndex = 1; segmentIndex < pointsLength; segmentIndex++)
        {
            Vector2 prev = points[segmentIndex - 1];
            Vector2 curr = points[segmentIndex];

            float segmentLength = Vector2.Distance(prev, curr);
            fractionalOffset += segmentLength;

            // A long segment can emit several points. For example, a segment of length 10 with
            // spacing 3 and a carry of 0 emits at 3, 6 and 9, leaving a carry of 1.
            while (fractionalOffset >= targetSpacing)
            {
                float overshoot = fractionalOffset - targetSpacing;
                // Overshoot is measured back from curr, so the progress is 1 -
                // overshoot/segmentLength. A degenerate segment snaps to prev.
                float lerpProgress = (segmentLength > 0.0001f)
                    ? (1f - (overshoot / segmentLength))
                    : 0f;

                Vector2 resampledPoint = Vector2.Lerp(prev, curr, lerpProgress);
                outputBuffer[count++] = resampledPoint;

                prev = resampledPoint;
                // After each emit, the rest of the segment becomes the new span, from the
                // resampled point to curr.
                segmentLength = overshoot;
                fractionalOffset = overshoot;
            }
        }

        // The true endpoint is appended unless the last emitted point already lies within 0.01 of
        // it. The buffer therefore needs about pathLength/targetSpacing + 2 slots.
        if (Vector2.Distance(outputBuffer[count - 1], points[pointsLength - 1]) > 0.01f)
        {
            outputBuffer[count++] = points[pointsLength - 1];
        }

        return count;
    }

    /// <summary>
    /// Derives the dampening factor Omega from the sinuosity using the analytical approximation 
    /// from Cortes and Magalhães (2016).
    /// </summary>
    /// <param name="sinuosity">The target geometric sinuosity (L_path / L_straight) to align with.</param>
    /// <returns>The radians factor.</returns>

    public static float DeriveOmegaFromSinuosity(float sinuosity)
    {
        // This is linear in sinuosity and clamped at zero. For example, a sinuosity of 1.55 gives
        // (1.55-1.07)/0.48 = 1.0, and anything at or below 1.07 gives 0.
        float omegaRaw = (sinuosity - 1.07f) / 0.48f;
        return Math.Max(0.0f, omegaRaw);
    }
}
