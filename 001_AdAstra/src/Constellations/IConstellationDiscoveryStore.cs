/*
 * Contract for storing, per player uid, which constellation codes are mapped, recording the first
 * mapping time in total hours and listing a player's mapped constellations.
 */
using System.Collections.Generic;

namespace AdAstra.Constellations;

public interface IConstellationDiscoveryStore
{
    bool IsMapped(string playerUid, string constellationCode);
    void SetMapped(string playerUid, string constellationCode, double firstMappedTotalHours);
    IReadOnlyCollection<ConstellationMappingProgress> GetMappedConstellations(string playerUid);
}
