using System.Collections.Generic;

namespace Exoskeleton;

/// <summary>
/// The attributes of a chest exoskeleton item: the armour layers and zones it covers (enum names),
/// its resists and flat reductions by damage type name (optionally per item code wildcard in the
/// ByType maps), and the player stats it gives while turned on and off.
/// </summary>
public class ChestExoskeletonStats
{
    public string[] Layers { get; set; } = [];
    public string[] Zones { get; set; } = [];
    public Dictionary<string, float> Resists { get; set; } = [];
    public Dictionary<string, float> FlatReduction { get; set; } = [];
    public Dictionary<string, Dictionary<string, float>> ResistsByType { get; set; } = [];
    public Dictionary<string, Dictionary<string, float>> FlatReductionByType { get; set; } = [];
    public Dictionary<string, float> StatsWhenTurnedOn { get; set; } = [];
    public Dictionary<string, float> StatsWhenTurnedOff { get; set; } = [];
}
