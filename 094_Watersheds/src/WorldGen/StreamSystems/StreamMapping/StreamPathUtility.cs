using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Watersheds.WorldGen.Coordinates;
using Watersheds.WorldGen.Terrain;

namespace Watersheds.WorldGen.StreamSystems.StreamMapping;

/// <summary>
/// Static utility class for stream path operations including variation, smoothing, and noise
/// </summary>
public static class StreamPathUtility
{
    /// <summary>
    /// Apply deterministic random wobble to a point based on its coordinates
    /// This ensures the same coordinate always gets the same offset
    /// </summary>
    public static PixelMapCoordinate ApplyChunkPointWobble(
        PixelMapCoordinate baseCoordinate,
        IChunkCoordinate chunkCoordinate,
        int maxOffsetPixels
    )
    {
        // Create deterministic seed from coordinates
        int seed = chunkCoordinate.X * 31 + chunkCoordinate.Z;
        // Same chunk coordinate always gives the same seed, so the wobble repeats on every run;
        // different coordinates can share a seed, such as (1, 0) and (0, 31).
        var random = new Random(seed);

        // Generate random offset within maxOffsetPixels radius
        double angle = random.NextDouble() * 2 * Math.PI;
        // Distance is uniform in [0, maxOffsetPixels), so offsets gather toward the centre instead
        // of spreading evenly over the disc.
        double distance = random.NextDouble() * maxOffsetPixels;

        float offsetX = (float)(Math.Cos(angle) * distance);
        float offsetZ = (float)(Math.Sin(angle) * distance);

        return new PixelMapCoordinate(baseCoordinate.X + offsetX, baseCoordinate.Z + offsetZ);
    }

    /// <summary>
    /// Transform stream chunk sections into chunk points by adding wobble and replacing lowest point.
    /// Generic version that works with any coordinate type.
    /// </summary>
    /// <typeparam name="TCoordinate">Type of coordinate (must implement IChunkCoordinate)</typeparam>
    /// <param name="orderedSections">Ordered stream chunk sections</param>
    /// <param name="lowestPointWorldCoordinate">Optional world coordinate of lowest point</param>
    /// <param name="worldChunkToStreamMapCoordinate">Function to convert world chunk coordinate to stream map coordinate (PixelMapCoordinate)</param>
    /// <param name="worldToPixelCoordinate">Function to convert world coordinate to pixel coordinate</param>
    /// <param name="blockColumnsPerPixel">Vertical scale (block columns per pixel)</param>
    /// <returns>Stream chunk sections with chunk point coordinates in pixels</returns>
    /// <summary>
    /// Orders a stream's chunk sections into a path: from the section at the start coordinate (or
    /// the one nearest it), each next section is the nearest one not yet taken, so neighbouring
    /// chunks follow each other.
    /// </summary>
    public static StreamChunkSection<TCoordinate>[] OrderChunkSections<TCoordinate>(TCoordinate startCoordinate, IEnumerable<StreamChunkSection<TCoordinate>> sections)
        where TCoordinate : IChunkCoordinate
    {
        var remaining = sections.Where(s => s != null).ToList();
        var ordered = new List<StreamChunkSection<TCoordinate>>(remaining.Count);
        int cx = startCoordinate.X, cz = startCoordinate.Z;
        while (remaining.Count > 0)
        {
            int best = 0;
            long bestDist = long.MaxValue;
            for (int i = 0; i < remaining.Count; i++)
            {
                long dx = remaining[i].worldChunkCoordinate.X - cx, dz = remaining[i].worldChunkCoordinate.Z - cz;
                long d = dx * dx + dz * dz;
                if (d < bestDist) { bestDist = d; best = i; }
            }
            var next = remaining[best];
            remaining.RemoveAt(best);
            ordered.Add(next);
            cx = next.worldChunkCoordinate.X;
            cz = next.worldChunkCoordinate.Z;
        }
        return ordered.ToArray();
    }

