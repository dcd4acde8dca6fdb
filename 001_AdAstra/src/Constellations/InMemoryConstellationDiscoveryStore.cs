/*
 * Keeps per-player constellation mapping records in memory only, in a dictionary keyed by player
 * uid and then by constellation code. SetMapped records a constellation once, and later calls for
 * the same code leave the first record, including its in-game hours and wall-clock time,
 * unchanged.
 */
using System;
using System.Collections.Generic;

namespace AdAstra.Constellations;

public class InMemoryConstellationDiscoveryStore : IConstellationDiscoveryStore
{
    /// <summary>
    /// Inner maps are created lazily by SetMapped, and readers treat a player with no entry as
    /// having nothing mapped.
    /// </summary>
    private readonly Dictionary<string, Dictionary<string, ConstellationMappingProgress>> progressByPlayer = new();

    public bool IsMapped(string playerUid, string constellationCode)
    {
        if (!progressByPlayer.TryGetValue(playerUid, out var map))
        {
            return false;
        }

        return map.ContainsKey(constellationCode);
    }

    public void SetMapped(string playerUid, string constellationCode, double firstMappedTotalHours)
    {
        if (!progressByPlayer.TryGetValue(playerUid, out var map))
        {
            map = new Dictionary<string, ConstellationMappingProgress>();
            progressByPlayer[playerUid] = map;
        }

        if (map.ContainsKey(constellationCode))
        {
            return;
        }

        // The timestamp is UTC wall-clock time, kept separately from the in-game total hours
        // passed in.
        map[constellationCode] = new ConstellationMappingProgress(
            constellationCode,
            firstMappedTotalHours,
            DateTimeOffset.UtcNow);
    }

    public IReadOnlyCollection<ConstellationMappingProgress> GetMappedConstellations(string playerUid)
    {
        if (!progressByPlayer.TryGetValue(playerUid, out var map))
        {
            return [];
        }

        // Returns a new collection, so later SetMapped calls do not change one already handed out.
        return [.. map.Values];
    }
}
