using Watersheds.Config;

namespace Watersheds.WorldGen.StreamSystems.StreamMapping.Meandering; 

/// <summary>
/// Basic explanation of the meandering pathing algorithm.
/// 
/// Take a path that goes from the source point of the stream to the terminus (which has already been calculated).
/// Each iteration runs the path through a series of stages:
///				1. Every interior point is displaced along the bitangent by a sine wave whose phase follows the accumulated arc length. Amplitude and
///				   wavelength scale with the interpolated stream bed width and with sinuosity/wavelength curves between the source and the scaling anchor.
///				   A curvature-driven displacement is layered on top of the sine.
///				2. Points in steep terrain are blended back toward the original path.
///				3. The displacement is tapered back to the original trajectory near the mouth and near the source so the path meets neighboring reaches.
///				4. Oxbow loops are detected with a spatial hash grid and cut off.
///				5. The path is smoothed with a window scaled by the minimum amplitude.
///				6. The path is resampled into evenly spaced points through <see cref="MeanderingMath.ResamplePointsIntoBuffer"/>.
/// </summary>
public static class MeanderingAlgorithm {
	/// <summary>
	/// Applies the given number of meandering iterations to a stream path and returns the resulting points.
	///
	/// The meandering amplitude and wavelength depend on the stream bed width at the anchor, the chunk point count, whether the stream is a
	/// tributary and whether the system is braided. When directionFlipped is set, the sine phase is shifted by half a cycle.
	/// </summary>
	/// <param name="streamPathPoints">Ordered path points from mouth to source</param>
	/// <param name="numIterations">Number of meandering passes</param>
	/// <returns>The meandered path</returns>
	public static System.Numerics.Vector2[] ApplyMeandering(System.Numerics.Vector2[] streamPathPoints, int numIterations, int chunkPointCount, bool isTributary, float streambedWidthAtAnchor, float pixelScaleFactor, float mouthFadeDistance, float sourceFadeDistance, System.Func<System.Numerics.Vector2, float> heightDifferenceCallback, System.Numerics.Vector2[] originalBezierPoints, bool isBraided = false, MeanderingProfile profile = null, bool directionFlipped = false) {
		// Paths with fewer than three points have no interior point to displace, so they are
		// returned as the same array, not a copy.
		if (streamPathPoints.Length < 3) {
			return streamPathPoints;
		}
		// A zero chunk point count or scaling anchor length would divide by zero in the
		// distance-to-ratio conversions below, so the path is returned unchanged.
		if (chunkPointCount <= 0 || WatershedsConfigAccess.STREAM_SCALING_ANCHOR_LENGTH <= 0) {
			return streamPathPoints;
		}

		// Defensive: ensure minimum widths are scaled to match actual point spacing
		float actualPointSpacing = WatershedsConfigAccess.CURVE_POINT_SPACING * pixelScaleFactor;
		float minimumMainStreamBedWidth = WatershedsConfigAccess.MAIN_STREAM_MINIMUM_BED_WIDTH * pixelScaleFactor;
		float minimumTributaryBedWidth = WatershedsConfigAccess.TRIBUTARY_STREAM_MINIMUM_BED_WIDTH * pixelScaleFactor;

		// Pre-allocate buffers sized for maximum likely output (path can grow slightly during meandering)
		int maxOutputSize = streamPathPoints.Length * 3; // generous buffer for growth

		// Rented arrays may be longer than requested, so currentPathLength, not the array length,
		// marks how many points are valid. Both buffers are returned in the finally block.
		var pathBuffer = System.Buffers.ArrayPool<System.Numerics.Vector2>.Shared.Rent(maxOutputSize);
		var outputBuffer = System.Buffers.ArrayPool<System.Numerics.Vector2>.Shared.Rent(maxOutputSize);

		// Initialize path buffer with input points
		System.Array.Copy(streamPathPoints, pathBuffer, streamPathPoints.Length);
		// Every stage reads pathBuffer and writes outputBuffer, and the tuple swap after each
		// stage makes pathBuffer hold the newest result again. A stage that writes into pathBuffer
		// without a swap would lose its result to the next stage.
		int currentPathLength = streamPathPoints.Length;

		try {
			// Each pass reads the previous pass's points, so displacement builds up across
			// iterations; the phase follows that pass's own arc length rather than the original
			// path's.
			for (int iteration = 0; iteration < numIterations; iteration++) {
				System.DateTime sineStart = System.DateTime.Now;
				// Stage 1: Radial displacement (sine wave deformation orthogonal to path direction)
				ApplyIncrementalMeanderDisplacement(pathBuffer, currentPathLength, outputBuffer, chunkPointCount, isTributary, streambedWidthAtAnchor, minimumMainStreamBedWidth, minimumTributaryBedWidth, isBraided, directionFlipped);
				(outputBuffer, pathBuffer) = (pathBuffer, outputBuffer);
				// Profiling is optional. The sine and bitangent timers both get the same elapsed
				// time because one call does both.
				if (profile != null) {
					double sineElapsed = (System.DateTime.Now - sineStart).TotalMilliseconds;
					profile.SineGenerationTimeMs += sineElapsed;
					profile.BitangentDisplacementTimeMs += sineElapsed;
				}

				// Stage 1.5: Blend back to original overarching path in steep terrain
				BlendToOriginalInSteepTerrain(pathBuffer, currentPathLength, outputBuffer, originalBezierPoints, heightDifferenceCallback, isBraided);
				(outputBuffer, pathBuffer) = (pathBuffer, outputBuffer);

				// Stage 2: Taper the amplitude back to the original trajectory near the mouth so the path still meets downstream reaches at the chunk edge
				BlendToOriginalNearMouth(pathBuffer, currentPathLength, outputBuffer, originalBezierPoints, mouthFadeDistance, isBraided);
				(outputBuffer, pathBuffer) = (pathBuffer, outputBuffer);

				// Stage 2.5: Taper the amplitude back to the original trajectory near the source edge so the head of the path also meets upstream reaches at the chunk edge and doesn't drift raggedly outside it
				BlendToOriginalNearSource(pathBuffer, currentPathLength, outputBuffer, originalBezierPoints, sourceFadeDistance, isBraided);
				(outputBuffer, pathBuffer) = (pathBuffer, outputBuffer);

				// Stage 3: Detect and cut oxbow lake loops (first found per pass)
				// Loop until no oxbow is detected or max attempts reached
				System.DateTime oxbowStart = System.DateTime.Now;
				// The detector cuts a loop before returning true, so this loop can cut one more
				// loop than the attempt limit: with a limit of 2, detections three and four both
				// cut, and the fourth is followed by the break.
				int maxOxbowAttemptsPerPass = isBraided ? WatershedsConfigAccess.BRAIDED_MAX_OXBOW_CUT_ATTEMPTS : WatershedsConfigAccess.MEANDERING_MAX_OXBOW_CUT_ATTEMPTS;
				int oxbowAttempts = 0;
				// The detector shortens the path in place through the ref length and returns after
				// the first cut, because indices and cached arc lengths go stale once points are
				// removed.
				while (DetectAndCutFirstOxbowFound(pathBuffer, ref currentPathLength, chunkPointCount, isTributary, streambedWidthAtAnchor, minimumMainStreamBedWidth, minimumTributaryBedWidth, isBraided)) {
					if (oxbowAttempts >= maxOxbowAttemptsPerPass) {
						break;
					}
					oxbowAttempts++;
				}
				if (profile != null) {
					profile.OxbowCutoffTimeMs += (System.DateTime.Now - oxbowStart).TotalMilliseconds;
				}
				// Note: No buffer swap needed - DetectAndCutFirstOxbowFound modifies pathBuffer in place

				// Stage 4: Apply second smoothing pass with window size scaled by minimum amplitude.
				// Done BEFORE density adjustment so smoothing shrinks curves from high amplitudes,
				// not noisy resample artifacts.
				System.DateTime smoothingStart = System.DateTime.Now;
				// Amplitude is measured after the oxbow cuts so the window follows the path that
				// is actually smoothed.
				float minAmplitude = CalculateMinimumAmplitude(pathBuffer, currentPathLength, chunkPointCount, isTributary, streambedWidthAtAnchor, minimumMainStreamBedWidth, minimumTributaryBedWidth, isBraided);
				// The window size is the minimum amplitude in point steps, doubled: an amplitude
				// of 6 with a spacing of 2 gives 6. A near-zero spacing falls back to 1 to avoid
				// dividing by zero.
				float cycleLength = actualPointSpacing > 0.0001f ? (minAmplitude / actualPointSpacing) * 2f : 1f;
				int maxWindowRadius = isBraided ? WatershedsConfigAccess.BRAIDED_SMOOTHING_WINDOW_RADIUS : WatershedsConfigAccess.MEANDERING_SMOOTHING_WINDOW_RADIUS;
				float smoothStrength = isBraided ? WatershedsConfigAccess.BRAIDED_SMOOTHING_STRENGTH : WatershedsConfigAccess.MEANDERING_SMOOTHING_STRENGTH;
				// The radius is clamped to at least 1, so smoothing always runs, and to at most
				// the configured cap, so wide streams are not flattened.
				int windowRadius = System.Math.Max(1, System.Math.Min(maxWindowRadius, (int)cycleLength));
				SmoothPathInto(pathBuffer, currentPathLength, outputBuffer, windowRadius, smoothStrength);
				(outputBuffer, pathBuffer) = (pathBuffer, outputBuffer);
				if (profile != null) {
					profile.SmoothingTimeMs += (System.DateTime.Now - smoothingStart).TotalMilliseconds;
				}

				// Stage 5: Resample back to fresh even-spaced points
				float finalMinAmplitude = CalculateMinimumAmplitude(pathBuffer, currentPathLength, chunkPointCount, isTributary, streambedWidthAtAnchor, minimumMainStreamBedWidth, minimumTributaryBedWidth, isBraided);
				// Spacing is a quarter of the smallest amplitude, so even the tightest bend keeps
				// about four points per amplitude. It never exceeds the configured spacing and
				// never drops below 0.5. For example, a spacing of 2 and an amplitude of 4 give 1.
				float targetSpacing = System.Math.Max(0.5f, System.Math.Min(actualPointSpacing, finalMinAmplitude / 4.0f));
				currentPathLength = MeanderingMath.ResamplePointsIntoBuffer(pathBuffer, currentPathLength, outputBuffer, targetSpacing);
				(outputBuffer, pathBuffer) = (pathBuffer, outputBuffer);

				// Check if we need to expand buffers after density adjustment
				if (currentPathLength > pathBuffer.Length / 2) {
					// Three times the current length matches the headroom of the first allocation.
					int newMaxSize = currentPathLength * 3;
					var newPathBuffer = System.Buffers.ArrayPool<System.Numerics.Vector2>.Shared.Rent(newMaxSize);
					var newOutputBuffer = System.Buffers.ArrayPool<System.Numerics.Vector2>.Shared.Rent(newMaxSize);
					// Only pathBuffer holds live data after the swap, so only it is copied. The
					// old output buffer is returned without a copy.
					System.Array.Copy(pathBuffer, newPathBuffer, currentPathLength);
					System.Buffers.ArrayPool<System.Numerics.Vector2>.Shared.Return(pathBuffer);
					System.Buffers.ArrayPool<System.Numerics.Vector2>.Shared.Return(outputBuffer);
					pathBuffer = newPathBuffer;
					outputBuffer = newOutputBuffer;
				}
			}

			// Copy final result to properly-sized array
			var result = new System.Numerics.Vector2[currentPathLength];
			System.Array.Copy(pathBuffer, result, currentPathLength);
			return result;
		} finally {
			// Return buffers to pool
			System.Buffers.ArrayPool<System.Numerics.Vector2>.Shared.Return(pathBuffer);
			System.Buffers.ArrayPool<System.Numerics.Vector2>.Shared.Return(outputBuffer);
		}
	}

