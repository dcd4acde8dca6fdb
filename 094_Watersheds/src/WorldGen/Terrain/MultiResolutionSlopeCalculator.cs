using Vintagestory.API.MathTools;
using Watersheds.WorldGen.Coordinates;
using Watersheds.WorldGen.WatershedGenerationPipeline.SlopeSampleStages;
using Watersheds.WorldGen.WatershedGenerationPipeline.SlopeSampleStages.Small;

namespace Watersheds.WorldGen.Terrain;

/// <summary>
/// Calculates slope vectors using pseudo-random sampling at different scales
/// for variable resolution terrain generation.
/// </summary>
public static class MultiResolutionSlopeCalculator
{
	/// <summary>
	/// Quasi-random number: https://softwareengineering.stackexchange.com/a/402543
	/// </summary>
	private const double PSEUDORANDOM_RATIO = 1.324717957244746;

	/// <summary>
	/// Calculate slope at a specific position using pseudo-random sampling pattern.
	/// Uses a fixed number of samples regardless of scale for consistent performance.
	/// </summary>
	/// <param name="ignoreRivers">
	/// When true, samples are taken with rivers masked (raw height), for water-table computation.
	/// </param>
	public static MultiResolutionSlopeResult CalculateSlope(
		int worldX,
		int worldZ,
		TerrainChunkSize scale,
		GenTerraSampler terrainSampler,
		int worldSeed,
		bool ignoreRivers = false)
	{
		// The enum's numeric value is used directly as the region edge length in world blocks,
		// both for flooring and for the sample layout.
		int chunkSize = (int)scale;

		// Floor on a double keeps negative coordinates in the correct region. With worldX = -1 and
		// chunkSize 8 this gives -1, where integer division would give 0.
		int chunkX = (int)Math.Floor((double)worldX / chunkSize);
		int chunkZ = (int)Math.Floor((double)worldZ / chunkSize);

		int chunkWorldBaseX = chunkX * chunkSize;
		int chunkWorldBaseZ = chunkZ * chunkSize;

		int sampleCount = GetSampleCount(scale);

		List<(int X, int Z)> samplePositions = GenerateSamplePositions(
			chunkWorldBaseX,
			chunkWorldBaseZ,
			chunkSize,
			sampleCount,
			worldSeed,
			chunkX,
			chunkZ);

		// Single batched call for all samples.
		Dictionary<(int X, int Z), int> heightsDictionary = terrainSampler.SampleTerrainHeightsBatch(
			samplePositions,
			ignoreRivers);

		// At least one height is expected back. With none, min and max keep their sentinel values
		// and the range is meaningless.
		Dictionary<MapCoordinate, int> heightsForMapCoordSystem = new Dictionary<MapCoordinate, int>(heightsDictionary.Count);
		int minHeight = int.MaxValue;
		int maxHeight = int.MinValue;
		foreach (KeyValuePair<(int X, int Z), int> kvp in heightsDictionary)
		{
			MapCoordinate mapCoord = new MapCoordinate(kvp.Key.X, kvp.Key.Z);
			heightsForMapCoordSystem[mapCoord] = kvp.Value;
			if (kvp.Value < minHeight) minHeight = kvp.Value;
			if (kvp.Value > maxHeight) maxHeight = kvp.Value;
		}

		// The median serves as both the base point's height for the gradient fit and the height
		// stored in the resulting Slope.
		int medianHeight = SmallSlopeSampleStage.MedianHeight(heightsForMapCoordSystem.Values);
		int heightRange = maxHeight - minHeight;
		// The base point is the region centre. For example, base 64 with size 32 gives 80.
		int baseWorldX = chunkWorldBaseX + (chunkSize / 2);
		int baseWorldZ = chunkWorldBaseZ + (chunkSize / 2);
		Vec3i baseWorldPos = new Vec3i(baseWorldX, medianHeight, baseWorldZ);

		Vec2d slopeVector = SmallSlopeSampleStage.HeightSamplesToCardinalSlopeVector(heightsForMapCoordSystem, baseWorldPos);
		PolarVector slopeAsPolar = Mapping.CardinalVectorToDegreesPolarVector(slopeVector);
		Slope slope = new Slope(slopeAsPolar.Length, slopeAsPolar.Angle, medianHeight);

		return new MultiResolutionSlopeResult(slope, heightRange, sampleCount);
	}

