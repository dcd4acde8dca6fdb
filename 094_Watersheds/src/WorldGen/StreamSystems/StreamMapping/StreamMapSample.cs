/*
 * Plain data records for stream mapping. The first holds one sample's position, layer, bank
 * points, distances, displacements, blend alphas and flow direction. A variant also carries the
 * stream it was taken from, and the last holds noise settings for stream shape.
 */
using System.Text.Json.Serialization;
using Watersheds.WorldGen.Coordinates;

namespace Watersheds.WorldGen.StreamSystems.StreamMapping;

public record StreamMapSample
{
    public WorldMapCoordinate worldCoordinate;
    public StreamLayerType streamLayer;

    /// <summary>
    /// These three are nullable, so they may be left unset.
    /// </summary>
    public WorldMapCoordinate? nearestPointOnCurveLine;
    public WorldMapCoordinate? nearestLeftBankPoint;
    public WorldMapCoordinate? nearestRightBankPoint;
    public float blockDistanceFromCentreStreamLine;

    public float regionBasedDisplacement;
    public float slopeBasedDisplacement;
    public float totalHeightDisplacement;

    public float streamInfluenceOnTerrain;

    public float bedAlpha;
    public float bankAlpha;
    public float valleyAlpha;

    public float WidthFactor;

    public float streamMouthFade;
    public float bedInfluenceModifier;
    public float bankInfluenceModifier;

    public int nearestCurvePointIndex;
    public float maxSteepnessNearby;

    public WorldMapCoordinate? flowDirection;

    public bool isFromTributary;
}

/// <summary>
/// Records compare by value over all fields, so this variant also compares SampledStream.
/// </summary>
public record StreamMapSampleWithStream<TCoordinate> : StreamMapSample
    where TCoordinate : IChunkCoordinate
{
    public StreamMapBase<TCoordinate> SampledStream;
}

public record StreamShapeNoise
{
    /// <summary>
    /// Every field is required, so any object initializer must set all five.
    /// </summary>
    public required float scale;
    public required int octaves;
    public required float persistence;
    public required float lacunarity;
    public required float displacement;
}