	/// <summary>
	/// Calculates the smallest sine wave amplitude along the entire path. This is used to scale smoothing window size
	/// so that smoothing can shrink curves from above-threshold amplitudes without over-smoothing already-below-threshold sections.
	/// </summary>
	/// <returns>Minimum amplitude in world units, or 2 if path is too short</returns>
	private static float CalculateMinimumAmplitude(System.Numerics.Vector2[] path, int pathLength, int chunkPointCount, bool isTributary, float streambedWidthAtAnchor, float minimumMainStreamBedWidth, float minimumTributaryBedWidth, bool isBraided) {
		// Fewer than two points gives no arc length to sample, so a fixed 2 is returned.
		if (pathLength < 2) {
			return 2f;
		}

		float minAmplitude = float.MaxValue;
		float[] runningArcLengths = System.Buffers.ArrayPool<float>.Shared.Rent(pathLength);
		try {
			runningArcLengths[0] = 0.0f;
			for (int i = 1; i < pathLength; i++) {
				runningArcLengths[i] = runningArcLengths[i - 1] + System.Numerics.Vector2.Distance(path[i - 1], path[i]);
			}

			float totalArcLength = runningArcLengths[pathLength - 1];
			// Sample amplitude at regular intervals to catch variation across the path
			int sampleCount = System.Math.Min(pathLength, 20);
			for (int sample = 0; sample < sampleCount; sample++) {
				// At most 20 evenly spread indices are sampled, so the result can miss a smaller
				// amplitude between samples. The last point is never sampled because
				// sample/sampleCount stays below 1.
				int pointIndex = (int)((float)sample / sampleCount * (pathLength - 1));
				float arcLengthRatio = totalArcLength > 0.0001f ? runningArcLengths[pointIndex] / totalArcLength : 0f;
				// Arc length is normalised to the whole path and then scaled to chunkPointCount,
				// so the width taper stays the same however much meandering has lengthened the
				// path.
				float arcLengthDistanceFromMouth = arcLengthRatio * chunkPointCount;
				float distanceFromSource = chunkPointCount - arcLengthDistanceFromMouth;
				float linearInterpolationRatio = distanceFromSource / WatershedsConfigAccess.STREAM_SCALING_ANCHOR_LENGTH;
				float minimumBedWidth = isTributary ? minimumTributaryBedWidth : minimumMainStreamBedWidth;
				float interpolatedWidth = minimumBedWidth + linearInterpolationRatio * (streambedWidthAtAnchor - minimumBedWidth);

				float amplitude = CalculateAmplitudeAtArcLength(runningArcLengths[pointIndex], totalArcLength, interpolatedWidth, chunkPointCount, isBraided);
				minAmplitude = System.MathF.Min(minAmplitude, amplitude);
			}
		} finally {
			System.Buffers.ArrayPool<float>.Shared.Return(runningArcLengths);
		}

		// If no sample was taken, the minimum is still MaxValue, so the fixed fallback is used
		// instead.
		return minAmplitude < float.MaxValue ? minAmplitude : 2f;
	}

