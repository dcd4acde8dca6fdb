using System.Numerics;

namespace Watersheds.WorldGen.StreamSystems.StreamMapping;

/// <summary>
/// Shared computation logic for stream layer generation
/// </summary>
public static class StreamLayerComputation
{
    public class BrushPatterns
    {
        public required float[,] BrushPattern { get; set; }
        public required float[,] AlphaPattern { get; set; }
    }

    /// <summary>
    /// Computes stream layer alpha values for a section of the map by stamping a brush along the interpolated stream path
    /// </summary>
    /// <param name="points">Array of points representing the stream path</param>
    /// <param name="pointsStart">Start index in the points array</param>
    /// <param name="pointsLength">Number of points to process</param>
    /// <param name="width">Map width</param>
    /// <param name="height">Map height</param>
    /// <param name="layerWidth">Width of the stream layer</param>
    /// <param name="innermoreLayerWidth">Width of the innermore layer</param>
    /// <param name="distanceFromSourceScalar">Scalar representing position on stream (0.0 to 1.0)</param>
    /// <param name="alphaPixels">Alpha pixels to update (only updates if new value is higher)</param>
    /// <param name="distanceFromSourceScalarPixels">Distance scalar pixels to update where alpha was increased</param>
    /// <param name="opacityMultiplier">Multiplier applied to alpha values</param>
    /// <param name="historicalPathIndexPixels">Optional historical path index pixels to update</param>
    /// <param name="historicalPathIndex">Path index to store in historical map</param>
    /// <param name="brushCache">Optional brush patterns cache</param>
    public static void ComputeStreamLayerSection(
        Vector2[] points,
        int pointsStart,
        int pointsLength,
        int width,
        int height,
        float layerWidth,
        float innermoreLayerWidth,
        float distanceFromSourceScalar,
        ushort[] alphaPixels,
        ushort[] distanceFromSourceScalarPixels,
        float opacityMultiplier = 1.0f,
        ushort[]? historicalPathIndexPixels = null,
        ushort historicalPathIndex = 0,
        Dictionary<(int radius, int layerWidth), BrushPatterns>? brushCache = null)
    {
        float maxDistance = layerWidth;
        int radiusPixels = (int)Math.Ceiling(maxDistance);
        int innermoreRadiusPixels = (int)Math.Ceiling(innermoreLayerWidth);

        // Try to get brush pattern from cache
        BrushPatterns brushPatterns;
        // The key holds the rounded-up radii, not the float widths. Patterns built for widths 3.2
        // and 1.5 are reused for 3.9 and 1.1, since both pairs round to (4, 2).
        var cacheKey = (radiusPixels, innermoreRadiusPixels);

        if (brushCache != null && brushCache.TryGetValue(cacheKey, out var cachedPatterns))
        {
            brushPatterns = cachedPatterns;
        }
        else
        {
            // Create new brush patterns
            brushPatterns = CreateBrushPatterns(radiusPixels, maxDistance, innermoreLayerWidth, layerWidth);
            // TryAdd keeps an entry that already exists instead of throwing.
            brushCache?.TryAdd(cacheKey, brushPatterns);
        }

        // Interpolate points along the stream path
        var interpolatedPoints = new List<Vector2>();
        // Fewer than two points form no segment, so nothing is drawn.
        int pointsEnd = pointsStart + pointsLength;

        for (int i = pointsStart; i < pointsEnd - 1; i++)
        {
            Vector2 p1 = points[i];
            Vector2 p2 = points[i + 1];

            float segmentLength = Vector2.Distance(p1, p2);
            // Stamps are spaced about a tenth of the layer width apart, and there are at least 2
            // so both ends get one. Example: a segment of length 10 with layer width 4 gets 10 /
            // 0.4 = 25 stamps. Shared endpoints are stamped twice, which has no effect under the
            // max blend.
            int steps = Math.Max(2, (int)(segmentLength / (layerWidth * 0.1f)));

            for (int step = 0; step < steps; step++)
            {
                // t runs from 0 to 1 inclusive, so the last stamp sits exactly on p2.
                float t = step / (float)(steps - 1);
                interpolatedPoints.Add(Vector2.Lerp(p1, p2, t));
            }
        }

        // Render alpha layer by projecting the pattern around each path segment
        foreach (var point in interpolatedPoints)
        {
            var minX = Math.Max(0, (int)(point.X - radiusPixels));
            var minY = Math.Max(0, (int)(point.Y - radiusPixels));
            // The window is clipped to the map, so stamps near or past the edges write only inside
            // it.
            var maxX = Math.Min(width, (int)(point.X + radiusPixels + 1f));
            var maxY = Math.Min(height, (int)(point.Y + radiusPixels + 1f));

            for (int y = minY; y < maxY; y++)
            {
                for (int x = minX; x < maxX; x++)
                {
                    float dx = x - point.X;
                    float dy = y - point.Y;

                    // Offset plus radius indexes the brush with its centre at (radius, radius).
                    // Truncation can step past the grid for fractional points, which the check
                    // below guards against.
                    int gridX = (int)(dx + radiusPixels);
                    int gridY = (int)(dy + radiusPixels);

                    if (gridX >= 0 && gridX < brushPatterns.BrushPattern.GetLength(1) &&
                        gridY >= 0 && gridY < brushPatterns.BrushPattern.GetLength(0))
                    {
                        float distance = brushPatterns.BrushPattern[gridY, gridX];

                        // Brush values are zero at and beyond the radius, so they act only as a
                        // mask. The strength comes from AlphaPattern.
                        if (distance > 0)
                        {
                            float alpha = brushPatterns.AlphaPattern[gridY, gridX];
                            // Example: alpha 0.75 with opacity 1 stores 49151.
                            int pixelIndex = y * width + x;

                            // Apply opacity and update only if higher than current value
                            ushort layerAlpha = (ushort)(alpha * opacityMultiplier * 65535);

                            // Update distance layer only if alpha was updated
                            if (layerAlpha > alphaPixels[pixelIndex])
                            {
                                // Keeping only the strongest value makes overlapping stamps and
                                // streams blend by maximum. On a tie, the first writer's position
                                // and path index stay.
                                alphaPixels[pixelIndex] = layerAlpha;

                                // Store the position on the stream for this pixel
                                float clampedScalar = Math.Clamp(distanceFromSourceScalar, 0.0f, 1.0f);
                                // Positions 0 through 1 are stored as 0 through 65535.
                                distanceFromSourceScalarPixels[pixelIndex] = (ushort)(clampedScalar * 65535);

                                // Update historical map if provided (only update where alpha was increased)
                                if (historicalPathIndexPixels != null)
                                {
                                    historicalPathIndexPixels[pixelIndex] = historicalPathIndex;
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Creates brush patterns for a given radius and widths
    /// </summary>
    public static BrushPatterns CreateBrushPatterns(int radiusPixels, float maxDistance, float innermoreLayerWidth, float layerWidth)
    {
        // Both grids are (2r + 1) square with the brush centre at (r, r). Cells outside the circle
        // stay 0.
        var brushPattern = new float[radiusPixels * 2 + 1, radiusPixels * 2 + 1];
        var alphaPattern = new float[radiusPixels * 2 + 1, radiusPixels * 2 + 1];

        // Generate brush patterns
        for (int y = 0; y < brushPattern.GetLength(0); y++)
        {
            for (int x = 0; x < brushPattern.GetLength(1); x++)
            {
                float dx = x - radiusPixels;
                float dy = y - radiusPixels;
                float distance = MathF.Sqrt(dx * dx + dy * dy);
                float normalizedDistance = distance / maxDistance;

                if (normalizedDistance < 1.0f)
                {
                    // Apply smooth falloff to the brush pattern
                    float brushValue = 1.0f - normalizedDistance;
                    // Smoothstep of 1 minus the normalized distance eases the mask to zero at the
                    // rim.
                    brushValue = brushValue * brushValue * (3.0f - 2.0f * brushValue); // smoothstep

                    brushPattern[y, x] = brushValue;

                    // Determine alpha based on distance zones
                    float alpha;
                    // Strength is full out to innermoreLayerWidth, then falls off quadratically to
                    // zero at layerWidth. Example: inner 2, layer 4 and distance 3 give 1 - 0.5² =
                    // 0.75.
                    if (distance <= innermoreLayerWidth)
                    {
                        alpha = 1.0f;
                    }
                    else if (distance <= layerWidth)
                    {
                        // This branch is reached only when layerWidth exceeds innermoreLayerWidth,
                        // so the divisor is never zero.
                        float normalizedPosition = (distance - innermoreLayerWidth) / (layerWidth - innermoreLayerWidth);
                        normalizedPosition *= normalizedPosition;
                        alpha = 1.0f - normalizedPosition;
                    }
                    else
                    {
                        // This is reached only when maxDistance exceeds layerWidth.
                        // ComputeStreamLayerSection passes them equal.
                        alpha = 0.0f;
                    }
                    alphaPattern[y, x] = Math.Clamp(alpha, 0.0f, 1.0f);
                }
            }
        }

        return new BrushPatterns
        {
            BrushPattern = brushPattern,
            AlphaPattern = alphaPattern
        };
    }
}