	/// <summary>
	/// Calculate slope using bilinear interpolation between nearby chunk slopes.
	/// This creates smooth transitions at chunk boundaries.
	/// </summary>
	/// <param name="ignoreRivers">
	/// When true, the slopes being interpolated are computed with rivers masked (raw height).
	/// </param>
	public static MultiResolutionSlopeResult CalculateInterpolatedSlope(
		int worldX,
		int worldZ,
		TerrainChunkSize scale,
		GenTerraSampler terrainSampler,
		int worldSeed,
		System.Collections.Concurrent.ConcurrentDictionary<(int chunkX, int chunkZ, TerrainChunkSize scale), MultiResolutionSlopeResult>? slopeCache = null,
		bool ignoreRivers = false)
	{
		int chunkSize = (int)scale;

		// Calculate fractional chunk positions
		// Offset by half chunk so interpolation peaks at chunk centers, not edges
		double halfChunk = chunkSize / 2.0;
		// Shifting by half a region makes region centres land on whole numbers. With size 32,
		// worldX 48 (centre of region 1) gives 1.0, so frac is 0 and region 1 gets full weight.
		// worldX 64 (the boundary) gives 1.5, which blends regions 1 and 2 equally.
		double offsetWorldX = worldX - halfChunk;
		double offsetWorldZ = worldZ - halfChunk;
		double chunkXFloat = offsetWorldX / chunkSize;
		double chunkZFloat = offsetWorldZ / chunkSize;

		// Get the base chunk coordinates (integer part)
		int baseChunkX = (int)Math.Floor(chunkXFloat);
		int baseChunkZ = (int)Math.Floor(chunkZFloat);

		// Fractional position within the chunk (0.0 to 1.0)
		// This equals 0.5 when at the center of the chunk
		double fracX = (chunkXFloat - baseChunkX);
		double fracZ = (chunkZFloat - baseChunkZ);

		// Get slopes for the 4 surrounding chunks (cached when available)
		MultiResolutionSlopeResult slope00 = GetOrCalculateChunkSlope(baseChunkX, baseChunkZ, scale, terrainSampler, worldSeed, slopeCache, ignoreRivers);
		// frac stays in [0, 1), so the base cell and the cell one step up on each axis always
		// enclose the point.
		MultiResolutionSlopeResult slope10 = GetOrCalculateChunkSlope(baseChunkX + 1, baseChunkZ, scale, terrainSampler, worldSeed, slopeCache, ignoreRivers);
		MultiResolutionSlopeResult slope01 = GetOrCalculateChunkSlope(baseChunkX, baseChunkZ + 1, scale, terrainSampler, worldSeed, slopeCache, ignoreRivers);
		MultiResolutionSlopeResult slope11 = GetOrCalculateChunkSlope(baseChunkX + 1, baseChunkZ + 1, scale, terrainSampler, worldSeed, slopeCache, ignoreRivers);

		// Calculate interpolation weights
		double weight00 = (1 - fracX) * (1 - fracZ);
		double weight10 = fracX * (1 - fracZ);
		double weight01 = (1 - fracX) * fracZ;
		double weight11 = fracX * fracZ;

		// Convert slopes to cardinal vectors for interpolation
		Vec2d cardinal00 = Mapping.SlopeToCardinalVector(slope00.Slope);
		Vec2d cardinal10 = Mapping.SlopeToCardinalVector(slope10.Slope);
		Vec2d cardinal01 = Mapping.SlopeToCardinalVector(slope01.Slope);
		Vec2d cardinal11 = Mapping.SlopeToCardinalVector(slope11.Slope);

		// Bilinear interpolation in cardinal vector domain
		Vec2d interpolatedCardinal = new Vec2d(
			cardinal00.X * weight00 + cardinal10.X * weight10 + cardinal01.X * weight01 + cardinal11.X * weight11,
			cardinal00.Y * weight00 + cardinal10.Y * weight10 + cardinal01.Y * weight01 + cardinal11.Y * weight11
		);

		// Convert back to polar coordinates
		PolarVector slopeAsPolar = Mapping.CardinalVectorToDegreesPolarVector(interpolatedCardinal);

		// Interpolate height and range
		int interpolatedHeight = (int)Math.Round(
			slope00.Slope.Height * weight00 + slope10.Slope.Height * weight10 +
			slope01.Slope.Height * weight01 + slope11.Slope.Height * weight11);

		int interpolatedRange = (int)Math.Round(
			slope00.HeightRange * weight00 + slope10.HeightRange * weight10 +
			slope01.HeightRange * weight01 + slope11.HeightRange * weight11);

		Slope finalSlope = new Slope(slopeAsPolar.Length, slopeAsPolar.Angle, interpolatedHeight);
		// All four neighbours share the scale, and GetSampleCount depends only on scale, so any
		// corner's count is the same.
		return new MultiResolutionSlopeResult(finalSlope, interpolatedRange, slope00.SampleCount);
	}