	/// <summary>
	/// Stage 1: Incremental meandering displacement.
	/// Applies Bézier tangent-perpendicular sine displacement plus a curvature-driven displacement to every interior point.
	/// No loop detection or density modification - those happen in separate stages.
	/// </summary>
	private static void ApplyIncrementalMeanderDisplacement(System.Numerics.Vector2[] points, int pointsLength, System.Numerics.Vector2[] output, int chunkPointCount, bool isTributary, float streambedWidthAtAnchor, float minimumMainStreamBedWidth, float minimumTributaryBedWidth, bool isBraided, bool directionFlipped) {
		// The same 12-point window is used for the tangent and the curvature, so both see the same
		// local direction.
		int tangentSearchPoints = 12; // Points to search for tangent smoothing
		// First and last points stay fixed
		output[0] = points[0];
		// Both endpoints are copied unchanged so the path stays attached to its mouth and source.
		output[pointsLength - 1] = points[pointsLength - 1];
		float arcLengthCached = 0f;
		// Middle points: apply Bézier tangent-perpendicular displacement using incremental sine positioning
		for (int i = 1; i < pointsLength - 1; i++) {
			// Estimate distance from source from the point index
			float pointDensityPerWorldUnit = (float)pointsLength / (float)chunkPointCount;
			// Distance from the mouth is estimated from the index, not the measured arc length.
			// With 50 points and a chunk count of 100, point 10 is 20 from the mouth and 80 from
			// the source.
			float arcLengthDistanceFromMouth = (float)i / pointDensityPerWorldUnit;
			// A larger chunk count than the anchor length pushes the ratio above 1, so widths and
			// curves extrapolate past their anchor values. The ratio never goes negative here
			// because i is below pointsLength.
			float arcLengthDistanceFromSource = (float)chunkPointCount - arcLengthDistanceFromMouth;

			// Linear interpolation taper: width starts at streambedWidthAtAnchor at STREAM_SCALING_ANCHOR_LENGTH from source, tapers to minimum at source.
			// The minimum depends on stream type (main vs tributary).
			float linearInterpolationRatio = arcLengthDistanceFromSource / (float)WatershedsConfigAccess.STREAM_SCALING_ANCHOR_LENGTH;
			float minimumBedWidth = isTributary ? minimumTributaryBedWidth : minimumMainStreamBedWidth;
			float interpolatedWidth = minimumBedWidth + linearInterpolationRatio * (streambedWidthAtAnchor - minimumBedWidth);

			// Sinuosity (Ω) power curve:
			// - power = braid ? BRAIDED_SINUOSITY_SCALING_POWER : MEANDERING_SINUOSITY_SCALING_POWER
			// - sinuosityAtSource = braid ? BRAIDED_SINUOSITY_AT_SOURCE : MEANDERING_SINUOSITY_AT_SOURCE
			// - sinuosityAtAnchor = braid ? BRAIDED_SINUOSITY_AT_ANCHOR : MEANDERING_SINUOSITY_AT_ANCHOR
			// - X = Math.Pow(distanceFromSource / STREAM_SCALING_ANCHOR_LENGTH, power)
			// - finalSinuosity = sinuosityAtSource + X * (sinuosityAtAnchor - sinuosityAtSource)
			// - finalOmega = DeriveOmegaFromSinuosity(finalSinuosity)
			float sinuosityScalingPower = isBraided ? WatershedsConfigAccess.BRAIDED_SINUOSITY_SCALING_POWER : WatershedsConfigAccess.MEANDERING_SINUOSITY_SCALING_POWER;
			float sinuosityAtSource = isBraided ? WatershedsConfigAccess.BRAIDED_SINUOSITY_AT_SOURCE : WatershedsConfigAccess.MEANDERING_SINUOSITY_AT_SOURCE;
			float sinuosityAtAnchor = isBraided ? WatershedsConfigAccess.BRAIDED_SINUOSITY_AT_ANCHOR : WatershedsConfigAccess.MEANDERING_SINUOSITY_AT_ANCHOR;
			// The power shapes how quickly sinuosity moves from its source value to its anchor
			// value. A power of 1 is a straight line, and powers above 1 keep values near the
			// source value for longer.
			float scalingParameter = System.MathF.Pow(linearInterpolationRatio, sinuosityScalingPower);
			float interpolatedSinuosity = sinuosityAtSource + scalingParameter * (sinuosityAtAnchor - sinuosityAtSource);
			float meanderFactor = MeanderingMath.DeriveOmegaFromSinuosity(interpolatedSinuosity);
			
			// Wavelength scaling parameter
			// - power = braid ? BRAIDED_WAVELENGTH_SCALING_POWER : MEANDERING_WAVELENGTH_SCALING_POWER
			// - wavelengthMulAtSource = braid ? BRAIDED_WAVELENGTH_MULTIPLIER_AT_SOURCE : MEANDERING_WAVELENGTH_MULTIPLIER_AT_SOURCE
			// - wavelengthMulAtAnchor = braid ? BRAIDED_WAVELENGTH_MULTIPLIER_AT_ANCHOR : MEANDERING_WAVELENGTH_MULTIPLIER_AT_ANCHOR
			// - Y = Math.Pow(distanceFromSource / STREAM_SCALING_ANCHOR_LENGTH, power)
			// - interpolatedWavelength = wavelengthMulAtSource + Y * (wavelengthMulAtAnchor - wavelengthMulAtSource)
			// - finalWavelength = interpolatedWidth * interpolatedWavelength
			float wavelengthScalingPower = isBraided ? WatershedsConfigAccess.BRAIDED_WAVELENGTH_SCALING_POWER : WatershedsConfigAccess.MEANDERING_WAVELENGTH_SCALING_POWER;
			float wavelengthMulAtSource = isBraided ? WatershedsConfigAccess.BRAIDED_WAVELENGTH_MULTIPLIER_AT_SOURCE : WatershedsConfigAccess.MEANDERING_WAVELENGTH_MULTIPLIER_AT_SOURCE;
			float wavelengthMulAtAnchor = isBraided ? WatershedsConfigAccess.BRAIDED_WAVELENGTH_MULTIPLIER_AT_ANCHOR : WatershedsConfigAccess.MEANDERING_WAVELENGTH_MULTIPLIER_AT_ANCHOR;
			float wavelengthScalingParameter = System.MathF.Pow(linearInterpolationRatio, wavelengthScalingPower);
			float interpolatedWavelength = wavelengthMulAtSource + wavelengthScalingParameter * (wavelengthMulAtAnchor - wavelengthMulAtSource);
			
			// This width-times-multiplier product is the sine wavelength in world units. It must
			// match CalculateWavelengthAtArcLength so the oxbow gap test uses the same wavelength
			// that drew the bends.
			float perpendicularBendForce = interpolatedWidth * interpolatedWavelength;

			// Lateral amplitude from omega and wavelength
			float bendForce = meanderFactor * perpendicularBendForce / System.MathF.Tau;

			// Calculate local arc-length and add to cached cumulative
			float localArcLength = System.Numerics.Vector2.Distance(points[i - 1], points[i]);
			// Arc length is summed over the input points of this pass, so the phase stays
			// continuous along the path even when point spacing is uneven.
			arcLengthCached += localArcLength;

			// Calculate tangent at this point
			System.Numerics.Vector2 tangent = MeanderingMath.CalculateTangent(points, pointsLength, i, tangentSearchPoints);
			System.Numerics.Vector2 bitangent = MeanderingMath.CalculateBitangent(tangent);

			// Use absolute arc-length position to compute sine value
			// A = 2π * B / C where B = accumulated arc-length and C = perpendicularBendForce
			float sineInputCoefficient = perpendicularBendForce > 0.0001f ?
				(System.MathF.Tau * arcLengthCached) / perpendicularBendForce :
				0.0f;
			
			// Shift the phase by half a cycle when the stream direction is flipped
			if (directionFlipped) {
				// Adding π negates the sine, which mirrors every bend to the other side of the
				// path.
				sineInputCoefficient += System.MathF.PI;
			}
			
			float originalSineInput = System.MathF.Sin(sineInputCoefficient);
			
			System.Numerics.Vector2 normalDisplacement = bitangent * (originalSineInput * bendForce);

			// IC (intrinsic curvature) layering
			// 
			// The sine displacement defines the stream's BASELINE bend magnitude - its overall serpentine shape.
			// On top of this, we layer IC-based displacement based on how much the path curves at each point.
			// 
			// Step 1: Calculate curvature at this point
			float intrinsicCurvature = MeanderingMath.CreateCurvatureForPoint(points, pointsLength, i, tangentSearchPoints);

			// Step 2: Compute IC displacement along the bitangent, scaled by the bend amplitude and the configured multiplier
			System.Numerics.Vector2 icDisplacement = bitangent * intrinsicCurvature * bendForce;
			// The curvature term uses the same bendForce as the sine, so the multiplier sets it
			// relative to the baseline amplitude, not in absolute units.
			float icScaleFactor = isBraided ? WatershedsConfigAccess.BRAIDED_CURVATURE_DISPLACEMENT_MULTIPLIER : WatershedsConfigAccess.MEANDERING_CURVATURE_DISPLACEMENT_MULTIPLIER;
			icDisplacement *= icScaleFactor;

			// Step 3: Combine sine baseline + IC-driven variations
			System.Numerics.Vector2 finalDisplacement = normalDisplacement + icDisplacement;

			// Apply displacement to point
			output[i] = points[i] + finalDisplacement;
		}
	}

