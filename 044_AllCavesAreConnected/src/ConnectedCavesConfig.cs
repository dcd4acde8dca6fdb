using System;

namespace AllCavesAreConnected;

/// <summary>
/// Settings stored in ModConfig/ConnectedCavesConfig.json.
/// </summary>
public sealed class ConnectedCavesConfig
{
    // Band spacing is this value minus 16, held to 24..48 (18..48 with Syrera caves).
    public int MaxDistanceToConnect { get; set; } = 40;

    // Backbone tunnels use 2..3 of it, cave links at least 2; 4 and up allows tall floor spikes.
    public int MaxTunnelWidth { get; set; } = 3;

    public bool EnableDebugLogging { get; set; }

    /// <summary>
    /// Holds the values to the ranges the world generator can use.
    /// </summary>
    public void Normalize()
    {
        MaxDistanceToConnect = Math.Clamp(MaxDistanceToConnect, 34, 64);
        MaxTunnelWidth = Math.Clamp(MaxTunnelWidth, 1, 5);
    }
}
