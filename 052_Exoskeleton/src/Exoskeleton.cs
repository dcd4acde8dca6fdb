using System.Collections.Generic;
using System.Linq;
using CombatOverhaul;
using CombatOverhaul.Armor;
using CombatOverhaul.DamageSystems;
using Vintagestory.API.Common;

namespace Exoskeleton;

/// <summary>
/// The plain chest exoskeleton: armour like the light-source one, without the light. It has no
/// switch, so it gives its turned-on stats while it has fuel and its turned-off stats without.
/// </summary>
public class Exoskeleton : Item, IAffectsPlayerStats, IArmor
{
    public ArmorType ArmorType { get; private set; }
    public DamageResistData Resists { get; private set; } = new();
    public bool StatsChanged { get; set; }

    private ChestExoskeletonStats _stats = new();

    public override void OnLoaded(ICoreAPI api)
    {
        base.OnLoaded(api);
        _stats = Attributes?.AsObject<ChestExoskeletonStats>() ?? new();
        if (!_stats.Layers.Any() || !_stats.Zones.Any()) return;

        ArmorType = new ArmorType(
            _stats.Layers.Select(System.Enum.Parse<ArmorLayers>).Aggregate((first, second) => first | second),
            _stats.Zones.Select(System.Enum.Parse<DamageZone>).Aggregate((first, second) => first | second));
        Resists = new DamageResistData(
            _stats.Resists.ToDictionary(entry => System.Enum.Parse<EnumDamageType>(entry.Key), entry => entry.Value),
            _stats.FlatReduction.ToDictionary(entry => System.Enum.Parse<EnumDamageType>(entry.Key), entry => entry.Value));
    }

    public Dictionary<string, float> PlayerStats(ItemSlot slot, EntityPlayer player)
        => WearableFueledLightSource.FuelHours(slot?.Itemstack) > 0 ? _stats.StatsWhenTurnedOn : _stats.StatsWhenTurnedOff;
}