	/// <summary>
	/// Stage 2: Detects and cuts off the FIRST oxbow loop found.
	/// Searches through path for a loop, cuts it, and returns true to process again.
	/// </summary>
	private static bool DetectAndCutFirstOxbowFound(System.Numerics.Vector2[] path, ref int pathLength, int chunkPointCount, bool isTributary, float streambedWidthAtAnchor, float minimumMainStreamBedWidth, float minimumTributaryBedWidth, bool isBraided) {
		// A non-adjacent pair needs j at most i-2 and i at most length-2, so at least four points
		// are required.
		if (pathLength < 4) {
			return false;
		}

		// Pre-compute arc-lengths and wavelengths per point for efficient oxbow detection
		float[] runningArcLengths = System.Buffers.ArrayPool<float>.Shared.Rent(pathLength);
		float[] pointAmplitudes = System.Buffers.ArrayPool<float>.Shared.Rent(pathLength);
		float[] pointWavelengths = System.Buffers.ArrayPool<float>.Shared.Rent(pathLength);
		try {
			runningArcLengths[0] = 0.0f;
			for (int i = 1; i < pathLength; i++) {
				runningArcLengths[i] = runningArcLengths[i - 1] + System.Numerics.Vector2.Distance(path[i - 1], path[i]);
			}

			float totalArcLength = runningArcLengths[pathLength - 1];
			float maximumAmplitude = 0f;
			// The longest segment is tracked because the grid indexes segments only by their start
			// point.
			float maximumSegmentDistanceSquared = 0f;

			// Compute amplitude and wavelength ONCE per point (cached for O(1) lookup in hot path)
			for (int i = 0; i < pathLength; i++) {
				float streambedWidth = CalculateStreambedWidthFromArcLength(runningArcLengths[i], totalArcLength, chunkPointCount, isTributary, streambedWidthAtAnchor, minimumMainStreamBedWidth, minimumTributaryBedWidth);
				pointAmplitudes[i] = CalculateAmplitudeAtArcLength(runningArcLengths[i], totalArcLength, streambedWidth, chunkPointCount, isBraided);
				pointWavelengths[i] = CalculateWavelengthAtArcLength(runningArcLengths[i], totalArcLength, streambedWidth, chunkPointCount, isBraided);
				maximumAmplitude = System.MathF.Max(maximumAmplitude, pointAmplitudes[i]);
				if (i > 0) {
					float segmentDistanceSquared = System.Numerics.Vector2.DistanceSquared(path[i - 1], path[i]);
					maximumSegmentDistanceSquared = System.MathF.Max(maximumSegmentDistanceSquared, segmentDistanceSquared);
				}
			}

			// Calculate proximity threshold scaled by maximum amplitude
			float proximityMutliplier = isBraided ? WatershedsConfigAccess.BRAIDED_OXBOW_PROXIMITY_THRESHOLD : WatershedsConfigAccess.MEANDERING_OXBOW_PROXIMITY_THRESHOLD;
			float proximityThreshold = proximityMutliplier * maximumAmplitude;
			float segmentCushion = System.MathF.Sqrt(maximumSegmentDistanceSquared);
			// The search radius pads the threshold by twice the longest segment, so segments whose
			// bodies come close but whose start points lie farther apart are still found. For
			// example, a multiplier of 0.5, a maximum amplitude of 8 and a longest segment of 1.5
			// give a radius of 7.
			float searchRadius = proximityThreshold + (segmentCushion * 2.0f);
			float searchRadiusSquared = searchRadius * searchRadius;

			// Minimum arc-length gap, as a fraction of the local wavelength
			float minimumWavelengthArcLengthFraction = isBraided ? WatershedsConfigAccess.BRAIDED_MIN_WAVELENGTH_ARC_LENGTH_FRACTION_FOR_OXBOW_CUTOFF : WatershedsConfigAccess.MEANDERING_MIN_WAVELENGTH_ARC_LENGTH_FRACTION_FOR_OXBOW_CUTOFF;
			// The configured fraction is used as it stands and is multiplied by the average local
			// wavelength in the loop below.
			float minimumWavelengthArcLength = minimumWavelengthArcLengthFraction;

			// Build spatial hash grid for fast localized loop detection
			// This avoids exhaustively searching ALL non-consecutive segment pairs globally
			// Instead, candidates are organized by spatial position, so we only check nearby segments
			float cellSize = searchRadius > 0.001f ? searchRadius : 1f;
			float invCellSize = 1f / cellSize;

			// Build grid: spatial coordinates -> list of segment indices that occupy that cell
			var spatialHashGrid = new System.Collections.Generic.Dictionary<long, System.Collections.Generic.List<int>>();
			for (int i = 0; i < pathLength - 1; i++) {
				int cellX = (int)System.MathF.Floor(path[i].X * invCellSize);
				int cellZ = (int)System.MathF.Floor(path[i].Y * invCellSize);
				// Pack 2D cell coordinates into a single 64-bit key
				long cellKey = ((long)cellX << 32) | (uint)cellZ;

				if (!spatialHashGrid.TryGetValue(cellKey, out var segmentsInCell)) {
					segmentsInCell = new System.Collections.Generic.List<int>();
					spatialHashGrid[cellKey] = segmentsInCell;
				}
				segmentsInCell.Add(i);
			}

			// Check each non-consecutive segment only against nearby segments from the spatial grid
			// This reduces check count from O(n^2) to O(n * k) where k is the number of candidates per segment
			for (int i = 2; i < pathLength - 1; i++) {
				System.Numerics.Vector2 s1Start = path[i];
				System.Numerics.Vector2 s1End = path[i + 1];

				// Determine which grid cell the segment start lies in
				int cellX = (int)System.MathF.Floor(s1Start.X * invCellSize);
				int cellZ = (int)System.MathF.Floor(s1Start.Y * invCellSize);

				// Check this cell and immediate neighbors (3x3 grid)
				for (int dx = -1; dx <= 1; dx++) {
					for (int dz = -1; dz <= 1; dz++) {
						long neighborKey = ((long)(cellX + dx) << 32) | (uint)(cellZ + dz);

						if (spatialHashGrid.TryGetValue(neighborKey, out var candidateSegments)) {
							for (int candidateIdx = 0; candidateIdx < candidateSegments.Count; candidateIdx++) {
								int j = candidateSegments[candidateIdx];

								// Only check segments j where j < i-1 (non-consecutive pair)
								if (j >= i - 1) {
									continue;
								}

								// Quick spatial filter
								float deltaX = s1Start.X - path[j].X;
								float deltaZ = s1Start.Y - path[j].Y;
								float distanceSquaredStartToStart = deltaX * deltaX + deltaZ * deltaZ;
								// Start-to-start distance is only a cheap rejection within the
								// padded radius. The exact segment distance decides below.
								if (distanceSquaredStartToStart > searchRadiusSquared) {
									continue;
								}

								System.Numerics.Vector2 s2Start = path[j];
								System.Numerics.Vector2 s2End = path[j + 1];

								// Arc-length gap filter
								float s1ArcLength = runningArcLengths[i] - runningArcLengths[j];
								float avgWavelength = (pointWavelengths[i] + pointWavelengths[j]) * 0.5f;
								float requiredGap = avgWavelength * minimumWavelengthArcLength;
								// Pairs close in arc length are neighbours on the same bend, not a
								// loop closing on itself, so they are skipped.
								if (s1ArcLength < requiredGap) {
									continue;
								}

								// Use amplitude-scaled threshold instead of fixed threshold
								float maxAmplitude = System.MathF.Max(pointAmplitudes[i], pointAmplitudes[j]);
								// The threshold uses the larger local amplitude of the two points,
								// not the global maximum, so small upstream bends need a closer
								// approach to be cut.
								float scaledProximityThreshold = proximityMutliplier * maxAmplitude;

								// Check if segments are close enough to cut off the oxbow loop
								float segmentDistance = SegmentToSegmentDistance(s1Start, s1End, s2Start, s2End);

								if (segmentDistance <= scaledProximityThreshold) {
									// Cut the loop: move j's end to the intersection, or to the midpoint between s1Start and s2Start
									System.Numerics.Vector2 extension;
									if (LineSegmentsIntersect(s1Start, s1End, s2Start, s2End, out System.Numerics.Vector2 intersection)) {
										extension = intersection;
									} else {
										// Without a true crossing, the joint goes halfway between
										// the two segment starts, which closes the gap without
										// reaching beyond either side.
										extension = (s1Start + s2Start) * 0.5f;
									}

									// Move j+1 to the extended position to cut off the loop
									path[j + 1] = extension;

									// Remove the path between j+1 and i since it's been cut off
									int elementsAfterCut = pathLength - i - 1;
									// The points after i slide down to follow the new joint at
									// j+1. For example, with 10 points, j = 2 and i = 6, points 7
									// to 9 move to 4 to 6 and the length becomes 7.
									System.Array.Copy(path, i + 1, path, j + 2, elementsAfterCut);
									pathLength = j + 2 + elementsAfterCut;

									// Cached arc lengths and grid cells no longer match the path,
									// so the caller must run detection again.
									return true; // Found and cut one oxbow, return to process again
								}
							}
						}
					}
				}
			}
			return false;
		} finally {
			System.Buffers.ArrayPool<float>.Shared.Return(runningArcLengths);
			System.Buffers.ArrayPool<float>.Shared.Return(pointAmplitudes);
			System.Buffers.ArrayPool<float>.Shared.Return(pointWavelengths);
		}
	}

