using System.Runtime.CompilerServices;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;
using Vintagestory.GameContent;
using Vintagestory.Server;
using Vintagestory.ServerMods;
using Watersheds.Config;
using Watersheds.WorldGen.Coordinates;
using Watersheds.WorldGen.WatershedGenerationPipeline;

namespace Watersheds.WorldGen.Terrain;

/// <summary>
/// Forces the coastal map opacity up around placed story structures so the coast
/// generator carves a natural landmass around them instead of isolating them on tiny islets.
///
/// Only the coastal (ocean) channel changes, within a fade radius of each structure. Rivers,
/// the landform mask, and the rest of the terrain are left untouched. Outside every structure's
/// influence the actual coastal opacity is returned unmodified.
/// </summary>
public static class StoryStructureCoastalOverride
{
	/// <summary>
	/// Cached structure positions in world block coordinates with their computed influence radii.
	/// </summary>
	private static StructureCoastalInfluence[] _influences = System.Array.Empty<StructureCoastalInfluence>();

	/// <summary>
	/// Guards one-time structure collection under parallel PostMapChunkGen workers.
	/// </summary>
	private static readonly object _initLock = new();

	/// <summary>
	/// Volatile so the unlocked check sees a flag set by another thread. The flag is set only after
	/// Initialize has assigned _influences.
	/// </summary>
	private static volatile bool _initialized;

	/// <summary>
	/// Per-structure influence record. Pre-computes squared radii to avoid square roots per sample.
	/// </summary>
	private readonly struct StructureCoastalInfluence
	{
		public readonly int CenterX;
		public readonly int CenterZ;
		/// <summary>Squared radius within which the coastal opacity is fully saturated (structure footprint).</summary>
		public readonly float InnerRadiusSq;
		/// <summary>Squared radius beyond which the normal coastal opacity is used (no effect).</summary>
		public readonly float OuterRadiusSq;
		/// <summary>Linear inner radius — footprint radius, used for the fade interpolation.</summary>
		public readonly float InnerRadius;
		/// <summary>Linear fade width between the inner and outer radius.</summary>
		public readonly float FadeRadius;
		/// <summary>The coastal opacity (0-1) to force within the structure footprint.</summary>
		public readonly float TargetCoastalOpacity;

		public StructureCoastalInfluence(int centerX, int centerZ, int halfSizeX, int halfSizeZ, int fadeRadius, float targetCoastalOpacity)
		{
			CenterX = centerX;
			CenterZ = centerZ;

			// Footprint half-diagonal = radius of fully-saturated coastal opacity.
			InnerRadius = MathF.Sqrt(halfSizeX * halfSizeX + halfSizeZ * halfSizeZ);
			float outerR = InnerRadius + fadeRadius;

			InnerRadiusSq = InnerRadius * InnerRadius;
			OuterRadiusSq = outerR * outerR;
			FadeRadius = fadeRadius;
			TargetCoastalOpacity = targetCoastalOpacity;
		}
	}

	/// <summary>
	/// Ensures structure influence data is initialized exactly once.
	/// </summary>
	public static void EnsureInitialized(ICoreServerAPI api)
	{
		// Double-checked locking: the fast path skips the lock once initialization is done, and
		// the re-check inside stops a second build.
		if (_initialized) return;
		lock (_initLock)
		{
			if (_initialized) return;
			Initialize(api);
			// The flag is also set when Initialize exits early (feature disabled, no structures),
			// so nothing retries until Reset.
			_initialized = true;
		}
	}

	/// <summary>
	/// Resets the cached structure data so a subsequent world load rebuilds the influence list
	/// (the static <see cref="_initialized"/> flag would otherwise keep stale data from the
	/// previous world alive).
	/// </summary>
	public static void Reset()
	{
		// The array is cleared before the flag, so a reader can never see an uninitialised flag
		// alongside old data.
		_influences = Array.Empty<StructureCoastalInfluence>();
		_initialized = false;
	}

