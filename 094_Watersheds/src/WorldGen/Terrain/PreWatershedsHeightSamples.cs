/*
 * Bundles height samples keyed by map coordinate with summary terrain statistics into one
 * immutable value.
 */
using System.Collections.Generic;
using Watersheds.WorldGen.Coordinates;

namespace Watersheds.WorldGen.Terrain;

/// <summary>
/// Copies share one dictionary instance, and record equality compares that dictionary by reference,
/// not contents.
/// </summary>
public readonly record struct PreWatershedsHeightSamples(Dictionary<MapCoordinate, int> HeightSamples, int MedianHeight, int HeightRange, float RoughnessRMSE, bool IsTerrainRough, MapCoordinate LowestHeightPoint);