	/// <summary>
	/// This formula matches the wavelength in stage 1 but positions points by measured arc length
	/// rather than by index.
	/// </summary>
	private static float CalculateWavelengthAtArcLength(float arcLength, float totalArcLength, float streambedWidth, int chunkPointCount, bool isBraided) {
		float arcLengthRatio = totalArcLength > 0.0001f ? arcLength / totalArcLength : 0f;
		float arcLengthDistanceFromMouth = arcLengthRatio * (float)chunkPointCount;
		float arcLengthDistanceFromSource = (float)chunkPointCount - arcLengthDistanceFromMouth;
		float linearInterpolationRatio = arcLengthDistanceFromSource / (float)WatershedsConfigAccess.STREAM_SCALING_ANCHOR_LENGTH;

		float wavelengthScalingPower = isBraided ? WatershedsConfigAccess.BRAIDED_WAVELENGTH_SCALING_POWER : WatershedsConfigAccess.MEANDERING_WAVELENGTH_SCALING_POWER;
		float wavelengthMulAtSource = isBraided ? WatershedsConfigAccess.BRAIDED_WAVELENGTH_MULTIPLIER_AT_SOURCE : WatershedsConfigAccess.MEANDERING_WAVELENGTH_MULTIPLIER_AT_SOURCE;
		float wavelengthMulAtAnchor = isBraided ? WatershedsConfigAccess.BRAIDED_WAVELENGTH_MULTIPLIER_AT_ANCHOR : WatershedsConfigAccess.MEANDERING_WAVELENGTH_MULTIPLIER_AT_ANCHOR;
		
		float wavelengthScalingParameter = System.MathF.Pow(linearInterpolationRatio, wavelengthScalingPower);
		float interpolatedWavelength = wavelengthMulAtSource + wavelengthScalingParameter * (wavelengthMulAtAnchor - wavelengthMulAtSource);
		return streambedWidth * interpolatedWavelength;
	}