	/// <summary>
	/// Reads placed structure positions and sizes from <see cref="GenStoryStructures"/>
	/// and caches them in world coordinates for fast per-sample queries.
	/// </summary>
	private static void Initialize(ICoreServerAPI api)
	{
		if (!WatershedsConfigAccess.ENABLE_COASTAL_MAP_EFFECT) return;

		GenStoryStructures gss = api.ModLoader.GetModSystem<GenStoryStructures>(true);
		if (gss?.Structures is null || gss.scfg?.Structures is null) return;

		int sampleDist = WatershedsConfigAccess.STORY_STRUCTURE_COASTAL_SAMPLE_DISTANCE;
		int fadeRadius = WatershedsConfigAccess.STORY_STRUCTURE_COASTAL_FADE_RADIUS;
		int regionSize = api.WorldManager.RegionSize;

		List<StructureCoastalInfluence> list = new List<StructureCoastalInfluence>();

		foreach (KeyValuePair<string, StoryStructureLocation> kvp in gss.Structures)
		{
			StoryStructureLocation loc = kvp.Value;
			if (loc?.CenterPos is null) continue;

			int bx = loc.CenterPos.X;
			int bz = loc.CenterPos.Z;
			// A centre at (0, 0) is treated as not placed.
			if (bx == 0 && bz == 0) continue;

			int halfSizeX, halfSizeZ;
			if (loc.Location is not null)
			{
				// Half the bounding box, rounded down by integer division. A width of 33 gives 16.
				halfSizeX = (loc.Location.X2 - loc.Location.X1) / 2;
				halfSizeZ = (loc.Location.Z2 - loc.Location.Z1) / 2;
			}
			else
			{
				// If there are no bounds and no landform radius, a radius of 16 blocks is used.
				int effectiveRadius = loc.LandformRadius > 0 ? loc.LandformRadius : 16;
				halfSizeX = effectiveRadius;
				halfSizeZ = effectiveRadius;
			}

			float actual = SampleCoastalOpacityAtWorldPos(bx, bz, regionSize);

			// Aim above the structure's *own* local opacity: sample its actual coastal opacity and
			// its 8 surrounding points, and take the highest -- so the sea ends up as close to the
			// structure as possible (the overridden shore runs nearer), without forcing the opacity
			// above what already surrounds it. Unlike a flat boost, this also leaves landlocked
			// structures (ocean opacity 0) completely untouched: lifting 0 above 0 would make them read
			// as coastal, whereas every direction from a landlocked structure is opacity 0, so it fails
			// the "meaningfully exceeds the surroundings" test and is skipped.
			float best = actual;
			// These are the eight compass neighbours at sampleDist. A sampleDist of 64 samples at
			// ±64 on each axis.
			int[][] offsets =
			{
				new[] { 0, -1 }, new[] { 1, -1 }, new[] { 1, 0 }, new[] { 1, 1 },
				new[] { 0, 1 }, new[] { -1, 1 }, new[] { -1, 0 }, new[] { -1, -1}
			};
			foreach (int[] offset in offsets)
			{
				int sbx = bx + offset[0] * sampleDist;
				int sbz = bz + offset[1] * sampleDist;
				float opacity = SampleCoastalOpacityAtWorldPos(sbx, sbz, regionSize);
				if (opacity > best) best = opacity;
			}

			// best must exceed the structure's own opacity by more than 0.01 on the 0–1 scale.
			const float marginOverSurrounding = 0.01f;
			if (best <= actual + marginOverSurrounding) continue; // no local opacity to induce (e.g. deep inland, or landlocked)

			list.Add(new StructureCoastalInfluence(bx, bz, halfSizeX, halfSizeZ, fadeRadius, best));
		}

		// The whole array is swapped in with one reference assignment, so readers see either the
		// old list or the new one, never a partial list.
		_influences = list.ToArray();
	}