	/// <summary>
	/// Get cached slope or calculate new one
	/// </summary>
	private static MultiResolutionSlopeResult GetOrCalculateChunkSlope(
		int chunkX,
		int chunkZ,
		TerrainChunkSize scale,
		GenTerraSampler terrainSampler,
		int worldSeed,
		System.Collections.Concurrent.ConcurrentDictionary<(int chunkX, int chunkZ, TerrainChunkSize scale), MultiResolutionSlopeResult>? slopeCache,
		bool ignoreRivers = false)
	{
		// The key omits ignoreRivers and the seed. A single cache must therefore only ever hold
		// results for one setting of each.
		var key = (chunkX, chunkZ, scale);

		// Check cache first
		if (slopeCache != null && slopeCache.TryGetValue(key, out MultiResolutionSlopeResult cachedResult))
			return cachedResult;

		// Calculate at chunk center
		int chunkSize = (int)scale;
		// A centre point floors back to this same region inside CalculateSlope. With chunkX -2 and
		// size 32 it is -48, which floors to -2.
		int centerWorldX = chunkX * chunkSize + chunkSize / 2;
		int centerWorldZ = chunkZ * chunkSize + chunkSize / 2;

		MultiResolutionSlopeResult slope = CalculateSlope(centerWorldX, centerWorldZ, scale, terrainSampler, worldSeed, ignoreRivers);

		// Cache result if cache is available
		slopeCache?.TryAdd(key, slope);

		return slope;
	}

	/// <summary>
	/// Determine sample count based on scale
	/// </summary>
	private static int GetSampleCount(TerrainChunkSize scale)
	{
		// Unlisted sizes fall back to 4 samples.
		return scale switch
		{
			TerrainChunkSize._2x2Chunks => 4,   // 4 samples per 2x2 region (every chunk)
			TerrainChunkSize._4x4Chunks => 4,   // 4 samples per 4x4 region (every 2nd chunk)
			TerrainChunkSize._8x8Chunks => 8,   // 8 samples per 8x8 region (every 4th chunk)
			TerrainChunkSize._16x16Chunks => 12,  // 12 samples per 16x16 region (every 8th chunk)
			TerrainChunkSize._32x32Chunks => 16,  // 16 samples per 32x32 region (every 16th chunk)
			TerrainChunkSize._64x64Chunks => 24,  // 24 samples per 64x64 region (every 32nd chunk)
			_ => 4
		};
	}

	/// <summary>
	/// Generate sample positions within chunk bounds.
	/// 2x2 chunk functions use a grid sample mechanism, so every chunk gets its own set of value samples.
	/// Higher order generators sample over pseudo-random points distributed across the resulting
	/// chunk area of ChunkSize x ChunkSize.
	/// </summary>
	private static List<(int X, int Z)> GenerateSamplePositions(
		int chunkWorldBaseX,
		int chunkWorldBaseZ,
		int chunkSize,
		int sampleCount,
		int worldSeed,
		int chunkX,
		int chunkZ)
	{
		// Sizes 2 and 4 take the grid path, which always yields exactly four positions whatever
		// sampleCount is.
		if (chunkSize <= 4)
		{
			// Smaller chunk sizes use a grid sampling
			return GenerateGridSamplePositions(
				chunkWorldBaseX,
				chunkWorldBaseZ,
				chunkSize,
				sampleCount);
		}

		// Higher order generators use pseudo-random sampling to reduce total computation required
		return GeneratePseudoRandomSamplePositions(
			chunkWorldBaseX,
			chunkWorldBaseZ,
			chunkSize,
			sampleCount,
			worldSeed,
			chunkX,
			chunkZ);
	}