	private static float CalculateAmplitudeAtArcLength(float arcLength, float totalArcLength, float streambedWidth, int chunkPointCount, bool isBraided) {
		float arcLengthRatio = totalArcLength > 0.0001f ? arcLength / totalArcLength : 0f;
		float arcLengthDistanceFromMouth = arcLengthRatio * (float)chunkPointCount;
		float arcLengthDistanceFromSource = (float)chunkPointCount - arcLengthDistanceFromMouth;
		float linearInterpolationRatio = arcLengthDistanceFromSource / (float)WatershedsConfigAccess.STREAM_SCALING_ANCHOR_LENGTH;

		float sinuosityScalingPower = isBraided ? WatershedsConfigAccess.BRAIDED_SINUOSITY_SCALING_POWER : WatershedsConfigAccess.MEANDERING_SINUOSITY_SCALING_POWER;
		float sinuosityAtSource = isBraided ? WatershedsConfigAccess.BRAIDED_SINUOSITY_AT_SOURCE : WatershedsConfigAccess.MEANDERING_SINUOSITY_AT_SOURCE;
		float sinuosityAtAnchor = isBraided ? WatershedsConfigAccess.BRAIDED_SINUOSITY_AT_ANCHOR : WatershedsConfigAccess.MEANDERING_SINUOSITY_AT_ANCHOR;
		
		float scalingParameter = System.MathF.Pow(linearInterpolationRatio, sinuosityScalingPower);
		float interpolatedSinuosity = sinuosityAtSource + scalingParameter * (sinuosityAtAnchor - sinuosityAtSource);
		float meanderFactor = MeanderingMath.DeriveOmegaFromSinuosity(interpolatedSinuosity);

		float wavelengthScalingPower = isBraided ? WatershedsConfigAccess.BRAIDED_WAVELENGTH_SCALING_POWER : WatershedsConfigAccess.MEANDERING_WAVELENGTH_SCALING_POWER;
		float wavelengthMulAtSource = isBraided ? WatershedsConfigAccess.BRAIDED_WAVELENGTH_MULTIPLIER_AT_SOURCE : WatershedsConfigAccess.MEANDERING_WAVELENGTH_MULTIPLIER_AT_SOURCE;
		float wavelengthMulAtAnchor = isBraided ? WatershedsConfigAccess.BRAIDED_WAVELENGTH_MULTIPLIER_AT_ANCHOR : WatershedsConfigAccess.MEANDERING_WAVELENGTH_MULTIPLIER_AT_ANCHOR;
		
		float wavelengthScalingParameter = System.MathF.Pow(linearInterpolationRatio, wavelengthScalingPower);
		float interpolatedWavelength = wavelengthMulAtSource + wavelengthScalingParameter * (wavelengthMulAtAnchor - wavelengthMulAtSource);
		float perpendicularBendForce = streambedWidth * interpolatedWavelength;

		// Amplitude is omega times the wavelength over 2π, the same bendForce as in stage 1.
		return meanderFactor * perpendicularBendForce / System.MathF.Tau;
	}

	private static float CalculateStreambedWidthFromArcLength(float arcLengthFromMouth, float totalArcLength, int chunkPointCount, bool isTributary, float streambedWidthAtAnchor, float minimumMainStreamBedWidth, float minimumTributaryBedWidth) {
		float arcLengthRatio = totalArcLength > 0.0001f ? arcLengthFromMouth / totalArcLength : 0f;
		// This is the same taper as stage 1: the width is the minimum at the source and reaches
		// the anchor width at the anchor length from the source.
		float arcLengthDistanceFromSource = (1f - arcLengthRatio) * (float)chunkPointCount;
		float linearInterpolationRatio = arcLengthDistanceFromSource / (float)WatershedsConfigAccess.STREAM_SCALING_ANCHOR_LENGTH;
		
		float minimumBedWidth = isTributary ? minimumTributaryBedWidth : minimumMainStreamBedWidth;
		return minimumBedWidth + linearInterpolationRatio * (streambedWidthAtAnchor - minimumBedWidth);
	}

	/// <summary>
	/// Helper: Calculates intersection of two line segments, or returns false if parallel/no intersection.
	/// </summary>
	public static bool LineSegmentsIntersect(System.Numerics.Vector2 p1, System.Numerics.Vector2 p2, System.Numerics.Vector2 p3, System.Numerics.Vector2 p4, out System.Numerics.Vector2 intersection) {
		intersection = System.Numerics.Vector2.Zero;

		// d is the cross product of the two directions. Near zero means parallel or collinear, and
		// no unique crossing exists.
		float d = (p4.Y - p3.Y) * (p2.X - p1.X) - (p4.X - p3.X) * (p2.Y - p1.Y);
		if (System.Math.Abs(d) < 0.0001f) {
			return false; // Parallel or collinear
		}

		float t = ((p4.X - p3.X) * (p1.Y - p3.Y) - (p4.Y - p3.Y) * (p1.X - p3.X)) / d;
		float u = ((p2.X - p1.X) * (p1.Y - p3.Y) - (p2.Y - p1.Y) * (p1.X - p3.X)) / d;

		// t and u are the positions along each segment, and both must be in [0, 1] for the
		// crossing to lie on both segments. The crossing point is built from t on the first
		// segment.
		if (t >= 0 && t <= 1 && u >= 0 && u <= 1) {
			intersection = new System.Numerics.Vector2(p1.X + t * (p2.X - p1.X), p1.Y + t * (p2.Y - p1.Y));
			return true;
		}

		return false;
	}

	/// <summary>
	/// Helper: Calculates minimum distance between two line segments (0 if they intersect).
	/// </summary>
	public static float SegmentToSegmentDistance(System.Numerics.Vector2 seg1Start, System.Numerics.Vector2 seg1End,
		System.Numerics.Vector2 seg2Start, System.Numerics.Vector2 seg2End) {
		// If segments intersect, distance is 0
		if (LineSegmentsIntersect(seg1Start, seg1End, seg2Start, seg2End, out System.Numerics.Vector2 intersection)) {
			return 0;
		}

		// Otherwise, find minimum distance between line and endpoints of other segment
		float dist1 = PointToSegmentDistance(seg1Start, seg2Start, seg2End);
		float dist2 = PointToSegmentDistance(seg1End, seg2Start, seg2End);
		float dist3 = PointToSegmentDistance(seg2Start, seg1Start, seg1End);
		float dist4 = PointToSegmentDistance(seg2End, seg1Start, seg1End);

		return System.MathF.Min(System.MathF.Min(dist1, dist2), System.MathF.Min(dist3, dist4));
	}

