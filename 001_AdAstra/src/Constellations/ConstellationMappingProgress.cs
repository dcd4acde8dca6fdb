using System;

namespace AdAstra.Constellations;

/// <summary>
/// When a player first mapped a constellation: game time in total hours and the real-time stamp.
/// </summary>
public record ConstellationMappingProgress(string ConstellationCode, double FirstMappedTotalHours, DateTimeOffset FirstMappedUtc);
