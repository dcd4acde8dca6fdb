using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Watersheds.WorldGen.Coordinates;

namespace Watersheds.WorldGen.Terrain
{
    /// <summary>
    /// Calculates terrain roughness (RMSE) for walkability heat map generation.
    /// Uses plane fitting via Normal Equations + Cramer's Rule for zero-allocation performance.
    /// </summary>
    public static class TerrainRoughnessCalculator
    {
        private const int MIN_SAMPLES_FOR_PLANE = 3;
        private const double SINGULARITY_THRESHOLD = 1e-10;

        /// <summary>
        /// Calculates RMSE (Root Mean Square Error) from a region of terrain points.
        /// Fits a plane z = ax + by + c to the data and calculates residual error.
        /// 
        /// Mathematical Foundation: Ordinary Least Squares (OLS) via Normal Equations
        /// For regularly spaced grids (3x3, 5x5), this is deterministic and efficient.
        /// 
        /// Optimizations:
        /// 1. Zero-copy: Direct parameter access (no intermediate List/Array creation)
        /// 2. Cramer's Rule for 2x2 system (explicit determinant, no generic solver overhead)
        /// 3. Local variable calculation (merged mean + accumulation into single pass)
        /// 4. Zero allocation (all calculations on stack, no GC pressure)
        /// 
        /// O(N) complexity where N = sample count
        /// </summary>
        /// <param name="worldCoordinates">Array of MapCoordinates (from MapArrayCache)</param>
        /// <param name="heights">Array of heightmap values corresponding to each coordinate</param>
        /// <returns>RMSE value (residual error in blocks). Lower = smoother. </returns>
        public static float CalculateRoughnessRMSE(MapCoordinate[] worldCoordinates, int[] heights)
        {
            // Missing input counts as perfectly smooth rather than an error.
            if (worldCoordinates == null || heights == null)
                return 0f;

            // Heights are matched to coordinates by index, so a length mismatch would pair the
            // wrong samples.
            if (worldCoordinates.Length != heights.Length)
                throw new ArgumentException("Coordinate and height arrays must have the same length");

            int n = worldCoordinates.Length;
            // Fewer than three points always fit a plane exactly, so the roughness is reported as
            // zero.
            if (n < MIN_SAMPLES_FOR_PLANE)
                return 0f;  // Not enough points to fit a plane

            // Step 1: Calculate means in a single pass (accumulation)
            double sumX = 0, sumZ = 0, sumH = 0;
            for (int i = 0; i < n; i++)
            {
                sumX += worldCoordinates[i].X;
                sumZ += worldCoordinates[i].Z;
                sumH += heights[i];
            }

            double xMean = sumX / n;
            double zMean = sumZ / n;
            double hMean = sumH / n;

            // Step 2: Calculate centered components for normal equations
            double sxx = 0, szz = 0, sxz = 0, sxh = 0, szh = 0;
            // Centring on the means removes the intercept c from the system, leaving a 2x2 system
            // for the slopes only.
            for (int i = 0; i < n; i++)
            {
                double mapX = worldCoordinates[i].X - xMean;
                double mapZ = worldCoordinates[i].Z - zMean;
                double dh = heights[i] - hMean;

                sxx += mapX * mapX;
                szz += mapZ * mapZ;
                sxz += mapX * mapZ;
                sxh += mapX * dh;
                szh += mapZ * dh;
            }

            // Step 3: Solve normal equations using Cramer's Rule
            // System: [Sxx  Sxz] [a]   [Sxh]
            //         [Sxz  Szz] [b] = [Szh]
            
            double determinant = (sxx * szz) - (sxz * sxz);

            // Handle singularity (degenerate case where all points lie on a line)
            if (Math.Abs(determinant) < SINGULARITY_THRESHOLD)
                return CalculateFallbackRoughness(heights, hMean, n);

            // The fitted plane passes through the mean point, so the residuals below need only the
            // slopes a and b.
            double a = ((szz * sxh) - (sxz * szh)) / determinant;
            double b = ((sxx * szh) - (sxz * sxh)) / determinant;

            // Step 4: Calculate RMSE from residuals
            double sumSquaredError = 0;
            for (int i = 0; i < n; i++)
            {
                double mapX = worldCoordinates[i].X - xMean;
                double mapZ = worldCoordinates[i].Z - zMean;
                double dh = heights[i] - hMean;

                // Predicted height from plane equation
                double predicted = a * mapX + b * mapZ;
                
                // Residual (error from plane)
                double residual = dh - predicted;
                
                // Accumulate squared error
                sumSquaredError += residual * residual;
            }

            // RMSE = sqrt(sum of squared errors / n)
            double rmse = Math.Sqrt(sumSquaredError / n);
            
            // For a 3x3 grid with heights 0,0,0 / 0,9,0 / 0,0,0, the slopes are zero and the mean
            // is 1, so the RMSE is sqrt(72/9) ≈ 2.83.
            return (float)rmse;
        }

        /// <summary>
        /// Convenience overload: Calculates RMSE from a dictionary of coordinate-height pairs.
        /// </summary>
        public static float CalculateRoughnessRMSE(Dictionary<MapCoordinate, int> heightSamples)
        {
            // Dictionary keys are unique, so duplicate coordinates cannot reach the array overload
            // from here.
            if (heightSamples == null || heightSamples.Count < MIN_SAMPLES_FOR_PLANE)
                return 0f;

            int count = heightSamples.Count;
            var worldCoords = new MapCoordinate[count];
            var heights = new int[count];

            int idx = 0;
            // Keys and values are copied in the same pass, so their indices stay paired.
            foreach (var kvp in heightSamples)
            {
                worldCoords[idx] = kvp.Key;
                heights[idx] = kvp.Value;
                idx++;
            }

            return CalculateRoughnessRMSE(worldCoords, heights);
        }

        /// <summary>
        /// Fallback roughness calculation when plane fitting is singular.
        /// Returns residual error from best-fit horizontal line.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static float CalculateFallbackRoughness(int[] heights, double hMean, int n)
        {
            double sumSquaredError = 0;
            for (int i = 0; i < n; i++)
            {
                double residual = heights[i] - hMean;
                sumSquaredError += residual * residual;
            }
            // This equals the population standard deviation of the heights. For heights 1, 3 and 5
            // it is sqrt(8/3) ≈ 1.63.
            return (float)Math.Sqrt(sumSquaredError / n);
        }

        /// <summary>
        /// Calculates if terrain is "too rough" for walkability.
        /// Used to determine consolidated trail heat value.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool IsTerrainTooRough(float roughnessRMSE, float threshold)
        {
            // The boundary is inclusive, so a value exactly equal to the threshold counts as too
            // rough.
            return roughnessRMSE >= threshold;
        }
    }
}