	/// <summary>
	/// Helper: Calculates distance from a point to a line segment.
	/// </summary>
	private static float PointToSegmentDistance(System.Numerics.Vector2 point, System.Numerics.Vector2 segStart,
		System.Numerics.Vector2 segEnd) {
		System.Numerics.Vector2 segment = segEnd - segStart;
		System.Numerics.Vector2 toPoint = point - segStart;

		float segmentLengthSquared = segment.LengthSquared();
		// A near-zero-length segment is treated as a point so the projection does not divide by
		// zero.
		if (segmentLengthSquared < 0.0001f) {
			return System.Numerics.Vector2.Distance(point, segStart);
		}

		float t = System.Numerics.Vector2.Dot(toPoint, segment) / segmentLengthSquared;
		// Clamping keeps the closest point on the segment instead of the infinite line.
		t = System.Math.Clamp(t, 0.0f, 1.0f);

		System.Numerics.Vector2 closestPoint = segStart + t * segment;
		return System.Numerics.Vector2.Distance(point, closestPoint);
	}

	/// <summary>
	/// Smooths the path: for each sample, computes an inverse-distance weighted average
	/// of its neighbors, then blends with the original point.
	/// Operates on the path array directly and outputs to a separate buffer.
	/// </summary>
	public static void SmoothPathInto(System.Numerics.Vector2[] path, int pathLength, System.Numerics.Vector2[] outputBuffer, int windowRadius, float strength) {
		// Short paths, a zero radius or zero strength copy the input through, so the caller's swap
		// still finds a full path in the output.
		if (pathLength < 3 || windowRadius < 1 || strength <= 0.0f) {
			System.Array.Copy(path, outputBuffer, pathLength);
			return;
		}

		strength = System.Math.Clamp(strength, 0.0f, 1.0f);

		// First and last points stay fixed
		outputBuffer[0] = path[0];
		outputBuffer[pathLength - 1] = path[pathLength - 1];

		for (int i = 1; i < pathLength - 1; i++) {
			System.Numerics.Vector2 neighborSum = System.Numerics.Vector2.Zero;
			float weightSum = 0.0f;

			for (int offset = -windowRadius; offset <= windowRadius; offset++) {
				int neighborIndex = i + offset;
				// Windows near the ends are cut short, and the remaining weights are still
				// normalised by weightSum.
				if (neighborIndex < 0 || neighborIndex >= pathLength) {
					continue;
				}

				float distance = System.MathF.Abs((float)offset);
				// Weights fall as 1/(1+offset): the centre gets 1, its neighbours 0.5, then 0.33.
				// Near points dominate, so sharp bends soften without collapsing.
				float weight = 1.0f / (1.0f + distance);
				neighborSum += path[neighborIndex] * weight;
				weightSum += weight;
			}

			System.Numerics.Vector2 smoothedPoint = neighborSum / weightSum;
			// Strength lerps between the point and its weighted average, so 1 gives the full
			// average and 0.5 gives halfway.
			outputBuffer[i] = System.Numerics.Vector2.Lerp(path[i], smoothedPoint, strength);
		}
	}

	/// <summary>
	/// Blends meandered points back toward the original path in areas with high height differences.
	/// Samples the original path at the same arc-length progression as the meandered points,
	/// then uses the height callback to determine terrain steepness, blending back with a configured
	/// strength and power curve to prevent extreme displacement in dangerous terrain.
	/// </summary>
	private static void BlendToOriginalInSteepTerrain(System.Numerics.Vector2[] meanderedPoints, int pointsLength, System.Numerics.Vector2[] output, System.Numerics.Vector2[] originalBezierPoints, System.Func<System.Numerics.Vector2, float> heightDifferenceCallback, bool isBraided) {
		float blendStrength = isBraided ? WatershedsConfigAccess.BRAIDED_STEEP_TERRAIN_BLEND_STRENGTH : WatershedsConfigAccess.MEANDERING_STEEP_TERRAIN_BLEND_STRENGTH;
		float blendThreshold = isBraided ? WatershedsConfigAccess.BRAIDED_STEEP_TERRAIN_HEIGHT_THRESHOLD : WatershedsConfigAccess.MEANDERING_STEEP_TERRAIN_HEIGHT_THRESHOLD;
		float blendPower = isBraided ? WatershedsConfigAccess.BRAIDED_STEEP_TERRAIN_BLEND_POWER : WatershedsConfigAccess.MEANDERING_STEEP_TERRAIN_BLEND_POWER;
		// Without a height callback or at least two original points there is nothing to blend
		// against, so the points are copied as they are.
		if (blendStrength <= 0.0f || blendThreshold <= 0.0f || heightDifferenceCallback == null || originalBezierPoints == null || originalBezierPoints.Length < 2) {
			System.Array.Copy(meanderedPoints, output, pointsLength);
			return;
		}

		float runningArcLength = 0.0f;

		output[0] = meanderedPoints[0];
		// Endpoints are copied unchanged, so height never moves the mouth or the source.
		output[pointsLength - 1] = meanderedPoints[pointsLength - 1];

		for (int i = 1; i < pointsLength - 1; i++) {
			float localArcLength = System.Numerics.Vector2.Distance(meanderedPoints[i - 1], meanderedPoints[i]);
			runningArcLength += localArcLength;

			float heightDifference = heightDifferenceCallback(meanderedPoints[i]);
			// Height differences are normalised by the threshold and clamped, so anything at or
			// above the threshold gets the full strength. Negative differences give no blend.
			float normalizedHeightDifference = System.Math.Clamp(heightDifference / blendThreshold, 0.0f, 1.0f);
			float blendFactor = System.MathF.Pow(normalizedHeightDifference, blendPower);
			float scaledBlendFactor = blendFactor * blendStrength;

			// Blend factors near zero skip the arc-length walk over the original path, which costs
			// a full pass per point.
			if (scaledBlendFactor > 0.001f) {
				// Sample the original path at the same arc-length progression
				System.Numerics.Vector2 originalPoint = FindPointAtArcLength(originalBezierPoints, runningArcLength);

				// Blend between meandered point and original point based on height difference
				output[i] = System.Numerics.Vector2.Lerp(meanderedPoints[i], originalPoint, scaledBlendFactor);
			} else {
				output[i] = meanderedPoints[i];
			}
		}
	}

