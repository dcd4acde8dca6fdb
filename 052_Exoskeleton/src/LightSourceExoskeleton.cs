/*
 * Turns a light-producing wearable into chest armor whose stats come from the item's JSON
 * attributes. OnLoaded reads those attributes into _stats, combines the listed layer and zone
 * names into flag values, and builds the resistance tables, picking per-type overrides by wildcard
 * match on the item code. PlayerStats and GetHeldItemInfo then read this cached data, so they rely
 * on OnLoaded having run first; before that, _stats holds an empty default object.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

using CombatOverhaul;
using CombatOverhaul.Armor;
using CombatOverhaul.DamageSystems;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace Exoskeleton;

/// <summary>
/// A chest-slot exoskeleton variant that produces light when equipped, can be toggled,
/// and acts as armor with stats that depend on whether it is turned on.
/// </summary>
public class LightSourceExoskeleton : WearableFueledLightSource, IAffectsPlayerStats, IArmor
{
    public ArmorType ArmorType { get; private set; }
    private const string DescriptionFallback =
        "Produces light when equipped. Can be toggled with a hotkey (L by default). " +
        "Adds storage slots for temporal gears. Other equipped exoskeletons will refuel from these slots.";

    public bool StatsChanged { get; set; }

    public DamageResistData Resists { get; private set; } = new();

    public override void OnLoaded(ICoreAPI api)
    {
        base.OnLoaded(api);
        _stats = Attributes.AsObject<ChestExoskeletonStats>();

        // Aggregate throws on an empty sequence, so returning here avoids that; ArmorType and
        // Resists then keep their earlier values.
        if (!_stats.Layers.Any() || !_stats.Zones.Any())
        {
            return;
        }

        // Each name must exactly match an enum member or Enum.Parse throws; names A and B are
        // OR-combined into the single flag value A|B.
        ArmorType = new ArmorType(
            _stats.Layers.Select((string value) => System.Enum.Parse<ArmorLayers>(value)).Aggregate(
                (ArmorLayers first, ArmorLayers second) => first | second),
            _stats.Zones.Select((string value) => System.Enum.Parse<DamageZone>(value)).Aggregate(
                (DamageZone first, DamageZone second) => first | second));

        // A per-type table, when one matches the item code, replaces the default table entirely
        // rather than merging with it.
        Dictionary<string, float> resists = SelectByType(_stats.ResistsByType, Code.Path) ?? _stats.Resists;
        Dictionary<string, float> flatReduction = SelectByType(_stats.FlatReductionByType, Code.Path) ?? _stats.FlatReduction;

        Resists = new DamageResistData(
            resists.ToDictionary(entry => System.Enum.Parse<EnumDamageType>(entry.Key), entry => entry.Value),
            flatReduction.ToDictionary(entry => System.Enum.Parse<EnumDamageType>(entry.Key), entry => entry.Value));
    }

    public Dictionary<string, float> PlayerStats(ItemSlot slot, EntityPlayer player)
    {
        // The on/off choice is made again on every call, so toggling the light switches which stat
        // set applies.
        if (TurnedOn(player.Player, slot))
        {
            return _stats.StatsWhenTurnedOn;
        }

        return _stats.StatsWhenTurnedOff;
    }

    public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
    {
        AppendDescription(dsc);
        base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);

        dsc.AppendLine(Lang.Get("combatoverhaul:armor-layers-info", ArmorType.LayersToTranslatedString()));
        dsc.AppendLine(Lang.Get("combatoverhaul:armor-zones-info", ArmorType.ZonesToTranslatedString()));
        // The header appears if any value is nonzero, but only positive entries are listed beneath
        // it.
        if (Resists.Resists.Values.Any(value => value != 0))
        {
            dsc.AppendLine(Lang.Get("combatoverhaul:armor-fraction-protection"));
            foreach ((EnumDamageType type, float value) in Resists.Resists.Where(entry => entry.Value > 0))
            {
                string name = Lang.Get($"combatoverhaul:damage-type-{type}");
                dsc.AppendLine($"  {name}: {value}");
            }
        }
        if (Resists.FlatDamageReduction.Values.Any(value => value != 0))
        {
            dsc.AppendLine(Lang.Get("combatoverhaul:armor-flat-protection"));
            foreach ((EnumDamageType type, float value) in Resists.FlatDamageReduction.Where(entry => entry.Value > 0))
            {
                string name = Lang.Get($"combatoverhaul:damage-type-{type}");
                dsc.AppendLine($"  {name}: {value}");
            }
        }
        if (_stats.StatsWhenTurnedOn.Values.Any(value => value != 0))
        {
            dsc.AppendLine(Lang.Get("combatoverhaul:stat-stats"));
            foreach ((string type, float value) in _stats.StatsWhenTurnedOn)
            {
                if (value == 0)
                {
                    continue;
                }
                string name = Lang.Get("combatoverhaul:stat-" + type);
                // Stats are stored as fractions, so 0.05 prints as "5.0%".
                dsc.AppendLine($"  {name}: {value * 100:F1}%");
            }
        }

        dsc.AppendLine();
    }

    private void AppendDescription(StringBuilder dsc)
    {
        string key = "exoskeletons:itemdesc-" + Code.Path;
        string text = Lang.Get(key);
        // Lang.Get returns the key itself when no translation exists; this comparison detects that
        // and uses the built-in text instead.
        if (text == key)
        {
            text = DescriptionFallback;
        }

        dsc.AppendLine(text);
        dsc.AppendLine();
    }

    /// <summary>
    /// Replaced by the parsed attributes in OnLoaded.
    /// </summary>
    private ChestExoskeletonStats _stats = new();

    /// <summary>
    /// Returns the first entry, in the dictionary's enumeration order, whose wildcard pattern
    /// matches codePath; returns null when none match, so the caller falls back to the default
    /// table.
    /// </summary>
    private static Dictionary<string, float>? SelectByType(Dictionary<string, Dictionary<string, float>> byType, string codePath)
    {
        foreach ((string type, Dictionary<string, float> values) in byType)
        {
            if (WildcardUtil.Match(type, codePath))
            {
                return values;
            }
        }

        return null;
    }
}
