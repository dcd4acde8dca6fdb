using System;
using System.Linq;
using Vintagestory.API.MathTools;
using Vintagestory.ServerMods;
using Vintagestory.ServerMods.NoObf;
using Watersheds.WorldGen.Coordinates;

namespace Watersheds.WorldGen.Terrain
{
	/// <summary>
	/// Holds blended noise amplitudes and thresholds for the four chunk corners, so terrain inside
	/// the chunk can be interpolated between them.
	/// </summary>
	public struct TerrainOctaves
	{
		// Terrain octaves (one set for each corner of the chunk)
		public double[] octNoiseX0;
		public double[] octNoiseX1;
		public double[] octNoiseX2;
		public double[] octNoiseX3;
		public double[] octThX0;
		public double[] octThX1;
		public double[] octThX2;
		public double[] octThX3;
		public LerpedWeightedIndex2DMap landLerpMap;

		/// <summary>
		/// Corner order is X0 at the base, X1 at +X, X2 at +Z and X3 at +X+Z, each offset by
		/// chunkPixelSize in lerp-map space.
		/// </summary>
		public TerrainOctaves(LerpedWeightedIndex2DMap landLerpMap, float chunkPixelSize, Mapping.MapCoordinateFloat baseRegionChunk, int numberOfOctaves, LandformsWorldProperty landforms)
		{
			// Every corner array has exactly numberOfOctaves entries, so each landform must define
			// at least that many octaves and thresholds.
			var noiseResultOct = GetInterpolatedOctaves(landLerpMap[baseRegionChunk.X, baseRegionChunk.Z], numberOfOctaves, landforms);
			
			octNoiseX0 = noiseResultOct.octNoise;
			octThX0 = noiseResultOct.octTh;

			noiseResultOct = GetInterpolatedOctaves(landLerpMap[baseRegionChunk.X + chunkPixelSize, baseRegionChunk.Z], numberOfOctaves, landforms);
			
			octNoiseX1 = noiseResultOct.octNoise;
			octThX1 = noiseResultOct.octTh;

			noiseResultOct = GetInterpolatedOctaves(landLerpMap[baseRegionChunk.X, baseRegionChunk.Z + chunkPixelSize], numberOfOctaves, landforms);
			
			octNoiseX2 = noiseResultOct.octNoise;
			octThX2 = noiseResultOct.octTh;

			noiseResultOct = GetInterpolatedOctaves(landLerpMap[baseRegionChunk.X + chunkPixelSize, baseRegionChunk.Z + chunkPixelSize], numberOfOctaves, landforms);
			
			octNoiseX3 = noiseResultOct.octNoise;
			octThX3 = noiseResultOct.octTh;

			this.landLerpMap = landLerpMap;
		}
		
		/// <summary>
		/// Returns interpolated terrain octaves from surrounding landforms.  A lerp map takes a 2D world coordinate and returns up to 4 weighted indices.
		/// Each weighted index represents a map index and a weight, used to lerp between the surrounding landforms when generating terrain.
		/// </summary>
		private static (double[] octNoise, double[] octTh) GetInterpolatedOctaves(WeightedIndex[] indices, int terrainGenOctaves, LandformsWorldProperty worldLandforms)
		{
			// One output slot per octave; an empty indices array leaves every slot at zero.
			var interpOctNoise = new double[terrainGenOctaves];
			var interpOctTh = new double[terrainGenOctaves];

			for (int oct = 0; oct < terrainGenOctaves; oct++)
			{
				double noiseOctSum = 0;
				double thOctSum = 0;
				for (int i = 0; i < indices.Length; i++)
				{
					var landform = worldLandforms.LandFormsByIndex[indices[i].Index];
					// Each octave is a weighted sum, so the result stays within the landforms'
					// range only when the weights add up to 1. With weights 0.75 and 0.25 and
					// amplitudes 0.4 and 0.8, the result is 0.5.
					noiseOctSum += landform.TerrainOctaves[oct] * indices[i].Weight;
					thOctSum += landform.TerrainOctaveThresholds[oct] * indices[i].Weight;
				}
				interpOctNoise[oct] = noiseOctSum;
				interpOctTh[oct] = thOctSum;
			}
			return (interpOctNoise, interpOctTh);
		}
	}
}