	/// <summary>
	/// Smoothly tapers meandered displacement back to the original trajectory near the mouth (downstream end) of the chunk. Works by walking the meandered
	/// path, accumulating arc-length from the mouth, and lerping each meandered point back toward its matching original-path point using a powered
	/// smoothstep weight that is 0 at the mouth (full pull-in) and 1 at fadeDistance arc-length (no pull-in). The first point is locked to the start of the
	/// original path. This keeps the chunk edge close to the original chord so the path still meets downstream reaches, while interior points keep their
	/// full meandering amplitude.
	/// </summary>
	private static void BlendToOriginalNearMouth(System.Numerics.Vector2[] meanderedPoints, int pointsLength, System.Numerics.Vector2[] output, System.Numerics.Vector2[] originalBezierPoints, float fadeDistance, bool isBraided) {
		if (fadeDistance <= 0.0f || originalBezierPoints == null || originalBezierPoints.Length < 2) {
			System.Array.Copy(meanderedPoints, output, pointsLength);
			return;
		}

		float mouthFadeExponent = isBraided ? WatershedsConfigAccess.BRAIDED_MOUTH_FADE_EXPONENT : WatershedsConfigAccess.MEANDERING_MOUTH_FADE_EXPONENT;

		float accumulatedArcLength = 0.0f;
		// The first point is snapped to the original start, not blended, so the mouth always meets
		// downstream reaches exactly.
		output[0] = originalBezierPoints[0];

		for (int i = 1; i < pointsLength; i++) {
			float localSegmentLength = System.Numerics.Vector2.Distance(meanderedPoints[i - 1], meanderedPoints[i]);
			accumulatedArcLength += localSegmentLength;

			if (accumulatedArcLength < fadeDistance) {
				System.Numerics.Vector2 originalPoint = FindPointAtArcLength(originalBezierPoints, accumulatedArcLength);
				float rawFadeWeight = accumulatedArcLength / fadeDistance;
				// Configurable exponent shapes how long the pull toward the original trajectory lasts
				float poweredWeight = System.MathF.Pow(rawFadeWeight, mouthFadeExponent);
				// The smoothstep 3p²-2p³ gives a weight with zero slope at both ends, so there is
				// no kink where the fade starts or stops. For example, a raw weight of 0.5 with an
				// exponent of 2 gives p = 0.25 and a weight of about 0.156.
				float fadeWeight = poweredWeight * poweredWeight * (3.0f - 2.0f * poweredWeight);
				output[i] = System.Numerics.Vector2.Lerp(originalPoint, meanderedPoints[i], fadeWeight);
			} else {
				output[i] = meanderedPoints[i];
			}
		}
	}

	/// <summary>
	/// Mirrors BlendToOriginalNearMouth at the head (upstream end) of the chunk: tapers meandered displacement back to the original trajectory near the
	/// source edge so the head of the path also meets upstream reaches instead of drifting outside the chunk edge.
	/// Walks the meandered points backward (head -> tail), accumulates arc length from the head, and lerps each meandered point back toward its matching
	/// original-path point using a powered smoothstep weight that is 0 at the head (full pull-in) and 1 at fadeDistance arc length (no pull-in).
	/// </summary>
	private static void BlendToOriginalNearSource(System.Numerics.Vector2[] meanderedPoints, int pointsLength, System.Numerics.Vector2[] output, System.Numerics.Vector2[] originalBezierPoints, float fadeDistance, bool isBraided) {
		if (fadeDistance <= 0.0f || originalBezierPoints == null || originalBezierPoints.Length < 2) {
			System.Array.Copy(meanderedPoints, output, pointsLength);
			return;
		}

		// Lock the last point to the original chord end so the head of the path lines up with the original path
		output[pointsLength - 1] = originalBezierPoints[originalBezierPoints.Length - 1];

		float accumulatedArcLength = 0.0f;
		for (int i = pointsLength - 2; i >= 0; i--) {
			// The walk measures the points produced by the mouth stage, so near-mouth points
			// inside both fade distances are pulled in twice.
			float localSegmentLength = System.Numerics.Vector2.Distance(meanderedPoints[i + 1], meanderedPoints[i]);
			accumulatedArcLength += localSegmentLength;

			if (accumulatedArcLength < fadeDistance) {
				System.Numerics.Vector2 originalPoint = FindPointAtArcLengthFromEnd(originalBezierPoints, accumulatedArcLength);
				float rawFadeWeight = accumulatedArcLength / fadeDistance;
				// Configurable exponent shapes how long the pull toward the original trajectory lasts
				float poweredWeight = System.MathF.Pow(rawFadeWeight, isBraided ? WatershedsConfigAccess.BRAIDED_SOURCE_FADE_EXPONENT : WatershedsConfigAccess.MEANDERING_SOURCE_FADE_EXPONENT);
				float fadeWeight = poweredWeight * poweredWeight * (3.0f - 2.0f * poweredWeight);
				output[i] = System.Numerics.Vector2.Lerp(originalPoint, meanderedPoints[i], fadeWeight);
			} else {
				output[i] = meanderedPoints[i];
			}
		}
	}

	/// <summary>
	/// Walks the points array in reverse and returns the point that has accumulated at least targetArcLength from the end (point[Length-1]).
	/// Used by BlendToOriginalNearSource to sample the matching original-trajectory position when blending near the head.
	/// </summary>
	private static System.Numerics.Vector2 FindPointAtArcLengthFromEnd(System.Numerics.Vector2[] points, float targetArcLength) {
		if (points.Length < 2) {
			return points[points.Length - 1];
		}

		float accumulatedArcLength = 0.0f;
		for (int i = points.Length - 1; i > 0; i--) {
			float localSegmentLength = System.Numerics.Vector2.Distance(points[i], points[i - 1]);
			float nextAccumulated = accumulatedArcLength + localSegmentLength;
			// The walk stops at the first segment that reaches the target and interpolates within
			// it. Targets beyond the total length return the first point.
			if (nextAccumulated >= targetArcLength) {
				float overshoot = targetArcLength - accumulatedArcLength;
				float fraction = localSegmentLength > 0.0001f ? overshoot / localSegmentLength : 0.0f;
				return System.Numerics.Vector2.Lerp(points[i], points[i - 1], fraction);
			}
			accumulatedArcLength = nextAccumulated;
		}

		return points[0];
	}

	/// <summary>
	/// Finds the point on the path at the specified arc-length distance from the start.
	/// Walks through the path segments until accumulated arc-length reaches the target.
	/// </summary>
	private static System.Numerics.Vector2 FindPointAtArcLength(System.Numerics.Vector2[] points, float targetArcLength) {
		if (points.Length < 2) {
			return points[0];
		}

		float accumulatedArcLength = 0.0f;
		for (int i = 1; i < points.Length; i++) {
			float localSegmentLength = System.Numerics.Vector2.Distance(points[i - 1], points[i]);
			float nextAccumulatedArcLength = accumulatedArcLength + localSegmentLength;

			// Targets at or below zero return the first point, and targets beyond the total length
			// return the last point.
			if (nextAccumulatedArcLength >= targetArcLength) {
				// Target arc-length is within this segment - interpolate
				float overshoot = targetArcLength - accumulatedArcLength;
				float fraction = localSegmentLength > 0.0001f ? overshoot / localSegmentLength : 0.0f;
				return System.Numerics.Vector2.Lerp(points[i - 1], points[i], fraction);
			}

			accumulatedArcLength = nextAccumulatedArcLength;
		}

		// If we've reached the end, return the last point
		return points[points.Length - 1];
	}

    /// <summary>
    /// Timings accumulate across calls, so one profile can total several paths. The same object
    /// must not be shared between threads.
    /// </summary>
    public class MeanderingProfile {
		public double SineGenerationTimeMs { get; set; }
		public double BitangentDisplacementTimeMs { get; set; }
		public double OxbowCutoffTimeMs { get; set; }
		public double SmoothingTimeMs { get; set; }
	}
}