	/// <summary>
	/// Synchronously samples the actual coastal opacity at a single world position.
	/// </summary>
	private static float SampleCoastalOpacityAtWorldPos(int worldX, int worldZ, int regionSize)
	{
		SmallChunkMapCoordinate smallChunk = Mapping.WorldToMapChunkCoordinate(worldX, worldZ);

		int mapChunksInRegion = MagicNum.ChunkRegionSizeInChunks;

		MapCoordinate regionCoord = new MapCoordinate(
			smallChunk.X / mapChunksInRegion,
			smallChunk.Z / mapChunksInRegion);

		MapCoordinate chunkWithinRegion = new MapCoordinate(
			smallChunk.X % mapChunksInRegion,
			smallChunk.Z % mapChunksInRegion);

		int blurRadius = WatershedsConfigAccess.COASTAL_MAP_BLUR_RADIUS;

		IntDataMap2D map = Mapping.ThreadSafeRegionCache.GetRegionMap(
			regionCoord,
			regionSize,
			blurRadius,
			Vintagestory.ServerMods.TerraGenConfig.oceanMapScale,
			WatershedsMod.Instance.CoastalGenerator,
			"coastal");

		var corners = new Mapping.RegionMapCorners(map, mapChunksInRegion, chunkWithinRegion);

		int chunkWorldOffX = smallChunk.X * MagicNum.ServerChunkSize;
		int chunkWorldOffZ = smallChunk.Z * MagicNum.ServerChunkSize;
		// relativeX lies in [0, ServerChunkSize), so scaling gives a BiLerp fraction in [0, 1).
		float scale = 1f / MagicNum.ServerChunkSize;

		float relativeX = worldX - chunkWorldOffX;
		float relativeZ = worldZ - chunkWorldOffZ;

		float interpolatedOpacity = Vintagestory.API.MathTools.GameMath.BiLerp(
			corners.UpLeft, corners.UpRight, corners.BotLeft, corners.BotRight,
			relativeX * scale, relativeZ * scale);

		// Map values are on a 0–255 scale. Dividing converts to 0–1 to match TargetCoastalOpacity
		// and the caller's opacity.
		return interpolatedOpacity / 255f;
	}

	/// <summary>
	/// Returns the overridden coastal opacity for the given world position, or the original
	/// <paramref name="actualCoastalOpacity"/> if the position is outside all structure influence
	/// zones or the feature is disabled.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static float GetOverriddenCoastalOpacity(int worldX, int worldZ, float actualCoastalOpacity)
	{
		// A local copy keeps the loop on one array even if Reset or Initialize replaces it at the
		// same time.
		StructureCoastalInfluence[] influences = _influences;
		if (influences.Length == 0) return actualCoastalOpacity;

		// The first structure whose radius contains the point decides. Overlapping influences are
		// not combined, so list order matters.
		for (int i = 0; i < influences.Length; i++)
		{
			ref StructureCoastalInfluence inf = ref influences[i];

			int dx = worldX - inf.CenterX;
			int dz = worldZ - inf.CenterZ;
			// Squaring in float avoids int overflow, since dx above 46340 would overflow when
			// squared as int.
			float distSq = (float)dx * dx + (float)dz * dz;

			if (distSq > inf.OuterRadiusSq) continue; // outside this structure's influence

			if (distSq <= inf.InnerRadiusSq) return inf.TargetCoastalOpacity;

			// Smooth fade between inner and outer radius: compute linear distance then apply smoothstep.
			float dist = MathF.Sqrt(distSq);
			// Here t lies in (0, 1]. If fadeRadius is 0, outer equals inner, so this division is
			// never reached.
			float t = (dist - inf.InnerRadius) / inf.FadeRadius;
			// For example, t = 0.25 becomes 0.15625 and t = 0.5 stays 0.5, with zero slope at both
			// ends.
			t = t * t * (3f - 2f * t); // smoothstep — avoids a hard visual edge around the boosted zone

			// t = 0 gives the target opacity and t = 1 gives the actual opacity, so the fade meets
			// the untouched value at the outer radius.
			return Vintagestory.API.MathTools.GameMath.Lerp(inf.TargetCoastalOpacity, actualCoastalOpacity, t);
		}

		return actualCoastalOpacity;
	}
}
