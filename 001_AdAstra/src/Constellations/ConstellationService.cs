using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using AdAstra.Config;
using Vintagestory.API.Common;

namespace AdAstra.Constellations;

/// <summary>
/// Loads the constellation JSON assets under {ConstellationDomain}:{ConstellationPath} and answers
/// which are in the sky. The first folder below that path names the group: "circumpolar", or one
/// of the belt slots of WorldSkySelection.BeltSlots; a belt slot holds its variants, of which
/// each world keeps one (in asset path order; index 0 is the catalog default).
/// </summary>
public class ConstellationService
{
    private const string CircumpolarGroup = "circumpolar";

    private readonly ICoreAPI api;
    private readonly Dictionary<string, ConstellationDefinition> definitionsByCode = new(StringComparer.OrdinalIgnoreCase);

    private static readonly JsonSerializerOptions JsonOptions = new() { PropertyNameCaseInsensitive = true };

    public ConstellationService(ICoreAPI api)
    {
        this.api = api;
    }

    public IReadOnlyCollection<ConstellationDefinition> Definitions => [.. definitionsByCode.Values];

    public void Reload()
    {
        definitionsByCode.Clear();

        var domain = ConfigLoader.Internal.ConstellationDomain;
        var path = ConfigLoader.Internal.ConstellationPath;
        var variantsBySlot = new Dictionary<string, List<ConstellationDefinition>>();
        foreach (var asset in api.Assets.GetMany(path, domain).OrderBy(a => a.Location.Path, StringComparer.Ordinal))
        {
            ConstellationDefinition? definition;
            try
            {
                definition = JsonSerializer.Deserialize<ConstellationDefinition>(asset.ToText(), JsonOptions);
            }
            catch (Exception ex)
            {
                api.Logger.Warning("Could not parse constellation asset {0}: {1}", asset.Location, ex.Message);
                continue;
            }

            if (definition is null || string.IsNullOrWhiteSpace(definition.Code))
            {
                api.Logger.Warning("Skipping invalid constellation asset {0}.", asset.Location);
                continue;
            }

            string relative = asset.Location.Path.Length > path.Length ? asset.Location.Path[path.Length..] : string.Empty;
            int slash = relative.IndexOf('/');
            string group = slash > 0 ? relative[..slash] : string.Empty;
            definition.Circumpolar = string.Equals(group, CircumpolarGroup, StringComparison.OrdinalIgnoreCase);
            if (Array.IndexOf(WorldSkySelection.BeltSlots, group) >= 0)
            {
                definition.EclipticBelt = true;
                definition.Slot = group;
                if (!variantsBySlot.TryGetValue(group, out var variants)) variantsBySlot[group] = variants = new();
                variants.Add(definition);
                continue;
            }

            definitionsByCode[definition.Code] = definition;
        }

        // With dynamic constellations off, every world shows the catalog default of each slot.
        long worldSeed = api.World?.Seed ?? 0;
        foreach (var (slot, variants) in variantsBySlot)
        {
            int index = ConfigLoader.Internal.EnableDynamicConstellations ? WorldSkySelection.SelectVariantIndex(worldSeed, slot) : 0;
            var chosen = variants[index < variants.Count ? index : 0];
            definitionsByCode[chosen.Code] = chosen;
        }

        api.Logger.Notification("[AdAstra] Loaded {0} constellations from {1}:{2}.", definitionsByCode.Count, domain, path);
    }

    public bool TryGetDefinition(string code, out ConstellationDefinition definition)
    {
        return definitionsByCode.TryGetValue(code, out definition!);
    }

    /// <summary>
    /// The constellations whose visibility rules admit the given time (no rule: always), with
    /// BaseBrightness varied over the year by SeasonalBrightnessAmplitude, brightest on the day
    /// the constellation stands opposite the sun (its ecliptic RA shifted by 12 h).
    /// </summary>
    public IReadOnlyCollection<VisibleConstellation> GetVisibleConstellations(SkyQueryTime skyTime)
    {
        var result = new List<VisibleConstellation>();
        foreach (var definition in definitionsByCode.Values)
        {
            if (definition.Visibility.Count > 0 && !definition.Visibility.Any(rule => Matches(rule, skyTime))) continue;

            float brightness = definition.BaseBrightness;
            if (definition.EclipticPosition is not null && skyTime.DaysPerYear > 0)
            {
                double peakDay = (definition.EclipticPosition.Ra + 12.0) % 24.0 / 24.0 * skyTime.DaysPerYear;
                double phase = 2 * Math.PI * (skyTime.DayOfYear - peakDay) / skyTime.DaysPerYear;
                brightness *= (float)Math.Max(0, 1 + definition.SeasonalBrightnessAmplitude * Math.Cos(phase));
            }

            result.Add(new VisibleConstellation(definition, brightness));
        }

        return result;
    }

    private static bool Matches(ConstellationVisibilityRule rule, SkyQueryTime time)
    {
        if (rule.StartYear is int startYear && time.Year < startYear) return false;
        if (rule.EndYear is int endYear && time.Year > endYear) return false;
        return InWindow(time.DayOfYear, rule.StartDay, rule.EndDay) && InWindow(time.HourOfDay, rule.StartHour, rule.EndHour);
    }

    /// <summary>
    /// An open bound admits all on its side; a start after the end is a window that wraps past the
    /// end of the year or day.
    /// </summary>
    private static bool InWindow(float value, float? start, float? end)
    {
        if (start is float s && end is float e && s > e) return value >= s || value <= e;
        return (start is not float lo || value >= lo) && (end is not float hi || value <= hi);
    }
}