	/// <summary>
	/// Generate grid-based sample positions for smaller scales, computing the derivative with regular sample order.
	/// </summary>
	private static List<(int X, int Z)> GenerateGridSamplePositions(
		int chunkWorldBaseX,
		int chunkWorldBaseZ,
		int regionSize,
		int sampleCount)
	{
		List<(int X, int Z)> positions = new List<(int X, int Z)>(sampleCount);

		if (regionSize == 2)
		{
			for (int x = 0; x < 2; x++)
			{
				for (int z = 0; z < 2; z++)
				{
					positions.Add((chunkWorldBaseX + x, chunkWorldBaseZ + z));
				}
			}
		}
		else
		{
			// Sample at regular grid positions
			int step = regionSize / 2;
			// With regionSize 4: step 2, halfStep 1, so samples sit at offsets 1 and 3 on each
			// axis.
			int halfStep = step / 2;

			for (int x = 0; x < 2; x++)
			{
				for (int z = 0; z < 2; z++)
				{
					int sampleX = chunkWorldBaseX + halfStep + (x * step);
					int sampleZ = chunkWorldBaseZ + halfStep + (z * step);
					positions.Add((sampleX, sampleZ));
				}
			}
		}

		return positions;
	}

	/// <summary>
	/// Generate pseudo-random sample positions using quasi-random number sequences
	/// </summary>
	private static List<(int X, int Z)> GeneratePseudoRandomSamplePositions(
		int chunkWorldBaseX,
		int chunkWorldBaseZ,
		int chunkSize,
		int sampleCount,
		int worldSeed,
		int chunkX,
		int chunkZ)
	{
		// Use irrational numbers for better distribution
		double multX = chunkSize / PSEUDORANDOM_RATIO;
		// With chunkSize 32, each step advances x by about 24.16 and z by about 18.24, modulo 32.
		// Using two different irrational ratios keeps the points from lining up on a diagonal.
		double multY = chunkSize / 1.754877666246693; // Other silver ratio

		// The seed mixes world seed, region and size, so neighbouring regions and scales start at
		// different points in the sequence.
		int randomSeed = HashCode.Combine(worldSeed, chunkX, chunkZ, chunkSize);
		var rng = new Random(randomSeed);
		// The upper bound is exclusive, so the starting index lies in [0, chunkSize - 2].
		int randomOffset = rng.Next(0, chunkSize - 1);

		List<(int X, int Z)> positions = new List<(int X, int Z)>(sampleCount);
		// Also maintain a HashSet for O(1) duplicate checking during generation
		HashSet<(int X, int Z)> positionSet = new HashSet<(int X, int Z)>(sampleCount);

		// This loop runs exactly sampleCount times, starting at the random offset.
		for (int n = 1 + randomOffset; n <= sampleCount + randomOffset; n++)
		{
			// The sequence starts from the region centre. The cast truncates before the modulo, so
			// the offset lands in [0, chunkSize).
			int localOffsetX = (int)(chunkSize / 2 + (multX * n)) % chunkSize;
			int localOffsetZ = (int)(chunkSize / 2 + (multY * n)) % chunkSize;

			// Ensure within bounds
			if (localOffsetX < 0) localOffsetX += chunkSize;
			if (localOffsetZ < 0) localOffsetZ += chunkSize;

			var position = (chunkWorldBaseX + localOffsetX, chunkWorldBaseZ + localOffsetZ);
			// Colliding points are dropped, so fewer than sampleCount positions may be returned.
			if (positionSet.Add(position))
			{
				positions.Add(position);
			}
		}

		return positions;
	}
}
