/*
 * Bundles a Slope with two integers, HeightRange and SampleCount, as one immutable value.
 */
namespace Watersheds.WorldGen.Terrain;

using Watersheds.WorldGen.WatershedGenerationPipeline.SlopeSampleStages;

/// <summary>
/// As a record struct, two results are equal when all three fields are equal.
/// </summary>
public readonly record struct MultiResolutionSlopeResult(Slope Slope, int HeightRange, int SampleCount);
