namespace Watersheds.WorldGen.StreamSystems.StreamMapping;

/// <summary>
/// Represents a single stream layer with both alpha and position data.
/// </summary>
public class StreamLayer : IDisposable
{
    /// <summary>
    /// Alpha mask for this stream layer (compressed)
    /// </summary>
    public StreamMapLayerCompressed Alpha { get; }

    /// <summary>
    /// Position between drain and source ratio mask for this stream layer (compressed)
    /// </summary>
    public StreamMapLayerCompressed PositionBetweenDrainAndSourceRatio { get; }

    /// <summary>
    /// The distanceFromDrain argument becomes PositionBetweenDrainAndSourceRatio.
    /// </summary>
    public StreamLayer(StreamMapLayerCompressed alpha, StreamMapLayerCompressed distanceFromDrain)
    {
        Alpha = alpha;
        PositionBetweenDrainAndSourceRatio = distanceFromDrain;
    }

    /// <summary>
    /// The layer owns both compressed maps, so disposing it disposes them too.
    /// </summary>
    public void Dispose()
    {
        Alpha?.Dispose();
        PositionBetweenDrainAndSourceRatio?.Dispose();
    }
}