    public static StreamChunkSection<TCoordinate>[] TransformToChunkPoints<TCoordinate>(
        StreamChunkSection<TCoordinate>[] orderedSections,
        WorldMapCoordinate? lowestPointWorldCoordinate,
        Func<TCoordinate, PixelMapCoordinate> worldChunkToStreamMapCoordinate,
        Func<WorldMapCoordinate, PixelMapCoordinate?> worldToPixelCoordinate,
        int blockColumnsPerPixel = 1
    )
        where TCoordinate : IChunkCoordinate
    {
        // An empty input returns an empty array, since the steps below read orderedSections[0].
        if (orderedSections.Length == 0)
        {
            return Array.Empty<StreamChunkSection<TCoordinate>>();
        }

        // Calculate max wobble offset: PixelsPerChunk / 3 converted to pixels
        // PixelsPerChunk is 32 for SmallChunkMapCoordinate or 64 for RegionChunkMapCoordinate
        const int SMALL_CHUNK_PIXELS = 32;
        const int REGION_CHUNK_PIXELS = 64;
        // The scale of the first section sets the wobble for the whole path, so all sections are
        // assumed to share one scale.
        int pixelsPerChunk =
            orderedSections[0].worldChunkCoordinate.Scale == ChunkScale.Small
                ? SMALL_CHUNK_PIXELS
                : REGION_CHUNK_PIXELS;
        // Integer division truncates at each step: 32 / 3 = 10 pixels for small chunks and 64 / 3
        // = 21 for region chunks at one block column per pixel; with 2 block columns per pixel
        // they become 5 and 10.
        int maxWobblePixels = pixelsPerChunk / 3 / blockColumnsPerPixel;

        // Transform all chunk sections to chunk points with wobble
        // First chunk (lineage starting point) has no wobble - used later for downstream connections
        List<StreamChunkSection<TCoordinate>> chunkPoints;
        // With a lowest point, the second section is dropped as well, so the result has one fewer
        // point than the input.
        if (lowestPointWorldCoordinate.HasValue)
        {
            // Skip first 2 sections (lineage starting point) and apply wobble to rest
            // The first chunk will be replaced with lowest point instead
            chunkPoints = orderedSections
                .Skip(2)
                .Select(s =>
                {
                    // Pixel coordinates come from the caller's converter, so this method makes no
                    // assumption about the map's origin.
                    PixelMapCoordinate baseCoord = worldChunkToStreamMapCoordinate(
                        s.worldChunkCoordinate
                    );
                    PixelMapCoordinate wobbledCoord = ApplyChunkPointWobble(
                        baseCoord,
                        s.worldChunkCoordinate,
                        maxWobblePixels
                    );

                    // Create new chunk section with chunk point coordinate
                    return new StreamChunkSection<TCoordinate>(
                        s.worldChunkCoordinate,
                        s.heightRange,
                        s.flow,
                        wobbledCoord
                    );
                })
                .ToList();

            // Replace the first chunk point with lowest point coordinate (no wobble)
            PixelMapCoordinate lowestPixelCoord = worldToPixelCoordinate(
                    lowestPointWorldCoordinate.Value
                )!
                .Value;
            // The first section keeps its chunk data but takes the lowest point's pixel position,
            // with no wobble.
            var firstChunk = new StreamChunkSection<TCoordinate>(
                orderedSections[0].worldChunkCoordinate,
                orderedSections[0].heightRange,
                orderedSections[0].flow,
                lowestPixelCoord
            );
            chunkPoints.Insert(0, firstChunk);
        }
        else
        {
            // All regular chunks (base or tributary): apply wobble to all chunks except first
            // First chunk is lineage starting point (drain coordinate) - no wobble
            chunkPoints = new List<StreamChunkSection<TCoordinate>>();

            for (int i = 0; i < orderedSections.Length; i++)
            {
                StreamChunkSection<TCoordinate> s = orderedSections[i];
                PixelMapCoordinate baseCoord = worldChunkToStreamMapCoordinate(
                    s.worldChunkCoordinate
                );

                // First chunk (i=0) has no wobble - it's the lineage starting point
                PixelMapCoordinate finalCoord =
                    i == 0
                        ? baseCoord
                        : ApplyChunkPointWobble(
                            baseCoord,
                            s.worldChunkCoordinate,
                            maxWobblePixels
                        );

                // Create new chunk section with chunk point coordinate
                chunkPoints.Add(
                    new StreamChunkSection<TCoordinate>(
                        s.worldChunkCoordinate,
                        s.heightRange,
                        s.flow,
                        finalCoord
                    )
                );
            }
        }

        return chunkPoints.ToArray();
    }

    /// <summary>
    /// Convert stream map chunk section to pixel coordinates using the small chunk transformer
    /// </summary>
    public static PixelMapCoordinate ChunkSectionToStreamMapPixelCoordinate(
        SmallStreamCoordinateTransformer coordinateTransformer,
        StreamChunkSection<SmallChunkMapCoordinate> streamMapChunkSection
    )
    {
        // Gives the unwobbled pixel position; TransformToChunkPoints adds wobble separately.
        return coordinateTransformer.WorldChunkToStreamMapCoordinate(
            streamMapChunkSection.worldChunkCoordinate
        );
    }
}
